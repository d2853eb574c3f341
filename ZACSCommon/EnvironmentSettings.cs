using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace ZACSCommon
{
    /// <summary>
    /// The settings every application shares: its folders under %ProgramData%, its registry keys,
    /// version and clock. The application's subclass adds its own settings and creates the one
    /// instance (Singleton), which Common returns.
    /// </summary>
    public class EnvironmentSettings : ConfigurationElement
    {
        protected static EnvironmentSettings Singleton;

        public static EnvironmentSettings Common { get { return Singleton; } }

        /// <summary>
        /// When set, Configure also creates the folders other parts only read from.
        /// </summary>
        [ConfigurationProperty("TestPaths", IsRequired = false, DefaultValue = false)]
        public bool TestPaths
        {
            get { return (bool)this["TestPaths"]; }
        }

        /// <summary>
        /// Milliseconds a helper program may run.
        /// </summary>
        public int PE_ProcessingTimeout { get { return 10 * 60 * 1000; } }

        public string RootDirectory { get { return Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\Zenlavo"); } }
        public string DataDirectory { get { return RootDirectory + "\\Data"; } }
        public string LogsDirectory { get { return RootDirectory + "\\Logs"; } }

        public string APP_LM_REG_KEY { get { return @"HKEY_LOCAL_MACHINE\Software\WeldeVel\Zenlavo"; } }
        public string APP_CU_REG_KEY { get { return @"HKEY_CURRENT_USER\Software\WeldeVel\Zenlavo"; } }
        public string ZA_LM_REG_KEY { get { return @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel\EvnoNia\Installed"; } }

        public string ApplicationExcecutionPath { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        public string ApplicationVersionStr
        {
            get
            {
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion ?? assembly.GetName().Version.ToString();
            }
        }

        public virtual DateTime Now { get { return DateTime.Now; } }
        public virtual DateTime UtcNow { get { return DateTime.UtcNow; } }

        /// <summary>
        /// Creates the data and log folders.
        /// </summary>
        public virtual void Configure()
        {
            Directory.CreateDirectory(DataDirectory);
            Directory.CreateDirectory(LogsDirectory);
        }

        public static string StripTrailingPathDelimiter(string path)
        {
            return path?.TrimEnd('\\', '/');
        }
    }
}
