using System;
using System.Collections.Generic;
using EPNetUtils.Core;

namespace EPNetUtils.Helper.Log
{
    /// <summary>
    /// The process-wide logger: each line goes to every sink added with +=; with no sink it goes
    /// to log4net's logger of the source type.
    /// </summary>
    public sealed class CallbackLogManager : LoggerBase
    {
        private static readonly CallbackLogManager _instance = new CallbackLogManager();
        private readonly List<ILog> _sinks = new List<ILog>();

        private CallbackLogManager() { }

        public static CallbackLogManager Instance { get { return _instance; } }

        public static CallbackLogManager operator +(CallbackLogManager manager, ILog sink)
        {
            lock (manager._sinks)
            {
                if (sink != null && sink != manager && !manager._sinks.Contains(sink))
                    manager._sinks.Add(sink);
            }
            return manager;
        }

        public override void WriteLog(Type source, LogLevel level, string message, Exception exception)
        {
            ILog[] sinks;
            lock (_sinks) { sinks = _sinks.ToArray(); }
            if (sinks.Length == 0)
            {
                Loghelper.Write(source, level, message, exception);
                return;
            }
            foreach (var sink in sinks)
                sink.WriteLog(source, level, message, exception);
        }
    }
}
