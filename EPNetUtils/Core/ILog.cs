using System;

namespace EPNetUtils.Core
{
    /// <summary>
    /// The product's logging contract: every message names the type it comes from.
    /// </summary>
    public interface ILog
    {
        void Debug(Type source, object message);
        void Debug(Type source, object message, Exception exception);
        void Info(Type source, object message);
        void Info(Type source, object message, Exception exception);
        void Warn(Type source, object message);
        void Warn(Type source, object message, Exception exception);
        void Error(Type source, object message);
        void Error(Type source, object message, Exception exception);
        void Fatal(Type source, object message);
        void Fatal(Type source, object message, Exception exception);

        void DebugFormat(Type source, string format, params object[] args);
        void InfoFormat(Type source, string format, params object[] args);
        void WarnFormat(Type source, string format, params object[] args);
        void ErrorFormat(Type source, string format, params object[] args);

        void WriteLog(Type source, LogLevel level, string message, Exception exception);
        void WriteLog(Type source, LogLevel level, string format, params object[] args);
    }
}
