/*
 * Supplies two license timings, a grace period and a check interval, which are read once by the
 * static constructor from a JSON file in the common application data folder. If the file is
 * missing, unreadable, or fails validation, defaults of 30 days and 1 hour are used and written
 * back to that file. TimeSpans go through a string-only mirror class: they are stored as their
 * ToString text and read back with TimeSpan.Parse. The values do not change for the life of the
 * process.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;

namespace ZENLAVO.Utils
{
    class LicenseConfig
    {
        private class LicenseConfigFile
        {
            public TimeSpan ActivationGreenGracePeriod;
            public TimeSpan ActivationCheckInterval;
        }

        /// <summary>
        /// Holds the on-disk form, for example "01:00:00" for the interval and "30.00:00:00" for
        /// the grace period.
        /// </summary>
        private class JsonFriendlyLicenseConfig
        {
            public String ActivationGreenGracePeriod;
            public String ActivationCheckInterval;
        }

        private static LicenseConfigFile Config = null;

        /// <summary>
        /// The arguments are days, hours, minutes and seconds, so this is one hour.
        /// </summary>
        private static readonly TimeSpan ActivationCheckIntervalDefault = new TimeSpan(0, 1, 0, 0);
        private static readonly TimeSpan GracePeriodDefault = new TimeSpan(30, 0, 0, 0);

        private static readonly String LicenseConfigFilePath =
           Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
           "\\ExampleVendor\\Zenlavo\\Data\\Lic.config";


        /// <summary>
        /// Runs once, before the first getter call, so the getters never see a null Config.
        /// </summary>
        static LicenseConfig()
        {
            Config = LoadLicenseConfig();
        }

        public static TimeSpan GetActivationGreenGracePeriod()
        {
            return Config.ActivationGreenGracePeriod;
        }

        public static TimeSpan GetActivationCheckInterval()
        {
            return Config.ActivationCheckInterval;
        }

        private static LicenseConfigFile LoadLicenseConfig()
        {
            LicenseConfigFile config = null;
            string data = null;
            try
            {
                if (File.Exists(LicenseConfigFilePath))
                {
                    data = File.ReadAllText(LicenseConfigFilePath);
                    config = DeserializeLicenseConfig(data);
                }

            }
            catch (Exception)
            {
                Logger.Info("Caught exception in loading license config");
            }

            // An empty file or a config that fails validation both lead here, and the file is then
            // overwritten with the defaults.
            if (string.IsNullOrEmpty(data) || config == null)
            {
                config = new LicenseConfigFile();
                config.ActivationGreenGracePeriod = GracePeriodDefault;
                config.ActivationCheckInterval = ActivationCheckIntervalDefault;
                data = SerializeLicenseConfig(config);
                File.WriteAllText(LicenseConfigFilePath, data);
            }

            return config;
        }

        private static string SerializeLicenseConfig(LicenseConfigFile config)
        {
            // Writes the string mirror so that DeserializeLicenseConfig can parse the values back.
            return CumulusAPI.JsonSerialize(
                new JsonFriendlyLicenseConfig()
                {
                    ActivationCheckInterval = config.ActivationCheckInterval.ToString(),
                    ActivationGreenGracePeriod = config.ActivationGreenGracePeriod.ToString()
                });
        }

        private static LicenseConfigFile DeserializeLicenseConfig(string json)
        {
            JsonFriendlyLicenseConfig temp = null;
            LicenseConfigFile configFile = null;
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                temp = js.Deserialize<JsonFriendlyLicenseConfig>(json);
                configFile = new LicenseConfigFile();
                // TimeSpan.Parse throws on a null or malformed string. If only the second value
                // fails, configFile is left partly filled with a zero grace period, and the check
                // below rejects it.
                configFile.ActivationCheckInterval = TimeSpan.Parse(temp.ActivationCheckInterval);
                configFile.ActivationGreenGracePeriod = TimeSpan.Parse(temp.ActivationGreenGracePeriod);
            }
            catch (Exception)
            {
                Logger.Info("Failed to parse license config: {0}", json);
            }


            // A zero value counts as invalid, so a file holding "00:00:00" for either field falls
            // back to the defaults.
            if (configFile == null ||
                configFile.ActivationCheckInterval == default(TimeSpan) ||
                configFile.ActivationGreenGracePeriod == default(TimeSpan))
            {
                configFile = null;
            }

            return configFile;

        }
    }
}
