/*
 * Stops processes by name and lists the process dependencies of an update definition that are
 * currently running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EPNetUpdater.Entities;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Helper
{

    public static class ProcessHelper
    {
        private static Type _source = typeof(ProcessHelper);

        public static void KillProcIfRunning(string procName)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Make sure that service process {0} down, Kill if necessary", procName);
            // The extension is stripped before the lookup, so "svc.exe" and "svc" find the same
            // processes. Every match is terminated, not only the first.
            Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(procName));
            if (processes.Length == 0)
                return; //e.g not all processes must be monitored, add procName only if necessary

            foreach (Process proc in processes)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Killing {0}, Id {1}", proc.ProcessName, proc.Id);
                EPNetUtils.Helper.ProcessHelper.Terminate(proc, 0, 10000);
            }
        }

        public static void KillProcIfRunning(IEnumerable<string> processNames)
        {
            foreach (string procName in processNames)
            {
                KillProcIfRunning(procName);
            }
        }

        /// <summary>
        /// This is a lazy iterator. No process is checked until the result is enumerated, and each
        /// new enumeration queries the running processes again.
        /// </summary>
        public static IEnumerable<string> GetRunningProcesses(UpdateXml update)
        {
            // Flattens the ProcessDependencies of every task in every archive. A name listed under
            // several tasks is checked, and yielded, once per listing.
            foreach (var proc in update.Archives.SelectMany(arch => arch.Tasks.SelectMany(file => file.ProcessDependencies)))
            {
                // Running processes are looked up by the dependency's Name through
                // GetProcessByPath. KillProcIfRunning, by contrast, matches on the bare file name.
                if (EPNetUtils.Helper.ProcessHelper.GetProcessByPath(proc.Name).Count() != 0)
                {
                    yield return proc.Name;
                }
            }
        }

    }
}
