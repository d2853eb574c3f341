using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZACSCommon;

namespace License
{
    /// <summary>
    /// The licence of the licence server.
    /// - Not activated: automatic activation with the installer's password every
    ///   LicenseActivationCheckInterval, at most LicenseActivationAttemptsAllowed attempts (each
    ///   counts, failed or not); a key the user enters is always tried and never counted. The
    ///   client is in trial while attempts are left or the green grace period (from the first
    ///   start) lasts, then the trial has expired.
    /// - Activated: the licence is checked every LicenseCheckInterval_ms. A failed check is
    ///   retried every LicenseCheckErrInterval_ms; once LicenseCheckFailedTimeLimit has passed
    ///   since the last good check the licence is invalidated. Subscribed while the server's
    ///   licence is VALID, else expired.
    /// </summary>
    public class CumulusLicenseManager : LicenseManager
    {
        private const string LICENSESTATE_VALID = "VALID";
        private const string LICENSESTATE_INVALID = "INVALID";
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// What each state switches on; a subscription also has what the server's licence lists.
        /// </summary>
        private static readonly FeatureIdentifiers[] TrialFeatures =
        {
            FeatureIdentifiers.FID_AntiRansomware, FeatureIdentifiers.AutomaticResponse, FeatureIdentifiers.TrialToast, FeatureIdentifiers.TRIAL_NAG,
            FeatureIdentifiers.VBCT, FeatureIdentifiers.About, FeatureIdentifiers.ICM_CONFIG, FeatureIdentifiers.HEART_BEAT,
            FeatureIdentifiers.ANALYTICAL_TELEMETRY, FeatureIdentifiers.ARTelemetry,
        };
        private static readonly FeatureIdentifiers[] SubscribedFeatures =
        {
            FeatureIdentifiers.FID_AntiRansomware, FeatureIdentifiers.AutomaticResponse, FeatureIdentifiers.VBCT, FeatureIdentifiers.About,
            FeatureIdentifiers.ICM_CONFIG, FeatureIdentifiers.HEART_BEAT, FeatureIdentifiers.ANALYTICAL_TELEMETRY, FeatureIdentifiers.ARTelemetry,
        };
        private static readonly FeatureIdentifiers[] ExpiredFeatures =
        {
            FeatureIdentifiers.TrialToast, FeatureIdentifiers.About, FeatureIdentifiers.ICM_CONFIG, FeatureIdentifiers.HEART_BEAT,
            FeatureIdentifiers.ANALYTICAL_TELEMETRY, FeatureIdentifiers.ARTelemetry,
        };

        private readonly FeatureList _features;
        private readonly ICumulusData _data;
        private readonly ILicenseConfig _config;
        private readonly object _lock = new object();
        private System.Timers.Timer _checkTimer;
        private System.Timers.Timer _activationTimer;

        public CumulusLicenseManager(FeatureList features, ICumulusData data, ILicenseConfig config)
        {
            _features = features;
            _data = data;
            _config = config;
        }

        private static DateTime UtcNow { get { return EnvironmentSettings.Common?.UtcNow ?? DateTime.UtcNow; } }
        private static double Seconds(DateTime time) { return time.Subtract(Epoch).TotalSeconds; }

        private bool IsActivated { get { return _data.CredentialData != null; } }
        private bool ActivatedTooMuch { get { return _data.ActivationAttempts >= _config.LicenseActivationAttemptsAllowed; } }

        public override LicenseStates LicenseState
        {
            get
            {
                if (!IsActivated)
                    return !ActivatedTooMuch || DaysLeftInGracePeriod() > 0 ? LicenseStates.eLS_TrialValid : LicenseStates.eLS_TrialExpired;
                return LICENSESTATE_VALID.Equals(_data.LicenseData?.licenseState) ? LicenseStates.eLS_Subscribed : LicenseStates.eLS_Expired;
            }
        }

        public override Feature GetFeature(FeatureIdentifiers id)
        {
            Feature feature;
            return _features.TryGet(id, out feature) ? feature : base.GetFeature(id);
        }

        protected override bool IsLicensed(FeatureIdentifiers id)
        {
            switch (LicenseState)
            {
                case LicenseStates.eLS_TrialValid:
                    return TrialFeatures.Contains(id);
                case LicenseStates.eLS_Subscribed:
                    var listed = _data.LicenseData.featureId ?? new string[0];
                    return SubscribedFeatures.Contains(id) || listed.Any(f => id.ToString().Equals(f, StringComparison.OrdinalIgnoreCase));
                default:
                    return ExpiredFeatures.Contains(id);
            }
        }

        /// <summary>
        /// Whole days of the green grace period left; 0 before it started. A start in the future
        /// (the clock was put back) starts it again now.
        /// </summary>
        public override int DaysLeftInGracePeriod()
        {
            if (_data.GracePeriodStarted == 0)
                return 0;
            var now = UtcNow;
            var start = Epoch.AddSeconds(_data.GracePeriodStarted);
            var period = _config.LicenseActivationGreenGracePeriod;
            if (start > now)
            {
                Logger.Error("Grace period started in the future: {0}", start);
                _data.GracePeriodStarted = Seconds(now);
                return (start - now).Days + period.Days;
            }
            int daysPassed = (now - start).Days;
            return daysPassed > period.Days ? 0 : period.Days - daysPassed;
        }

        public override bool IsStagingClient()
        {
            var credentials = _data.CredentialData;
            return credentials != null && !CumulusAPI.ProductionHost.Equals(credentials.host, StringComparison.OrdinalIgnoreCase);
        }

        public override string Key { get { return _data.LicenseData?.licenseKey; } }
        public override string SKU { get { return _data.LicenseData?.sku; } }
        public override string User { get { return _data.CredentialData?.userName; } }
        public override string LicenseEmail { get { return _data.LicenseEmail; } }

        public override CUMULUS_RETURN_CODE Activate(string OTP)
        {
            return Activate(OTP, true);
        }

        /// <summary>
        /// One activation attempt; an automatic one (the installer's password) counts against
        /// the cap, whatever its outcome.
        /// </summary>
        public CUMULUS_RETURN_CODE Activate(string OTP, bool manual)
        {
            var code = CUMULUS_RETURN_CODE.ERROR_DEFAULT;
            lock (_lock)
            {
                if (IsActivated)
                    return CUMULUS_RETURN_CODE.OK;
                try
                {
                    if (string.IsNullOrEmpty(OTP))
                        return code = CUMULUS_RETURN_CODE.ERROR_INVALID_OTP;
                    if (!manual && ActivatedTooMuch)
                        return code = CUMULUS_RETURN_CODE.ERROR_INTERNAL;

                    CumulusAPI.UserCredentials credentials;
                    code = CumulusAPI.ActivateOTP(OTP, ProductData?.DeviceGUID, out credentials);
                    if (code != CUMULUS_RETURN_CODE.OK)
                    {
                        Logger.Info("Activation failed: {0}", code);
                        return code;
                    }
                    _data.CredentialData = credentials;
                    _activationTimer?.Stop();
                    Logger.Info("Activated");
                }
                finally
                {
                    if (!manual && !ActivatedTooMuch)
                        _data.ActivationAttempts = _data.ActivationAttempts + 1;
                }
            }
            CheckLicense();
            return code;
        }

        /// <summary>
        /// Asks the server for the licence of an activated client and keeps it; see the class.
        /// </summary>
        public override void CheckLicense()
        {
            lock (_lock)
            {
                if (!IsActivated)
                {
                    Logger.Info("Client is not yet activated. Cannot perform license check");
                    RaiseLicenseCheck();
                    return;
                }
                var now = UtcNow;
                if (_data.LastSuccessfulCheck == 0)
                    _data.LastSuccessfulCheck = Seconds(now);

                var credentials = _data.CredentialData;
                CUMULUS_RETURN_CODE code;
                var token = CumulusAPI.GetAccessToken(credentials, out code);
                var license = token == null ? null : CumulusAPI.GetLicense(credentials, token, out code);
                if (license != null)
                {
                    _data.LicenseData = license;
                    _data.LastSuccessfulCheck = Seconds(now);
                    _data.LastCheckErrorCode = CUMULUS_RETURN_CODE.SUCCESS;
                    SetCheckInterval(_config.LicenseCheckInterval_ms);
                }
                else
                {
                    _data.LastCheckErrorCode = code;
                    SetCheckInterval(_config.LicenseCheckErrInterval_ms);
                    if (now - Epoch.AddSeconds(_data.LastSuccessfulCheck) > _config.LicenseCheckFailedTimeLimit)
                    {
                        Logger.Info("Licence not confirmed since {0}. Invalidating license", Epoch.AddSeconds(_data.LastSuccessfulCheck));
                        var invalid = _data.LicenseData ?? new CumulusAPI.License();
                        invalid.licenseState = LICENSESTATE_INVALID;
                        _data.LicenseData = invalid;
                    }
                }
            }
            RaiseLicenseCheck();
        }

        /// <summary>
        /// Sends client events to the server; false when the client is not activated or the
        /// server did not take them.
        /// </summary>
        public bool PostClientEvent(CumulusAPI.EventMessage message)
        {
            var credentials = _data.CredentialData;
            if (credentials == null)
                return false;
            CUMULUS_RETURN_CODE code;
            var token = CumulusAPI.GetAccessToken(credentials, out code);
            return token != null && CumulusAPI.PostClientEvent(credentials, token, message);
        }

        /// <summary>
        /// Starts the grace period on a first start, the check timer, and, while not activated,
        /// automatic activation; the first attempt or check runs at once, on a thread of its own.
        /// </summary>
        protected override void Start()
        {
            if (!IsActivated && _data.GracePeriodStarted == 0)
                _data.GracePeriodStarted = Seconds(UtcNow);

            _checkTimer = new System.Timers.Timer(_config.LicenseCheckInterval_ms) { AutoReset = true };
            _checkTimer.Elapsed += (s, e) => CheckLicense();
            _checkTimer.Start();

            if (!IsActivated && !ActivatedTooMuch)
            {
                _activationTimer = new System.Timers.Timer(_config.LicenseActivationCheckInterval.TotalMilliseconds) { AutoReset = true };
                _activationTimer.Elapsed += (s, e) => ActivateAutomatically();
                _activationTimer.Start();
                ThreadPool.QueueUserWorkItem(_ => ActivateAutomatically());
            }
            else
                ThreadPool.QueueUserWorkItem(_ => CheckLicense());
        }

        private void ActivateAutomatically()
        {
            try
            {
                Activate(ProductData?.OTP, false);
                if (ActivatedTooMuch)
                    _activationTimer?.Stop();
            }
            catch (Exception e)
            {
                Logger.Error("Automatic activation failed", e);
            }
        }

        private void SetCheckInterval(double interval_ms)
        {
            if (_checkTimer != null)
                _checkTimer.Interval = interval_ms;
        }

        public override void Stop()
        {
            _checkTimer?.Dispose();
            _activationTimer?.Dispose();
        }
    }
}
