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
