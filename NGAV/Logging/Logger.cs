/*
 * Process-wide logger that buffers messages in memory and appends them to one file from a
 * background thread. Configure must run first: it sets the destination, minimum level and path,
 * creates the buffer and write event, and starts the writer. With LogDestination.Disable it
 * returns before doing any of that, and both logging methods then return early. Callers add
 * entries under a lock and set _writeEvent; the writer wakes, formats every buffered entry and
 * appends it to the file. StopLogging asks the writer to finish, and it flushes whatever is left
 * before exiting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace NGAV.Logging
{
    public sealed class Logger
    {
        private LogDestination _destination;
        private LogLevel _severity;
        private string _logFilePath;

        private Thread _logWriterThread;
        private ManualResetEvent _writeEvent;
        private ManualResetEvent _exitWriteThreadEvent;

        private List<LogMessage> _logBuffer;

        /// <summary>
        /// Uses dashes instead of colons, which Windows file names cannot contain.
        /// </summary>
        public static readonly string TimeFormatStringFsSafe = "dd-MM-yyyy-HH-mm-ss-fff";
        private static readonly Logger _instance = new Logger();

        private Logger()
        {
        }

        public static Logger Instance
        {
            get { return _instance; }
        }

        public void Configure(LogDestination dest, LogLevel sev, string logFile)
        {
            _destination = dest;
            _severity = sev;
            // GetFullPath resolves a relative path against the current directory at the time of
            // the call.
            _logFilePath = Path.GetFullPath(logFile);

            if (_destination == LogDestination.Disable)
            {
                return;
            }

            if (File.Exists(_logFilePath))
            {
                // An existing file keeps its content; only its creation time is reset to now.
                File.SetCreationTime(_logFilePath, DateTime.Now);
            }

            // The lock object is the string held in _logFilePath, and every buffer access locks on
            // that same field.
            lock (_logFilePath)
            {
                _logBuffer = new List<LogMessage>();
            }

            _writeEvent = new ManualResetEvent(false);

            ReinitWriteThread();
        }

        /// <summary>
        /// An earlier writer is told to exit and given a single 500 ms pause, without a join,
        /// before a new exit event and thread replace it.
        /// </summary>
        private void ReinitWriteThread()
        {
            if (_exitWriteThreadEvent != null)
            {
                _exitWriteThreadEvent.Set();

                if (_logWriterThread != null && _logWriterThread.IsAlive)
                {
                    Thread.Sleep(500);
                }
            }

            _exitWriteThreadEvent = new ManualResetEvent(false);

            // A background thread does not keep the process alive, so entries still buffered when
            // the process exits are lost unless StopLogging ran first.
            _logWriterThread = new Thread(LogQueueDrainerThread)
            {
                Priority = ThreadPriority.BelowNormal,
                IsBackground = true
            };
            _logWriterThread.Start();

            // Waiting until the thread is alive means Log, which drops messages while the writer
            // is not alive, accepts entries as soon as Configure returns.
            while (!_logWriterThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }


        public void StopLogging()
        {
            if (_logWriterThread == null || !_logWriterThread.IsAlive)
            {
                return;
            }

            _exitWriteThreadEvent.Set();
            // Waits at most 5000 ms for the final flush.
            _logWriterThread.Join(5000);
        }

        /// <summary>
        /// Records Environment.StackTrace at call time, so the entry shows where it was logged.
        /// These entries carry no Source, so the source prints empty.
        /// </summary>
        public void LogException(LogLevel level, Exception e)
        {
            if (_destination == LogDestination.Disable || level < _severity || e == null)
            {
                return;
            }

            lock (_logFilePath)
            {
                _logBuffer.Add(new LogMessage
                {
                    MsgType = LogMessage.MessageType.Exception,
                    Time = DateTime.Now,
                    Level = level,
                    ExceptionObject = e,
                    ExceptionStackTrace = Environment.StackTrace,
                    ThreadId = Thread.CurrentThread.ManagedThreadId
                });
                _writeEvent.Set();
            }
        }

        /// <summary>
        /// Messages below the configured level, with an empty format, or sent before Configure
        /// started the writer or after it stopped, are dropped without notice.
        /// </summary>
        public void Log(LogLevel level, Type source, string format, params object[] args)
        {
            if (_destination == LogDestination.Disable || level < _severity || string.IsNullOrEmpty(format))
            {
                return;
            }

             if (_logWriterThread == null ||  !_logWriterThread.IsAlive)
            {
                return;
            }

            lock (_logFilePath)
            {
                _logBuffer.Add(new LogMessage { MsgType = LogMessage.MessageType.LogLine, Time = DateTime.Now, Args = args, Format = format, Level = level, Source = source, ThreadId = Thread.CurrentThread.ManagedThreadId });
                _writeEvent.Set();
            }
        }

        private void LogQueueDrainerThread()
        {
            // Each wake-up comes from _writeEvent, whose untimed WaitOne returns true. The exit
            // event is then polled with a zero timeout, so a stop request takes effect at the next
            // wake-up.
            while (_writeEvent.WaitOne() || _exitWriteThreadEvent.WaitOne())
            {
                if (_exitWriteThreadEvent.WaitOne(0))
                {
                    break;
                }

                // The reset comes before the flush, so entries added during the flush set the
                // event again and are written on the next pass. Resetting afterwards could leave
                // them unsignalled.
                _writeEvent.Reset();

                ExecuteAnyway(FlushLogContents);
            }

            // After an exit request, this final flush writes whatever is still buffered.
            ExecuteAnyway(FlushLogContents);
        }

        private void FlushLogContents()
        {
            // Writing happens while the lock is held, so callers of Log block until the whole
            // buffer is on disk. The finally clears the buffer even if the loop stops early,
            // discarding any unwritten entries.
            lock (_logFilePath)
            {
                try
                {
                    foreach (var logMessage in _logBuffer)
                    {
                        WriteLogMessage(logMessage.ToString());
                    }
                }
                finally
                {
                    _logBuffer.Clear();
                }
            }
        }

        public static void ExecuteAnyway(Action a)
        {
            try
            {
                a();
            }
            catch
            {
                //ignoring exception
                //not writing it anywhere since we could be in a very low or high/reentrant stack level
            }
        }

        private void WriteLogMessage(string messageContent)
        {
            var bytes = Encoding.UTF8.GetBytes(messageContent);
            try
            {
                // The file is opened for each message with shared read and write access, then
                // positioned at the end, so each message is appended while other readers or
                // writers keep it open. Any I/O failure drops that message.
                using (var stream = new FileStream(_logFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    stream.Seek(0, SeekOrigin.End);
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                }
            }
            catch (Exception )
            {
                return;
            }
        }      
    }
}
