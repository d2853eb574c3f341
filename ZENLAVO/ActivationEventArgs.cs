/*
 * Event argument types carrying either a licensing event kind or an activation success flag.
 */
using System;

namespace ZENLAVO
{
    public class LicensingEventArgs : EventArgs
    {
        public eLicenseEventType eventType { get; set; }
    }

    public class ActivationEventArgs : EventArgs
    {
        public bool ActivationSuccess { get; set; }
    }
}
