using System;
using System.ComponentModel;
using System.Configuration;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Typed reading of an assembly's .config file.
    /// </summary>
    public class ConfigurationManagerHelper
    {
        private readonly Configuration _configuration;

        public ConfigurationManagerHelper(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// The configuration of assemblyPath + ".config".
        /// </summary>
        public static Configuration GetConfigurationFile(string assemblyPath)
        {
            return System.Configuration.ConfigurationManager.OpenExeConfiguration(assemblyPath);
        }

        /// <summary>
        /// The setting converted to T; the default when it is missing, unless it is mandatory.
        /// </summary>
        public T GetAppSetting<T>(string key, T defaultValue, bool mandatory = false)
        {
            var setting = _configuration.AppSettings.Settings[key];
            if (setting == null || setting.Value == null)
            {
                if (mandatory)
                    throw new ConfigurationErrorsException(string.Format("The setting '{0}' is missing in {1}", key, _configuration.FilePath));
                return defaultValue;
            }
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(setting.Value);
        }

        public string GetConnectionString(string name)
        {
            var setting = _configuration.ConnectionStrings.ConnectionStrings[name];
            return setting == null ? null : setting.ConnectionString;
        }
    }
}
