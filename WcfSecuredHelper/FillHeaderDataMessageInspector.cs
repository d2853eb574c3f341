/*
 * Client-side inspector that adds an "authentication" header, in the empty namespace, to every
 * outgoing request. The header holds the supplier's current token, and reading it may connect to
 * the pipe when nothing is cached.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace WcfSecuredHelper
{
    public class FillHeaderDataMessageInspector : IClientMessageInspector
    {
        private readonly AuthenticationSupplier _AuthenticationSupplier;
        public FillHeaderDataMessageInspector(AuthenticationSupplier authenticationSupplier)
        {
            _AuthenticationSupplier = authenticationSupplier;
        }
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            var header = MessageHeader.CreateHeader("authentication", string.Empty, _AuthenticationSupplier.AuthenticationString);
            request.Headers.Add(header);
            // No correlation state is returned because AfterReceiveReply does nothing with it.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
    }
}
