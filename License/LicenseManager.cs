using System;
using System.Collections.Generic;
using System.Linq;

namespace License
{
    /// <summary>
    /// The application's one licence manager (Manager), chosen by brand at start: what the
    /// licence is, which features it switches on, activation and the periodic checks.
    /// </summary>
    public abstract class LicenseManager
    {
        public static LicenseManager Manager { get; private set; }

        protected IProductData ProductData { get; private set; }

        /// <summary>
        /// Makes the manager the application's and starts it; a manager set before is stopped.
        /// </summary>
        public static void Initialize(LicenseManager manager, IProductData productData)
        {
            Manager?.Stop();
            manager.ProductData = productData;
            Manager = manager;
            manager.Start();
        }

        /// <summary>
        /// Raised after each licence check with the state it found.
        /// </summary>
        public event EventHandler<LicenseChangedEventArgs> OnLicenseCheck;

        protected void RaiseLicenseCheck()
        {
            try { OnLicenseCheck?.Invoke(this, new LicenseChangedEventArgs(LicenseState)); }
            catch (Exception e) { ZACSCommon.Logger.Error("Licence event handler failed", e); }
        }

        public abstract LicenseStates LicenseState { get; }

        /// <summary>
        /// The licence's answer for features outside the brand's table.
        /// </summary>
        protected abstract bool IsLicensed(FeatureIdentifiers id);

        public virtual Feature GetFeature(FeatureIdentifiers id)
        {
            return new Feature(id, IsLicensed(id));
        }

        public bool IsFeatureEnabled(FeatureIdentifiers id)
        {
            return GetFeature(id).Enabled;
        }

        public virtual int DaysLeftInGracePeriod() { return 0; }
        public virtual bool IsStagingClient() { return false; }
        public virtual string Key { get { return null; } }
        public virtual string SKU { get { return null; } }
        public virtual string User { get { return null; } }
        public virtual string LicenseEmail { get { return null; } }

        /// <summary>
        /// Activation with a key the user entered.
        /// </summary>
        public virtual CUMULUS_RETURN_CODE Activate(string OTP) { return CUMULUS_RETURN_CODE.ERROR_NOT_AUTHORIZED; }

        /// <summary>
        /// The user asked for the licence to be checked now.
        /// </summary>
        public void TriggerRefreshEvent(object sender, EventArgs e)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(_ => CheckLicense());
        }

        public virtual void CheckLicense() { RaiseLicenseCheck(); }

        protected virtual void Start() { }
        public virtual void Stop() { }
    }

    /// <summary>
    /// A licence held by another product (monitoring mode, bundles) or a test brand: no licence
    /// server, no activation, no trial; nothing of the licence is on.
    /// </summary>
    public abstract class NoServerLicenseManager : LicenseManager
    {
        public override LicenseStates LicenseState { get { return LicenseStates.eLS_Unknown; } }
        protected override bool IsLicensed(FeatureIdentifiers id) { return false; }
    }

    public class StaticLicenseManager : NoServerLicenseManager { }

    public class TesterLicenseManager : NoServerLicenseManager { }

    public class BundleLicenseManager : NoServerLicenseManager { }
}
