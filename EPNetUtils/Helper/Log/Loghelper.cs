using System;
using System.IO;
using EPNetUtils.Core;
using log4net.Config;

namespace EPNetUtils.Helper.Log
{
    /// <summary>
    /// The log4net sink, configured from a log4net XML file.
    /// </summary>
    public sealed class Loghelper : LoggerBase
    {
        private static readonly object _lock = new object();
        private static Loghelper _instance;
        private static bool _configured;

        private Loghelper() { }

        public static void CreateInstance(string log4netConfigXmlPath)
        {
            lock (_lock)
            {
                if (File.Exists(log4netConfigXmlPath))
                    XmlConfigurator.ConfigureAndWatch(new FileInfo(log4netConfigXmlPath));
                else
                    BasicConfigurator.Configure();
                _configured = true;
                _instance = _instance ?? new Loghelper();
            }
        }

        public static bool HasInstance()
        {
            return _instance != null;
        }

        public static Loghelper Instance
        {
            get
            {
                lock (_lock)
                {
                    EnsureConfigured();
                    return _instance ?? (_instance = new Loghelper());
                }
            }
        }

        public static log4net.ILog GetLogger(Type type)
        {
            lock (_lock) { EnsureConfigured(); }
            return log4net.LogManager.GetLogger(type);
        }

        public override void WriteLog(Type source, LogLevel level, string message, Exception exception)
        {
            Write(source, level, message, exception);
        }

        internal static void Write(Type source, LogLevel level, string message, Exception exception)
        {
            var log = GetLogger(source ?? typeof(Loghelper));
            switch (level)
            {
                case LogLevel.Trace:
                case LogLevel.Debug: log.Debug(message, exception); break;
                case LogLevel.Info: log.Info(message, exception); break;
                case LogLevel.Warn: log.Warn(message, exception); break;
                case LogLevel.Error: log.Error(message, exception); break;
                default: log.Fatal(message, exception); break;
            }
        }

        private static void EnsureConfigured()
        {
            if (_configured)
                return;
            if (!log4net.LogManager.GetRepository(typeof(Loghelper).Assembly).Configured)
                XmlConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Loghelper).Assembly));
            if (!log4net.LogManager.GetRepository(typeof(Loghelper).Assembly).Configured)
                BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Loghelper).Assembly));
            _configured = true;
        }
    }
}
