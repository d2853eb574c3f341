using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WcfSecuredHelper;

namespace Security.Tests
{
    [ServiceContract]
    public interface IEcho
    {
        [OperationContract]
        string Echo(string text);
    }

    public class EchoService : IEcho
    {
        public string Echo(string text) { return text; }
    }

    [TestClass]
    public class WcfSecuredHelperTests
    {
        [TestMethod]
        public void HeaderValidatorRefusesMissingTokenAndPassesTheHostsToken()
        {
            var address = new Uri("net.tcp://127.0.0.1:" + TestPorts.Free() + "/echo");
            var binding = new NetTcpBinding(SecurityMode.None) { SendTimeout = TimeSpan.FromSeconds(3) };
            var host = new ServiceHost(typeof(EchoService));
            host.AddServiceEndpoint(typeof(IEcho), binding, address);
            host.AddSecureWcfBehaviour();
            host.Open();
            try
            {
                var validator = host.Description.Behaviors.First(b => b.GetType().Name == "WcfHeaderValidatorExtension");
                var token = (string)validator.GetType().GetField("_authentication", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(validator);

                var factory = new ChannelFactory<IEcho>(binding, new EndpointAddress(address));
                var channel = factory.CreateChannel();
                // Windows answers the refusal with a fault; Mono's WCF drops the reply, so the call times out.
                try { channel.Echo("no token"); Assert.Fail("a call without the token was served"); }
                catch (Exception e) when (e is FaultException || e is TimeoutException) { }

                channel = factory.CreateChannel();
                using (new OperationContextScope((IContextChannel)channel))
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("authentication", string.Empty, token));
                    Assert.AreEqual("with token", channel.Echo("with token"));
                }
                factory.Abort();
            }
            finally
            {
                host.Abort();
            }
        }
    }
}
