/*
 * Service behaviour that attaches a WcfHeaderInspector carrying the shared token to every endpoint
 * of every channel dispatcher. It does this when the host applies dispatch behaviours, so each
 * request is checked before it reaches an operation. It also derives from BehaviorExtensionElement
 * and returns itself from CreateBehavior. Its binding-parameter and validation members do nothing.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WcfSecuredHelper
{
    class WcfHeaderValidatorExtension: BehaviorExtensionElement, IServiceBehavior
    {
        private string _authentication;
        public WcfHeaderValidatorExtension(string authentication)
        {
            _authentication = authentication;
        }
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            for (int i = 0; i < serviceHostBase.ChannelDispatchers.Count; i++)
            {
                // Entries of ChannelDispatchers that are not ChannelDispatcher instances are
                // skipped and get no inspector.
                var cd = serviceHostBase.ChannelDispatchers[i] as ChannelDispatcher;
                if (cd != null)
                {
                    foreach (var ed in cd.Endpoints)
                    {
                        // Each endpoint dispatcher gets its own inspector instance, all holding
                        // the same token.
                        var inspector = new WcfHeaderInspector(_authentication);
                        ed.DispatchRuntime.MessageInspectors.Add(inspector);
                    }
                }
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, 
                                         ServiceHostBase serviceHostBase,
                                         Collection<ServiceEndpoint> endpoints, 
                                         BindingParameterCollection bindingParameters)
        {
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// BehaviorType and CreateBehavior let the class act as a configuration extension element,
        /// and CreateBehavior hands back this instance together with its token.
        /// </summary>
        public override Type BehaviorType
        {
            get { return typeof(WcfHeaderValidatorExtension); }
        }

        protected override object CreateBehavior()
        {
            return this;
        }

        
    }
}
