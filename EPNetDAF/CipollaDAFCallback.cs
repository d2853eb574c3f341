/*
 * Receives calls from the navel and turns them into calls on the delegates CipollaDAF supplied
 * when building this object. Commands become XMLEventArgs, and policies become
 * PolicyReceivedEventArgs after their numeric ID is mapped back to ePolicyType. Initial-status
 * requests and incident notifications have empty handlers.
 */
using BladeNavel;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using System;

namespace EPNetDAF
{
    public class CipollaDAFCallback : IBladeNavelCallback
    {
        private CipollaDAF.OnPolicyRecievedEvent m_policyReceived;
        private CipollaDAF.OnCommandRecievedEvent m_onCommandRecieved;
        private static readonly ILog m_Log = CallbackLogManager.Instance;
        protected Type _source = typeof(CipollaDAFCallback);

        public CipollaDAFCallback(CipollaDAF.OnPolicyRecievedEvent OnPolicyReceived, CipollaDAF.OnCommandRecievedEvent OnCommandRecieved)
        {
            m_policyReceived = OnPolicyReceived;
            m_onCommandRecieved = OnCommandRecieved;
        }

        public void OnAskingForInitialStatus()
        {
        }


        public void OnIncidentReported(string IncidentXML)
        {
        }

        /// <summary>
        /// Wraps the raw command XML unchanged; if the delegate is null, the command is only
        /// logged.
        /// </summary>
        public void OnCommandReceived(string CommandXML)
        {
            m_Log.InfoFormat(_source, "OnCommandReceived called");

            if (m_onCommandRecieved != null)
            {
                m_onCommandRecieved(new XMLEventArgs() { XML = CommandXML });
            }
        }

        /// <summary>
        /// policyMetaData is not carried into the event args, and PolicyActivationCode and
        /// PolicyGuid stay at their defaults. An ID other than 100, 200, 300 or 400 throws during
        /// conversion before the delegate runs, and the exception propagates out of SetPolicy.
        /// </summary>
        public void SetPolicy(int PolicyID, string policyData, string policyMetaData)
        {
            m_Log.InfoFormat(_source, "SetPolicy called");

            if (m_policyReceived != null)
            {
                m_policyReceived(new PolicyReceivedEventArgs() { PolicyType = ConvertPolicyIDToEPolicyType(PolicyID), PolicyXml = policyData });
            }
        }

        /// <summary>
        /// Mirrors CipollaDAF.ConvertEPolicyTypeToPolicyID; for example, 300 gives
        /// ePolicyType_AntiBot.
        /// </summary>
        private ePolicyType ConvertPolicyIDToEPolicyType(int PolicyID)
        {
            switch (PolicyID)
            {
                case 100: return ePolicyType.ePolicyType_EFR_A;
                case 200: return ePolicyType.ePolicyType_ThreatEmulation;
                case 300: return ePolicyType.ePolicyType_AntiBot;
                case 400: return ePolicyType.ePolicyType_CommonClientSettings;
                default:
                    throw new Exception(string.Format("PolicyID {0} not supported.", PolicyID));

            }
        }
    }
}
