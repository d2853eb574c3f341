/*
 * Sets up the host side of the token exchange. It makes a random GUID string the shared token and
 * registers a service behaviour that checks that token on incoming requests. Once the host opens,
 * it starts ten threads that serve the token over a pipe named after the first endpoint.
 */
using System;
using System.Linq;
using System.ServiceModel;

namespace WcfSecuredHelper
{
    public static class SecureWcfBehaviourExtension
    {
        public static void AddSecureWcfBehaviour(this ServiceHost host)
        {
            var authentication = Guid.NewGuid().ToString();

            var behaviors = host.Description.Behaviors;

            if (behaviors.Find<WcfHeaderValidatorExtension>() == null)
            {
                behaviors.Add(new WcfHeaderValidatorExtension(authentication));
            }

            host.Opened += (sender, e) =>
            {
                // Only the first endpoint names the pipe; with no endpoints FirstOrDefault returns
                // null and this line throws inside the Opened handler.
                var baseAddress = host.Description.Endpoints.FirstOrDefault().Address.Uri.Segments.Last().Trim('/');

                var w = new RawPipeProcessSelector(authentication, baseAddress);
                w.Start(10);
            };
        }
    }
}
