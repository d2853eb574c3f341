/*
 * Wraps the telemetry service with two static calls that keep telemetry failures away from the
 * caller: an exception from posting or logging is caught and written to the error log.
 */
using NGAV.Const;
using NGAV.Logging;
using System;
using Telemetry;

namespace NGAV.Core.Reporting
{
    public class ReporteringTelemetry
    {
        /// <summary>
        /// Posts first, then logs; if posting throws, the logging step after it is skipped and the
        /// catch logs the posting failure instead.
        /// </summary>
        public static void ReportException(Type sourceType, Exception exception, TelemetryStability telemetryType, string comment)
        {
            try
            {
                EPTelemetry.Instance.PostException(exception, telemetryType, comment);
                // The comment is appended to the exception text with no separator.
                Logger.Instance.Log(LogLevel.Error, typeof(ReporteringTelemetry), exception.ToString() + comment);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, typeof(ReporteringTelemetry), ex.ToString());
            }
        }

        /// <summary>
        /// Every optional field defaults to an empty string or zero and is passed through in the
        /// same order, so callers name only the fields they fill.
        /// </summary>
        public static void PostTelemetry(
            TelemetryInformation type,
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
            int intField10 = 0)
        {
            try
            {
                EPTelemetry.Instance.PostTelemetry(type, metaData1, metaData2,
                    strField6, strField7, strField8, strField9,
                    strField10, intField2, intField3, intField4,
                    intField5, intField6, intField7, intField8,
                    intField9, intField10);
            }
            catch (Exception ex)
            {
                Logger.Instance.Log(LogLevel.Error, typeof(ReporteringTelemetry), ex.ToString());
            }
        }
    }
}
