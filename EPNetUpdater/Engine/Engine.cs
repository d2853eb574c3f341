using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using EPNetUpdater.Config;
using EPNetUpdater.Entities;
using EPNetUpdater.Entities.Task;
using EPNetUpdater.Entities.Task.Files;
using EPNetUpdater.Helper;
using EPNetUpdater.Parser;
using EPNetUpdater.ServicesManager;
using EPNetUpdater.WAL;
using EPNetUtils.Attribute;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using ManagedFDT;
using Telemetry;
using RegistryHelper = EPNetUpdater.Helper.RegistryHelper;

namespace EPNetUpdater.Engine
{
    public enum ErrorCode
    {
        SUCCESS = 0,
        ERROR = 1
    }

    /// <summary>
    /// The run's result, kept in the registry value "Status".
    /// </summary>
    public enum EngineStatus
    {
        [StringAttribute("Succeeded")]
        Succeeded,
        [StringAttribute("Failed")]
        Failed,
        [StringAttribute("Running")]
        Running
    }

    /// <summary>
    /// Runs the updater: an update (-k) fetches the newest update definition for the product
    /// version, applies its file, folder and registry tasks with backups, and records it in the
    /// history; a reset (-r) rolls back every update in the history, newest first.
    /// </summary>
    public class Engine
    {
        /// <summary>
        /// The definition's name inside the .cab, and in each history folder.
        /// </summary>
        private const string UpdateDefinitionFile = "UpdateDefinition.xml";

        private static readonly Type _source = typeof(Engine);
        private static readonly Engine _instance = new Engine();
        private EngineSettings _settings;
        internal EngineStatus _status = EngineStatus.Failed;

        public static Engine Instance
        {
            get { return _instance; }
        }

        public void InitLogging()
        {
            var logManager = CallbackLogManager.Instance;
            logManager += Loghelper.Instance;
            CallbackLogManager.Instance.InfoFormat(_source, "EPNetUpdater {0} starts", Program.headingInfo);
        }

        /// <summary>
        /// Logs what would otherwise end the process unseen.
        /// </summary>
        public void ResolveRemoteDependencies()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// False, with the usage printed, for a bad option, a help request or an update without key.
        /// </summary>
        public bool Init(string[] args)
        {
            EngineSettings settings;
            if (!ParserHelper.ParseCmdArgs(args, out settings) || (!settings.Reset && string.IsNullOrEmpty(settings.CertificateKey)))
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Wrong arguments: {0}", string.Join(" ", args));
                Console.WriteLine(settings.GetUsage());
                return false;
            }
            _settings = settings;
            CallbackLogManager.Instance.InfoFormat(_source, "Settings: {0}", settings);
            return true;
        }

        public void Start()
        {
            _status = EngineStatus.Running;
            RegistryHelper.SetStatus(_status);
            try
            {
                if (_settings.Reset)
                    Reset();
                else
                    Update();
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "The updater failed: {0}", ex.ToString());
                _status = EngineStatus.Failed;
            }
            RegistryHelper.SetStatus(_status);
            Helper.DirectoryHelper.CleanFolders();
        }

        /// <summary>
        /// Sends the run's telemetry when asked to, then ends the process with the code.
        /// </summary>
        public void Stop(ErrorCode errorCode)
        {
            CallbackLogManager.Instance.InfoFormat(_source, "EPNetUpdater stops: {0}, status {1}", errorCode, _status);
            if (_settings != null && _settings.SendTelemetry)
                SendTelemetry();
            Environment.Exit((int)errorCode);
        }

        private void Update()
        {
            Helper.DirectoryHelper.CreateFolders();
            RegistryHelper.NotifyTEAboutUpdaterExecution();
            WalManager.Instance.Init(Constants.Product.SBA.ToString(), _settings.CertificateKey, _settings.ProductVersion);
            if (WalManager.Instance.IsUpToDate(RegistryHelper.GetUpdateDefinitionVersion(), _settings.ProductVersion))
            {
                CallbackLogManager.Instance.Info(_source, "Up to date");
                _status = EngineStatus.Succeeded;
                return;
            }

            WalManager.Instance.DownloadUpdateDefinition();
            var definitionFolder = Path.Combine(ConfigurationManager.Instance.WorkingDirectory, "UpdateDefinition");
            Extract(Path.Combine(ConfigurationManager.Instance.DownloadDirectory, WalManager.Instance.UpdaterDefinitionMetadata[DCFileProperties.ContentVersion]), definitionFolder);
            var update = EPNetUtils.Helper.XMLHelper.XMLDeserializeObject<UpdateXml>(File.ReadAllText(Path.Combine(definitionFolder, UpdateDefinitionFile)));
            CallbackLogManager.Instance.InfoFormat(_source, "Update definition version {0}", update.Version);

            WalManager.Instance.DownloadUpdateContent(update);
            for (int i = 0; i < update.Archives.Count; i++)
            {
                var archiveFolder = Path.Combine(ConfigurationManager.Instance.WorkingDirectory, i.ToString());
                Extract(Path.Combine(ConfigurationManager.Instance.DownloadDirectory, WalManager.Instance.UpdaterContentMetadata[i][DCFileProperties.ContentVersion]), archiveFolder);
                foreach (var task in update.Archives[i].Tasks.Where(task => task.SrcPath != null && !Path.IsPathRooted(task.SrcPath)))
                    task.SrcPath = Path.Combine(archiveFolder, task.SrcPath);
            }

            var applied = Apply(update);
            if (!ScManager.Instance.SendMsg() || !ScManager.Instance.WaitForMsg() || !ScManager.Instance.Monitor())
                throw new Exception("The services did not take the update");

            SaveHistory(applied);
            RegistryHelper.SetDefinitionVersion(update.Version);
            RegistryHelper.SetProductVersion(_settings.ProductVersion);
            Helper.ProxyHelper.SaveProxy();
            _status = EngineStatus.Succeeded;
        }

        /// <summary>
        /// Runs the tasks of the updater's own archive, then the others, then the registry tasks,
        /// with the services they name stopped. A file or folder that will change is backed up
        /// first; one that already has the task's SHA1 is left alone unless the task is forced.
        /// When a task fails, every task run so far is rolled back. Returns what was run.
        /// </summary>
        private UpdateXml Apply(UpdateXml update)
        {
            var applied = new UpdateXml { Version = update.Version };
            var archive = new ArchiveXml { Name = update.Version };
            applied.Archives.Add(archive);
            var tasks = new List<ITask>();

            ScManager.Instance.Init(update);
            ScManager.Instance.StopRelevantServices();
            try
            {
                Helper.ProcessHelper.KillProcIfRunning(Helper.ProcessHelper.GetRunningProcesses(update).ToList());
                var archives = new[] { update.GetUpdaterArchive() }.Where(updater => updater != null).Concat(update.GetRegularArchives());
                foreach (var fileTask in archives.SelectMany(updateArchive => updateArchive.Tasks))
                {
                    if (!fileTask.Force && fileTask.TaskAction != TaskActionXml.Delete && !string.IsNullOrEmpty(fileTask.SHA1) && fileTask.IsExistBySHA1())
                    {
                        CallbackLogManager.Instance.InfoFormat(_source, "{0} is up to date", fileTask.DestPath);
                        continue;
                    }
                    if (string.IsNullOrEmpty(fileTask.BackupPath) && fileTask.Exists())
                    {
                        fileTask.BackupPath = Path.Combine(ConfigurationManager.Instance.BackupDirectory, archive.Tasks.Count.ToString(), Path.GetFileName(fileTask.DestPath.TrimEnd('\\', '/')));
                        fileTask.CreateBackup();
                        if (!string.Equals(fileTask.ComputeSHA1(), fileTask.ComputeBackupSHA1(), StringComparison.OrdinalIgnoreCase))
                            throw new Exception("Failed to back up " + fileTask.DestPath);
                    }
                    archive.Tasks.Add(fileTask);
                    Run(TaskFactory.CreateTask(fileTask), fileTask, tasks);
                }
                foreach (var registryTask in update.Registries)
                {
                    if (registryTask.BackupData == null)
                    {
                        var current = EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), registryTask.Key, registryTask.Value);
                        registryTask.BackupData = current == null ? null : current.ToString();
                    }
                    applied.Registries.Add(registryTask);
                    Run(TaskFactory.CreateTask(registryTask), registryTask, tasks);
                }
            }
            catch (Exception)
            {
                RollBack(tasks);
                throw;
            }
            finally
            {
                ScManager.Instance.StartRelevantServices();
            }
            return applied;
        }

        private static void Run(ITask task, object taskXml, List<ITask> tasks)
        {
            if (task == null)
                throw new Exception("Unsupported task " + taskXml);
            tasks.Add(task);
            task.Run();
            if (!task.IsUpgradeSucceeded)
                throw new Exception("Failed to run task " + taskXml);
        }

        /// <summary>
        /// Rolls the tasks back, last first; true when each one succeeded.
        /// </summary>
        private static bool RollBack(List<ITask> tasks)
        {
            CallbackLogManager.Instance.Warn(_source, "Rolling back");
            bool succeeded = true;
            foreach (var task in Enumerable.Reverse(tasks))
            {
                task.RollBack();
                succeeded &= task.IsRollbackSucceeded;
            }
            return succeeded;
        }

        /// <summary>
        /// Keeps what an update ran, with its backups, in History\&lt;time&gt;_&lt;version&gt;.
        /// </summary>
        private static void SaveHistory(UpdateXml applied)
        {
            var history = Path.Combine(ConfigurationManager.Instance.HistoryDirectory, DateTime.UtcNow.Ticks + "_" + applied.Version);
            var backup = Path.Combine(history, "Backup");
            EPNetUtils.Helper.DirectoryHelper.CopyAll(ConfigurationManager.Instance.BackupDirectory, backup, true);
            foreach (var task in applied.Archives.SelectMany(archive => archive.Tasks).Where(task => !string.IsNullOrEmpty(task.BackupPath)
                && task.BackupPath.StartsWith(ConfigurationManager.Instance.BackupDirectory, StringComparison.OrdinalIgnoreCase)))
            {
                task.BackupPath = backup + task.BackupPath.Substring(ConfigurationManager.Instance.BackupDirectory.Length);
            }
            File.WriteAllText(Path.Combine(history, UpdateDefinitionFile), applied.ToString());
        }

        /// <summary>
        /// Rolls back the updates in the history, newest first, and forgets each one rolled back.
        /// Once all are, the definition version goes back to "0".
        /// </summary>
        private void Reset()
        {
            bool succeeded = true;
            var histories = Directory.Exists(ConfigurationManager.Instance.HistoryDirectory)
                ? Directory.GetDirectories(ConfigurationManager.Instance.HistoryDirectory).OrderByDescending(folder => Path.GetFileName(folder), StringComparer.Ordinal)
                : Enumerable.Empty<string>();
            foreach (var history in histories)
            {
                var applied = EPNetUtils.Helper.XMLHelper.XMLDeserializeObject<UpdateXml>(File.ReadAllText(Path.Combine(history, UpdateDefinitionFile)));
                CallbackLogManager.Instance.InfoFormat(_source, "Rolling back update {0}", applied.Version);
                var tasks = applied.Archives.SelectMany(archive => archive.Tasks).Select(TaskFactory.CreateTask)
                    .Concat(applied.Registries.Select(TaskFactory.CreateTask)).ToList();
                ScManager.Instance.Clear();
                ScManager.Instance.Init(applied);
                ScManager.Instance.StopRelevantServices();
                try
                {
                    if (!RollBack(tasks))
                    {
                        succeeded = false;
                        break;
                    }
                }
                finally
                {
                    ScManager.Instance.StartRelevantServices();
                }
                EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(history, true);
            }
            if (succeeded)
                RegistryHelper.SetDefinitionVersion("0");
            _status = succeeded ? EngineStatus.Succeeded : EngineStatus.Failed;
        }

        /// <summary>
        /// Unpacks a .zip itself, a .cab with the system's expand (cabextract off Windows), a .tar.gz with tar.
        /// </summary>
        private static void Extract(string archive, string folder)
        {
            EPNetUtils.Helper.DirectoryHelper.ForceDeleteDirectory(folder, true);
            Directory.CreateDirectory(folder);
            if (archive.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                ZipFile.ExtractToDirectory(archive, folder);
                return;
            }
            var windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            if (!windows)
            {
                archive = Path.GetFullPath(archive).Replace('\\', '/');
                folder = Path.GetFullPath(folder).Replace('\\', '/');
            }
            var start = archive.EndsWith(".tar.gz", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("tar", string.Format("-xzf \"{0}\" -C \"{1}\"", archive, folder))
                : windows
                    ? new ProcessStartInfo(Path.Combine(Environment.SystemDirectory, "expand.exe"), string.Format("\"{0}\" -F:* \"{1}\"", archive, folder))
                    : new ProcessStartInfo("cabextract", string.Format("-q -d \"{0}\" \"{1}\"", folder, archive));
            start.UseShellExecute = false;
            start.CreateNoWindow = true;
            using (var process = Process.Start(start))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception(string.Format("Failed to extract {0}: exit code {1}", archive, process.ExitCode));
            }
        }

        /// <summary>
        /// Posts the run's status, definition and product version, and waits for the send.
        /// </summary>
        private void SendTelemetry()
        {
            using (var sent = new ManualResetEvent(false))
            {
                EventHandler<EPTelemetry.RequestSentEventArgs> handler = (sender, args) => sent.Set();
                EPTelemetry.Instance.RequestSent += handler;
                EPTelemetry.Instance.PostTelemetry(Constants.TelemetryInformation.UpdaterExecution, _status.GetEnumStringAttribute(),
                    RegistryHelper.GetUpdateDefinitionVersion() ?? "", _settings.ProductVersion ?? "", ck: _settings.CertificateKey ?? "");
                sent.WaitOne(TimeSpan.FromSeconds(30));
                EPTelemetry.Instance.RequestSent -= handler;
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CallbackLogManager.Instance.ErrorFormat(_source, "An exception occurred in EPNetUpdater.Engine.CurrentDomain_UnhandledException - Exception={0}", e.ExceptionObject);
        }
    }
}
