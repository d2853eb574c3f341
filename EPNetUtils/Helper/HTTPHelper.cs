using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;

namespace EPNetUtils.Helper
{
    public static class HTTPHelper
    {
        public static HttpStatusCode GetStatusCode(HttpException exception)
        {
            return (HttpStatusCode)exception.GetHttpCode();
        }
    }

    /// <summary>
    /// Synchronous HTTP over HttpClient; an answer outside 2xx throws HttpException with its code.
    /// </summary>
    public static class HTTPHelperV40
    {
        public static HttpResponseMessage GetSync(Uri uri, IList<KeyValuePair<string, string>> queryParms, IWebProxy proxy = null,
            IList<KeyValuePair<string, string>> headers = null, int timeOut = 30000)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, WithQuery(uri, queryParms)), proxy, headers, timeOut);
        }

        public static HttpResponseMessage PostSync(Uri uri, string data, IList<KeyValuePair<string, string>> queryParms, IWebProxy proxy = null,
            IList<KeyValuePair<string, string>> headers = null, int timeOut = 30000)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, WithQuery(uri, queryParms))
            {
                Content = new StringContent(data ?? string.Empty, Encoding.UTF8, "application/json")
            };
            return Send(request, proxy, headers, timeOut);
        }

        public static string ReadAsStringSync(HttpContent content)
        {
            return content.ReadAsStringAsync().Result;
        }

        private static Uri WithQuery(Uri uri, IList<KeyValuePair<string, string>> queryParms)
        {
            if (queryParms == null || queryParms.Count == 0)
                return uri;
            var query = string.Join("&", queryParms.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
            var builder = new UriBuilder(uri);
            builder.Query = string.IsNullOrEmpty(builder.Query) ? query : builder.Query.TrimStart('?') + "&" + query;
            return builder.Uri;
        }

        private static HttpResponseMessage Send(HttpRequestMessage request, IWebProxy proxy, IList<KeyValuePair<string, string>> headers, int timeOut)
        {
            var handler = new HttpClientHandler { Proxy = proxy, UseProxy = proxy != null };
            var client = new HttpClient(handler);
            if (timeOut > 0)
                client.Timeout = TimeSpan.FromMilliseconds(timeOut);
            foreach (var header in headers ?? new List<KeyValuePair<string, string>>())
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            var response = client.SendAsync(request).Result;
            if (!response.IsSuccessStatusCode)
                throw new HttpException((int)response.StatusCode, response.ReasonPhrase);
            return response;
        }
    }
}
