using System;
using System.Collections.Generic;
using System.Linq;
using DataCollection.Const;
using DataCollection.Entities.Interfaces;
using DataCollection.Entities.Tasks;
using DataCollection.Helper;
using DataCollection.Parsers;
using DataCollection.Settings;
using EPNetUtils.Helper.Log;

namespace DataCollection.Engine
{
    /// <summary>
    /// Runs the policy's upload tasks (on-event ones from Start until Stop; CLI ones per command).
    /// Policy swaps and task changes happen under _guard.
    /// </summary>
    public class Engine
    {
        private static readonly Type _source = typeof(Engine);
        private static readonly Engine _instance = new Engine();
        public readonly object _guard = new object();
        private readonly List<TaskBase> _tasks = new List<TaskBase>();
        private bool _started;

        public static Engine Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Loads the policy files beside the dll (unless a policy was pushed) and starts the tasks.
        /// </summary>
        public void Start()
        {
            lock (_guard)
            {
                if (_started)
                    return;
                Policy.Instance.Init();
                StartTasks();
                _started = true;
            }
        }

        /// <summary>
        /// Stops every task, waiting for a collection under way.
        /// </summary>
        public void Stop()
        {
            lock (_guard)
            {
                StopTasks();
                _started = false;
            }
        }

        /// <summary>
        /// Restarts the tasks from the policy in force.
        /// </summary>
        public void Reload()
        {
            lock (_guard)
            {
                if (!_started)
                    return;
                StopTasks();
                StartTasks();
            }
        }

        /// <summary>
        /// "dest:kind:file": uploads to dest (za or sba) the named file of a kind (dump or report:
        /// a dump's file name, a report's folder name), all of them ("all"), or the newest (no
        /// file). The policy's CLI archive of that kind gives what else to collect.
        /// </summary>
        public void CliCommand(string command)
        {
            var parts = command.Split(new[] { ':' }, 3);
            var dest = EnumsHelper.FromStringToDestServerTypeEnum(parts[0]);
            var info = parts.Length < 2 ? null : parts[1].ToLower() == "dump" ? EventType.AntexDumpGeneration.ToString() : parts[1].ToLower() == "report" ? EventType.EFRreportGeneration.ToString() : null;
            if (dest == DestServer.None || info == null)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Wrong cli command: {0}", command);
                return;
            }
            var file = parts.Length > 2 ? parts[2] : string.Empty;

            lock (_guard)
            {
                var template = Policy.Instance.Info.UploadConfig.Archives.FirstOrDefault(archive => archive.Task.Type == TaskType.Cli && string.Equals(archive.Task.Info, info, StringComparison.OrdinalIgnoreCase));
                var data = template == null ? new DataToCollect() : template.DataToCollect;
                var report = data.ForensicsReport ?? new ForensicsReport();
                var archiveToRun = new Archive
                {
                    Task = new Task { Type = TaskType.Cli, Info = info, DestServers = { dest } },
                    FileToCollect = file == "all" ? string.Empty : file,
                    DataToCollect = new DataToCollect
                    {
                        AntexDump = new AntexDump { AllDumps = file == "all" },
                        ForensicsReport = new ForensicsReport
                        {
                            AllReports = file == "all",
                            ExcludedFile = report.ExcludedFile,
                            ExcludedTriggers = report.ExcludedTriggers,
                            IncludedFilesByExtentions = report.IncludedFilesByExtentions,
                            IncludedFilesByReputation = report.IncludedFilesByReputation
                        },
                        Generic = data.Generic
                    }
                };
                var task = TaskFactory.GetTask(archiveToRun);
                task.Start();
                _tasks.Add(task);
            }
        }

        private void StartTasks()
        {
            if (!Policy.Instance.Info.Enabled)
            {
                CallbackLogManager.Instance.Info(_source, "Data collection is disabled by policy");
                return;
            }
            foreach (var archive in Policy.Instance.Info.UploadConfig.Archives.Where(archive => archive.Task.Type != TaskType.Cli))
            {
                var task = TaskFactory.GetTask(archive);
                if (task == null)
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "Task type {0} is not supported", archive.Task.Type);
                    continue;
                }
                task.Start();
                _tasks.Add(task);
            }
        }

        private void StopTasks()
        {
            _tasks.ForEach(task => task.Stop());
            _tasks.Clear();
        }
    }
}
