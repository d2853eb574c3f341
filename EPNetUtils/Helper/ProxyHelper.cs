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
    }
}
