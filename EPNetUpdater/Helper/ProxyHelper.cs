/*
 * Chooses a proxy for the download hosts and keeps the chosen one in the registry so a later run
 * can fall back to it.
 */
using System;
using EPNetUtils.Helper.Log;

namespace EPNetUpdater.Helper
{
    public class ProxyHelper
    {
        private static Type _source = typeof(ProxyHelper);
        private static string _proxy;

        public static string GetProxy()
        {
            Uri uri = EPNetUtils.Helper.ProxyHelper.GetProxyUri(new Uri[] {new Uri("http://dl3.contoso.example"), new Uri("http://downloads.contoso.example"), new Uri("http://contoso.example")});
            // If no proxy is found for the three URIs, the last value saved in the registry is
            // used, which may be null. The result is kept in _proxy for SaveProxy.
            _proxy = uri == null ? RegistryHelper.GetLastWorkingProxy() : uri.AbsoluteUri;
            if (uri == null && !string.IsNullOrEmpty(_proxy))
                CallbackLogManager.Instance.InfoFormat(_source, "Unable to find proxy, using last working one {0}", _proxy);
            return _proxy;
        }

        public static void SaveProxy()
        {
            // SaveProxy writes only what the last GetProxy call produced. Before any call, or
            // after one that returned null, nothing is written.
            if (_proxy != null)
                RegistryHelper.SetLastWorkingProxy(_proxy);
        }

        public static void ClearProxy()
        {
            RegistryHelper.ClearLastWorkingProxy();
        }
    }
}
