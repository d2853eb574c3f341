using System.Net;

namespace EPNetUtils.Helper
{
    public static class ProxyHelper
    {
        /// <summary>
        /// The system proxy with the current user's credentials.
        /// </summary>
        public static IWebProxy GetDefaultUserProxy()
        {
            var proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        /// <summary>
        /// The system proxy used for the first address that goes through one; null when all go direct.
        /// </summary>
        public static System.Uri GetProxyUri(System.Uri[] addresses)
        {
            var proxy = WebRequest.GetSystemWebProxy();
            foreach (var address in addresses)
            {
                if (!proxy.IsBypassed(address))
                {
                    var uri = proxy.GetProxy(address);
                    if (uri != null && uri != address)
                        return uri;
                }
            }
            return null;
        }
    }
}
