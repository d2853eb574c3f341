using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZENLAVO.FileLists;
using ZENLAVO.SBA;
using ZACSCommon;
using ZENLAVO.Utils;
using System.Windows;

namespace ZENLAVO
{
	/// <summary>
	/// Data broker
	/// </summary>
	public class ViewModelBroker
	{
		/// <summary>
		/// Value returned by NewVersionAvailable only once _Override_NewVersionAvailable is true;
		/// before any set it is ignored.
		/// </summary>
		private bool _NewVersionAvailable = false;
		/// <summary>
		/// Stays false until NewVersionAvailable is first set, and nothing here ever resets it, so
		/// after one set the registry comparison is never used again.
		/// </summary>
		private bool _Override_NewVersionAvailable = false;

		/// <summary>
		/// The stores are static and shared by every broker instance, so a value changed through
		/// one view model is seen by all, but each instance raises PropertyChanged only for its own
		/// listeners.
		/// </summary>
		protected static UserData _UserData = null;
		protected static Datastore _Data = null;
		protected static Registrystore _Reg = null;
		protected static Resourcestore _Rezx = null;
		protected static ZENLAVO.Utils.EnvironmentSettings _ZENLAVO = null;
		protected static StateStore _State = null;
		protected static ICMRegistry _ICM = null;

		public string BrandID { get { return Reg.BrandID; } }

		// is this the bundled version
		public bool IsBundle { get { return Reg.IsBundle; } }

		// is this the bundled version for telco
		public bool IsBundleForTelco { get { return Reg.IsBundleForTelco; } }

		// device guid
		public string DeviceGUID { get { return Reg.DeviceGUID; } }

		// device guid for licensing
		public string LicenseDevice { get { return Reg.DeviceGUID; } }

		// should the control panel continue to function after license expires
		public bool ShutdownPermitted { get { return Reg.ShutdownPermitted; } }

		// pixel
		public string Pixel { get { return Reg.Pixel; } }

		// mid
		public string MID { get { return Reg.MID; } }

		// cgid
		public string CGID { get { return Reg.CGID; } }

		// name for the product
		public string ProductName { get { return Rezx.ProductName; } }

		// brand name
		public string BrandName { get { return Rezx.BrandName; } }

		// otp for unbundled programs
		public string OTP { get { return Reg.OTP; } }

		// number of trial days left
		public int TrialDaysLeft { get { return State.TrialDaysLeft; } }

		public String ActivationKey { get { return State.ActivationKey; } set { State.ActivationKey = value; } }
		public String ActivationUserEmail { get { return State.ActivationUserEmail; } set { State.ActivationUserEmail = value; } }
		/// <summary>
		/// Licence fields are read-only here; only the activation key and email can be written
		/// through the broker.
		/// </summary>
		public string LicenseKey { get { return State.LicenseKey; } }
		public string LicenseUserId { get { return State.LicenseUserId; } }
		public string LicenseEmail { get { return State.LicenseEmail; } }
		public bool IsClientActivated { get { return State.IsClientActivated; } }

		public Version EngineVersion { get { return State.EngineVersion; } }
		public Version CposfwVersionStr { get { return State.CposfwVersionStr; } }
		public Version CurrentVersion { get { return State.CurrentVersion; } }

		public List<FileData> AffectedFiles
		{
			get { return State.AffectedFiles; }
			set { State.AffectedFiles = value; }
		}

		public List<FileData> QuarantinedFiles
		{
			get { return State.QuarantinedFiles; }
			set { State.QuarantinedFiles = value; }
		}

		public List<FileData> IncidentFiles
		{
			get { return State.IncidentFiles; }
			set { State.IncidentFiles = value; }
		}

		public RestoredFile[] RepairedFiles
		{
			get { return State.RepairedFiles; }
			set
			{
				State.RepairedFiles = value;
				// The count comes from the store, so its name is raised here as well, or bindings
				// to RepairedFileCount would keep the old number.
				RaisePropertyChanged("RepairedFiles");
				RaisePropertyChanged("RepairedFileCount");
			}
		}

		/// <summary>
		/// The getter and setter go to State.RestoredFiles, which holds QuarantinedFile items;
		/// RepairedFiles holds RestoredFile items.
		/// </summary>
		public QuarantinedFile[] RestoredFiles
		{
			get { return State.RestoredFiles; }
			set
			{
				// As with RepairedFiles, the matching count is raised too, since RestoredFileCount
				// is read from the store and never raised on its own.
				State.RestoredFiles = value;
				RaisePropertyChanged("RestoredFiles");
				RaisePropertyChanged("RestoredFileCount");
			}
		}
		/// <summary>
		/// Read-only counts that are never raised by their own setter; they refresh only through
		/// the RepairedFiles, RestoredFiles or ApplicationState setters.
		/// </summary>
		public int RepairedFileCount { get { return State.RepairedFileCount; } }
		public int RestoredFileCount { get { return State.RestoredFileCount; } }
		public int AffectedFileCount { get { return State.AffectedFileCount; } }
		public int QuarantinedFileCount { get { return State.QuarantinedFileCount; } }

        public DateTime? LastTrialPopupDateTime
        {
            get { return State.LastTrialPopupDateTime; }
            set { State.LastTrialPopupDateTime = value; }
        }

		//
		// Settings that are persisted in the Usersettings.xml
		//
		public bool DoNotForceCulture
		{
			get { return UserData.DoNotForceCulture; }
			set { UserData.DoNotForceCulture = value; }
		}

		// what was the last reason for updating the engine. we use this for the telemetry when
		// we shutdown the service
		public string LastUpdateReason
		{
			get { return UserData.LastUpdateReason; }
			set { UserData.LastUpdateReason = value; }
		}

		// Last dat version that is loaded in engine upating
		public Version LastLoadedVersion
		{
			get { return UserData.LastLoadedVersion; }
			set { UserData.LastLoadedVersion = value; }
		}

		//
		// Constants from ZENLAVO
		//
		public int LicenseActivationAttemptsAllowed { get { return ZENLAVO.LicenseActivationAttemptsAllowed; } }
		/// <summary>
		/// Read-only values passed straight through from EnvironmentSettings.ZENLAVO; the _ms values
		/// are milliseconds held as double, the others as TimeSpan.
		/// </summary>
		public TimeSpan LicenseActivationCheckInterval { get { return ZENLAVO.LicenseActivationCheckInterval; } }
		public TimeSpan LicenseActivationGreenGracePeriod { get { return ZENLAVO.LicenseActivationGreenGracePeriod; } }
		public TimeSpan LicenseActivationGreenGracePeriodFeatureOff { get { return ZENLAVO.LicenseActivationGreenGracePeriodFeatureOff; } }
		public double LicenseCheckErrInterval_ms { get { return ZENLAVO.LicenseCheckErrInterval_ms; } }
		public TimeSpan LicenseCheckFailedTimeLimit { get { return ZENLAVO.LicenseCheckFailedTimeLimit; } }
		public double LicenseCheckInterval_ms { get { return ZENLAVO.LicenseCheckInterval_ms; } }

		//
		// Settings that are persisted in the OSHELPERS.XML file
		//
		public string AntiBotState
		{
			get { return UserData.AntiBotState; }
			set { UserData.AntiBotState = value; }
		}

		public string ForensicsState
		{
			get { return UserData.ForensicsState; }
			set { UserData.ForensicsState = value; }
		}

		public string AntiRansomState
		{
			get { return UserData.AntiRansomState; }
			set { UserData.AntiRansomState = value; }
		}

		public string SBATelemetry
		{
            get { return UserData.SBATelemetry; }
            set { UserData.SBATelemetry = value; }
		}

		// off or on
		public string TEState
		{
			get { return UserData.TEState; }
			set { UserData.TEState = value; }
		}

        public bool MonitorMode
        {
            get { return UserData.MonitorMode; }
            set { UserData.MonitorMode = value; }
        }

		/// <summary>
		/// Passes through to UserData; its return value is handed back unchanged and no change
		/// event is raised.
		/// </summary>
		public bool RecordFalsePositive(FalsePositiveExe fp)
		{
			return UserData.RecordFalsePositive(fp);
		}

		public List<FalsePositiveExe> GetFalsePositiveList()
		{
			return UserData.GetFalsePositiveList();
		}

		public List<BackupExtension> GetExtensionList()
		{
			return UserData.GetExtensionList();
		}

		//
		// Get Settings from ICM registry
		//
		public string  ICMInstDir {get { return ICM.ICMInstDir; }}
		
		/// <summary>
		/// Returned as the raw double from the ICM registry; InstalledZENLAVOOnString gives the string
		/// form.
		/// </summary>
		public double InstalledZENLAVOOn { get { return ICM.InstalledZENLAVOOn; } }
		public string InstalledZENLAVOOnString { get { return ICM.InstalledZENLAVOOnString; }  }

        //
        // Settings that are persisted in the Registry file
        //
		public bool AreBladesEnabled
		{
			get { return State.AreBladesEnabled; }
			set
			{
				State.AreBladesEnabled = value;
				RaisePropertyChanged("AreBladesEnabled");
			}
		}

        // date of the last zup
        public DateTime? LastZupDate
        {
            get { return State.LastZupDate; }
            set
            {
                State.LastZupDate = value;
                RaisePropertyChanged("LastZupDate");
            }
        }

        // last zup reason
        public string LastZupReason
        {
            get { return State.LastZupReason; }
            set
            {
                State.LastZupReason = value;
                RaisePropertyChanged("LastZupReason");
            }            
        }

        // number of times we tried to connect to the licensing and didn't get a response
        public int HeartBeatAttempts
        {
            get { return State.HeartBeatAttempts; }
            set { State.HeartBeatAttempts = value; }
        }

		/// <summary>
		/// An auto-property with no change notification, so bindings do not see it being replaced.
		/// </summary>
		public ZENLAVO.SBA.ARController ARController { get; set; }

		// true if there is a new version available at the help link (from the licensing server) that is 
		// has a higher version number than the version parameter in the haveavirus.reg file. 
		public bool NewVersionAvailable
		{
			get
			{
				// Until a caller sets this property, the answer is computed fresh from the
				// registry on every read; after that the stored value wins, even if it is false.
				if (_Override_NewVersionAvailable == false)
				    return Reg.AvailableVersion.NewerThan(Reg.Version);
				return _NewVersionAvailable;
			}
			set
			{
				_NewVersionAvailable = value;
				// Set before raising the event so handlers that read the property back see the new
				// value and not the registry comparison.
				_Override_NewVersionAvailable = true;
				RaisePropertyChanged("NewVersionAvailable");
			}
		}

		public smApplicationState ApplicationState
		{
			get { return State.ApplicationState; }
			set
			{
				State.ApplicationState = value;

				RaisePropertyChanged("ApplicationState");

				//
				// Call any of the following properties that might have changed based on a ApplicationState change so that
				// the WPF framework will update them
				//
				RaisePropertyChanged("State");
				RaisePropertyChanged("IsProcessing");
				RaisePropertyChanged("AffectedFiles");
				RaisePropertyChanged("IncidentFiles");
				RaisePropertyChanged("AffectedFileCount");
				RaisePropertyChanged("QuarantinedFileCount");
				RaisePropertyChanged("QuarantinedFiles");
				RaisePropertyChanged("RepairedFileCount");
				RaisePropertyChanged("RepairedFiles");
				RaisePropertyChanged("TrialDaysLeft");
				RaisePropertyChanged("ActivationKey");
				RaisePropertyChanged("ActivationUserEmail");
				RaisePropertyChanged("ActivateStatus");
			}
		}

		public smUpdateState UpdateState
		{
			get { return State.UpdateState; }
			set
			{
				State.UpdateState = value;
				RaisePropertyChanged("UpdateState");
			}
		}

		public License.CUMULUS_RETURN_CODE ActivateStatus
		{
			get { return State.ActivateStatus; }
			set
			{
				State.ActivateStatus = value;
				RaisePropertyChanged("ActivateStatus");
			}
		}

		public IncidentStatus CurrentIncident
		{
			get { return State.CurrentIncident; }
			set
			{
				State.CurrentIncident = value;
				RaisePropertyChanged("CurrentIncident");
			}
		}

		/// <summary>
		/// Protected, so the broker is only used through derived view models.
		/// </summary>
		protected ViewModelBroker() { }

		protected static UserData UserData
		{
			get
			{
				// Created on first read and kept for the life of the process. The check is not
				// locked, so two threads reading at once can each create an instance and one
				// replaces the other.
				if (_UserData == null)
					_UserData = new UserData();
				return _UserData;
			}
		}
		protected static Datastore Data
		{
			get
			{
				if (_Data==null)
					_Data = new Datastore();
				return _Data;
			}
		}
		protected static Registrystore Reg
		{
			get
			{
				if (_Reg == null)
					_Reg = new Registrystore();
				return _Reg;
			}
		}
		protected static Resourcestore Rezx
		{
			get
			{
				if (_Rezx == null)
					_Rezx = new Resourcestore();
				return _Rezx;
			}
		}
		protected static ZENLAVO.Utils.EnvironmentSettings ZENLAVO
		{
			get
			{
				// Not constructed here; it takes the shared EnvironmentSettings.ZENLAVO value, so a
				// null there is fetched again on each read.
				if (_ZENLAVO == null)
					_ZENLAVO = Utils.EnvironmentSettings.ZENLAVO;
				return _ZENLAVO;
			}
		}
		protected static StateStore State
		{
			get
			{
				if (_State == null)
					_State = new StateStore();
				return _State;
			}
		}

		protected static ICMRegistry ICM
		{
			get
			{
				if (_ICM == null)
					_ICM = new ICMRegistry();
				return _ICM;
			}
		}

		//
		// Events
		//
		public event PropertyChangedEventHandler PropertyChanged;
		
		// Notifies listeners that the named property has changed.
		public void RaisePropertyChanged(string propertyName)
		{
			// With no subscribers the call does nothing. The event name does not match any
			// property name, so a wrong name fails without any error.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

	}
}
