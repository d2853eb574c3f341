using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml.Linq;
using CipollaServiceLibrary;
using WcfSecuredHelper;

namespace BladeNavel
{
    public enum BladeIDs
    {
        E_BLADE_CIPOLLA = 1
    }

    public enum PolicyIDs
    {
        ePolicyEfrConfig = 100
    }

    /// <summary>
    /// What the hub pushes to a blade.
    /// </summary>
    public interface IBladeNavelCallback
    {
        void SetPolicy(int PolicyID, string policyData, string policyMetaData);
        void OnAskingForInitialStatus();
        void OnCommandReceived(string CommandXML);
        void OnIncidentReported(string IncidentXML);
    }

    /// <summary>
    /// A blade's client of the Cipolla hub, over the token-secured channel. The endpoint is the
    /// client endpoint "Cipolla" of the process's config where there is one, else the hub's pipe.
    /// </summary>
    public class BladeNavel
    {
        private const string EndpointName = "Cipolla";
        private readonly Forwarder _forwarder = new Forwarder();
        private readonly ChannelEx<ICipolla> _channel;

        public BladeNavel()
        {
            var context = new InstanceContext(_forwarder);
            var factory = HasConfiguredEndpoint()
                ? new DuplexChannelFactory<ICipolla>(context, EndpointName)
                : new DuplexChannelFactory<ICipolla>(context, new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/Cipolla"));
            var secured = new ChannelFactoryEx<ICipolla>(factory);
            secured.AddSecureWcfBehaviour();
            _channel = secured.CreateChannelEx();
        }

        public void SetCallback(IBladeNavelCallback callback)
        {
            _forwarder.Target = callback;
        }

        public void RegisterBlade(int bladeId)
        {
            _channel.Channel.RegisterBlade(bladeId);
        }

        public void UnregisterBlade()
        {
            _channel.Channel.UnregisterBlade();
        }

        /// <summary>
        /// Non-zero when the hub holds the policy; the two strings are then filled.
        /// </summary>
        public int GetPolicy(int policyId, ref string policyData, ref string policyMetaData)
        {
            return _channel.Channel.GetPolicy(policyId, out policyData, out policyMetaData);
        }

        public void SendStatus(string statusXml)
        {
            _channel.Channel.SendStatus(statusXml);
        }

        public void ReportIncident(string incidentXml)
        {
            _channel.Channel.ReportIncident(incidentXml);
        }

        /// <summary>
        /// The name of the message's root element; null when it is no XML.
        /// </summary>
        public string GetMessageType(string xml)
        {
            try { return XElement.Parse(xml).Name.LocalName; }
            catch (Exception) { return null; }
        }

        private static bool HasConfiguredEndpoint()
        {
            var client = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
            return client != null && client.Endpoints.Cast<ChannelEndpointElement>().Any(e => e.Name == EndpointName);
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class Forwarder : ICipollaCallback
        {
            public volatile IBladeNavelCallback Target;

            public void SetPolicy(int policyId, string policyData, string policyMetaData) { var t = Target; if (t != null) t.SetPolicy(policyId, policyData, policyMetaData); }
            public void OnAskingForInitialStatus() { var t = Target; if (t != null) t.OnAskingForInitialStatus(); }
            public void OnCommandReceived(string commandXml) { var t = Target; if (t != null) t.OnCommandReceived(commandXml); }
            public void OnIncidentReported(string incidentXml) { var t = Target; if (t != null) t.OnIncidentReported(incidentXml); }
        }
    }
}
