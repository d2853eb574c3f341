/*
 * Sets up product telemetry on top of the shared generic telemetry base class. The constructor
 * builds the sink array once, choosing sinks from license features. Static tables turn each
 * TelemSubType into a Google key and a category/action pair, and the gate overrides decide which
 * events are submitted at all and which sinks get them. Time-span gates keep the last submission
 * time in registry-backed properties, which they reach through cached PropertyInfo objects, so
 * status events such as the heartbeat open again only after a configured span. The identity
 * properties are filled lazily and share one static mutex.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using License;
using ZACSCommon;
using CmnTelem;
using ZENLAVO.Utils;

namespace ZENLAVO
{
	/// <summary>
	/// Specializes the shared telemetry base for this product's TelemSubType values, supplying
	/// sinks, gates and the identity strings the base reads.
	/// </summary>
	public class CTelemetry : CmnTelem.CTelemetry<TelemSubType>
	{
		/// Constructors

		public CTelemetry() : base() {
			// Created before anything else because the DeviceId and OEM getters read their values
			// from this object.
			m_Data = new ProductData();

			// The event-tracker sink is always present; the other sinks depend on license features
			// checked only here, so a feature enabled after construction does not add its sink to
			// this instance.
			var sinkList = new List<ITelemetrySink<TelemSubType>>();

			sinkList.Add( new ZAEventTrackerSink<TelemSubType>() );

			if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.ANALYTICAL_TELEMETRY)) {
				sinkList.Add( new CumulusSink<TelemSubType>() );
			}

			if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.HEART_BEAT)) {
				var dataLakeSink = new DatalakeSink<TelemSubType>();
				// The handler is attached before the sink joins the list, so it is in place for
				// any confirmation the sink raises.
				dataLakeSink.TelemetryConfirmationHandlerEvent += OnDataLakeConfirm;
				sinkList.Add( dataLakeSink );
			}

			if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.GOOGLE_ANALYTICS)) {
				// Both static mapping methods are handed over as delegates, so the Google sink
				// uses the same key and category tables as the rest of this class.
				sinkList.Add( new GoogleAnalyticsSink<TelemSubType>( GetGoogleELKey, SubTypeToCategoryAndAction ) );
			}

			// The array keeps the order in which sinks were added, with the event tracker always
			// first.
			m_Sinks = sinkList.ToArray();
		}

		/// <summary>
		/// Counts only successful heartbeat confirmations; failed confirmations and confirmations
		/// for any other subtype leave the counter unchanged.
		/// </summary>
		void OnDataLakeConfirm(object sender, TelemetrySinkConfirmationArgs<TelemSubType> args) {
			if (args.success && args.action == TelemSubType.Client_Heartbeat) {
				StateManager.Instance.Settings.HeartBeatAttempts++;
			}
		}

		/// We'll make a Google Event using the generic TelemSubType;
		static public Key GetGoogleELKey( TelemSubType SubType ) {
			// Subtypes not listed here map to Key.NONE; for example Treatment_Start returns NONE
			// while Treatment_Success returns EL.
			switch (SubType) {
			case TelemSubType.Quarantine_Success:
			case TelemSubType.Treatment_Success:
			case TelemSubType.Rollback_Complete:
				return Key.EL;
			case TelemSubType.Usr_QrntComplete_Repair:
				return Key.CD;
			case TelemSubType.State_Activate_Failure:
				return Key.TINVALID;
			case TelemSubType.Toast_Trial_DaysLeft:
			case TelemSubType.Toast_Trial_Expired:
				return Key.TLABEL;
			default:
				return Key.NONE;
			}
		}

		/// Return true if a custom dimension called DIMENSION_SUBTYPE should be added;
		static public bool SubTypeToCategoryAndAction( TelemSubType SubType, out string category, out string action ) {
			// Every path assigns both out values before returning, including the default branch.
			// The result is true unless the subtype is a license-processing, log-only or unknown
			// one. Example: Treatment_Success gives category "AR Treatment", and its action is
			// "Treatment Success" with "Treatment" removed, which leaves "Success".
			switch (SubType) {
			// Toast events are all treated as maintenance:
			case TelemSubType.Toast_Trial_DaysLeft:
			case TelemSubType.Toast_Trial_Expired:
				category = "Toast";
				// The prefix passed in is the category itself, so Toast_Trial_DaysLeft becomes
				// "Toast Trial DaysLeft" and then "Trial DaysLeft".
				action = MakeActionReadable( category, SubType );
				break;
			case TelemSubType.Usr_RebootNeeded_Reboot:
				category = "AR Treatment";
				action = "User Rebooted";
				break;

			// Real-time treatment events, which we're interested in:
			case TelemSubType.Detection:
			case TelemSubType.IncidentStatusTerminated:
			case TelemSubType.Quarantine_Success:
			case TelemSubType.Reboot_Required:
			case TelemSubType.Reboot_DuringIncidentOccured:
				category = "AR Event";
				// A null prefix keeps the whole readable name, so Reboot_Required becomes "Reboot
				// Required".
				action = MakeActionReadable( null, SubType );
				break;
			case TelemSubType.Treatment_Start:
			case TelemSubType.Treatment_Success:
			case TelemSubType.Treatment_Failure:
			case TelemSubType.Treatment_Retrying:
				category = "AR Treatment";
				action = MakeActionReadable( "Treatment", SubType );
				break;
			case TelemSubType.Rollback_Start:
			case TelemSubType.Rollback_Timeout:
			case TelemSubType.Rollback_Complete:
				category = "AR Rollback";
				action = MakeActionReadable( null, SubType );
				break;

			// TPM user actions
			case TelemSubType.Quarantined_Restored:
				category = "AR User Action";
				action = "Restored FP";
				break;
			case TelemSubType.Usr_QrntComplete_Repair:
			case TelemSubType.Usr_RepairComplete_OK:
			case TelemSubType.Usr_RepairComplete_ShowFiles:
			case TelemSubType.Usr_RwTreated_Close:
			case TelemSubType.Usr_DiskErr_Cancel:
			case TelemSubType.Usr_DiskErr_Retry:
			case TelemSubType.Usr_QrntRestored_OK:
			case TelemSubType.Usr_AffectedList_Repair:
			case TelemSubType.Usr_AffectedList_Restore:
			case TelemSubType.Usr_AffectedList_Close:
			case TelemSubType.Usr_RepairedList_OK:
			case TelemSubType.Usr_RepairedList_Close:
				category = "AR User Action";
				// The "Usr" prefix is cut, so Usr_DiskErr_Retry becomes "DiskErr Retry".
				action = MakeActionReadable( "Usr", SubType );
				break;

			// System Events
			case TelemSubType.Client_Start:
			case TelemSubType.DB_Recreate:
			case TelemSubType.DB_Corrupt_Unrecoverable:
				category = "Startup";
				action = MakeActionReadable( null, SubType );
				break;
			case TelemSubType.Client_NewInstall:
				category = "Startup";
				action = "New Install Detected";
				break;
			case TelemSubType.Client_NewVersion:
				category = "Startup";
				action = "Upgrade Detected";
				break;

			// Device go on and off
			case TelemSubType.State_Green_Trial:
				category = "Protection On";
				action = "Trial Mode";
				break;
			case TelemSubType.License_Trial_Expired:
			case TelemSubType.License_Subscription_Expired:
				category = "Protection Off";
				// License_Subscription_Expired becomes "License Subscription Expired" and then
				// "Subscription Expired".
				action = MakeActionReadable( "License", SubType );
				break;

			// Ignore the others
			case TelemSubType.LicenseCheck_Failure:
			case TelemSubType.License_Invalid:
			case TelemSubType.License_Active:
				category = "License Processing";
				action = MakeActionReadable( "License", SubType );
				// Returning here skips the final return true, so these license events still get a
				// category and action but are reported without the subtype dimension.
				return false;

			// OTP
			case TelemSubType.Usr_Main_Activate:
				category = "Activate";
				action = "Clicked";
				break;
			case TelemSubType.Usr_Activation_Activate:
				category = "Activate";
				action = "Validing OTP";
				break;
			case TelemSubType.State_Activate_Success:
				category = "Activate";
				action = "OTP Success";
				break;
			case TelemSubType.State_Activate_Failure:
				category = "Activate";
				action = "OTP Failed";
				break;


			// Other user Actions
			case TelemSubType.Usr_Main_Close:
			case TelemSubType.Usr_MainOff_Enable:
			case TelemSubType.Usr_Renew_Clicked:
			case TelemSubType.Usr_BuyNow_Clicked:
			case TelemSubType.Usr_Support_Contact:
			case TelemSubType.Usr_Tray_RightClicked:
			case TelemSubType.Usr_Tray_Open:
			case TelemSubType.Usr_Tray_About:
			case TelemSubType.Usr_About_Close:
				category = "User Action";
				action = MakeActionReadable( "Usr", SubType );
				break;
			case TelemSubType.Toggle_AR_On:
			case TelemSubType.Toggle_AR_Off:
				category = "User Action";
				action = MakeActionReadable( "Toggle", SubType );
				break;

			// Updates
			case TelemSubType.UpdateCheck_Failure_NoWebVersion:
			case TelemSubType.UpdateCheck_Failure_BadWebVersion:
			case TelemSubType.UpdateCheck_Failure_InstalledVersionParse:
			case TelemSubType.UpdateCheck_UpToDate:
				category = "Check For Update";
				// UpdateCheck_Failure_NoWebVersion becomes "Failure NoWebVersion" once
				// "UpdateCheck" is cut.
				action = MakeActionReadable( "UpdateCheck", SubType );
				break;
			case TelemSubType.Update_Failure_TimeoutException:
			case TelemSubType.Update_Failure_ServiceConnError:
			case TelemSubType.Update_Failure_FileSystem:
			case TelemSubType.Update_Failure_DownloadInstaller:
			case TelemSubType.Update_Failure_Certificate:
			case TelemSubType.Update_Failure_CertSigner:
			case TelemSubType.Update_Failure_Null_Installer_Path:
			case TelemSubType.Update_Failure_SBA_Dead:
			case TelemSubType.Update_Failure_Exit_Code:
			case TelemSubType.Update_Failure_SBA_Updating:
				category = "Update";
				// Update_Failure_Certificate becomes "Failure Certificate".
				action = MakeActionReadable( "Update", SubType );
				break;

			case TelemSubType.InstallICM_Calling_Service:
			case TelemSubType.InstallICM_Failure_TimeoutException:
			case TelemSubType.InstallICM_Failure_ServiceConnError:
				category = "InstallICM";
				action = MakeActionReadable( "InstallICM", SubType );
				break;

			case TelemSubType.Update_SBA_Called_Correctly:
			case TelemSubType.Update_Calling_Service:
			case TelemSubType.Update_Calling_SBA:
				category = "Update";
				action = MakeActionReadable( "Update", SubType );
				break;
			case TelemSubType.CFU_AlreadyChecking:
			case TelemSubType.CFU_TreatingOrOffState:
				category = "Update";
				// CFU_TreatingOrOffState is filed under "Update" with the action
				// "TreatingOrOffState".
				action = MakeActionReadable( "CFU", SubType );
				break;

			case TelemSubType.Log_Upload:
				category = "Log";
				action = MakeActionReadable( "Log", SubType );
				break;

			// Log only, not reported as a custom dimension:
			case TelemSubType.Cipolla_Status:
			case TelemSubType.DB_Error:
				category = "Log";
				action = MakeActionReadable( null, SubType );
				// These two are given the "Log" category like Log_Upload, but unlike it they
				// return false.
				return false;
			// Just in case we forget a new one
			default:
				category = "UnknownCategory";
				action = MakeActionReadable( null, SubType );
				// A subtype with no case still gets its enum name as the action, so it stays
				// readable under "UnknownCategory".
				return false;
			}
			/// Include the action as a custom dimension
			return true;
		}

		/// <summary>
		/// telemetry gating policy.
		/// </summary>
	
		/// Specify higher level gates for telemetry that should not overflow the systems.
		protected override GatePolicy GetSubmitGate( TelemSubType SubType ) {
			// Each of the three status subtypes gets its own registry property but the same
			// resubmit span, so each is throttled on its own schedule. Every other subtype gets
			// the base policy. The lambdas defer the check, so the registry read and the timestamp
			// write happen only when the policy invokes them, not when it is built.
			switch (SubType) {
			case TelemSubType.License_Active:
				// The last argument is only the label written to the gate's log line.
				return new GatePolicy( ()=> TimeSpanGate( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.Telemetry_StatusResubmitTimeSpan, Registry, sm_RegPropLicenseActive, "License_ActiveGate" ) );
			case TelemSubType.Client_Heartbeat:
				return new GatePolicy( ()=> TimeSpanGate( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.Telemetry_StatusResubmitTimeSpan, Registry, sm_ClientHeartBeat, "Client_Heartbeat" ) );
			case TelemSubType.UpdateCheck_UpToDate:
				return new GatePolicy( ()=> TimeSpanGate( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.Telemetry_StatusResubmitTimeSpan, Registry, sm_RegPropUpToDate, "Update_UpToDateGate" ) );
			default:
				return base.GetSubmitGate( SubType );
			}
		}
		

		/// Specify sink specific gates for telemetry that should not be logged in some cases.
		protected override GatePolicy GetSinkGate( ITelemetrySink<TelemSubType> Sink, TelemSubType SubType) {
			// The sink is matched by exact runtime type, so a subclass of one of these sinks is
			// not matched and falls through to the base gate.
			if (typeof(CumulusSink<TelemSubType>) == Sink.GetType()) {
				return new GatePolicy( ()=> CumulusSinkGate(SubType) );
			}
			else if (typeof(DatalakeSink<TelemSubType>) == Sink.GetType()) {
				return new GatePolicy( ()=> DatalakeSinkGate(SubType) );
			}
			else if (typeof(GoogleAnalyticsSink<TelemSubType>) == Sink.GetType()) {
				return new GatePolicy( ()=> GoogleSinkGate(SubType) );
			}
			else 
				return base.GetSinkGate( Sink, SubType );
		}


		private bool CumulusSinkGate( TelemSubType SubType ) {
			// The offline feature blocks every subtype for this sink, before the allow-list is
			// consulted.
			if (LicenseManager.Manager.IsFeatureEnabled( FeatureIdentifiers.OFFLINE )) {
				return false;
			}
			// An allow-list: only the subtypes listed pass, so for example Client_Start,
			// Usr_Tray_Open and License_Active are never sent to this sink.
			switch (SubType) {
			case TelemSubType.Client_NewInstall:
			case TelemSubType.Client_NewVersion:
			// Real-time treatment events, which we're interested in:
			case TelemSubType.Detection:
			case TelemSubType.Quarantine_Success:
			case TelemSubType.Treatment_Start:
			case TelemSubType.Treatment_Success:
			case TelemSubType.Treatment_Failure:
			case TelemSubType.Quarantined_Restored:
			case TelemSubType.Toggle_AR_On:
			case TelemSubType.Toggle_AR_Off:

			case TelemSubType.Update_SBA_Called_Correctly:
			case TelemSubType.Update_Calling_Service:
			case TelemSubType.Update_Failure_TimeoutException:
			case TelemSubType.Update_Failure_ServiceConnError:
			case TelemSubType.UpdateCheck_Failure_NoWebVersion:
			case TelemSubType.UpdateCheck_Failure_BadWebVersion:
			case TelemSubType.Update_Failure_FileSystem:
			case TelemSubType.Update_Failure_DownloadInstaller:
			case TelemSubType.Update_Failure_Certificate:
			case TelemSubType.Update_Failure_CertSigner:
			case TelemSubType.UpdateCheck_Failure_InstalledVersionParse:
			case TelemSubType.Update_Calling_SBA:
			case TelemSubType.Update_Failure_Null_Installer_Path:
			case TelemSubType.Update_Failure_SBA_Dead:
			case TelemSubType.Update_Failure_Exit_Code:
			case TelemSubType.Update_Failure_SBA_Updating:
			case TelemSubType.UpdateCheck_UpToDate:

			case TelemSubType.Log_Upload:

			case TelemSubType.CFU_AlreadyChecking:
			case TelemSubType.CFU_TreatingOrOffState:

			case TelemSubType.DB_Recreate:
			case TelemSubType.DB_Corrupt_Unrecoverable:
			case TelemSubType.Cipolla_Status:
			case TelemSubType.DB_Error:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Only the heartbeat, activation and crash subtypes reach the data-lake sink; all others
		/// are refused.
		/// </summary>
		private bool DatalakeSinkGate( TelemSubType SubType ) {
			switch (SubType) {
			case TelemSubType.Client_Heartbeat:
			case TelemSubType.Client_Activated:
			case TelemSubType.Client_Crashed:
				return true;
			default:
				return false;
			}
		}

		private bool GoogleSinkGate( TelemSubType SubType ) {
			// The Google sink takes every subtype and is closed only when the offline feature is
			// enabled.
			return LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.OFFLINE) ? false : true;
		}

		/// <summary>
		/// Returns true if the report should be submitted due to the specified gate property.
		/// </summary>
		/// <param name="GateTimeSpan">timespan to compare to previously submitted event</param>
		/// <param name="PropInstance">the object containing the submit timestamp property</param>
		/// <param name="LastSubmitTimepointProp">the reflected property representing the last submit time point</param>
		/// <param name="GateDesc"/>
		private static bool TimeSpanGate<T>( TimeSpan GateTimeSpan, T PropInstance, PropertyInfo LastSubmitTimepointProp, string GateDesc ) {
			// The reflected getter returns a nullable DateTime, so a missing stored value arrives
			// as null and the gate opens on the first submission.
			var LastSubmitTimepoint = (DateTime?)LastSubmitTimepointProp.GetValue( PropInstance );
			/// Submit if this is the first time or the timeSpan has passed
			if (null == LastSubmitTimepoint || TimeSpanGateImpl( GateTimeSpan, LastSubmitTimepoint.Value, GateDesc ) ) {
				// The timestamp is written only when the gate opens, so the span is measured from
				// the last submission that was let through, not from the last attempt.
				LastSubmitTimepointProp.SetValue( PropInstance, DateTime.Now );
				return true;
			}
			return false;
		}

		private static bool TimeSpanGateImpl( TimeSpan TimeSpan, DateTime LastSubmitTimepoint, string GateDesc ) {
			var SubmitGateOpen = false;
			var Now = DateTime.Now;
			// DateTime.MinValue is also treated as never submitted. Otherwise the gate opens only
			// when strictly more than the span has passed: with a 24-hour span, a last submission
			// at 10:00 and now 11:00 the next day gives 25 hours and opens, while exactly 24 hours
			// stays closed.
			if (DateTime.MinValue == LastSubmitTimepoint) {
				SubmitGateOpen = true;
			}
			else if (Now - LastSubmitTimepoint > TimeSpan ) {
				SubmitGateOpen = true;
			}
			// Every evaluation is logged, whether it opens or stays closed, together with both
			// timestamps.
			Logger.Info( string.Format("Telemetry gate:  {0} - last submission={1}, now={2}, Submit={3}", 
				GateDesc, LastSubmitTimepoint.ToString(), Now.ToString(), SubmitGateOpen.ToString() ) );
			return SubmitGateOpen;
		}

		/// <summary>
		/// Holds the same subtype table as SubTypeToCategoryAndAction, but as an instance method.
		/// The two are separate copies, so a subtype added to one is not seen by the other, and it
		/// lands in its default "UnknownCategory" branch.
		/// </summary>
		public bool GetSubEventDetails( TelemSubType SubType, out string category, out string action ) {
			switch (SubType) {
			// Toast events are all treated as maintenance:
			case TelemSubType.Toast_Trial_DaysLeft:
			case TelemSubType.Toast_Trial_Expired:
				category = "Toast";
				action = MakeActionReadable( category, SubType );
				break;
			case TelemSubType.Usr_RebootNeeded_Reboot:
				category = "AR Treatment";
				action = "User Rebooted";
				break;

			// Real-time treatment events, which we're interested in:
			case TelemSubType.Detection:
			case TelemSubType.IncidentStatusTerminated:
			case TelemSubType.Quarantine_Success:
			case TelemSubType.Reboot_Required:
			case TelemSubType.Reboot_DuringIncidentOccured:
				category = "AR Event";
				action = MakeActionReadable( null, SubType );
				break;
			case TelemSubType.Treatment_Start:
			case TelemSubType.Treatment_Success:
			case TelemSubType.Treatment_Failure:
			case TelemSubType.Treatment_Retrying:
				category = "AR Treatment";
				action = MakeActionReadable( "Treatment", SubType );
				break;
			case TelemSubType.Rollback_Start:
			case TelemSubType.Rollback_Timeout:
			case TelemSubType.Rollback_Complete:
				category = "AR Rollback";
				action = MakeActionReadable( null, SubType );
				break;

			// TPM user actions
			case TelemSubType.Quarantined_Restored:
				category = "AR User Action";
				action = "Restored FP";
				break;
			case TelemSubType.Usr_QrntComplete_Repair:
			case TelemSubType.Usr_RepairComplete_OK:
			case TelemSubType.Usr_RepairComplete_ShowFiles:
			case TelemSubType.Usr_RwTreated_Close:
			case TelemSubType.Usr_DiskErr_Cancel:
			case TelemSubType.Usr_DiskErr_Retry:
			case TelemSubType.Usr_QrntRestored_OK:
			case TelemSubType.Usr_AffectedList_Repair:
			case TelemSubType.Usr_AffectedList_Restore:
			case TelemSubType.Usr_AffectedList_Close:
			case TelemSubType.Usr_RepairedList_OK:
			case TelemSubType.Usr_RepairedList_Close:
				category = "AR User Action";
				action = MakeActionReadable( "Usr", SubType );
				break;

			// System Events
			case TelemSubType.Client_Start:
			case TelemSubType.DB_Recreate:
			case TelemSubType.DB_Corrupt_Unrecoverable:
				category = "Startup";
				action = MakeActionReadable( null, SubType );
				break;
			case TelemSubType.Client_NewInstall:
				category = "Startup";
				action = "New Install Detected";
				break;
			case TelemSubType.Client_NewVersion:
				category = "Startup";
				action = "Upgrade Detected";
				break;

			// Device go on and off
			case TelemSubType.State_Green_Trial:
				category = "Protection On";
				action = "Trial Mode";
				break;
			case TelemSubType.License_Trial_Expired:
			case TelemSubType.License_Subscription_Expired:
				category = "Protection Off";
				action = MakeActionReadable( "License", SubType );
				break;

			// Ignore the others
			case TelemSubType.LicenseCheck_Failure:
			case TelemSubType.License_Invalid:
			case TelemSubType.License_Active:
				category = "License Processing";
				action = MakeActionReadable( "License", SubType );
				return false;

			// OTP
			case TelemSubType.Usr_Main_Activate:
				category = "Activate";
				action = "Clicked";
				break;
			case TelemSubType.Usr_Activation_Activate:
				category = "Activate";
				action = "Validing OTP";
				break;
			case TelemSubType.State_Activate_Success:
				category = "Activate";
				action = "OTP Success";
				break;
			case TelemSubType.State_Activate_Failure:
				category = "Activate";
				action = "OTP Failed";
				break;


			// Other user Actions
			case TelemSubType.Usr_Main_Close:
			case TelemSubType.Usr_MainOff_Enable:
			case TelemSubType.Usr_Renew_Clicked:
			case TelemSubType.Usr_BuyNow_Clicked:
			case TelemSubType.Usr_Support_Contact:
			case TelemSubType.Usr_Tray_RightClicked:
			case TelemSubType.Usr_Tray_Open:
			case TelemSubType.Usr_Tray_About:
			case TelemSubType.Usr_About_Close:
				category = "User Action";
				action = MakeActionReadable( "Usr", SubType );
				break;
			case TelemSubType.Toggle_AR_On:
			case TelemSubType.Toggle_AR_Off:
				category = "User Action";
				action = MakeActionReadable( "Toggle", SubType );
				break;

			// Updates
			case TelemSubType.UpdateCheck_Failure_NoWebVersion:
			case TelemSubType.UpdateCheck_Failure_BadWebVersion:
			case TelemSubType.UpdateCheck_Failure_InstalledVersionParse:
			case TelemSubType.UpdateCheck_UpToDate:
				category = "Check For Update";
				action = MakeActionReadable( "UpdateCheck", SubType );
				break;
			case TelemSubType.Update_Failure_TimeoutException:
			case TelemSubType.Update_Failure_ServiceConnError:
			case TelemSubType.Update_Failure_FileSystem:
			case TelemSubType.Update_Failure_DownloadInstaller:
			case TelemSubType.Update_Failure_Certificate:
			case TelemSubType.Update_Failure_CertSigner:
			case TelemSubType.Update_Failure_Null_Installer_Path:
			case TelemSubType.Update_Failure_SBA_Dead:
			case TelemSubType.Update_Failure_Exit_Code:
			case TelemSubType.Update_Failure_SBA_Updating:
				category = "Update";
				action = MakeActionReadable( "Update", SubType );
				break;

			case TelemSubType.InstallICM_Calling_Service:
			case TelemSubType.InstallICM_Failure_TimeoutException:
			case TelemSubType.InstallICM_Failure_ServiceConnError:
				category = "InstallICM";
				action = MakeActionReadable( "InstallICM", SubType );
				break;

			case TelemSubType.Update_SBA_Called_Correctly:
			case TelemSubType.Update_Calling_Service:
			case TelemSubType.Update_Calling_SBA:
				category = "Update";
				action = MakeActionReadable( "Update", SubType );
				break;
			case TelemSubType.CFU_AlreadyChecking:
			case TelemSubType.CFU_TreatingOrOffState:
				category = "Update";
				action = MakeActionReadable( "CFU", SubType );
				break;

			case TelemSubType.Log_Upload:
				category = "Log";
				action = MakeActionReadable( "Log", SubType );
				break;

			// Log only, not reported as a custom dimension:
			case TelemSubType.Cipolla_Status:
			case TelemSubType.DB_Error:
				category = "Log";
				action = MakeActionReadable( null, SubType );
				return false;
			// Just in case we forget a new one
			default:
				category = "UnknownCategory";
				action = MakeActionReadable( null, SubType );
				return false;
			}
			/// Include the action as a custom dimension
			return true;
		}
		
		private static string MakeActionReadable( string cutPrefix, TelemSubType SubType ) {
			// The enum name has its underscores replaced by spaces, so Rollback_Timeout becomes
			// "Rollback Timeout".
			string action = SubType.ToString().Replace('_', ' ');
			// String.Replace removes every occurrence of the prefix, wherever it appears in the
			// text, and Trim then drops the spaces left at either end; a null prefix returns the
			// text unchanged.
			return cutPrefix == null ? action : action.Replace(cutPrefix, "").Trim();
		}


		/// <summary>
		/// Builds one line of key=value pairs joined by tabs, in the dictionary's enumeration
		/// order; for example EL mapped to "a" and CD mapped to "b" give "EL=a", a tab, then
		/// "CD=b".
		/// </summary>
		private static void LogEvent( Dictionary<Key, string> queryParams ) {
			StringBuilder query = new StringBuilder();
			foreach (var p in queryParams) {
				if (query.Length > 0) {
					query.Append( "\t" );
				}
				query.Append( p.Key.ToString() );
				query.Append( "=" );
				query.Append( p.Value );
			}
			Logger.Event( query.ToString() );
		}


		/// <summary>
		/// Properties
		/// </summary>
		protected override string UserName {
			// Not cached: the license manager is asked again on every read.
			get { return LicenseManager.Manager.User; }
		}
		
		/// <summary>
		/// Checked once without the mutex for speed, then again inside it, so only one thread fills
		/// the value. An empty result is not cached, so the next read tries again.
		/// </summary>
		protected override string DeviceId {
			get {
				if (!string.IsNullOrEmpty( m_DeviceId ))
					return m_DeviceId;
				sm_PropertyMutex.WaitOne();
				if (string.IsNullOrEmpty( m_DeviceId )) {
					m_DeviceId = m_Data.DeviceGUID;
				}
				sm_PropertyMutex.ReleaseMutex();
				return m_DeviceId;
			}
		}
		
		protected override string SKU {
			get {
				if (!string.IsNullOrEmpty( m_SKU ))
					return m_SKU;
				// Unlike the other getters there is no second check inside the mutex, so each
				// caller that finds the value empty reads it again from the license manager.
				sm_PropertyMutex.WaitOne();
				try {
					// The null-conditional leaves the SKU null if the license manager is absent;
					// that case is logged below and retried on the next read.
					m_SKU = LicenseManager.Manager?.SKU;
					if (String.IsNullOrEmpty(m_SKU)) { 
						Logger.Debug( "Telemetry: Failed to get SKU" );
					} 
				}
				catch (Exception ex) {
					Logger.Debug( "Telemetry: Exception getting SKU: ", ex );
				}
				finally {
					// Releasing in finally keeps the shared mutex from staying held when reading
					// the SKU throws.
					sm_PropertyMutex.ReleaseMutex();
				}
				return m_SKU;
			}
		}
		
		protected override string OS {
			get {
				if (!string.IsNullOrEmpty( m_OS ))
					return m_OS;
				sm_PropertyMutex.WaitOne();
				try {
					if (string.IsNullOrEmpty( m_OS )) {
						var ver = Environment.OSVersion.Version;
						// Keeps major, minor and build and drops the revision; for example version
						// 10.0.19045.0 becomes "10.0.19045".
						m_OS = string.Format( "{0}.{1}.{2}",  ver.Major, ver.Minor, ver.Build );
					}
				}
				catch (Exception ex) {
					Logger.Debug( "Telemetry:  Exception getting app version - ", ex );
				}
				finally {
					sm_PropertyMutex.ReleaseMutex();
				}
				return m_OS;
			}
		}
		
		protected override string Architecture {
			get {
				if (!string.IsNullOrEmpty( m_Architecture ))
					return m_Architecture;
				sm_PropertyMutex.WaitOne();
				if (string.IsNullOrEmpty( m_Architecture ))
					m_Architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
				sm_PropertyMutex.ReleaseMutex();
				return m_Architecture;
			}
		}
		
		protected override string OEM {
			get {
				if (!string.IsNullOrEmpty( m_OEM ))
					return m_OEM;
				sm_PropertyMutex.WaitOne();
				if (string.IsNullOrEmpty( m_OEM )) {
					// "OEM" is brand
					m_OEM = m_Data.BrandID;
				}
				sm_PropertyMutex.ReleaseMutex();
				return m_OEM;
			}
		}
		
		protected override string VersionStr {
			get {
				if (!string.IsNullOrEmpty( m_VersionStr ))
					return m_VersionStr;
				sm_PropertyMutex.WaitOne();
				if (string.IsNullOrEmpty( m_VersionStr ))
					m_VersionStr = ZACSCommon.EnvironmentSettings.Common.ApplicationVersionStr;
				sm_PropertyMutex.ReleaseMutex();
				return m_VersionStr;
			}
		}
		
		/// <summary>
		/// Stores the last submission times for the three gated subtypes under the product's
		/// current-user registry key. The property names are looked up by string through
		/// reflection, so renaming one makes its PropertyInfo null.
		/// </summary>
		private class TelemRegistry : Registrystore
		{
			/// <summary>
			/// Registry value names; each property below reads and writes exactly one of them.
			/// </summary>
			private const string UP_TO_DATE = "LastSubmitUpdateUpToDate";
			private const string LICENSE_ACTIVE = "LastSubmitLicenseActive";
			private const string CLIENT_HEARTBEAT = "LastSubmitClientHeartbeat";

			public TelemRegistry() : base() { }

			public DateTime? Telemetry_LastSubmit_UpdateUpToDate {
				get {
					// NullDate is passed as the fallback for a value that has not been written
					// yet.
					return Get( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, UP_TO_DATE, NullDate);
				}
				set {
					Set( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, UP_TO_DATE, value );
				}
			}

			public DateTime? Telemetry_LastSubmit_LicenseActive {
				get {
					return Get( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, LICENSE_ACTIVE, NullDate);
				}
				set {
					Set( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, LICENSE_ACTIVE, value );
				}
			}

			public DateTime? Telemetry_LastSubmit_ClientHeartBeat {
				get {
					return Get( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, CLIENT_HEARTBEAT, NullDate);
				}
				set {
					Set( ZENLAVO.Utils.EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, CLIENT_HEARTBEAT, value );
				}
			}

			/// <summary>
			/// Caching is turned off, so every gate check reads the stored time afresh and there is
			/// no cache to reset.
			/// </summary>
			protected override void ResetCache(object sender, EventArgs e) {}

			protected override bool DoesCache() { return false; }
		}

		/// <summary>
		/// One mutex shared by all the lazily filled identity properties, so filling one property
		/// blocks the others for that time.
		/// </summary>
		static private Mutex sm_PropertyMutex = new Mutex();
		private static TelemRegistry sm_Registry = null;
		private static Type sm_TelemRegistryType = typeof( TelemRegistry );
		/// <summary>
		/// GetProperty finds these by public name on the private nested class; each result is
		/// passed to TimeSpanGate as the property it reads and writes.
		/// </summary>
		static PropertyInfo sm_RegPropUpToDate = sm_TelemRegistryType.GetProperty( "Telemetry_LastSubmit_UpdateUpToDate" );
		static PropertyInfo sm_RegPropLicenseActive = sm_TelemRegistryType.GetProperty( "Telemetry_LastSubmit_LicenseActive" );
		static PropertyInfo sm_ClientHeartBeat = sm_TelemRegistryType.GetProperty( "Telemetry_LastSubmit_ClientHeartBeat" );
		/// <summary>
		/// Created on first use and then reused for every time-span gate.
		/// </summary>
		static private TelemRegistry Registry { 
			get {
				if (null == sm_Registry) {
					sm_Registry = new TelemRegistry();
				}
				return sm_Registry;
			}
		}

		/// <summary>
		/// Source of the device GUID and brand ID read by the DeviceId and OEM properties.
		/// </summary>
		private ProductData m_Data;
	}
}
