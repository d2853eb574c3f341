using System;
using System.Diagnostics;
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
    }
}
