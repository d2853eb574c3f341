using System;
using System.Diagnostics;
using System.IO;

namespace EPNetUtils.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// The file version of the process's main module, empty when it can't be read.
        /// </summary>
        public static string GetVersion(Process process)
        {
            try
            {
                var version = process.MainModule.FileVersionInfo.FileVersion;
                return version ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    
        /// <summary>
        /// The process's executable; on Linux from /proc when the main module is the runtime's.
        /// </summary>
        public static bool TryGetFullPath(Process process, ref string path)
        {
            try
            {
                path = process.MainModule.FileName;
                if (Environment.OSVersion.Platform == PlatformID.Unix && File.Exists("/proc/" + process.Id + "/cmdline"))
                {
                    var arguments = File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0');
                    if (arguments.Length > 1 && Path.GetFileNameWithoutExtension(arguments[0]).StartsWith("mono"))
                        path = Path.GetFullPath(arguments[1]);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The process with the id; null when there is none.
        /// </summary>
        public static Process GetProcessById(int pid)
        {
            try { return Process.GetProcessById(pid); }
            catch (ArgumentException) { return null; }
        }

        /// <summary>
        /// The running processes whose executable is the file.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Process> GetProcessByPath(string path)
        {
            foreach (var process in Process.GetProcesses())
            {
                string processPath = null;
                if (TryGetFullPath(process, ref processPath) && PathHelper.IsSame(processPath, path))
                    yield return process;
            }
        }

        /// <summary>
        /// The running processes with these names ("svc.exe" or "svc").
        /// </summary>
        public static System.Collections.Generic.List<Process> TakeProcsSnapshot(System.Collections.Generic.List<string> names)
        {
            var processes = new System.Collections.Generic.List<Process>();
            foreach (var name in names)
                processes.AddRange(Process.GetProcessesByName(Path.GetFileNameWithoutExtension(name)));
            return processes;
        }

        /// <summary>
        /// True when every named process runs now and none of them ends within the period.
        /// </summary>
        public static bool CheckProcsPulse(System.Collections.Generic.List<string> names, TimeSpan period)
        {
            var watch = Stopwatch.StartNew();
            var snapshot = TakeProcsSnapshot(names);
            foreach (var name in names)
            {
                if (!snapshot.Exists(process => string.Equals(process.ProcessName, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase)))
                    return false;
            }
            do
            {
                if (snapshot.Exists(process => { process.Refresh(); return process.HasExited; }))
                    return false;
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(5));
            } while (watch.Elapsed < period);
            return true;
        }

        /// <summary>
        /// Kills the process and waits up to timeoutMs for it to end.
        /// </summary>
        public static void Terminate(Process process, int exitCode, int timeoutMs)
        {
            process.Kill();
            process.WaitForExit(timeoutMs);
        }
    }
}
