namespace Telemetry.Core
{
    /// <summary>
    /// Telemetry dispatching result.
    /// </summary>
    public enum TelemetryResult
    {
        /// <summary>
        /// Successfully dispatched.
        /// </summary>
        Success = 0,

        /// <summary>
        /// Could not serialize event.
        /// </summary>
        SerializationFailure,

        /// <summary>
        /// Failed to send telemetry data.
        /// </summary>
        NetIoFailure,

        /// <summary>
        /// Telemetry service rejected the request.
        /// </summary>
        ServerReject,

        /// <summary>
        /// Some other failure.
        /// </summary>
        OtherFailure,
    }
}
