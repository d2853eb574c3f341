using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml.Linq;
using CipollaServiceLibrary;
using WcfSecuredHelper;

namespace SBAStub
{
    /// <summary>
    /// The agent as the UI sees it: register, push policies, send commands, ask for the status;
    /// the agent's status messages come back through the callback.
    /// </summary>
    public interface ISBAStub
    {
        void RegisterSBAStub(string name);
        void UnregisterSBAStub();
        void SetCallback(ISBAStubCallback callback);
        void AskForInitialStatus();
        void SetPolicy(int PolicyID, string PolicyData, string PolicyMetaData);
        void SendCommand(string commandXml);
        string GetMessageType(string messageXml);
        bool GetPolicy(ref string policy);
    }

    public interface ISBAStubCallback
    {
        void OnStatusReceived(string statusXml);
        void GetPolicy(int PolicyID, ref string policy, ref string template);
    }

    /// <summary>
    /// The UI's client of the hub's CipollaRoot service, over the token-secured channel. The
    /// endpoint is the client endpoint "CipollaRoot" of the process's config where there is one,
    /// else the hub's pipe.
    /// </summary>
    public class SBAStub : ISBAStub
    {
        private const string EndpointName = "CipollaRoot";
        private const int MainPolicyID = 100;
        private readonly Forwarder _forwarder = new Forwarder();
        private readonly ChannelEx<ICipollaRoot> _channel;

        public SBAStub()
        {
            var context = new InstanceContext(_forwarder);
            var factory = HasConfiguredEndpoint()
                ? new DuplexChannelFactory<ICipollaRoot>(context, EndpointName)
                : new DuplexChannelFactory<ICipollaRoot>(context, new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/CipollaRoot"));
            var secured = new ChannelFactoryEx<ICipollaRoot>(factory);
            secured.AddSecureWcfBehaviour();
            _channel = secured.CreateChannelEx();
        }

        public void RegisterSBAStub(string name) { _channel.Channel.RegisterSBAStub(name); }
        public void UnregisterSBAStub() { _channel.Channel.UnregisterSBAStub(); }
        public void SetCallback(ISBAStubCallback callback) { _forwarder.Target = callback; }
        public void AskForInitialStatus() { _channel.Channel.AskForInitialStatus(); }
        public void SetPolicy(int PolicyID, string PolicyData, string PolicyMetaData) { _channel.Channel.SetPolicy(PolicyID, PolicyData, PolicyMetaData); }
        public void SendCommand(string commandXml) { _channel.Channel.SendCommand(commandXml); }

        /// <summary>
        /// The name of the message's root element; empty when it is no XML.
        /// </summary>
        public string GetMessageType(string messageXml)
        {
            try { return XElement.Parse(messageXml).Name.LocalName; }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// The main policy as the UI side makes it now.
        /// </summary>
        public bool GetPolicy(ref string policy)
        {
            var callback = _forwarder.Target;
            if (callback == null)
                return false;
            string template = "";
            callback.GetPolicy(MainPolicyID, ref policy, ref template);
            return true;
        }

        private static bool HasConfiguredEndpoint()
        {
            var client = ConfigurationManager.GetSection("system.serviceModel/client") as ClientSection;
            return client != null && client.Endpoints.Cast<ChannelEndpointElement>().Any(e => e.Name == EndpointName);
        }

        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private class Forwarder : ICipollaRootCallback
        {
            public volatile ISBAStubCallback Target;

            public void OnStatusReceived(string statusXml) { var t = Target; if (t != null) t.OnStatusReceived(statusXml); }
        }
    }
}
