/*
 * Delegate signatures for activation, license-update and tray events, plus the two outcomes a
 * license check can report.
 */
using System;

namespace ZENLAVO
{
    public delegate void ActivationEventHandler(object sender, ActivationEventArgs e);
    public delegate void LicenseUpdateEventHandler(object sender, LicensingEventArgs e);
    public delegate void Tray_RefreshLicense(object sender, EventArgs e);
    public delegate void Tray_Update(object sender, EventArgs e);

    public enum eLicenseEventType
    {
        LICENSE_CHECK_FAILED,   // Failed to get license
        LICENSE_CHECK_SUCCEEDED // Succeeded to get license
    }
}
