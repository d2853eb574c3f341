/*
 * Numeric telemetry codes for reputation errors, all from 23000 up to 23999.
 */
namespace FR.Entities.Telemetry
{
    public enum TelemetryTypes
    {
        ReputationException = 23000,
        ReputationServerException = 23001,
        ReputationCrash = 23002,
        FRServ_GeneralError = 23003,
        FRServ_UnhandledException = 23004,
        ReputationProviderError = 23005,
        /// <summary>
        /// Highest value in this enum.
        /// </summary>
        LastSavedNumber = 23999

    }
}
