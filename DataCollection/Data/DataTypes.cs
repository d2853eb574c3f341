using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DataCollection.Connectors;
using DataCollection.Const;
using DataCollection.Helper;
using DataCollection.Parsers;
using EPNetUtils.Helper.Log;

namespace DataCollection.Data
{
    /// <summary>
    /// A kind of data to collect: the files it found, copied into its own folder of the
    /// collection, one subfolder per source folder.
    /// </summary>
    public abstract class DataTypeBase
    {
        protected static Type _source = typeof(DataTypeBase);
        private readonly List<string> _files = new List<string>();

        /// <summary>
        /// Adds the file if it exists.
        /// </summary>
        protected void SetFile(string file)
        {
            if (File.Exists(file) && !_files.Contains(file, StringComparer.OrdinalIgnoreCase))
                _files.Add(file);
        }

        /// <summary>
        /// Adds the files whose names match none of the excluded patterns (regular expressions).
        /// </summary>
        protected void SetFiles(string[] files, List<string> excludedFiles)
        {
            foreach (var file in files.Where(file => !IsExcluded(file, excludedFiles)))
                SetFile(file);
        }

        protected static bool IsExcluded(string file, List<string> excludedFiles)
        {
            return excludedFiles != null && excludedFiles.Any(pattern => Regex.IsMatch(Path.GetFileName(file), pattern, RegexOptions.IgnoreCase));
        }

        public List<string> GetFileToCollect()
        {
            return _files;
        }

        /// <summary>
        /// True when every file was copied.
        /// </summary>
        public bool Collect(string dir)
        {
            bool collected = true;
            foreach (var file in _files)
            {
                try
                {
                    var target = Path.Combine(dir, GetType().Name, Path.GetFileName(Path.GetDirectoryName(file)), Path.GetFileName(file));
                    EPNetUtils.Helper.FileHelper.CopyFile(file, target);
                }
                catch (Exception e)
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "Failed to collect {0}: {1}", file, e.Message);
                    collected = false;
                }
            }
            return collected;
        }
    }

    public class AntexDumpFiles : DataTypeBase
    {
        public AntexDumpFiles(string dumpFile, AntexDump antexDump)
        {
            SetFile(dumpFile);
        }
    }

    /// <summary>
    /// A forensics report: the files of its folder, and the attack files its remediation list
    /// names that the policy asks for (by extension or reputation), unless its trigger is
    /// excluded. A file signed by a trusted vendor is left out; a quarantined one is taken from
    /// the quarantine.
    /// </summary>
    public class EFRReport : DataTypeBase
    {
        public const string OverviewFile = "overview.json";
        public const string RemediationFile = "remediation.json";

        public EFRReport(string eventDb, ForensicsReport report)
        {
            try
            {
                var reportDir = Path.GetDirectoryName(eventDb);
                var overview = JsonsHelper.DeserializeForensicsOverview(Path.Combine(reportDir, OverviewFile));
                if (report.ExcludedTriggers.Contains(EnumsHelper.FromStringToTriggerTypeEnum(overview.trigger)))
                {
                    CallbackLogManager.Instance.InfoFormat(_source, "Report {0} not collected: trigger {1} is excluded", reportDir, overview.trigger);
                    return;
                }
                SetFile(eventDb);
                SetFiles(Directory.GetFiles(reportDir), report.ExcludedFile);

                var remediation = JsonsHelper.DeserializeForensicsRemediation(Path.Combine(reportDir, RemediationFile));
                foreach (var file in remediation.remediationFiles ?? new List<remediationFiles>())
                {
                    if (string.IsNullOrEmpty(file.file_path) || IsExcluded(file.file_path, report.ExcludedFile) || !IsRequested(file, report))
                        continue;
                    if (File.Exists(file.file_path))
                    {
                        if (!ReputationConnector.Instance.HasTrustedCertificate(file.file_path))
                            SetFile(file.file_path);
                    }
                    else
                    {
                        foreach (var quarantined in RemediationConnector.Instance.GetQuarantinedFiles(Path.GetFileName(reportDir))
                            .Where(quarantined => string.Equals(quarantined.OriginalPath, file.file_path, StringComparison.OrdinalIgnoreCase)))
                            SetFile(quarantined.ArchivePath);
                    }
                }
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during forensics report Init, Exeption: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Asked for by extension, or by reputation (the report's, else the reputation service's).
        /// </summary>
        private static bool IsRequested(remediationFiles file, ForensicsReport report)
        {
            if (report.IncludedFilesByExtentions.Any(extension => string.Equals(extension, Path.GetExtension(file.file_path), StringComparison.OrdinalIgnoreCase)))
                return true;
            var reputation = EnumsHelper.FromStringToReputationEnum(file.reputation ?? string.Empty);
            if (reputation == Reputation.None || reputation == Reputation.Uncalculated || reputation == Reputation.Unavailable)
                reputation = ReputationConnector.Instance.GetReputation(file.md5);
            return report.IncludedFilesByReputation.Contains(reputation);
        }
    }
}
