/*
 * Typed registry accessors for the app. ICMRegistry reads a companion component's install folder
 * and versions, plus the app's install time. The ZENLAVO Registrystore reads licensing, marketing,
 * bundle and branding values, and writes only BlockRestart and AvailableVersion. Every getter
 * passes a default to the base Get, which applies when the value is absent. Both classes report
 * that they cache, and their ResetCache overrides clear the fields they keep so the next read goes
 * back to the registry.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;
using ZENLAVO.Utils;
using ZAData;
using ZACSCommon;
using EnvironmentSettings = ZENLAVO.Utils.EnvironmentSettings;

namespace ZENLAVO
{
    public class ICMRegistry : ZACSCommon.Registrystore
    {
        private const string ZAICM_REG_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Weldevel\ZAICM";

        public ICMRegistry() { }
        public string ICMInstDir { get { return Get(ZAICM_REG_KEY, "InstDir", ""); } }
        public Version Version { get { return Get(ZAICM_REG_KEY, "Version", OSUtils.VERSION_NONE); } }
        public Version AvailableVersion { get { return Get(ZAICM_REG_KEY, "AvailableVersion", OSUtils.VERSION_NONE); } }

        /// <summary>
        /// Zero marks not loaded, so a stored value of 0 is read again on every access.
        /// </summary>
        private double _installedZENLAVOOn = 0;
        public double InstalledZENLAVOOn { get
            {
                if (_installedZENLAVOOn == 0)
                    _installedZENLAVOOn = (double)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "InstalledOn", (double?)0);
                return _installedZENLAVOOn;
            }
        }

        /// <summary>
        /// The same entry as InstalledZENLAVOOn, but read as text on every call, with "0" when
        /// absent.
        /// </summary>
        public string InstalledZENLAVOOnString
        {
            get
            {
                return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "InstalledOn", "0");
            }
        }

        #region Reset Reg

        protected override void ResetCache(object sender, EventArgs e)
        {
            _installedZENLAVOOn = 0;
        }

        protected override bool DoesCache()
        {
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Shares its name with its base class, so the base has to be written fully qualified.
    /// </summary>
    public class Registrystore : ZACSCommon.Registrystore
    {
        private string _brandID = null;
        private string _deviceGUID = null;

        #region Reg Key Constants
        private const string KEY_BlockRestart = "BlockRestart";
        private const string KEY_Version = "Version";
        private const string KEY_AvailableVersion = "AvailableVersion";
        #endregion

        public Registrystore() { }

        /// <summary>
        /// We block the restart for some scenarios - Disable AV checks - so we do not
        /// get false positive alerts if ZA is on.
        /// </summary>
        public bool BlockRestart
        {
            // The only value here read from APP_CU_REG_KEY; the others use the LM keys.
            get { return (bool)Get(EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, KEY_BlockRestart, (bool?)false); }
            set { Set(EnvironmentSettings.ZENLAVO.APP_CU_REG_KEY, KEY_BlockRestart, value); }
        }

        public int ZAProductMode
        {
            // -1 when ProductMode is absent.
            get { return (int)Get(EnvironmentSettings.ZENLAVO.ZA_LM_REG_KEY, "ProductMode", (int?)-1); }
        }

        public bool ShutdownPermitted
        {
            get { return (bool)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "SDOK", (bool?)false); }
        }

        public string Pixel { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "Pixel", (string)null); } }
        public string MID { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, ZACSCommon.MarketingUtils.REG_ENTRY_MID, ZACSCommon.MarketingUtils.DEFAULT_MID); } }
        public string CGID { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, ZACSCommon.MarketingUtils.REG_ENTRY_CGID, ZACSCommon.MarketingUtils.DEFAULT_CGID); } }
        public string OTP { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "OTP", string.Empty); } }
        /// <summary>
        /// Read with NullLong as the default and turned into a DateTime? by ToUtcDateTime.
        /// </summary>
        public DateTime? InstalledOn { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "InstalledOn", NullLong).ToUtcDateTime(); } }

        public Version Version { get { return (Version)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, KEY_Version, OSUtils.VERSION_NONE); } }
        public Version AvailableVersion
        {
            get { return (Version)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, KEY_AvailableVersion, OSUtils.VERSION_NONE); }
            // Writes to the same entry that the getter reads.
            set { Set(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, KEY_AvailableVersion, value); }
        }

        public string DeviceGUID
        {
            get
            {
                // Read once and kept until ResetCache; when SI is absent, the fixed fallback id is
                // used.
                if (_deviceGUID == null)
                    _deviceGUID = Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "SI", @"NOSI46833F5C401FA804BDEF7A829670");
                return _deviceGUID;
            }
        }

        public string BrandID
        {
            get
            {
                // Upper-cased, so a stored "za" and the default both give "ZA"; kept until
                // ResetCache.
                if (_brandID == null)
                    _brandID = Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "partnerId", "ZA")?.ToUpper();
                return _brandID;
            }
        }

        public bool IsBundle
        {
            get { return (bool)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "IsBundle", (bool?)false); }
        }

        public bool IsBundleForTelco
        {
            get { return (bool)Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "IsBundleForTelco", (bool?)false); }
        }

        public bool BundleToggleOn
        {
            // True only for a stored 1; 0, 2 or a missing value all give false.
            get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "BundleToggle", (int?)0) == 1; }
        }

        public string ForceLanguage { get { return Get(EnvironmentSettings.ZENLAVO.APP_LM_REG_KEY, "language", "EN"); } }

        #region Reset RegCache
        /// <summary>
        /// Clears both cached ids and re-applies the marketing codes using fresh MID and CGID
        /// reads, since those two are not cached.
        /// </summary>
        protected override void ResetCache(object sender, EventArgs e)
        {
            _brandID = null;
            _deviceGUID = null;
            MarketingUtils.SetMarketingCodes(MID, CGID);
        }

        protected override bool DoesCache()
        {
            return true;
        }
        #endregion
    }
}
