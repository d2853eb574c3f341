using System;

namespace EPNetUtils.Core
{
    /// <summary>
    /// Turns every ILog call into one WriteLog(source, level, message, exception) call.
    /// </summary>
    public abstract class LoggerBase : ILog
    {
        public abstract void WriteLog(Type source, LogLevel level, string message, Exception exception);

        public void WriteLog(Type source, LogLevel level, string format, params object[] args)
        {
            WriteLog(source, level, args == null || args.Length == 0 ? format : string.Format(format, args), (Exception)null);
        }

        public void Debug(Type source, object message) { Debug(source, message, null); }
        public void Debug(Type source, object message, Exception exception) { WriteLog(source, LogLevel.Debug, Convert.ToString(message), exception); }
        public void Info(Type source, object message) { Info(source, message, null); }
        public void Info(Type source, object message, Exception exception) { WriteLog(source, LogLevel.Info, Convert.ToString(message), exception); }
        public void Warn(Type source, object message) { Warn(source, message, null); }
        public void Warn(Type source, object message, Exception exception) { WriteLog(source, LogLevel.Warn, Convert.ToString(message), exception); }
        public void Error(Type source, object message) { Error(source, message, null); }
        public void Error(Type source, object message, Exception exception) { WriteLog(source, LogLevel.Error, Convert.ToString(message), exception); }
        public void Fatal(Type source, object message) { Fatal(source, message, null); }
        public void Fatal(Type source, object message, Exception exception) { WriteLog(source, LogLevel.Fatal, Convert.ToString(message), exception); }

        public void DebugFormat(Type source, string format, params object[] args) { WriteLog(source, LogLevel.Debug, format, args); }
        public void InfoFormat(Type source, string format, params object[] args) { WriteLog(source, LogLevel.Info, format, args); }
        public void WarnFormat(Type source, string format, params object[] args) { WriteLog(source, LogLevel.Warn, format, args); }
        public void ErrorFormat(Type source, string format, params object[] args) { WriteLog(source, LogLevel.Error, format, args); }
    }
}
