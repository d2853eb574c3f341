/*
 * Telemetry event codes in the 21000 range; the alias members reuse the primary codes' values, and
 * LastSavedNumber sits at 21999.
 */
using System;

namespace RemediationCommon.Misc
{
    public enum TelemetryStability
    {
        Crash = 21000,
        Exception = 21001,
        Ping = 21002,
        ServiceStartFailure = 21003,
        OperationalError = 21004,

        // Names the callers use for the same events.
        ExceptionInRemediationService = Exception,
        UnhandledException = Crash,
        ServicePing = Ping,

        LastSavedNumber = 21999
        }
}
