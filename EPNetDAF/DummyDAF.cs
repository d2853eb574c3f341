/*
 * Implements IDAF with no backend; DAFWrapper.Configure picks it for any type other than Real or
 * Cipolla. Every operation succeeds without side effects: boolean methods return true, string
 * methods return string.Empty, void methods do nothing, and no event is raised.
 */
using System;
using System.Collections.Generic;

namespace EPNetDAF
{
    internal class DummyDAF : IDAF
    {
        #region IDAF members

        /// <summary>
        /// Reports UnInitialized regardless of calls to InitializeDAF or FinalizeDAF.
        /// </summary>
        public DAFState State
        {
            get { return DAFState.UnInitialized; }
        }

        public bool InitializeDAF(eBladeType BladeType, HashSet<ePAC> supportedActivationStatuses)
        {
            return true;
        }

        public void FinalizeDAF()
        {
        }

        public string GetPolicy(ePolicyType policyType)
        {
            return string.Empty;
        }

        public bool ReportIncident(string IncidentID, ForensicsincidentType IncidentType, string MaliciousPath, string Action, string ProtectionName,
            long TimeStamp, int HitCount, string IncindentXml)
        {
            return true;
        }

        public bool SendDataToLogServer(int eventId, string eventTypeString, LogConvertorSeverity severity, string productName,
            string productDescription, IEnumerable<string> userSpecificData)
        {
            return true;
        }

        public bool SendBladePayload(PayloadType payloadType, string payloadData)
        {
            return true;
        }

        public string GetLicenses()
        {
            return string.Empty;
        }

        public string GetLicensesFromEpsServer()
        {
            return string.Empty;
        }

        public void SendStatus(string StatusXML)
        {
        }

        /// <summary>
        /// Declared to satisfy IDAF; handlers can subscribe, but this class never invokes them.
        /// </summary>
        public event EventHandler<PolicyReceivedEventArgs> PolicyReceived;
        public event EventHandler<ActivationStatusNotificationEventArgs> ActivationStatusChanged;
        public event EventHandler<PayloadArrivedEventArgs> PayloadArrived;
        public event EventHandler<XMLEventArgs> CommandRecieved;

        #endregion IDAF members
    }
}
