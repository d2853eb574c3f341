/*
 * Connects the IDAF interface to a BladeNavel.BladeNavel instance. InitializeDAF registers a
 * numeric blade ID and installs a CipollaDAFCallback. After that, GetPolicy, ReportIncident,
 * GetLicenses and SendStatus forward to the navel, but only while State is Initialized. Policies
 * and commands pushed by the navel come back through the callback into the private
 * OnPolicyReceived and OnCommandRecieved methods, which raise the public events with this object
 * as sender. EFRPolicy and Updatability deserialize the policy XML from which GetLicenses extracts
 * the license string.
 */
using BladeNavel;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EPNetDAF
{
    /// <summary>
    /// Root of the policy document read by GetLicenses. The root name and namespace must match the
    /// XML exactly, or XmlSerializer throws InvalidOperationException; a child that does not match
    /// leaves Updatability null.
    /// </summary>
    [XmlRoot(ElementName = "EFRPolicy", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class EFRPolicy
    {
        [XmlElement(ElementName = "Updatability", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public Updatability Updatability { get; set; }

        /// <summary>
        /// Encodes the string to bytes and deserializes it from a memory stream. An empty string
        /// throws InvalidOperationException (root element missing), malformed XML or a different
        /// root also throws, and a null string throws ArgumentNullException from GetBytes.
        /// GetLicenses catches all of these.
        /// </summary>
        public static EFRPolicy LoadPolicyFromString(string xmlString)
        {
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(xmlString);
            MemoryStream stream = new MemoryStream(byteArray);
            XmlSerializer serializer = new XmlSerializer(typeof(EFRPolicy));
            return (EFRPolicy)serializer.Deserialize(stream);
        }
    }
    
    [XmlRoot(ElementName = "Updatability", Namespace = "http://schema.checkpoint.com/policy/v1/")]
    public class Updatability
    {
        /// <summary>
        /// The XML element is License while the property is Licence; the ElementName decides the
        /// match, not the property name.
        /// </summary>
        [XmlElement(ElementName = "License", Namespace = "http://schema.checkpoint.com/policy/v1/")]
        public string Licence { get; set; }
    }
    
    public class CipollaDAF : IDAF
    {
        /// <summary>
        /// Starts UnInitialized, becomes Initialized in InitializeDAF and Finalized in FinalizeDAF.
        /// Each navel-calling method checks for Initialized first, so calls made before
        /// initialization or after finalization are refused with a log entry.
        /// </summary>
        public DAFState State { get; private set; }

        public delegate void OnPolicyRecievedEvent(PolicyReceivedEventArgs policyReceivedEventArgs);

        public delegate void OnCommandRecievedEvent(XMLEventArgs xmlEventArgs);

        private static readonly ILog m_Log;

        /// <summary>
        /// Null until InitializeDAF runs; the State checks keep the other methods from using it
        /// before then.
        /// </summary>
        private BladeNavel.BladeNavel m_Navel;

        /// <summary>
        /// Passed to every log call as the logging source type.
        /// </summary>
        protected Type _source = typeof(CipollaDAF);

        // Called by .NET before class first static or instance method call (as if the static constructor was called before the first static or instance method invocation).
        static CipollaDAF()
        {
            // Runs before the first use of the class, so assemblies in the Cipolla subfolder
            // beside the calling assembly can be found through AssemblyResolverHelper when this
            // class needs them.
            AssemblyResolverHelper.AddDirectory(Path.Combine(AssemblyHelper.GetCallingAssemblyDirectoryPath(), "Cipolla"));
            m_Log = CallbackLogManager.Instance;
        }

        public CipollaDAF()
        {
            State = DAFState.UnInitialized;
        }

        /// <summary>
        /// A repeated call while initialized logs and returns true without creating a second navel.
        /// After FinalizeDAF the state is Finalized, so a later call builds and registers a fresh
        /// navel. An unsupported bladeType throws from ConvertEBladeTypeToCipollaBladeId before
        /// State changes; e_BladeType_Remediation, for example, registers ID 50.
        /// </summary>
        public bool InitializeDAF(eBladeType bladeType, HashSet<ePAC> supportedActivationStatuses)
        {
            if (State == DAFState.Initialized)
            {
                m_Log.Error(_source, "CipollaNavel is already initialized");
                return true;
            }

            m_Navel = new BladeNavel.BladeNavel();
            m_Navel.RegisterBlade(ConvertEBladeTypeToCipollaBladeId(bladeType));
            // The callback holds delegates to the private raisers below, so navel pushes surface
            // as this object's PolicyReceived and CommandRecieved events.
            m_Navel.SetCallback(new CipollaDAFCallback(OnPolicyReceived, OnCommandRecieved));
            State = DAFState.Initialized;
            m_Log.InfoFormat(_source, "CipollaNavel is initialized successfully, Blade:{0}", EnumHelper.GetEnumDescription(bladeType));
            return true;
        }

        /// <summary>
        /// Unregisters only when initialized; m_Navel keeps its reference afterwards.
        /// </summary>
        public void FinalizeDAF()
        {
            if (State == DAFState.Initialized)
            {
                m_Navel.UnregisterBlade();
                State = DAFState.Finalized;
                m_Log.Error(_source, "CipollaNavel finalized");
            }
            else
            {
                m_Log.Error(_source, "CipollaNavel is not initialized");
            }
        }

        /// <summary>
        /// Maps policyType to the navel's numeric ID and lets the navel fill policyData through the
        /// ref argument; policyMetadata is filled but discarded. An empty result is logged as a
        /// failure and still returned, so callers must check for empty. An unsupported policyType
        /// throws from the conversion.
        /// </summary>
        public string GetPolicy(ePolicyType policyType)
        {
            if (State != DAFState.Initialized)
            {
                m_Log.Error(_source, "CipollaNavel is not initialized, GetPolicy canceled");
                return string.Empty;
            }
            
            m_Log.Info(_source, "CipollaNavel trying to get policy");
            
            string policyData = string.Empty;
            string policyMetadata = string.Empty;
            m_Navel.GetPolicy(ConvertEPolicyTypeToPolicyID(policyType), ref policyData, ref policyMetadata);

            if (string.IsNullOrEmpty(policyData))
            {
                m_Log.ErrorFormat(_source, "Policy: {0} failure to recieve", EnumHelper.GetEnumDescription(policyType));
            }
            else
            {
                m_Log.InfoFormat(_source, "Policy: {0} received successfully", EnumHelper.GetEnumDescription(policyType));
            }

            return policyData;
        }

        /// <summary>
        /// Returns false only when not initialized; otherwise it passes IncindentXml to the navel
        /// and returns true.
        /// </summary>
        public bool ReportIncident(string IncidentID, ForensicsincidentType IncidentType, string MaliciousPath, string Action, string ProtectionName,
            long TimeStamp, int HitCount, string IncindentXml)
        {
            if (State != DAFState.Initialized)
            {
                m_Log.Error(_source, "CipollaNavel is not initialized, ReportIncident canceled");
                return false;
            }

            m_Log.InfoFormat(_source, "ReportIncident called");

            m_Navel.ReportIncident(IncindentXml);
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

        /// <summary>
        /// Reads policy ID 100, the same ID ConvertEPolicyTypeToPolicyID gives for
        /// ePolicyType_EFR_A, and returns the License text from its Updatability section. A
        /// deserialization failure is logged and swallowed, and a missing Updatability also gives
        /// string.Empty. If Updatability exists but has no License element, Licence is null and
        /// null is returned.
        /// </summary>
        public string GetLicenses()
        {
            if (State != DAFState.Initialized)
            {
                m_Log.Error(_source, "CipollaNavel is not initialized, ReportIncident canceled");
                return string.Empty;
            }

            m_Log.InfoFormat(_source, "GetLicenses called");

            string policyData = string.Empty;
            string policyMetadata = string.Empty;
            m_Navel.GetPolicy(100, ref policyData, ref policyMetadata);

            Updatability updatability = null;
            try
            {
                updatability = EFRPolicy.LoadPolicyFromString(policyData).Updatability;
            }
            catch
            {
                m_Log.Error(_source, "Can't read policy");
            }

            if (updatability == null)
            {
                return string.Empty;
            }

            return updatability.Licence;
        }

        //not relevant for ciolla
        public string GetLicensesFromEpsServer()
        {
            return string.Empty;
        }


        /// <summary>
        /// Forwards the status XML only when initialized; otherwise the status is dropped after
        /// logging.
        /// </summary>
        public void SendStatus(string StatusXML)
        {
            if (State != DAFState.Initialized)
            {
                m_Log.Error(_source, "CipollaNavel is not initialized, SendStatus canceled");
                return;
            }

            m_Log.InfoFormat(_source, "SendStatus called");

            m_Navel.SendStatus(StatusXML);
        }

        /// <summary>
        /// Inverse of CipollaDAFCallback.ConvertPolicyIDToEPolicyType, so both must change
        /// together. ePolicyType_ThreatEmulation, for example, gives 200; any other unlisted enum
        /// value throws.
        /// </summary>
        private int ConvertEPolicyTypeToPolicyID(ePolicyType policyType)
        {
            switch (policyType)
            {
                case ePolicyType.ePolicyType_EFR_A: return 100;
                case ePolicyType.ePolicyType_ThreatEmulation: return 200;
                case ePolicyType.ePolicyType_AntiBot: return 300;
                case ePolicyType.ePolicyType_CommonClientSettings: return 400;
                default:
                    throw new Exception(string.Format("PolicyType {0} not supported.", policyType));

            }
        }

        /// <summary>
        /// Gives the ID passed to RegisterBlade. Only these four blade types are accepted, e.g.
        /// e_BladeType_AntiBot gives 30; any other makes InitializeDAF throw.
        /// </summary>
        private int ConvertEBladeTypeToCipollaBladeId(eBladeType bladeType)
        {
            switch (bladeType)
            {
                case eBladeType.e_BladeType_EFR: return 10;
                case eBladeType.e_BladeType_ThreatEmulation: return 20;
                case eBladeType.e_BladeType_AntiBot: return 30;
                case eBladeType.e_BladeType_Remediation: return 50;
                default: throw new Exception(string.Format("Blade {0} not supported in Cipolla.", bladeType));
            }
        }
        public event EventHandler<PolicyReceivedEventArgs> PolicyReceived;
        public event EventHandler<ActivationStatusNotificationEventArgs> ActivationStatusChanged;
        public event EventHandler<PayloadArrivedEventArgs> PayloadArrived;
        public event EventHandler<XMLEventArgs> CommandRecieved;

        /// <summary>
        /// Copying the event to a local before the null check keeps a subscriber that unsubscribes
        /// between check and call from causing a null invocation. Handlers run on the thread that
        /// called into the callback.
        /// </summary>
        private void OnPolicyReceived(PolicyReceivedEventArgs policyReceivedEventArgs)
        {
            var handler = PolicyReceived;
            if (handler != null)
                handler(this, policyReceivedEventArgs);
        }

        /// <summary>
        /// Uses the same local-copy pattern as OnPolicyReceived for the CommandRecieved event.
        /// </summary>
        private void OnCommandRecieved(XMLEventArgs xmlEventArgs)
        {
            var handler = CommandRecieved;
            if (handler != null)
                handler(this, xmlEventArgs);
        }
    }
}
