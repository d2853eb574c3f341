/*
 * Reads application configuration values, each with a default when absent, and exposes them
 * through a lazily created shared settings instance that drives startup. Configure creates the ICM
 * data directory, SetLicenseManager picks one license manager from the brand, partner override or
 * bundle flags, and EnsureDBSetup opens and initializes the datastore. EnsureDBSetup deletes the
 * database on any failure. The ICM path is built from the inherited RootDirectory and cached in a
 * static field on first use. Database failures are logged and reported through telemetry and an
 * upload, and any error raised while reporting is itself caught and logged.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Timers;
using License;
using ZACSCommon;

namespace ZENLAVO.Utils
{
  /// <summary>
  /// Configuration section whose one element, named EnvironmentSettings, is returned cast to this
  /// file's settings type.
  /// </summary>
  public class EnvironmentSection : ConfigurationSection
  {
    [ConfigurationProperty("EnvironmentSettings")]
    public EnvironmentSettings ZENLAVOSettings
    {
      get
      {
        return (EnvironmentSettings) this["EnvironmentSettings"];
      }
    }
  }

  public class EnvironmentSettings : ZACSCommon.EnvironmentSettings
  {
    #region AppSettings
    [ConfigurationProperty("EncryptDB", IsRequired = false, DefaultValue = true)]
    public bool EncryptDB
    {
      get { return (bool)this["EncryptDB"]; }
    }

    [ConfigurationProperty("DataFileName", IsRequired = false, DefaultValue = "zenlavo.db")]
    public string DataFileName
    {
      get { return (string)this["DataFileName"]; }
    }

    /// <summary>
    /// The default of 1000 * 60 * 60 is 3,600,000 ms, one hour.
    /// </summary>
    [ConfigurationProperty("SBA_TelemetryInterval", IsRequired = false, DefaultValue = 1000 * 60 * 60)]//Every 1 Hr
    public int SBA_TelemetryInterval
    {
      get { return (int)this["SBA_TelemetryInterval"]; }
    }

    /// <summary>
    /// The default string parses as one day. The validator rejects values under one minute, and its
    /// maximum equals TimeSpan.MaxValue, so only the lower bound ever applies.
    /// </summary>
    [ConfigurationProperty("Telemetry_StatusResubmitTimeSpan", IsRequired = false, DefaultValue = "1.00:00:00")]//1 Day
    [TimeSpanValidator(MinValueString = "0.00:01:00", MaxValueString = "10675199.02:48:05.4775807", ExcludeRange = false)]
    public TimeSpan Telemetry_StatusResubmitTimeSpan
    {
      get { return (TimeSpan)this["Telemetry_StatusResubmitTimeSpan"]; }
    }
    #endregion
    #region AppSecret
    /// <summary>
    /// These defaults are in milliseconds: 20,000 is 20 seconds here, the minimum repair time of
    /// 3,000 is 3 seconds, and the restore timeout of 70,000 is 70 seconds.
    /// </summary>
    [ConfigurationProperty("State_RepairTimeout_ms", IsRequired = false, DefaultValue = 20000u)]
    public uint State_RepairTimeout_ms
    {
      get { return (uint)this["State_RepairTimeout_ms"]; }
    }

    [ConfigurationProperty("State_RepairFailureThreshold", IsRequired = false, DefaultValue = (uint)1)]
    public uint State_RepairFailureThreshold
    {
      get { return (uint)this["State_RepairFailureThreshold"]; }
    }

    [ConfigurationProperty("State_RepairMinimumTime_ms", IsRequired = false, DefaultValue = (uint)3000)]
    public uint State_RepairMinimumTime_ms
    {
      get { return (uint)this["State_RepairMinimumTime_ms"]; }
    }

    /// <summary>
    /// The (int) cast applies only to the first factor, and the product of 900,000 ms (15 minutes)
    /// still fits in an int.
    /// </summary>
    [ConfigurationProperty("State_TrialCheckInterval_ms", IsRequired = false, DefaultValue = (int)1000*60*15)]//Every 15 min
    public int State_TrialCheckInterval_ms
    {
      get { return (int)this["State_TrialCheckInterval_ms"]; }
    }

    [ConfigurationProperty("State_RestoreTimeout_ms", IsRequired = false, DefaultValue = (uint)70000)]
    public uint State_RestoreTimeout_ms
    {
      get { return (uint)this["State_RestoreTimeout_ms"]; }
    }

    /// <summary>
    /// The (double) cast on the first factor makes the whole product a double: 86,400,000 ms (24
    /// hours) here and 172,800,000 ms (48 hours) in LicenseCheckInterval_ms.
    /// </summary>
    [ConfigurationProperty("LicenseCheckErrInterval_ms", IsRequired = false, DefaultValue = (double)1000 * 60 * 60 * 24)]//Every 24 Hrs within failure grace
    public double LicenseCheckErrInterval_ms
    {
      get { return (double)this["LicenseCheckErrInterval_ms"]; }
    }

    [ConfigurationProperty("LicenseCheckInterval_ms", IsRequired = false, DefaultValue = (double)1000 * 60 * 60 * 48)]//Every 48 Hrs
    public double LicenseCheckInterval_ms
    {
      get { return (double)this["LicenseCheckInterval_ms"]; }
    }

    [ConfigurationProperty("LicenseActivationAttemptsAllowed", IsRequired = false, DefaultValue = 5)]
    public int LicenseActivationAttemptsAllowed
    {
      get { return (int)this["LicenseActivationAttemptsAllowed"]; }
    }


    /// <summary>
    /// The two grace-period settings accept zero, because their validator minimum is 0.00:00:00
    /// rather than the one minute used elsewhere.
    /// </summary>
    [ConfigurationProperty("LicenseActivationGreenGracePeriod", IsRequired = false, DefaultValue = "30.0:0:0")]//30 Days
    [TimeSpanValidator(MinValueString = "0.00:00:00", MaxValueString = "10675199.02:48:05.4775807", ExcludeRange = false)]
    public TimeSpan LicenseActivationGreenGracePeriod
    {
      get { return (TimeSpan)this["LicenseActivationGreenGracePeriod"]; }
    }

    [ConfigurationProperty("LicenseActivationGreenGracePeriodFeatureOff", IsRequired = false, DefaultValue = "1.0:0:0")]//1 Day
    [TimeSpanValidator(MinValueString = "0.00:00:00", MaxValueString = "10675199.02:48:05.4775807", ExcludeRange = false)]
    public TimeSpan LicenseActivationGreenGracePeriodFeatureOff
    {
      get { return (TimeSpan)this["LicenseActivationGreenGracePeriodFeatureOff"]; }
    }

    [ConfigurationProperty("LicenseActivationCheckInterval", IsRequired = false, DefaultValue = "0.01:00:00")]//1 Hr
    [TimeSpanValidator(MinValueString = "0.00:01:00", MaxValueString = "10675199.02:48:05.4775807", ExcludeRange = false)]
    public TimeSpan LicenseActivationCheckInterval
    {
      get { return (TimeSpan)this["LicenseActivationCheckInterval"]; }
    }


    [ConfigurationProperty("LicenseCheckFailedTimeLimit", IsRequired = false, DefaultValue = "5.00:00:00")] //5 Days
    [TimeSpanValidator(MinValueString = "0.00:01:00", MaxValueString = "10675199.02:48:05.4775807", ExcludeRange = false)]
    public TimeSpan LicenseCheckFailedTimeLimit
    {
      get { return (TimeSpan)this["LicenseCheckFailedTimeLimit"]; }
    }
    #endregion

    #region ExeSection
    /// <summary>
    /// Protected, so outside this class hierarchy the value is seen only through ICMDataDirectory.
    /// </summary>
    [ConfigurationProperty("ICMSubdirectory", IsRequired = false, DefaultValue = "ICM")]
    protected string ICMSubdirectory
    {
      get { return (string)this["ICMSubdirectory"]; }
    }

    /// <summary>
    /// A non-blank value replaces the product's BrandID in SetLicenseManager. The empty default
    /// leaves BrandID in charge.
    /// </summary>
    [ConfigurationProperty("OverridePartnerId", IsRequired = false, DefaultValue = "")]
    protected string OverridePartnerId
    {
      get { return (string)this["OverridePartnerId"]; }
    }

    /// <summary>
    /// Built once and then returned from the static cache. Every instance shares the first path
    /// built, and later RootDirectory changes are not picked up. While RootDirectory is null,
    /// nothing is cached and null is returned.
    /// </summary>
    public string ICMDataDirectory
    {
      get
      {
        // A colon marks the subdirectory as already absolute, such as D:\ICM. Otherwise, with
        // RootDirectory C:\Data and the default ICM, the format yields C:\Data\ICM.
        if ((RootDirectory != null) && (_ICMirectory == null))
        {
          // if an absolute path starts with '\' or '/', it will be appended to the RootDataDirectory if just the root is copied
          if (ICMSubdirectory.Contains(":"))
            _ICMirectory = StripTrailingPathDelimiter(ICMSubdirectory);
          else
            _ICMirectory = string.Format("{0}\\{1}", RootDirectory, StripTrailingPathDelimiter(ICMSubdirectory));
        }
        return _ICMirectory;
      }
    }
    #endregion
    #region Internal
    /// <summary>
    /// Shared cache for ICMDataDirectory; it stays null until the first read made with a non-null
    /// RootDirectory.
    /// </summary>
    private static string _ICMirectory;
    private const string CIPOLLA_PROC_NAME = "SBACipollaSrvHost";
    /// <summary>
    /// Queries the process list by name on every read. No match logs an error each time and yields
    /// false; one or more matches yield true.
    /// </summary>
    public bool CipollaIsAlive
    {
      get
      {
        var cipollaProcess = Process.GetProcessesByName(CIPOLLA_PROC_NAME);
        if (cipollaProcess.Length == 0)
        {
          Logger.Error("Cipolla is not running");
          return false;
        }
        return true;
      }
    }
    #endregion
    #region Functions
    /// <summary>
    /// Protected so instances come through the ZENLAVO accessor or a subclass.
    /// </summary>
    protected EnvironmentSettings()
    {
    }

    /// <summary>
    /// Returns the base class's shared Singleton, creating an instance of this type on first
    /// access. The cast requires that the held instance is of this type. The static members below
    /// reach settings through this accessor.
    /// </summary>
    public static EnvironmentSettings ZENLAVO
    {
      get
      {
        if (Singleton == null)
        {
          Singleton = new EnvironmentSettings();
        }
        return (EnvironmentSettings) Singleton;
      }
    }

    /// <summary>
    /// Base configuration runs first. Only when TestPaths is set is the ICM directory checked and
    /// created, and that read also fixes the cached ICM path.
    /// </summary>
    public override void Configure()
    {
      base.Configure();
      if ((TestPaths) && (!Directory.Exists(ICMDataDirectory)))
        Directory.CreateDirectory(ICMDataDirectory);
    }

    /// <summary>
    /// Makes exactly one LicenseManager.Initialize call. The brand is OverridePartnerId when
    /// non-blank, else ProductData.BrandID. Exact, case-sensitive matches on ZAMM, NU and BI are
    /// tried first, then IsBundle, then IsBundleForTelco, with the ZA feature list as the fallback.
    /// For example, an override of BI selects the BI list whatever BrandID holds. The override
    /// never touches the bundle flags, so a product flagged both IsBundle and IsBundleForTelco gets
    /// BundleLicenseManager.
    /// </summary>
    public void SetLicenseManager()
    {
      ProductData pData = new ProductData();

      string BrandToUse;
      if (!String.IsNullOrWhiteSpace(OverridePartnerId))
      {
        BrandToUse = OverridePartnerId;
      }
      else
      {
        BrandToUse = pData.BrandID; 
      }

      // Calling Equals on the literal keeps a null brand from throwing; it simply matches nothing
      // and falls through to the product flags.
      if ("ZAMM".Equals(BrandToUse))
        LicenseManager.Initialize(new StaticLicenseManager(), pData);
      else if ("NU".Equals(BrandToUse))
        LicenseManager.Initialize(new TesterLicenseManager(), pData);
      else if ("BI".Equals(BrandToUse))
      {
        var lConfig = new LicenseConfig();
        // Each Cumulus branch builds its own CumulusData and LicenseConfig; only the feature list
        // differs among the three.
        LicenseManager.Initialize(new CumulusLicenseManager(FeatureManager.GenerateFeatureListBI(), new CumulusData(), lConfig), pData);
      }
      else if (pData.IsBundle)
      {
        LicenseManager.Initialize(new BundleLicenseManager(), pData);
      }
      else if (pData.IsBundleForTelco)
      {
        var lConfig = new LicenseConfig();
        LicenseManager.Initialize(new CumulusLicenseManager(FeatureManager.GenerateFeatureListTelco(), new CumulusData(), lConfig), pData);
      }
      else
      {
        var lConfig = new LicenseConfig();
        LicenseManager.Initialize(new CumulusLicenseManager(FeatureManager.GenerateFeatureListZA(), new CumulusData(), lConfig), pData);
      }
    }

    /// <summary>
    /// Returns true only when no failure was recorded. A datastore that is not writable still
    /// counts as success and just logs a warning. A false Initialize or any caught exception sets
    /// SetupFailed, and the finally block then calls DeleteDB.
    /// </summary>
    public static bool EnsureDBSetup(string deviceGUID, string brandID)
    {
      bool SetupFailed = false;
      // Make sure the Datastore directory has been created
      try
      {
        // ZENLAVO here is the static accessor, so this line creates the singleton if needed. A
        // KeyManager built from the device GUID and brand is passed only when EncryptDB is on;
        // otherwise null is passed.
        DatastoreManager.Instance.Setup(ZENLAVO.DataDirectory, "zenlavo.db", ZENLAVO.EncryptDB?new KeyManager(deviceGUID, brandID):null);
        
        SQLScripts scripts = new SQLScripts();

        // Scripts are passed in their sorted order. A false result submits DB_Recreate telemetry
        // and is then treated as failure.
        if (!DatastoreManager.Instance.Initialize(scripts.SortedScripts))
        {
          App.TelemSrc.Submit(TelemSubType.DB_Recreate);
          // We would like to submit the telemetry, but we are replacing our telemetry db,
          // so it might be removed anyway
          SetupFailed = true;
        }
        else if (!DatastoreManager.Instance.IsWritable)
        {
          Logger.Warning("DB File is locked or readonly. Operations will continue, but states will not change.");
        }
      }
      catch (UnrecoverableException uex)
      {
        SetupFailed = true;
        Logger.Error("Corrupt DB, unable to recover: ", uex);
        LogDBError(TelemSubType.DB_Corrupt_Unrecoverable, "UnrecoverableDB");
      }
      catch (ScriptFailedException sfex)
      {
        SetupFailed = true;
        Logger.Error("Unable to read scripts", sfex);
        LogDBError(TelemSubType.DB_Corrupt_Unrecoverable, "DBScriptFailed");
      }
      catch (DBCreationFailedException db)
      {
        SetupFailed = true;
        Logger.Error("Unable to create database", db);
        LogDBError(TelemSubType.DB_Corrupt_Unrecoverable, "DBScriptError");
      }
      catch (Exception e)
      {
        // This general catch must stay after the specific ones, since C# rejects a catch for a
        // derived type placed after its base. Only this path reports DB_Error; the three specific
        // catches report DB_Corrupt_Unrecoverable with distinct reason strings.
        SetupFailed = true;
        Logger.Error("Unable to load DB", e);
        LogDBError(TelemSubType.DB_Error, "DBError");
      } finally
      {
        if (SetupFailed)
        {
          // Runs for both kinds of failure. The null-conditional call skips deletion when Instance
          // is null.
          DatastoreManager.Instance?.DeleteDB();
        }
      }

      return !SetupFailed;
    }
    #endregion
    #region Local Functions
    /// <summary>
    /// Submits the telemetry subtype and uploads the reason string. Any exception is caught and
    /// logged, so reporting from EnsureDBSetup's catch blocks cannot throw out of them.
    /// </summary>
    private static void LogDBError(TelemSubType type, string reason)
    {
      try
      {
        App.TelemSrc.Submit(type);
        ZA_Upload.Upload(reason, false);
      } catch (Exception e)
      {
        Logger.Error("Unable to read db and telemetry failed.", e);
      }
    }
    #endregion
  }
}
