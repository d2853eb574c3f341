/*
 * Provides a sender, shared across the process, that queues telemetry records and sends them on
 * one background thread. Callers use the Post methods or the logger extensions, which fill a
 * TelemetryData, enqueue it and raise PendingRequestCount. The thread dequeues each item, builds
 * and posts a request through EPTelemetryAPI, and on a network failure or server rejection hands
 * the serialized request to PersistentTelemetry for hourly retries. After every send the count
 * drops and RequestSent reports the result. Dispose closes the queue, which ends the thread, and
 * removes the retry schedule.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using Telemetry.Core;
using Telemetry.OfflineTelemetry;

namespace Telemetry
{
    public class EPTelemetry : IDisposable
    {
        #region public

        /// <summary>
        /// Incremented when a record is queued and decremented after its send on the background
        /// thread. The setter is public, so callers can also change it.
        /// </summary>
        public int PendingRequestCount { get; set; }

        public class RequestSentEventArgs : EventArgs
        {
            public RequestSentEventArgs(TelemetryResult result, int pendingRequestCount)
            {
                Result = result;
                PendingRequestCount = pendingRequestCount;
            }

            public TelemetryResult Result { get; private set; }
            public int PendingRequestCount { get; private set; }
        }

        /// <summary>
        /// Raised on the background telemetry thread, not on the thread that posted, so handlers
        /// that touch thread-bound objects must switch threads themselves.
        /// </summary>
        public event EventHandler<RequestSentEventArgs> RequestSent;

        protected virtual void OnRequestSent(RequestSentEventArgs e)
        {
            if (RequestSent != null)
            {
                RequestSent(this, e);
            }
        }

        /// <summary>
        /// Returns as soon as the record is queued. The outcome is reported only through
        /// RequestSent.
        /// </summary>
        public void PostTelemetryAsync(TelemetryData data)
        {
            InternalPostTelemetryAsync(data);
        }

        /// <summary>
        /// Every parameter besides type is optional. Unspecified strings are passed as empty
        /// strings and unspecified ints as zero.
        /// </summary>
        public void PostTelemetry(
            Enum type,
            string metaData1 = "",
            string metaData2 = "",
            string strField6 = "",
            string strField7 = "",
            string strField8 = "",
            string strField9 = "",
            string strField10 = "",
            int intField2 = 0,
            int intField3 = 0,
            int intField4 = 0,
            int intField5 = 0,
            int intField6 = 0,
            int intField7 = 0,
            int intField8 = 0,
            int intField9 = 0,
            int intField10 = 0,
            string ck = "")
        {
            var data = new TelemetryData(type)
            {
                metaData1 = metaData1,
                metaData2 = metaData2,
                intField2 = intField2,
                intField3 = intField3,
                intField4 = intField4,
                intField5 = intField5,
                intField6 = intField6,
                intField7 = intField7,
                intField8 = intField8,
                intField9 = intField9,
                intField10 = intField10,
                strField6 = strField6,
                strField7 = strField7,
                strField8 = strField8,
                strField9 = strField9,
                strField10 = strField10,
                ck = ck
            };

            InternalPostTelemetryAsync(data);
        }

        /// <summary>
        /// Spreads an exception over one record: stack trace, machine name, type name, message,
        /// inner exception text, the items from ExceptionHelper.GetData joined with ", ", and the
        /// caller's comment.
        /// </summary>
        public void PostException(Exception exception, Enum telemetryType, string comment)
        {
            var data = new TelemetryData(telemetryType)
            {
                metaData1 = exception.StackTrace,
                metaData2 = Environment.MachineName,
                strField6 = exception.GetType().Name,
                strField7 = exception.Message,
                strField8 = exception.InnerException == null ? "" : exception.InnerException.ToString(),
                strField9 = exception.Data == null ? "" : "exception.Data => " +
                    string.Join(", ", ExceptionHelper.GetData(exception)),
                strField10 = comment
            };

            InternalPostTelemetryAsync(data);
        }

        /// <summary>
        /// ExceptionObject is cast to Exception, so an object of another type throws
        /// InvalidCastException here, on the caller's thread. The terminating flag is stored as the
        /// text True or False, and the HResult goes into intField10.
        /// </summary>
        public void PostUnhandledException(UnhandledExceptionEventArgs e, Enum telemetryType, string comment)
        {
            var ex = (Exception)e.ExceptionObject;
            var content = EPNetUtils.Helper.FailureHandling.UnhandledExceptionHelper.GetCrashContent(ex, e.IsTerminating);

            var data = new TelemetryData(telemetryType)
            {
                metaData1 = ex.StackTrace,
                metaData2 = content,
                strField6 = ex.Message,
                strField7 = e.IsTerminating.ToString(),
                strField8 = ex.InnerException == null ? "" : ex.InnerException.ToString(),
                strField10 = comment,
                intField10 = ex.HResult
            };

            InternalPostTelemetryAsync(data);
        }
        #endregion public

        #region internal
        /// <summary>
        /// Only queues the record. The sending happens on the background thread started by the
        /// constructor.
        /// </summary>
        internal void InternalPostTelemetryAsync(TelemetryData data)
        {
            _telemetryQueue.Enqueue(data);
            PendingRequestCount++;
        }

        /// <summary>
        /// Builds, sends and reports one record, and returns true only on Success. NetIoFailure and
        /// ServerReject results are stored for retry, while SerializationFailure and OtherFailure
        /// are dropped once the event has been raised.
        /// </summary>
        internal bool InternalPostTelemetry(TelemetryData data)
        {
            var req = EPTelemetryHelper.BuildTelemetryRequest(data);

            TelemetryResult result = EPTelemetryAPI.PostTelemetry(req);

            if ((result == TelemetryResult.NetIoFailure) || (result == TelemetryResult.ServerReject))
            {
                // Serializes req a second time. Its fields were already cut by the first ToString,
                // so the stored XML matches what was sent.
                _telemetryTask.StoreTelemetryRequest(req.ToString());
            }

            PendingRequestCount--;
            var args = new RequestSentEventArgs(result, PendingRequestCount);
            OnRequestSent(args);

            return (result == TelemetryResult.Success);
        }
        #endregion internal

        #region private

        /// <summary>
        /// Runs until TryDequeue returns false, which is taken here as the queue having been closed
        /// in Dispose; an exception escaping a send is logged and the loop moves on to the next
        /// item.
        /// </summary>
        private void TelemetryThread()
        {
            try
            {
                TelemetryData data;

                while (_telemetryQueue.TryDequeue(out data))
                {
                    try
                    {
                        // If this call throws before its decrement, PendingRequestCount stays
                        // raised and no RequestSent event is raised for that item.
                        InternalPostTelemetry(data);
                    }
                    catch (Exception exception)
                    {
                        logger.WriteLog(source, LogLevel.Error, "Unhandled exception occurred in the telemetry thread", exception);
                    }
                }
            }
            catch (Exception exception)
            {
                logger.WriteLog(source, LogLevel.Error, "Unhandled exception occurred in the telemetry thread", exception);
            }
        }

        public void Dispose()
        {
            // Ask to terminate thread
            _telemetryQueue.Close();

            // Removes the hourly retry task from the scheduler so no further passes start.
            _telemetryTask.RemoveAndCancel();
        }

        #endregion private

        #region singleton

        static EPTelemetry()
        {
            // Loads EPNetUtils.dll from the calling assembly's folder only when the file exists
            // there.
            var path = Path.Combine(AssemblyHelper.GetCallingAssemblyDirectoryPath(), "EPNetUtils.dll");
            if (File.Exists(path))
                Assembly.LoadFrom(path);
        }

        public static EPTelemetry Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Runs once, from the static _instance initializer. The queue and the PersistentTelemetry
        /// are created before the thread starts, because the thread reads the queue at once and a
        /// failed send immediately needs the store.
        /// </summary>
        private EPTelemetry()
        {
            _telemetryQueue = new BlockingQueue<TelemetryData>(int.MaxValue);

            _telemetryTask = new PersistentTelemetry();

            // BelowNormal priority keeps sending from competing with the host program's own work.
            ThreadingHelper.StartInvariantCultureThread(
                TelemetryThread,
                ThreadPriority.BelowNormal,
                false);
        }

        #endregion singleton

        #region ctor

        /// <summary>
        /// Read by TelemetryDB's static constructor to find the install folder that holds the SQL
        /// Server Compact files.
        /// </summary>
        public const string InstallDirRegistryPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel\Endpoint Security\TPCommon";
        public const string InstallDirRegistryName = "InstallDir";

        #endregion

        #region fields
        internal static readonly ILog logger = CallbackLogManager.Instance;
        internal static readonly Type source = typeof(EPTelemetry);

        /// <summary>
        /// Created when the type is initialized, so the queue, the retry task and the thread all
        /// exist before Instance first returns.
        /// </summary>
        private static readonly EPTelemetry _instance = new EPTelemetry();

        private readonly PersistentTelemetry _telemetryTask;

        private readonly BlockingQueue<TelemetryData> _telemetryQueue;
        #endregion fields
    }

    /// <summary>
    /// Each method writes the log entry first and then queues exception telemetry through the
    /// singleton. The comment must not be null, since its ToString is called after the log entry is
    /// written.
    /// </summary>
    public static class LogExceptionTelemetryExtension
    {
        public static void Warn(this ILog logger, Type source, Object comment, Exception ex, Enum telemetryType)
        {
            logger.Warn(source, comment, ex);
            EPTelemetry.Instance.PostException(ex, telemetryType, comment.ToString());
        }
        public static void Error(this ILog logger, Type source, Object comment, Exception ex, Enum telemetryType)
        {
            logger.Error(source, comment, ex);
            EPTelemetry.Instance.PostException(ex, telemetryType, comment.ToString());
        }
        public static void ErrorUnhandled(this ILog logger, Type source, Object comment, UnhandledExceptionEventArgs ex, Enum telemetryType)
        {
            logger.Error(source, comment, (Exception)ex.ExceptionObject);
            EPTelemetry.Instance.PostUnhandledException(ex, telemetryType, comment.ToString());
        }
        public static void Fatal(this ILog logger, Type source, Object comment, Exception ex, Enum telemetryType)
        {
            logger.Fatal(source, comment, ex);
            EPTelemetry.Instance.PostException(ex, telemetryType, comment.ToString());
        }
    }

    /// <summary>
    /// Carries values from the Post methods to EPTelemetryHelper.BuildTelemetryRequest. The type
    /// can be set only through the constructor, and unset strings stay null while unset ints stay
    /// zero.
    /// </summary>
    public class TelemetryData
    {
        public TelemetryData(Enum type)
        {
            this.type = type;
        }

        public Enum type { get; private set; }

        public string metaData1 { get; set; }
        public string ck { get; set; }
        public string metaData2 { get; set; }

        public string strField6 { get; set; }
        public string strField7 { get; set; }
        public string strField8 { get; set; }
        public string strField9 { get; set; }
        public string strField10 { get; set; }     

        public int intField2 { get; set; }
        public int intField3 { get; set; }
        public int intField4 { get; set; }
        public int intField5 { get; set; }
        public int intField6 { get; set; }
        public int intField7 { get; set; }
        public int intField8 { get; set; }
        public int intField9 { get; set; }
        public int intField10 { get; set; }
    }
}
