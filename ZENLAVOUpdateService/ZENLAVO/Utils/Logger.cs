/*
 * Static logging facade over one log4net logger named after this class; every message gets the
 * native thread id as a prefix, so "Starting" logged on thread 4312 becomes "[tid=4312] Starting".
 * The Format overloads join the prefix to the format string before formatting, which works because
 * the prefix holds no braces.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ZENLAVO.Utils
{
    public class Logger
    {
        private static string m_LogFullFile;
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static Logger()
        {
        }

        /// <summary>
        /// Native thread id, which can differ from the managed thread id of the same thread.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        public static void Info(string Message)
        {
            log.Info(GeneratePrefix() + Message);
        }

        public static void Info(string MessageFmt, params object[] Params)
        {
            log.InfoFormat(GeneratePrefix() + MessageFmt, Params);
        }

        public static void Warning(string Message)
        {
            log.Warn(GeneratePrefix() + Message);
        }

        public static void Warning(string MessageFmt, params object[] Params)
        {
            log.WarnFormat(GeneratePrefix() + MessageFmt, Params);
        }

        public static void Error(string Message)
        {
            log.Error(GeneratePrefix() + Message); ;
        }

        public static void Error(string MessageFmt, params object[] Params)
        {
            log.ErrorFormat(GeneratePrefix() + MessageFmt, Params);
        }

        /// <summary>
        /// Hands the exception to log4net separately, so its type and stack trace are rendered
        /// after the message.
        /// </summary>
        public static void Error(string Message, Exception Exception)
        {
            log.Error(GeneratePrefix() + Message, Exception);
        }

        public static void Debug(string Message)
        {
            log.Debug(GeneratePrefix() + Message);
        }

        public static void Debug(string MessageFmt, params object[] Params)
        {
            log.DebugFormat(GeneratePrefix() + MessageFmt, Params);
        }

        public static void Fatal(string Message)
        {
            log.Fatal(GeneratePrefix() + Message);
        }

        public static void Fatal(string MessageFmt, params object[] Params)
        {
            log.FatalFormat(GeneratePrefix() + MessageFmt, Params);
        }

        private static string GeneratePrefix()
        {
            return String.Format("[tid={0}] ", GetCurrentThreadId());
        }

        /// <summary>
        /// Builds the path under CommonApplicationData on first read and caches it in
        /// m_LogFullFile, so later reads return the same string.
        /// </summary>
        public static string DefunctZenlavoLogPath
        {
            get
            {
                if (string.IsNullOrEmpty(m_LogFullFile))
                {
                    var userProfileDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    m_LogFullFile = string.Format(@"{0}\CheckPoint\Zenlavo\Logs\ZAARUI.log", userProfileDir);
                }

                return m_LogFullFile;
            }

        }
    }
}
