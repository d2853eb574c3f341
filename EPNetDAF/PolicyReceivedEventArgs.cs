/*
 * Event argument types raised by IDAF implementations. The setters are internal, so only this
 * assembly fills them. CipollaDAFCallback sets only PolicyType and PolicyXml, leaving
 * PolicyActivationCode at its default and PolicyGuid as Guid.Empty.
 */
using System;

namespace EPNetDAF
{
    public class PolicyReceivedEventArgs : EventArgs
    {
        public ePolicyType PolicyType { get; internal set; }

        public ePAC PolicyActivationCode { get; internal set; }

        public Guid PolicyGuid { get; internal set; }

        public string PolicyXml { get; internal set; }
    }

    public class ActivationStatusNotificationEventArgs : EventArgs
    {
        public int[] intArr { get; internal set; }
        public int pSize { get; internal set; }
    }

    public class PayloadArrivedEventArgs : EventArgs
    {
        public string PayloadType { get; internal set; }

        public string PayloadResponse { get; internal set; }
    }

    public class XMLEventArgs : EventArgs
    {
        public string XML { get; internal set; }
    }
}
