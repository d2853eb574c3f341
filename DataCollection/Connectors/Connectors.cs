using System;
using System.Collections.Generic;
using DataCollection.Const;
using DataCollection.Helper;
using EPNetUtils.Helper.Log;
using FRService.Library;
using RemediationProxyLib;
using RemediationServiceContractLib;

namespace DataCollection.Connectors
{
    /// <summary>
    /// The remediation service, for the quarantined copies of an incident's files.
    /// </summary>
    public class RemediationConnector
    {
        private static readonly Type _source = typeof(RemediationConnector);
        private static readonly RemediationConnector _instance = new RemediationConnector();
        private bool _initialized;

        public static RemediationConnector Instance
        {
            get { return _instance; }
        }

        public void Initialize()
        {
            lock (this)
            {
                if (_initialized)
                    return;
                RemediationProxy.Initialize(ClientIdentifier.EFR);
                _initialized = true;
            }
        }

        /// <summary>
        /// Empty when the service can't be reached.
        /// </summary>
        public List<Quarantine> GetQuarantinedFiles(string incidentId)
        {
            var quarantined = new List<Quarantine>();
            try
            {
                Initialize();
                using (var proxy = new RemediationProxy())
                {
                    long[] ids;
                    proxy.GetQuarantineListByIncidentId(incidentId, out ids);
                    foreach (var id in ids ?? new long[0])
                    {
                        Quarantine quarantine;
                        proxy.GetQuarantineById(id, out quarantine);
                        if (quarantine != null)
                            quarantined.Add(quarantine);
                    }
                }
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to get the quarantined files of {0}: {1}", incidentId, e.Message);
            }
            return quarantined;
        }
    }

    /// <summary>
    /// The file-reputation service.
    /// </summary>
    public class ReputationConnector
    {
        private static readonly Type _source = typeof(ReputationConnector);
        private static readonly ReputationConnector _instance = new ReputationConnector();
        private IFRService _fr;

        public static ReputationConnector Instance
        {
            get { return _instance; }
        }

        public IFRService Fr
        {
            get { return _fr ?? (_fr = new FRService.Library.FRService()); }
        }

        /// <summary>
        /// False when the service can't tell.
        /// </summary>
        public bool HasTrustedCertificate(string path)
        {
            try
            {
                return Fr.HasTrustedCertificate(path);
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to check the certificate of {0}: {1}", path, e.Message);
                return false;
            }
        }

        /// <summary>
        /// None when the service can't tell.
        /// </summary>
        public Reputation GetReputation(string md5)
        {
            try
            {
                return string.IsNullOrEmpty(md5) ? Reputation.None : EnumsHelper.FromReputationServiceEnumToReputationEnum(Fr.GetFileReputation(md5).Classification);
            }
            catch (Exception e)
            {
                CallbackLogManager.Instance.ErrorFormat(_source, "Failed to get the reputation of {0}: {1}", md5, e.Message);
                return Reputation.None;
            }
        }
    }
}
