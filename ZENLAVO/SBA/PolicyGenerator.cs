/*
 * Builds the XML policy strings for the security blades by loading policy template files and
 * replacing $(...) placeholders with values from persisted user settings and the license manager.
 * It also writes blade on/off states back into those settings. Each generator stamps its policy
 * with a number from one static counter shared by all four generators, so each call that
 * substitutes a version gets a higher number than the call before it. The template store, settings
 * object and registry reader are created on first access and then reused. Generation failures are
 * logged and returned as null rather than thrown.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Security.Cryptography;
using ZACSCommon;
using ZAData;

namespace ZENLAVO.SBA
{
    internal class PolicyGenerator
    {
        /// <summary>
        /// Holds the next version number to write into a policy. Every generator substitutes it for
        /// $(PolicyVersion) and then increments it, so numbers follow call order across policy
        /// types. For example, a main policy gets 0 and a following anti-bot policy gets 1.
        /// </summary>
        private static UInt32 sm_PolicyVersion = 0;

        private static readonly string POLICY_VERSION_SEARCH = "$(PolicyVersion)";
        
        private static readonly string BACKUP_EXTENSION_LIST_SEARCH = "$(BackupExtensionsList)";
        /// <summary>
        /// A line break plus indentation is placed after each backup extension element so the items
        /// line up inside the template. The separator after the last item is trimmed after the
        /// loop.
        /// </summary>
        private static readonly string BACKUP_ITEM_EOL = "\r\n          ";
        /// <summary>
        /// {0} is the maximum size in MB, {1} is "true" or "false" for ignoring associated apps,
        /// and {2} is the extension.
        /// </summary>
        private static readonly string BACKUP_EXTENSION_ITEM_FMT = "<Extension MaxSizeMB=\"{0}\" IgnoreAssociatedApps=\"{1}\">{2}</Extension>" + BACKUP_ITEM_EOL;
        private static readonly string IGNORE_ASSOCIATED_APPS_TRUE = "1";

        private static readonly string FALSE_POSITIVE_SEARCH = "$(FalsePositiveList)";
        private static readonly string FALSE_POSITIVE_EOL = "\r\n          ";
        /// <summary>
        /// {0} is the signer and {1} the file name, both XML-escaped by the caller; {2} is the
        /// hash, inserted as given.
        /// </summary>
        private static readonly string FALSE_POSITIVE_FMT = "<process signer=\"{0}\" fileName=\"{1}\" md5=\"{2}\" isFalsePositive=\"true\"/>" + FALSE_POSITIVE_EOL;

        private static readonly string FORENSICS_STATE_FMT = "<enable_efr>{0}</enable_efr>";
        private static readonly string FORENSICS_STATE_SEARCH = "$(ForensicsState)";

        /// <summary>
        /// {0} fills AntiRansomewareEnabled and {1} fills SilentModeEnable; the caller always
        /// passes opposite values.
        /// </summary>
        private static readonly string ANTI_RANSOM_STATE_FMT = "<AntiRansomewareEnabled>{0}</AntiRansomewareEnabled><SilentModeEnable>{1}</SilentModeEnable>";
        private static readonly string ANTI_RANSOM_STATE_SEARCH = "$(AntiRansomState)";

        private static readonly List<Tuple<string, string, string>> TESearchAndReplace = new List<Tuple<string, string, string>>
        {
            new Tuple<string, string, string>("$(FileMonitoringEnabled)", "false", "false"),
            new Tuple<string, string, string>("$(ActionForFilesToDisk)", "Emulate", "Ignore"),
            new Tuple<string, string, string>("$(ActionDocs)", "24", "1"),
            new Tuple<string, string, string>("$(ActionOthers)", "24", "1"),
            new Tuple<string, string, string>("$(PhishingDetectionMode)", "1", "0"),
            new Tuple<string, string, string>("$(PswdReuseMode)", "1", "0"),
            new Tuple<string, string, string>("$(TE_Enabled)", "true", "false"),
            new Tuple<string, string, string>("$(AE_Enabled)", "true", "false"),
        };

        private static readonly string SBA_TELEMETRY_SEARCH = "$(SBATelemetry)";
        /// <summary>
        /// This placeholder is replaced with whole seconds since the Unix epoch.
        /// </summary>
        private static readonly string COMMON_CLIENT_TIMESTAMP_SEARCH = "$(CommonClientPolicyPosixTime)";

        /// <summary>
        /// Each tuple holds a placeholder, the value used when monitor mode is off, and the value
        /// used when it is on. For example, $(EFRTrustedAction) becomes Terminate when monitor mode
        /// is off and Ignore when it is on.
        /// </summary>
        private static readonly List<Tuple<string, string, string>> MonitorModeSearchAndReplace = new List<Tuple<string, string, string>>
        {
            new Tuple<string, string, string>("$(EFRMaliciousAction)", "Quarantine", "None"),
            new Tuple<string, string, string>("$(EFRSuspiciousAction)", "Quarantine", "None"),
            new Tuple<string, string, string>("$(EFRUnknownAction)", "Quarantine", "None"),
            new Tuple<string, string, string>("$(EFRTrustedAction)",  "Terminate",  "Ignore"),
        };

        /// <summary>
        /// GenerateThreatEmulationPolicy compares the ProductMode registry value against ZAES only.
        /// </summary>
        private enum ZA_PRODUCT_CODE : int
        {
            ZAFREE = 0x0,
            ZAES   = 0x10,
        }

        public enum BladeState : int
        {
            unknown,
            enabled,
            disabled,
            silent,
        }

        /// <summary>
        /// These are the texts stored in settings for on and off. Reads compare against "enabled",
        /// so any other stored text counts as off.
        /// </summary>
        static readonly string SETTING_ENABLED  = "enabled";
        static readonly string SETTING_DISABLED = "disabled";

        /// <summary>
        /// The Unix epoch in UTC, used to turn the current UTC time into POSIX seconds.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Each property getter calls Get with ASSEMBLY, a file name and NullString on every
        /// access; this class stores no file contents itself.
        /// </summary>
        private class Templatestore : ZADatastore
        {
            static readonly string MAIN_POLICY_TEMPLATE_FILE        = "MainPolicy_Template.xml";
            static readonly string MAIN_POLICY_DC_FILE              = "MainPolicy_DC.xml";
            static readonly string TE_POLICY_DC_FILE                = "TEPolicy_DC.xml";
            static readonly string TE_POLICY_DISABLED_FILE          = "TEPolicy_Disabled.xml";
            static readonly string AB_POLICY_TEMPLATE_FILE          = "ABPolicy_Template.xml";
            static readonly string COMMON_CLIENT_POLICY_TEMPLATE_FILE = "CommonClientPolicy_Template.xml";

            public string MainPolicyTemplate { get { return Get(ASSEMBLY, MAIN_POLICY_TEMPLATE_FILE, NullString); } }
            public string MainPolicyDC { get { return Get(ASSEMBLY, MAIN_POLICY_DC_FILE, NullString); } }
            public string TEPolicyDC { get { return Get(ASSEMBLY, TE_POLICY_DC_FILE, NullString); } }
            public string TEPolicyDisabled { get { return Get(ASSEMBLY, TE_POLICY_DISABLED_FILE, NullString); } }
            public string ABPolicyTemplate { get { return Get(ASSEMBLY, AB_POLICY_TEMPLATE_FILE, NullString); } }
            public string CommonClientPolicyTemplate { get { return Get(ASSEMBLY, COMMON_CLIENT_POLICY_TEMPLATE_FILE, NullString); } }
        }

        /// <summary>
        /// Created by Store on first use and reused for every later policy build.
        /// </summary>
        private static Templatestore _Store = null;
        private static Templatestore Store
        {
            get
            {
                if (null == _Store)
                {
                    _Store = new Templatestore();
                }
                return _Store;
            }
        }

        /// <summary>
        /// Created on first use; blade states, extension lists and monitor mode are read from here,
        /// and the Serialize methods write back into it.
        /// </summary>
        private static UserData _Settings = null;
        private static UserData Settings
        {
            get
            {
                if (null == _Settings)
                {
                    _Settings = new UserData();
                }
                return _Settings;
            }
        }

        /// <summary>
        /// Reads the installed product mode from the registry. DoesCache returns false and
        /// ResetCache has nothing to clear.
        /// </summary>
        private class PGRegistry : Registrystore
        {
            #region ZA Registry Data Values
            static readonly string ZA_INSTALLED_VALUES = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WeldeVel\\EvnoNia\\Installed";
            static readonly string ZA_PRODUCTCODE = "ProductMode";
            #endregion

            public int? ZAProductCode
            {
                get { return Get(ZA_INSTALLED_VALUES, ZA_PRODUCTCODE, NullInt); }
            }

            protected override void ResetCache(object sender, EventArgs e)
            {
            }
            protected override bool DoesCache()
            {
                return false;
            }
        }

        private static PGRegistry _Registry = null;
        private static PGRegistry Registry
        {
            get
            {
                if (null == _Registry)
                {
                    _Registry = new PGRegistry();
                }
                return _Registry;
            }
        }

        /// <summary>
        /// In monitor mode this returns the prebuilt DC policy; otherwise it returns the filled
        /// template. Any exception while reading settings or templates is logged and null is
        /// returned, so callers need to handle null.
        /// </summary>
        public static string GenerateMainPolicy()
        {
            string XmlPolicy = null;

            try
            {
                // The DC file is returned without placeholder substitution and without using a
                // version number.
                XmlPolicy = (Settings.MonitorMode) ? (Store.MainPolicyDC) : (GenerateMainPolicyFromTemplate());
            }
            catch (Exception e)
            {
                Logger.Error("Failed to generate policy", e);
                return null;
            }

            return XmlPolicy;
        }

        /// <summary>
        /// Builds each replacement string first, then applies them to the template through Replace
        /// calls. Replace changes every occurrence of a placeholder, and a placeholder absent from
        /// the template leaves the text unchanged.
        /// </summary>
        private static string GenerateMainPolicyFromTemplate()
        {
            var policy = Store.MainPolicyTemplate;

            // Set to 1 when the license enables the anti-ransomware feature; it decides the
            // AntiRansomState text below.
            int iAntiRansomwareEnabled = 0;
            if (License.LicenseManager.Manager.IsFeatureEnabled(License.FeatureIdentifiers.FID_AntiRansomware))
            {
                iAntiRansomwareEnabled = 1;
            }

            var strAntiRansomState = Settings.AntiRansomState.Equals(SETTING_ENABLED) ? (iAntiRansomwareEnabled == 1 ? "false" : "true") : "false";
            // SilentModeEnable always gets the opposite of the first value. For example, "false"
            // produces
            // <AntiRansomewareEnabled>false</AntiRansomewareEnabled><SilentModeEnable>true</SilentModeEnable>.
            string AntiRansomState = string.Format(ANTI_RANSOM_STATE_FMT, strAntiRansomState, strAntiRansomState == "false" ? "true" : "false");

            // Each extension entry becomes one element. An empty list leaves the string empty, so
            // the placeholder is replaced with nothing.
            var l = Settings.GetExtensionList();
            string BackupExtPolicyItems = "";
            foreach (var item in l)
            {
                // IgnoreApps must equal "1" exactly to produce "true"; any other value, such as
                // "0" or "true", produces "false".
                BackupExtPolicyItems += string.Format(BACKUP_EXTENSION_ITEM_FMT, item.MaxSize, item.IgnoreApps.Equals(IGNORE_ASSOCIATED_APPS_TRUE) ? "true" : "false", item.Extension);
            }

            // Trims the separator after the last element, so two items give "A\r\n          B"
            // with no trailing break. An empty string does not end with the separator and is left
            // as it is.
            if (BackupExtPolicyItems.EndsWith(BACKUP_ITEM_EOL))
            {
                BackupExtPolicyItems = BackupExtPolicyItems.Remove(BackupExtPolicyItems.Length - BACKUP_ITEM_EOL.Length);
            }

            // Only the exact text "enabled" turns forensics on. A null setting would throw here,
            // and GenerateMainPolicy would then return null.
            bool bForensicsEnabled = Settings.ForensicsState.Equals(SETTING_ENABLED);

            var ForensicsState = string.Format(FORENSICS_STATE_FMT, bForensicsEnabled ? "true" : "false");

            // A null list leaves the replacement empty, which removes the placeholder from the
            // policy.
            var fplist = Settings.GetFalsePositiveList();
            var fpSysPolicyItems = "";
            if (null != fplist)
            {
                foreach (var item in fplist)
                {
                    // Escaping keeps characters such as & or quotes in signer names and file names
                    // from breaking the attribute XML.
                    fpSysPolicyItems += string.Format(FALSE_POSITIVE_FMT, System.Security.SecurityElement.Escape(item.Signer), System.Security.SecurityElement.Escape(item.Name), item.Hash);
                }

                // Removes the separator after the last false-positive element, the same way as for
                // the backup list.
                if (fpSysPolicyItems.EndsWith(FALSE_POSITIVE_EOL))
                {
                    fpSysPolicyItems = fpSysPolicyItems.Remove(fpSysPolicyItems.Length - FALSE_POSITIVE_EOL.Length);
                }
            }

            var MonitorMode = Settings.MonitorMode;

            // Monitor mode selects the third tuple value and otherwise the second. For example,
            // $(EFRMaliciousAction) becomes Quarantine when monitor mode is off.
            foreach (var item in MonitorModeSearchAndReplace)
            {
                if (MonitorMode)
                {
                    policy = policy.Replace(item.Item1, item.Item3);
                }
                else
                {
                    policy = policy.Replace(item.Item1, item.Item2);
                }
            }

            // The version is substituted before the increment, so this policy carries the value
            // the counter held before the increment.
            policy = policy.Replace(POLICY_VERSION_SEARCH, sm_PolicyVersion.ToString());
            sm_PolicyVersion++;

            policy = policy.Replace(ANTI_RANSOM_STATE_SEARCH, AntiRansomState);
            // When the anti-ransomware feature is licensed, the backup extension placeholder is
            // replaced with nothing. The built items are inserted only when the feature is not
            // licensed.
            if (License.LicenseManager.Manager.IsFeatureEnabled(License.FeatureIdentifiers.FID_AntiRansomware))
                policy = policy.Replace(BACKUP_EXTENSION_LIST_SEARCH, "");
            else
                policy = policy.Replace(BACKUP_EXTENSION_LIST_SEARCH, BackupExtPolicyItems);

            policy = policy.Replace(FORENSICS_STATE_SEARCH, ForensicsState);
            policy = policy.Replace(FALSE_POSITIVE_SEARCH, fpSysPolicyItems);

            return policy;
        }

        /// <summary>
        /// Fills the common client template with the next policy version, the SBA telemetry flag
        /// and the current time. On failure it logs the error and returns null.
        /// </summary>
        public static string GenerateCommonClientPolicy()
        {
            string CommonPolicyString = null;
            try
            {
                var policy = Store.CommonClientPolicyTemplate as string;

                // A stored "enabled" becomes "true"; any other value becomes "false".
                var sbaTelem = Settings.SBATelemetry.Equals(SETTING_ENABLED) ? "true" : "false";
                // Counts whole seconds since the Unix epoch, truncated by the Int64 cast; for
                // example, 90.7 seconds gives "90".
                var posixTS  = ((Int64)DateTime.UtcNow.Subtract(epoch).TotalSeconds).ToString();

                policy = policy.Replace(POLICY_VERSION_SEARCH, sm_PolicyVersion.ToString());
                sm_PolicyVersion++;

                policy = policy.Replace(SBA_TELEMETRY_SEARCH, sbaTelem);
                policy = policy.Replace(COMMON_CLIENT_TIMESTAMP_SEARCH, posixTS);

                CommonPolicyString = policy;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to generate common client policy", e);
            }

            return CommonPolicyString;
        }

        /// <summary>
        /// Only the version placeholder is substituted in the anti-bot template, and the counter is
        /// advanced right after.
        /// </summary>
        public static string GenerateAntiBotPolicy()
        {
            string ABPolicyString = null;
            try
            {
                var policy = Store.ABPolicyTemplate as string;
                policy = policy.Replace(POLICY_VERSION_SEARCH, sm_PolicyVersion.ToString());
                sm_PolicyVersion++;
                ABPolicyString = policy;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to generate AntiBot policy", e);
            }
            return ABPolicyString;
        }

        /// <summary>
        /// Chooses a prebuilt threat emulation policy and then stamps it with the version. The
        /// disabled policy is used when the registry reports ZAES; otherwise the TE setting chooses
        /// between the DC file and the disabled file.
        /// </summary>
        public static string GenerateThreatEmulationPolicy()
        {
            string TEPolicyString = null;
            try
            {
                // Comparing a null int? with ZAES gives false, so a missing registry value leaves
                // the choice to the TE setting.
                if (Registry.ZAProductCode == (int)ZA_PRODUCT_CODE.ZAES)
                {
                    Logger.Info("ZAES is installed - TE disabled");
                    TEPolicyString = Store.TEPolicyDisabled as string;
                }
                else
                {
                    TEPolicyString = (Settings.TEState.Equals(SETTING_ENABLED) ? Store.TEPolicyDC : Store.TEPolicyDisabled) as string;
                }

                // If an exception occurs before this point, the result stays null. The counter is
                // advanced only after the substitution succeeds.
                TEPolicyString = TEPolicyString.Replace(POLICY_VERSION_SEARCH, sm_PolicyVersion.ToString());
                sm_PolicyVersion++;
            }
            catch (Exception e)
            {
                Logger.Error("Unable to generate Threat Emulation policy", e);
            }
            return TEPolicyString;
        }

        /// <summary>
        /// Reports whether the stored anti-ransom setting equals "enabled". If reading it throws,
        /// for example because the value is null, the error is logged and true is returned.
        /// </summary>
        public static bool IsAntiRansomEnabled()
        {
            bool? AntiRansomState = null;
            try
            {
                AntiRansomState = Settings.AntiRansomState.Equals(SETTING_ENABLED);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to get AntiRansomState", e);
            }

            return AntiRansomState ?? true;
        }

        /// <summary>
        /// Stores "enabled" or "disabled", then reads the setting back and logs an error if the
        /// value differs. Exceptions are logged and not rethrown.
        /// </summary>
        public static void SerializeAntiRansomState(bool State)
        {
            try
            {
                var state = State ? SETTING_ENABLED : SETTING_DISABLED;
                Settings.AntiRansomState = state;
                if (Settings.AntiRansomState != state)
                {
                    Logger.Error("Failed to set AntiRansomState to {0}", state);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set AntiRansomState", e);
            }
        }

        /// <summary>
        /// Uses the same write-then-verify steps as SerializeAntiRansomState, for the forensics
        /// setting read by GenerateMainPolicyFromTemplate.
        /// </summary>
        public static void SerializeForensicsState(bool State)
        {
            try
            {
                var state = State ? SETTING_ENABLED : SETTING_DISABLED;
                Settings.ForensicsState = state;
                if (Settings.ForensicsState != state)
                {
                    Logger.Error("Failed to set ForensicsState to {0}", state);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set Forensics state", e);
            }
        }

        /// <summary>
        /// Uses the same write-then-verify steps for the anti-bot setting.
        /// </summary>
        public static void SerializeAntiBotState(bool State)
        {
            try
            {
                var state = State ? SETTING_ENABLED : SETTING_DISABLED;
                Settings.AntiBotState = state;
                if (Settings.AntiBotState != state)
                {
                    Logger.Error("Failed to set AntiBotState to {0}", state);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set AntiBot state", e);
            }
        }

        /// <summary>
        /// Uses the same write-then-verify steps for the TE setting that
        /// GenerateThreatEmulationPolicy reads.
        /// </summary>
        public static void SerializeThreatEmulationState(bool State)
        {
            try
            {
                var state = State ? SETTING_ENABLED : SETTING_DISABLED;
                Settings.TEState = state;
                if (Settings.TEState != state)
                {
                    Logger.Error("Failed to set TEState to {0}", state);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set TE state", e);
            }
        }

        /// <summary>
        /// Writes the flag with no read-back check. The next GenerateMainPolicy call uses it to
        /// choose between the DC file and the template.
        /// </summary>
        public static void SerializeMonitoringState(bool State)
        {
            try
            {
                Settings.MonitorMode = State;
            }
            catch (Exception e)
            {
                Logger.Error("Failed to set monitor state", e);
            }
        }

        static bool SetAttr(XmlAttributeCollection AttrCollection, string AttrName, string AttrValue)
        {
            XmlAttribute attr = (XmlAttribute)AttrCollection.GetNamedItem(AttrName);
            if (null == attr)
            {
                return false;
            }
            attr.Value = AttrValue;
            return true;
        }
    }
}
