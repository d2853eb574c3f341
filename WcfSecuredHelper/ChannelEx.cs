/*
 * Wraps a channel from ChannelFactoryEx and swaps in a fresh one whenever the current one faults,
 * so callers keep using Channel through the same wrapper. Each replacement is made by the factory,
 * which also clears the cached token on the fault.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using WcfSecuredHelper;

namespace WcfSecuredHelper
{
    public class ChannelEx<TChannel>
    {
        private readonly ChannelFactoryEx<TChannel> _factory;
        public TChannel Channel { get; internal set; }
        public CommunicationState State 
        {
            get{ return ((IChannel)Channel).State; }
        }

        internal ChannelEx(ChannelFactoryEx<TChannel> factory)
        {
            _factory = factory;
            Channel = _factory.CreateChannel();
            ((IChannel)Channel).Faulted += ChannelEx_Faulted;
        }

        void ChannelEx_Faulted(object sender, EventArgs e)
        {
            // The new channel gets this same handler, so renewal repeats on every later fault.
            Channel = _factory.CreateChannel();
            ((IChannel)Channel).Faulted += ChannelEx_Faulted;
        }
    }

}
