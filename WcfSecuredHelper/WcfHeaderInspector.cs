/*
 * Server-side inspector that checks every incoming request for an "authentication" header, in the
 * empty namespace. It rejects the request with a FaultException unless the header equals the
 * host's token. A missing or unreadable header counts as null.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace WcfSecuredHelper
{
    class WcfHeaderInspector : IDispatchMessageInspector
    {
        private string _authentication;

        public WcfHeaderInspector(string authentication)
        {
            _authentication = authentication;
        }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {

            string authentication = null;
            try
            {
                // GetHeader throws when the header is absent; the catch leaves authentication
                // null, which fails the comparison below whenever the token is non-null.
                authentication = request.Headers.GetHeader<string>("authentication", string.Empty);
            }
            catch (Exception)
            {
                // message is client disconnection or pooling message. there is no authentication header.
            }
            // The comparison is ordinal and case-sensitive, so the header must match the token
            // exactly.
            if(authentication != _authentication)
            {
                throw new FaultException("authentication error");
            }
            // No correlation state is needed because BeforeSendReply does nothing.
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }
    }
}
