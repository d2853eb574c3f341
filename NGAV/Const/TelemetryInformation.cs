namespace NGAV.Const
{
    /// <summary>
    /// Enum for telemetry information event type
    /// </summary>
    public enum TelemetryInformation
    {
        /// <summary>
        /// These event IDs are fixed numbers, so values must not be renumbered.
        /// </summary>
        ExecutionStatus = 104300,
        Detection = 104301,
    }
}
