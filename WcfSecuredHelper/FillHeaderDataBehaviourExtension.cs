using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfSecuredHelper
{
    /// <summary>
    /// Client side of WcfHeaderValidatorExtension: every message a client endpoint sends carries
    /// the authentication header filled by FillHeaderDataMessageInspector.
    /// </summary>
    class FillHeaderDataBehaviourExtension : BehaviorExtensionElement, IEndpointBehavior
    {
        private readonly AuthenticationSupplier _authenticationSupplier;

        public FillHeaderDataBehaviourExtension(AuthenticationSupplier authenticationSupplier)
        {
            _authenticationSupplier = authenticationSupplier;
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.MessageInspectors.Add(new FillHeaderDataMessageInspector(_authenticationSupplier));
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

        public override Type BehaviorType
        {
            get { return typeof(FillHeaderDataBehaviourExtension); }
        }

        protected override object CreateBehavior()
        {
            return this;
        }
    }
}
