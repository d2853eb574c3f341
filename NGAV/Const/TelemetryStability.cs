namespace NGAV.Const
{
    /// <summary>
    /// Enum for telemetry event unstability state
    /// </summary>
    public enum TelemetryStability
    {
        /// <summary>
        /// These are fixed event IDs. Exception is lower than Crash even though it is declared
        /// after it.
        /// </summary>
        Crash = 4101,
        Exception = 4100,
    }
}
