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
        /// Kills the process and waits up to timeoutMs for it to end.
        /// </summary>
        public static void Terminate(Process process, int exitCode, int timeoutMs)
        {
            process.Kill();
            process.WaitForExit(timeoutMs);
        }
    }
}
