using System;
using System.Collections.Concurrent;
using System.Reflection;
using log4net;

namespace ZACSCommon
{
    /// <summary>
    /// The shared libraries' log (log4net, as the applications' own). The *Once forms write a
    /// message the first time it is seen in the process only, for messages of periodic tasks.
    /// </summary>
    public static class Logger
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly ConcurrentDictionary<string, bool> logged = new ConcurrentDictionary<string, bool>();

        public static void Info(string MessageFmt, params object[] Params) { log.InfoFormat(MessageFmt, Params); }
        public static void Warning(string MessageFmt, params object[] Params) { log.WarnFormat(MessageFmt, Params); }
        public static void Error(string MessageFmt, params object[] Params) { log.ErrorFormat(MessageFmt, Params); }
        public static void Error(string Message, Exception Exception) { log.Error(Message, Exception); }
        public static void Debug(string MessageFmt, params object[] Params) { log.DebugFormat(MessageFmt, Params); }

        public static void InfoOnce(string MessageFmt, params object[] Params) { if (First(MessageFmt)) Info(MessageFmt, Params); }
        public static void ErrorOnce(string MessageFmt, params object[] Params) { if (First(MessageFmt)) Error(MessageFmt, Params); }

        private static bool First(string message) { return logged.TryAdd(message, true); }
    }
}
