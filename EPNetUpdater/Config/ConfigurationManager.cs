using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPNetUtils.Core;

namespace EPNetUpdater.Config
{
    /// <summary>
    /// The updater's folders and service tables, from EPNetUpdater.exe.config.
    /// </summary>
    public sealed class ConfigurationManager : ConfigurationManagerBase
    {
        private static readonly ConfigurationManager _instance = new ConfigurationManager();

        private ConfigurationManager() : base(typeof(ConfigurationManager).Assembly.Location)
        {
            var root = Environment.ExpandEnvironmentVariables(_confManager.GetAppSetting("UpdaterDirectory", AppDomain.CurrentDomain.BaseDirectory));
            WorkingDirectory = Path.Combine(root, "Working");
            DownloadDirectory = Path.Combine(root, "Download");
            HistoryDirectory = Path.Combine(root, "History");
            BackupDirectory = Path.Combine(root, "Backup");
            TempDirectory = Path.Combine(root, "Temp");
            LogDirectory = Path.Combine(root, "Logs");
            ServiceToProcess = ToDictionary(_confManager.GetAppSetting("ServiceToProcess", ""), value => value);
            BladeMask = ToDictionary(_confManager.GetAppSetting("BladeMask", ""), int.Parse);
        }

        public static ConfigurationManager Instance
        {
            get { return _instance; }
        }

        public string WorkingDirectory { get; private set; }
        public string DownloadDirectory { get; private set; }
        public string HistoryDirectory { get; private set; }
        public string BackupDirectory { get; private set; }
        public string TempDirectory { get; private set; }
        public string LogDirectory { get; private set; }
        public Dictionary<string, string> ServiceToProcess { get; private set; }
        public Dictionary<string, int> BladeMask { get; private set; }

        /// <summary>
        /// "name=value;name=value" as a table.
        /// </summary>
        private static Dictionary<string, T> ToDictionary<T>(string setting, Func<string, T> convert)
        {
            return setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('='))
                .ToDictionary(pair => pair[0].Trim(), pair => convert(pair[1].Trim()));
        }
    }
}
