/*
 * Two collection tasks fill the shared filesToCollect list with paths and then call Collect, and a
 * factory picks between them from the archive's task type. The event task registers a
 * FileSystemWatcher and then loops: it blocks on Event, leaves once SignalToStop is set, and
 * otherwise collects. The watcher callback runs on another thread, adds the created file's path
 * and sets Event to wake the loop. The command-line task runs once: it clears the list, fills it
 * from the event type named in Archive.Task.Info and the DataToCollect options, and collects.
 */
using DataCollection.Const;
using DataCollection.Enitities.Interfaces;
using DataCollection.Entities.Interfaces;
using DataCollection.Entities.TaskResults;
using DataCollection.Helper;
using DataCollection.Parsers;
using EPNetUtils;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using DataCollection.Settings;
using DataCollection.Data;

namespace DataCollection.Entities.Tasks
{
    public class TaskOnEvent : TaskBase
    {
        public TaskOnEvent(Archive archive) : base(archive)
        {
        }

        public override void Run()
        {
            try
            {
                // Registration must happen before the first wait, since only the watcher's
                // callback sets Event here.
                Registar();
                
                while (true)
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "Waiting for: {0} event to rise", Archive.Task.Info);
                    // Blocks until OnEvent or another caller sets Event. The stop flag is checked
                    // only after each wake-up, so ending the loop needs Event set as well as
                    // SignalToStop.
                    Event.WaitOne();
                    
                    if (SignalToStop)
                    {
                        break;
                    }

                    Collect();
                }
            }
            catch (Exception eec)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during on event task, Exception:{0}", eec.ToString());
            }
        }

        public override void Stop()
        {
            CallbackLogManager.Instance.ErrorFormat(_source, "{0} signaled to stop", Archive.Task.Info);

            // _fw stays null when Registar met an unknown event type, so the watcher is stopped
            // only if one was created.
            if (_fw != null)
            {
                _fw.Stop();
            }

            base.Stop();
        }

        private void Registar()
        {
            // Info holds the event name. Matching ignores case, and any other name maps to Unkwon,
            // which takes the default branch.
            EventType et = EnumsHelper.FromStringToEventTypeEnum(Archive.Task.Info);

            switch (et)
            {
                case EventType.EFRreportGeneration:
                    {
                        // Watches for event.db files appearing in any subdirectory of the Events
                        // store, because RegistarToEvent sets IncludeSubdirectories.
                        RegistarToEvent("event.db", Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\DBStore\Events"), et);
                        break;
                    }
                case EventType.AntexDumpGeneration:
                    {
                        // The dump directory is created first because a FileSystemWatcher cannot
                        // be pointed at a path that does not exist.
                        Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"));
                        RegistarToEvent("*.dmp", Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"), et);
                        break;
                    }
                default:
                    {
                        CallbackLogManager.Instance.ErrorFormat(_source, "Cannot registar for unknow event Type: {0}", et.ToString());
                        return;
                    }
            }
        }

        /// <summary>
        /// Runs on the watcher's thread, not the Run loop's; filesToCollect is shared between the
        /// two under its lock.
        /// </summary>
        private void OnEvent(object sender, FileSystemEventArgs e)
        {
            CallbackLogManager.Instance.ErrorFormat(_source, "Notification on event Name: {0}, Info: {1}", e.Name, e.FullPath);

            // Raising is paused for the wait, so files created during that window produce no
            // Created notification.
            _fw.Instance.EnableRaisingEvents = false;

            //workaround wait for file to be gennerated 10 seconds.
            Thread.Sleep(TimeSpan.FromSeconds(10));

            _fw.Instance.EnableRaisingEvents = true;

            // The file waits in the list until the Run loop's next collection takes it.
            lock (filesToCollect)
                filesToCollect.Add(e.FullPath);

            // Wakes the Run loop, which then calls Collect on the accumulated list.
            Event.Set();
        }      

        private void RegistarToEvent(string filter, string path, EventType e)
        {
            _fw = new FileWatcher();
            _fw.Instance.Filter = filter;
            _fw.Instance.Path = path;
            // Only the Created handler is attached, so changes matched by LastWrite or LastAccess
            // raise nothing here.
            _fw.Instance.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.LastAccess;
            _fw.Instance.IncludeSubdirectories = true;
            _fw.Instance.Created += OnEvent;
            // Start comes last so no notification arrives before the filter, path and handler are
            // in place.
            _fw.Start();
        }

        static Type _source = typeof(TaskOnEvent);
        /// <summary>
        /// Holds the watcher between Registar and Stop. RegistarToEvent replaces it with a new
        /// watcher each time it runs.
        /// </summary>
        FileWatcher _fw { get; set; }
    }

    public class TaskCli : TaskBase
    {
        public TaskCli(Archive archive) : base(archive)
        {
        }

        public override void Run()
        {
            try
            {
                // Rejects an archive whose task is not Cli. TaskFactory builds this class only for
                // Cli.
                if (Archive.Task.Type != TaskType.Cli)
                {
                    CallbackLogManager.Instance.ErrorFormat(_source,"Wrong task taype :{0} excpected task type: Cli", Archive.Task.Type.ToString());
                    return;
                }

                EventType et = EnumsHelper.FromStringToEventTypeEnum(Archive.Task.Info);
                // The list is cleared so a repeated Run does not collect paths left from an
                // earlier one.
                filesToCollect.Clear();

                switch (et)
                {
                    case EventType.EFRreportGeneration:
                        {
                            SetForensicsReports();
                            break;
                        }
                    case EventType.AntexDumpGeneration:
                        {
                            SetAntexDumps();
                            break;
                        }
                    default:
                        {
                            CallbackLogManager.Instance.ErrorFormat(_source, "Cannot create set files from cli for unknow event Type: {0}", et.ToString());
                            // An unknown event type returns before Collect, so nothing is
                            // collected.
                            return;
                        }
                }

                Collect();

            }
            catch (Exception eec)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Exception occurred during cli task, Exception:{0}", eec.ToString());
            }
        }

        /// <summary>
        /// Chooses dumps in this order: an explicitly named file, then all .dmp files if AllDumps
        /// is set, otherwise the newest .dmp by last write time.
        /// </summary>
        private void SetAntexDumps()
        {
            // file name was given, need to check tracker file in SBA TC
            if (!string.IsNullOrEmpty(Archive.FileToCollect))
            {
                // The named file is joined to the dump directory and added without checking that
                // it exists.
                filesToCollect.Add(Path.Combine(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"), Archive.FileToCollect));
                return;
            }

            Directory.CreateDirectory(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"));

            // option AllReports
            if (Archive.DataToCollect.AntexDump.AllDumps)
            {
                // The search pattern covers only the top level of the dump directory.
                string[] files = Directory.GetFiles(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"), "*.dmp");
                if (files == null)
                {
                    CallbackLogManager.Instance.Info(_source, "Thier is no antex dumps files to collect");
                    return;
                }

                filesToCollect.AddRange(files);
            }
            else
            {
                // The pattern is a regular expression: one or more characters followed by .dmp.
                string file = IOHelper.GetLastFileInDirectory(Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"), @".+\.dmp");
                if (file == null)
                {
                    CallbackLogManager.Instance.ErrorFormat(_source, "Failed to find latest file in Path: {0}, Pattern: {1}", Environment.ExpandEnvironmentVariables(@"%SystemRoot%\Temp\Antex\Dumps"), @".+\.dmp");
                    return;
                }

                filesToCollect.Add(file);
            }
        }

        /// <summary>
        /// Each report sits in its own subdirectory of the Events store as event.db. Precedence
        /// matches the dump case: a named report, then all reports, then the newest.
        /// </summary>
        private void SetForensicsReports()
        {
            string dir = Environment.ExpandEnvironmentVariables(@"%ProgramData%\WeldeVel\DBStore\Events");

            // file name was given, need to check tracker file in SBA TC
            if (!string.IsNullOrEmpty(Archive.FileToCollect))
            {
                // FileToCollect names the report subdirectory, so "abc" gives Events\abc\event.db.
                filesToCollect.Add(Path.Combine(dir, Archive.FileToCollect, "event.db"));
                return;
            }

            // option AllReports
            if (Archive.DataToCollect.ForensicsReport.AllReports)
            {
                string[] dirs = Directory.GetDirectories(dir);
                if (dirs == null)
                {
                    CallbackLogManager.Instance.Error(_source, "Thier is no forensics reports to collect");
                    return ;
                }

                // Subdirectories without an event.db are skipped.
                foreach (string curDir in dirs)
                {
                    string filePath = Path.Combine(curDir, "event.db");

                    if (File.Exists(filePath))
                    {
                        filesToCollect.Add(filePath);
                    }
                }

                return;
            }

            // Takes the most recently written subdirectory that holds a matching file, as IOHelper
            // ranks them.
            string file = IOHelper.GetLastFileInDirectoryLatestDirecotry(dir, "event.db");
            if (file == null)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to find latest file in Path: {0}, Pattern: {1}", dir, "event.db");
                return ;
            }

            filesToCollect.Add(file);
        }

        static Type _source = typeof(TaskCli);
    }

    public class TaskFactory
    {
        /// <summary>
        /// Returns null for any task type other than OnEvent or Cli, so callers must check the
        /// result.
        /// </summary>
        public static TaskBase GetTask(Archive archive)
        {
            switch (archive.Task.Type)
            {
                case TaskType.OnEvent: return new TaskOnEvent(archive);
                case TaskType.Cli: return new TaskCli(archive);
                default: return null;
            }
        }
    }
}
