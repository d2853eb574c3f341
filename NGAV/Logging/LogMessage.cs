/*
 * Holds one buffered log entry, either a format string with arguments or an exception, and renders
 * it to a single text line in ToString. Rendering catches its own failures and replaces them with
 * a description, so a bad format or a missing exception never reaches the writer thread. The
 * finished line passes through a UTF-8 round trip that drops characters UTF-8 cannot encode.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace NGAV.Logging
{
    internal class LogMessage
    {
        string _exceptionStackTrace;

        public MessageType MsgType { get; set; }
        public LogLevel Level { get; set; }

        public string Format { get; set; }
        public object[] Args { get; set; }

        public Exception ExceptionObject { get; set; }

        public int ThreadId { get; set; }
        public DateTime Time { get; set; }
        public Type Source { get; set; }

        private static readonly Encoding Utf8Encoder = Encoding.GetEncoding("UTF-8", new EncoderReplacementFallback(string.Empty), new DecoderExceptionFallback());

        /// <summary>
        /// Day before month, two-digit year, milliseconds included.
        /// </summary>
        public static readonly string TimeFormatString = "dd-MM-yy HH:mm:ss.fff";

        public string ExceptionStackTrace
        {
            get { return _exceptionStackTrace; }
            // Splitting on each character of NewLine turns "\r\n" into an empty element, which the
            // Where filter drops. A null value makes Split throw, and the catch then stores it
            // unchanged.
            set
            {
                try
                {
                    //stackTrace - Environment ...
                    //skipping first 4 lines
                    var arrLines = value.Split(Environment.NewLine.ToCharArray()).Where(x => !string.IsNullOrEmpty(x)).Skip(4).ToArray();
                    _exceptionStackTrace = string.Join(Environment.NewLine, arrLines);
                }
                catch (Exception)
                {
                    _exceptionStackTrace = value;
                }
            }
        }


        public enum MessageType
        {
            LogLine,
            Exception
        }

        /// <summary>
        /// An empty formatted message yields an empty string, which the writer appends as zero
        /// bytes. The process and thread ids are printed in hex, so process id 4660 appears as
        /// 1234.
        /// </summary>
        public override string ToString()
        {
            string formattedMessage = null;

            try
            {
                formattedMessage = GetFormattedMessage();
            }
            catch (FormatException )
            {
                formattedMessage = string.Format("Failed to format log message. Format: '{0}' Args supplied: '{1}'", Format, Args != null ? Args.Length.ToString() : "NULL ARGS");
            }
            catch (Exception e)
            {
                formattedMessage = string.Format("Failed to format log message because of general exception. Type: '{0}', Message: '{1}', Stack: '{2}'", e.GetType().Name, e.Message, e.StackTrace);
            }

            if (string.IsNullOrEmpty(formattedMessage))
            {
                return string.Empty;
            }

            var result = string.Format("[{0}] [{1}:{2}] [{3}] source: ({4}) message: ( {5} )\r\n",
                Time.ToString(TimeFormatString),
                Process.GetCurrentProcess().Id.ToString("x"),
                ThreadId.ToString("x"),
                Level,
                Source,
                formattedMessage);

            result = Utf8Encoder.GetString(Utf8Encoder.GetBytes(result));
            return result;
        }


        /// <summary>
        /// Exception entries include the inner exception one level deep, without the captured call
        /// stack; log lines use composite formatting.
        /// </summary>
        private string GetFormattedMessage()
        {
            switch (MsgType)
            {
                //FYI this call calls ToString() for each object in args
                case MessageType.Exception:
                    string exceptionContent = DumpExceptionInfo(ExceptionObject);
                    string innerExceptionContent = ExceptionObject.InnerException == null ? string.Empty : DumpExceptionInfo(ExceptionObject.InnerException, false);
                    return string.Format("OUTER EXCEPTION: '{0}' INNER EXCEPTION: '{1}' END EXCEPTION",
                        exceptionContent, innerExceptionContent);
                case MessageType.LogLine:
                    return string.Format(Format, Args);
            }

            return string.Empty;
        }

        /// <summary>
        /// The call stack captured in ExceptionStackTrace is appended only for the outer exception.
        /// </summary>
        private string DumpExceptionInfo(Exception e, bool includeCurrentStack = true)
        {
            return string.Format("Exception type: [{0}]\r\nException message: {1}Exception stack: {2}", e.GetType().Name, e.Message + Environment.NewLine, e.StackTrace + Environment.NewLine + (includeCurrentStack ? ExceptionStackTrace + Environment.NewLine : ""));
        }
    }
}
