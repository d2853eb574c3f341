using System;

namespace License
{
    /// <summary>
    /// The installed product, as the installer wrote it.
    /// </summary>
    public interface IProductData
    {
        string BrandID { get; }
        string DeviceGUID { get; }
        bool IsBundle { get; }
        bool IsBundleForTelco { get; }
        /// <summary>
        /// The one-time password the installer left for automatic activation.
        /// </summary>
        string OTP { get; }
    }

    /// <summary>
    /// The intervals and limits of licence checks and activation.
    /// </summary>
    public interface ILicenseConfig
    {
        int LicenseActivationAttemptsAllowed { get; }
        TimeSpan LicenseActivationCheckInterval { get; }
        TimeSpan LicenseActivationGreenGracePeriod { get; }
        TimeSpan LicenseActivationGreenGracePeriodFeatureOff { get; }
        double LicenseCheckErrInterval_ms { get; }
        TimeSpan LicenseCheckFailedTimeLimit { get; }
        double LicenseCheckInterval_ms { get; }
    }

    /// <summary>
    /// What the licence manager keeps between runs; times are seconds since the Unix epoch, 0
    /// when never set.
    /// </summary>
    public interface ICumulusData
    {
        double LastSuccessfulCheck { get; set; }
        int ActivationAttempts { get; set; }
        double GracePeriodStarted { get; set; }
        string LicenseEmail { get; set; }
        CUMULUS_RETURN_CODE LastCheckErrorCode { get; set; }
        CumulusAPI.UserCredentials CredentialData { get; set; }
        CumulusAPI.License LicenseData { get; set; }
    }

    public class LicenseChangedEventArgs : EventArgs
    {
        public LicenseChangedEventArgs(LicenseStates state) { CurrentEventState = state; }

        public LicenseStates CurrentEventState { get; private set; }
    }
}
