/*
 * Wraps a WCF ChannelFactory and shares one AuthenticationSupplier between the header-adding
 * behaviour and every channel it creates. The pipe name comes from the endpoint URI. When any
 * created channel faults, the supplier is reset, so the next outgoing request fetches the token
 * from the pipe again.
 */
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WcfSecuredHelper;

namespace WcfSecuredHelper
{
    public class ChannelFactoryEx<TChannel>
    {
        private readonly ChannelFactory<TChannel> _factory;
        private readonly AuthenticationSupplier _authenticationSupplier;

        public ChannelFactoryEx(ChannelFactory<TChannel> factory)
        {

            _factory = factory;
            // For example, an address ending in /Services/Calc/ has last segment "Calc/", giving
            // pipe name "Calc". The host derives its pipe name the same way, so both ends meet.
            var endpointAddress = _factory.Endpoint.Address.Uri.Segments.Last().Trim('/');
            _authenticationSupplier = new AuthenticationSupplier(endpointAddress);
        }

        /// <summary>
        /// Without this call, requests carry no authentication header and the host's inspector
        /// rejects every request.
        /// </summary>
        public void AddSecureWcfBehaviour()
        {
            _factory.Endpoint.EndpointBehaviors.Add(new FillHeaderDataBehaviourExtension(_authenticationSupplier));
        }

        public ChannelEx<TChannel> CreateChannelEx()
        {
            return new ChannelEx<TChannel>(this);
        }

        internal TChannel CreateChannel()
        {
            var channel = _factory.CreateChannel();
            ((IChannel)channel).Faulted += Channel_Faulted;
            return channel;
        }

        private void Channel_Faulted(object sender, System.EventArgs e)
        {
            _authenticationSupplier.Reset();
        }
    }
}
