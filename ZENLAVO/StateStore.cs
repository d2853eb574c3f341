/*
 * Holds the app's runtime state. StateStore mixes plain in-memory properties set by other code,
 * values read live from the license manager or from file versions on disk, and settings persisted
 * in the base store's settings table. Datastore is the shared base that binds the store to that
 * table, adds a few persisted app settings, and reports SQL errors as telemetry when ARTelemetry
 * is licensed. Properties that use Get and Set go to the store on every access, and Datastore
 * reports that it does not cache.
 */
using System;
using System.Collections.Generic;
using License;
using Newtonsoft.Json;
using SBA.ZACSTelem;
using ZACSCommon;

namespace ZENLAVO
{
    public class StateStore : Datastore
    {
        public int TrialDaysLeft
        {
            // Asked from the license manager on each read and never stored.
            get { return LicenseManager.Manager.DaysLeftInGracePeriod(); }
        }

        public bool NewVersionAvailable { get; set; }

        /// <summary>
        /// Set by other code; not persisted, so it starts at the enum default in each process.
        /// </summary>
        public smApplicationState ApplicationState { get; set; }
        public smUpdateState UpdateState { get; set; }

        public CUMULUS_RETURN_CODE ActivateStatus { get; set; }

        public string ActivationKey { get; set; }

        public string ActivationUserEmail { get; set; }

        public bool AreBladesEnabled { get; set; }

        public string LicenseKey
        {
            get { return LicenseManager.Manager.Key; }
        }

        public string LicenseUserId
        {
            get { return LicenseManager.Manager.User; }
        }

        public string LicenseEmail
        {
            get { return LicenseManager.Manager.LicenseEmail; }
        }

        public bool IsClientActivated
        {
            get { return LicenseManager.Manager.LicenseState == LicenseStates.Valid; }
        }

        /// <summary>
        /// Reads the service's file version from two folders above the app's base directory, on
        /// every read.
        /// </summary>
        public Version EngineVersion
        {
            get { return Utils.OSUtils.GetProductVersion(AppDomain.CurrentDomain.BaseDirectory + "..\\..\\EFR\\EFRService.exe"); }
        }

        public Version CposfwVersionStr
        {
            // Sysnative lets a 32-bit process reach the real 64-bit drivers folder despite WOW64
            // redirection; a Version is returned.
            get { return Utils.OSUtils.GetProductVersion(Environment.ExpandEnvironmentVariables(@"%windir%\Sysnative\drivers\cposfw.sys")); }
        }

        public Version CurrentVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        public List<FileLists.FileData> AffectedFiles { get; set; }
        public List<FileLists.FileData> QuarantinedFiles { get; set; }
        public List<FileLists.FileData> IncidentFiles { get; set; }

        public RestoredFile[] RepairedFiles { get; set; }
        public QuarantinedFile[] RestoredFiles { get; set; }

        /// <summary>
        /// A null array or list counts as zero, here and in the three counts below.
        /// </summary>
        public int RepairedFileCount
        {
            get
            {
                return (RepairedFiles != null) ? RepairedFiles.Length : 0;
            }
        }
        public int RestoredFileCount
        {
            get
            {
                return (RestoredFiles != null) ? RestoredFiles.Length : 0;
            }
        }
        public int AffectedFileCount
        {
            get
            {
                return (AffectedFiles != null) ? AffectedFiles.Count : 0;
            }
        }
        public int QuarantinedFileCount
        {
            get
            {
                return (QuarantinedFiles != null) ? QuarantinedFiles.Count : 0;
            }
        }
        public IncidentStatus CurrentIncident { get; set; }

        #region SETTINGS TABLE
        private const string SETTING_LAST_ZUPDATE = "LastZupDate";
        /// <summary>
        /// A missing entry reads back as the NullDate default.
        /// </summary>
        public DateTime? LastZupDate
        {
            get { return Get(SETTINGS_TABLE, SETTING_LAST_ZUPDATE, NullDate); }
            set { Set(SETTINGS_TABLE, SETTING_LAST_ZUPDATE, value); }
        }

        private const string SETTING_LAST_ZUPREASON = "LastZupReason";
        public string LastZupReason
        {
            get { return Get(SETTINGS_TABLE, SETTING_LAST_ZUPREASON, (string)null); }
            set { Set(SETTINGS_TABLE, SETTING_LAST_ZUPREASON, value); }
        }

        private const string SETTING_LAST_TRIAL_POPUP = "LastTrialPopup";
        public DateTime? LastTrialPopupDateTime
        {
            get { return Get(SETTINGS_TABLE, SETTING_LAST_TRIAL_POPUP, NullDate); }
            set { Set(SETTINGS_TABLE, SETTING_LAST_TRIAL_POPUP, value); }
        }

        private const string SETTING_NUM_HB_ATTEMPTS = "HeartBeatAttempts";
        public int HeartBeatAttempts
        {
            // Defaults to 1 when the setting has never been written.
            get { return (int)Get(SETTINGS_TABLE, SETTING_NUM_HB_ATTEMPTS, (int?)1); }
            set { Set(SETTINGS_TABLE, SETTING_NUM_HB_ATTEMPTS, (int?)value); }
        }

        #endregion
    }

    public class Datastore : ZACSCommon.Datastore
    {
        private ProductData _productData = new ProductData();

        #region SETTINGS TABLE
        private const string SETTING_UPDATE_REASON = "UpdateReason";
        private const string SETTING_DONOTOVERRIDECULTURE = "App_DoNotForceCulture";
        private const string SETTING_LASTLOADEDVERION = "App_LastLoadedVersion";
        protected const string SETTINGS_TABLE = "settings";

        /// <summary>
        /// Passes the settings table name to the base store.
        /// </summary>
        public Datastore() : base(SETTINGS_TABLE) { }

        public Version LastLoadedVersion
        {
            // Null until a version has been saved.
            get { return Get(SETTINGS_TABLE, SETTING_LASTLOADEDVERION, (Version)null); }
            set { Set(SETTINGS_TABLE, SETTING_LASTLOADEDVERION, value); }
        }

        public bool DoNotForceCulture
        {
            get { return (bool)Get(SETTINGS_TABLE, SETTING_DONOTOVERRIDECULTURE, (bool?)false); }
            set { Set(SETTINGS_TABLE, SETTING_DONOTOVERRIDECULTURE, (bool?)value); }
        }

        public string LastUpdateReason
        {
            get { return Get(SETTINGS_TABLE, SETTING_UPDATE_REASON, (string)null); }
            set { Set(SETTINGS_TABLE, SETTING_UPDATE_REASON, value); }
        }

        #endregion
        public void SubmitSQLTelException(string MethodName, Exception e)
        {
            // Nothing is sent unless the ARTelemetry feature is enabled.
            if (License.LicenseManager.Manager.IsFeatureEnabled(License.FeatureIdentifiers.ARTelemetry))
            {
                Dictionary<CmnTelem.Key, string> values = new Dictionary<CmnTelem.Key, string>();
                values.Add(CmnTelem.Key.MethodName, MethodName);
                // Only CR LF pairs are removed, then trailing whitespace: "Timeout\r\nexpired "
                // becomes "Timeoutexpired", and a lone LF stays.
                try
                {
                    //just want the message, without the stacktrace, which contains everything executed
                    values.Add(CmnTelem.Key.Message, e.Message?.Replace("\r\n", "").TrimEnd());
                }
                catch (Exception x)
                {
                    // If cleaning fails, the raw message is added instead so the report still goes
                    // out.
                    Logger.Error("SubmitSQLTelException could not replace crlf.", x);
                    values.Add(CmnTelem.Key.Message, e.Message);
                }
                App.TelemSrc.Submit(TelemSubType.DB_Error, values);
            }
        }

        protected override void ResetCache(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// False: every read goes to the store, and ResetCache has nothing to clear.
        /// </summary>
        protected override bool DoesCache()
        {
            return false;
        }
    }
}
