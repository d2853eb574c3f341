using System;
using System.Diagnostics;
using System.IO;
using EPNetUtils.Helper.Log;
using System.Text;

namespace EPNetUtils.Helper.FailureHandling
{
    public static class UnhandledExceptionHelper
    {
        /// <summary>
        /// The crash report text: process, time, whether the runtime terminates, and the exception.
        /// </summary>
        public static string GetCrashContent(Exception exception, bool isTerminating)
        {
            var builder = new StringBuilder();
            using (var process = Process.GetCurrentProcess())
                builder.AppendFormat("Process: {0} ({1})", process.ProcessName, process.Id).AppendLine();
            builder.AppendFormat("Time: {0:u}", DateTime.UtcNow).AppendLine();
            builder.AppendFormat("IsTerminating: {0}", isTerminating).AppendLine();
            builder.Append(exception);
            return builder.ToString();
        }
    
        /// <summary>
        /// Appends the crash content to the file.
        /// </summary>
        public static void WriteCrashLog(string file, string content, Exception exception)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllText(file, content + Environment.NewLine);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(typeof(UnhandledExceptionHelper), "Failed to write the crash log", ex);
            }
        }

        /// <summary>
        /// Writes the crash to the Application event log under the source (on Windows).
        /// </summary>
        public static void WriteCrashEventLog(string source, string content)
        {
            try
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                    EventLog.WriteEntry(source ?? "Application", content ?? "Unhandled exception", EventLogEntryType.Error);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(typeof(UnhandledExceptionHelper), "Failed to write the crash event", ex);
            }
        }

        [System.Runtime.InteropServices.DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr process, int processId, Microsoft.Win32.SafeHandles.SafeFileHandle file, int type, IntPtr exception, IntPtr user, IntPtr callback);

        /// <summary>
        /// Writes a mini dump of this process into the folder (on Windows).
        /// </summary>
        public static void WriteCrashDump(string folder)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            try
            {
                Directory.CreateDirectory(folder);
                using (var process = Process.GetCurrentProcess())
                using (var file = File.Create(Path.Combine(folder, process.ProcessName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".dmp")))
                    MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, 2, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(typeof(UnhandledExceptionHelper), "Failed to write the crash dump", ex);
            }
        }

        /// <summary>
        /// Logs the crash, writes it to the event log, and ends the process.
        /// </summary>
        public static void WriteCrashEventLogAndExit(string content, Exception exception)
        {
            CallbackLogManager.Instance.Fatal(typeof(UnhandledExceptionHelper), content ?? "Unhandled exception", exception);
            WriteCrashEventLog(null, content ?? Convert.ToString(exception));
            Environment.Exit(1);
        }

        /// <summary>
        /// Logs the crash and writes it to dataDir\Crash\appName_time.log; the process goes on.
        /// </summary>
        public static void HandleUnhandledException(UnhandledExceptionEventArgs e, string dataDir, string appName)
        {
            var content = GetCrashContent(e.ExceptionObject as Exception, e.IsTerminating);
            CallbackLogManager.Instance.Fatal(typeof(UnhandledExceptionHelper), content);
            try
            {
                var folder = Path.Combine(dataDir, "Crash");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, appName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"), content);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(typeof(UnhandledExceptionHelper), "Failed to write the crash log", ex);
            }
        }
    }
}
