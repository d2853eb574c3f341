/*
 * Holds the process-wide settings and remediation policy. The static constructor registers an
 * assembly directory and then builds the single instance, whose constructor loads defaults from an
 * embedded resource before subscribing to the policy bridge. Each ready-policy notification is
 * parsed into EFRPolicy, and PolicyReceived is raised only when its version differs from the last
 * one seen. UpdateSettings replaces only the Settings part. Failures while loading defaults or
 * parsing a pushed policy are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using EPNetDAF;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using RemediationCommon.Helper;

namespace RemediationCommon
{
	public sealed class SettingsPolicyProvider
	{
		#region Singleton Members

		// singleton members

		public static SettingsPolicyProvider Instance;

		static SettingsPolicyProvider()
		{
			// Runs before Instance is assigned, so the directory is registered before the
			// constructor touches the DAF and helper types.
			AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry(@"HKEY_LOCAL_MACHINE\SOFTWARE\CheckPoint\Endpoint Security\TPCommon", "InstallDir");
			Instance = new SettingsPolicyProvider();
		}

		#endregion Singleton Members

		#region Public Members

		public event EventHandler PolicyReceived;
		public SettingsPolicies SettingsPolicies { get; set; }

		#endregion Public Members

		#region Private Members

		private static readonly Type _source = typeof (SettingsPolicyProvider);
		/// <summary>
		/// Starts at -1, so the first pushed policy with any other version is treated as new and
		/// raises PolicyReceived.
		/// </summary>
		private int _currentEFRPolicyVersion = -1;

		private SettingsPolicyProvider()
		{
			// initialize default settings and policy
			InitializeDefaultSettingsPolicies();

			// start policy mechanism
			DAFWrapper.Instance.Configure(DAFWrapper.IsSBAStandalone() ? DAFType.StandAeloneSBA : DAFType.Lib);
			DAFWrapper.Instance.DAFBridge.InitializeDAF(eBladeType.EFR, new HashSet<ePAC>() {ePAC.eEndpointSecurityServer});
			// The defaults are loaded before the policy mechanism starts, so a policy pushed
			// during startup finds SettingsPolicies set.
			DAFWrapper.Instance.DAFBridge.PolicyReceived += DAFBridge_PolicyReceived;
		}

		private void DAFBridge_PolicyReceived(object sender, PolicyReceivedEventArgs e)
		{
			// Other policy notification types are ignored.
			if (e.PolicyType == ePolicyType.ecPolicyReady)
			{
				// any time the policy is updated we re-load it (even if it's not the same one)
				UpdatePolicy(e.PolicyXml);
			}
		}

		private void OnPolicyReceived(EventArgs e)
		{
			// Copying the delegate to a local keeps an unsubscribe between the null check and the
			// call from invoking null.
			var handler = PolicyReceived;
			if (handler != null) handler(this, e);
		}

		internal void InitializeDefaultSettingsPolicies()
		{
			// Stays null if reading the resource throws; the value is used only for logging and
			// deserializing inside the try.
			string serializedDefaultSettingsPolicies = null;

			try
			{
				// get the default settings and policy in compressed form from the embedded resources
				serializedDefaultSettingsPolicies = EmbeddedResourceHelper.GetResourceString(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RemediationCommon.dll"),
				                                                                             "DefaultSettingsPolicy.xml");
				CallbackLogManager.Instance.InfoFormat(_source, "Default Remediation policy received={0}", serializedDefaultSettingsPolicies);

				// deserialize the policy
				SettingsPolicies = XMLHelper.XMLDeserializeObject<SettingsPolicies>(serializedDefaultSettingsPolicies);

				// update the exclusion list
				ExclusionListHelper.Instance.UpdateExclusionList(
					XMLHelper.XMLSerialize(SettingsPolicies.EFRPolicy.RemediationPolicy, false, false), true);
			}
			catch (Exception ex)
			{
				CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred when initializing the settings and policy - exception={0}", ex.ToString());

				// Because this runs from the constructor called by the static constructor, a
				// rethrow here makes the type initializer fail, leaving the class unusable.
				throw;
			}
		}

		internal void UpdateSettings(Settings settings)
		{
			// A null settings object leaves the current Settings unchanged.
			if (settings == null)
			{
				CallbackLogManager.Instance.Debug(_source, "Got empty settings");
				return;
			}

			// update the settings in our policy
			SettingsPolicies.Settings = settings;
		}

		internal void UpdatePolicy(string xml)
		{
			try
			{
				if (StringHelper.IsNullOrWhiteSpace(xml))
				{
					CallbackLogManager.Instance.Debug(_source, "Got empty policy");
					return;
				}

				var serializedDefaultSettingsPolicies = new XmlDocument();
				// Malformed XML throws here, before EFRPolicy is replaced.
				serializedDefaultSettingsPolicies.LoadXml(xml);

				// update our policy
				SettingsPolicies.EFRPolicy = XMLHelper.XMLDeserializeObject<EFRPolicy>(serializedDefaultSettingsPolicies.OuterXml);

				// EFRPolicy has already been replaced at this point; a matching version only skips
				// the log and the event. For example, if version 5 is pushed twice, the second
				// push swaps in the new object and returns without notifying.
				if (SettingsPolicies.EFRPolicy.UepmPolicyInfo.policyVersion == _currentEFRPolicyVersion)
				{
					CallbackLogManager.Instance.DebugFormat(_source, "The policy version '{0}' is already loaded", _currentEFRPolicyVersion);
					return;
				}

				// update our policy version
				_currentEFRPolicyVersion = SettingsPolicies.EFRPolicy.UepmPolicyInfo.policyVersion;
				CallbackLogManager.Instance.DebugFormat(_source, "Update policy to version '{0}'", _currentEFRPolicyVersion);
				CallbackLogManager.Instance.InfoFormat(_source, "New Server Remediation policy received '{0}'", SettingsPolicies.EFRPolicy.RemediationPolicy.ToString());

				// notify that the policy has changed
				OnPolicyReceived(EventArgs.Empty);
			}
			catch (Exception ex)
			{
				CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred when serializing the policy - exception={0}", ex.ToString());

				// The rethrow propagates back into the bridge's PolicyReceived invocation.
				throw;
			}
		}

        #endregion Private Members
	}
}
