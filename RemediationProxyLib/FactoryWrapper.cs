using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using RemediationServiceContractLib;

namespace RemediationProxyLib
{
    /// <summary>
    /// Builds the named-pipe duplex factory once, on first use, and hands out channels from it.
    /// Close discards it, so the next use builds a new one.
    /// </summary>
    public class FactoryWrapper
    {
        private object lock_ = new object();

        /// <summary>
        /// How long a channel of the net.tcp binding (used under Mono) is given to close.
        /// </summary>
        public static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(2);

        public FactoryWrapper(IRemediationClientCallback callback)
        {
            callback_ = callback;
        }
        
        private DuplexChannelFactory<IRemediationService> Factory
        {
            get 
            {
                lock (lock_)
                {
                    if (factory_ == null)
                    {
                        var context = new InstanceContext(callback_);
                        // Under Mono (no net.pipe client) the service is reached on net.tcp, with a
                        // short close timeout (ChannelWrapper enforces it there).
                        System.ServiceModel.Channels.Binding binding = RemediationServiceContrac.UseTcp
                            ? (System.ServiceModel.Channels.Binding)new NetTcpBinding(SecurityMode.None) { CloseTimeout = CloseTimeout }
                            : new NetNamedPipeBinding();
                        // An infinite receive timeout keeps the idle callback session from being
                        // dropped between notifications.
                        binding.ReceiveTimeout = TimeSpan.MaxValue;
                        var endpointAddress = new EndpointAddress(RemediationServiceContrac.UseTcp ? RemediationServiceContrac.RemediationTcpUri : RemediationServiceContrac.RemediationPipeUri);
                        factory_ = new DuplexChannelFactory<IRemediationService>(context, binding, endpointAddress);

                        // Lets the service impersonate the calling user while it handles a
                        // request.
                        factory_.Credentials.Windows.AllowedImpersonationLevel = System.Security.Principal.TokenImpersonationLevel.Impersonation;

                        // Add client message headers.
                        factory_.Endpoint.Behaviors.Add(new AddMessageHeadersBehavior());
                    }
                    return factory_; 
                }
                
            }
        }

        public IRemediationService CreateChannel()
        {
            // Mono opens the factory on its first CreateChannel; two threads doing that at once
            // make the second Open throw.
            lock (lock_)
            {
                try
                {
                    try
                    {
                        return Factory.CreateChannel();
                    }
                    catch (ObjectDisposedException)
                    {
                        // Under Mono closing or aborting a channel disposes what its factory made
                        // it with: the next channel comes from a new factory.
                        factory_ = null;
                        return Factory.CreateChannel();
                    }
                }
                catch (System.Net.Sockets.SocketException)
                {
                    // Mono connects a channel when it makes it; a refused connection leaves the
                    // factory disposed too.
                    factory_ = null;
                    throw;
                }
            }
        }

        
        /// <summary>
        /// Abort is the fallback when Close throws, so the factory is always released and cleared.
        /// </summary>
        public void Close()
        {
            lock (lock_)
            {
                if (factory_ != null)
                {
                    try
                    {
                        factory_.Close();
                    }
                    catch 
                    {
                        factory_.Abort();
                    }
                    factory_ = null;
                }
            }
            
        }
        
        private DuplexChannelFactory<IRemediationService> factory_;
        private IRemediationClientCallback callback_;

        #region ExtensionBehaviors

        // Behavior that can be added to the end point
        public class AddMessageHeadersBehavior : IEndpointBehavior
        {
            public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
            {
                clientRuntime.MessageInspectors.Add(new AddMessageHeadersInspector());
            
            }

            public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
            {
            }

            public void Validate(ServiceEndpoint endpoint)
            {
            }
        }

        /// <summary>
        /// Adds the same fixed "ClientRequest" header to every outgoing request.
        /// </summary>
        public class AddMessageHeadersInspector : IClientMessageInspector
        {
            // Called before a message is sent
            public object BeforeSendRequest(ref Message request, IClientChannel channel)
            {
                request.Headers.Add(MessageHeader.CreateHeader("ClientRequest", "Remediation","Please"));
                return null; // To avoid using the correlation state
            }

            // Called after a reply has been received
            public void AfterReceiveReply(ref Message reply, object correlationState)   
            {                
            }
        }

        #endregion ExtensionBehaviors
    }
}
