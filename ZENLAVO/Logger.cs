/*
 * Provides a static facade over one log4net logger, adding the native thread id as a prefix to
 * every message. It adds an EVENT level through extension methods, because ILog has no method for
 * custom levels. The *Once variants log the first time a given format string is seen. It also
 * builds a fixed log-file path under the common application-data folder.
 */
using log4net;
using log4net.Core;
using log4net.Repository;
using System;
using System.Windows;
using System.Reflection;
using System.Runtime.InteropServices;
using ZENLAVO.Utils;

namespace ZENLAVO
{
    public static class Logger
    {
	    /// <summary>
	    /// A custom log4net level; it is passed straight to Logger.Log because ILog has no method
	    /// for it.
	    /// </summary>
	    private static readonly log4net.Core.Level eventLevel = new log4net.Core.Level(120000, "EVENT");
	    /// <summary>
	    /// Cache for DefunctZenlavoLogPath, built on first read.
	    /// </summary>
	    static string m_LogFullFile = null;

        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Returns the native Windows thread id, which differs from the managed thread id.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();

	    public static void Event(this ILog log, string message)
	    {
		    // Passing Logger's own type as the stack boundary lets log4net report the caller above
		    // Logger as the location.
		    log.Logger.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, eventLevel, message,
			    null);
	    }

	    public static void EventFormat(this ILog log, string message, params object[] args)
	    {
		    // Formats first; placeholders that don't match args make string.Format throw
		    // FormatException.
		    string formattedMessage = string.Format(message, args);
		    log.Logger.Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, eventLevel, formattedMessage,
			    null);
	    }

        public static void Info(string Message)      { log.Info(GeneratePrefix() + Message);  }
        /// <summary>
        /// The prefix is joined onto the format string. It contains no braces, so placeholder
        /// indexes are unaffected.
        /// </summary>
        public static void Info(string MessageFmt, params object[] Params) {  log.InfoFormat(GeneratePrefix() + MessageFmt, Params); }

        public static void Warning(string Message)   { log.Warn(GeneratePrefix() + Message);  }
        public static void Warning(string MessageFmt, params object[] Params)  { log.WarnFormat(GeneratePrefix() + MessageFmt, Params);  }

        public static void Error(string Message)     { log.Error(GeneratePrefix() + Message); }
        public static void Error(string MessageFmt, params object[] Params) {  log.ErrorFormat(GeneratePrefix() + MessageFmt, Params); }
        public static void Error(string Message, Exception Exception) {  log.Error(GeneratePrefix() + Message, Exception);  }

        public static void Debug(string Message)     {  log.Debug(GeneratePrefix() + Message); }
        public static void Debug(string MessageFmt, params object[] Params)  {  log.DebugFormat(GeneratePrefix() + MessageFmt, Params); }

        public static void Event(string Message) { Event(log, Message); }
        public static void Event(string MessageFmt, params object[] Params) { EventFormat(log, MessageFmt, Params); }

        // The *Once forms write a message the first time it is seen in the process only.
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, bool> m_Once = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
        /// <summary>
        /// The key is the raw format string, so later calls with the same format but different
        /// arguments are skipped. TryAdd returns false for a key already present.
        /// </summary>
        public static void InfoOnce(string MessageFmt, params object[] Params) { if (m_Once.TryAdd(MessageFmt, true)) Info(MessageFmt, Params); }
        public static void ErrorOnce(string MessageFmt, params object[] Params) { if (m_Once.TryAdd(MessageFmt, true)) Error(MessageFmt, Params); }
        public static void WarningOnce(string MessageFmt, params object[] Params) { if (m_Once.TryAdd(MessageFmt, true)) Warning(MessageFmt, Params); }

        public static void Fatal(string Message) { log.Fatal(GeneratePrefix() + Message); }
        public static void Fatal(string MessageFmt, params object[] Params)  { log.FatalFormat(GeneratePrefix() + MessageFmt, Params); }

        private static string GeneratePrefix()
        { return String.Format("[tid={0}] ", GetCurrentThreadId()); }

        public static string DefunctZenlavoLogPath
	    {
		    get
		    {
			    // The string depends only on the common app-data folder, so building it more than
			    // once gives the same result.
			    if (string.IsNullOrEmpty(m_LogFullFile))
			    {
				    string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				    m_LogFullFile = string.Format("{0}\\WeldeVel\\Zenlavo\\Logs\\ZAARUI.log", appDataDir);
			    }
			    return m_LogFullFile;
		    }
	    }
    }
}
