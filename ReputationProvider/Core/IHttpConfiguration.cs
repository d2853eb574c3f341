/*
 * Describes one outbound request: target provider and address, headers, query parameters, proxy,
 * encoding and timeout. The Set methods derive parts of the request from a resource string, and
 * implementations may call them during construction.
 */
using System;
using ReputationProvider.Entities.Core.Enum;
using System.Net;
using System.Collections.Generic;
using System.Text;

namespace ReputationProvider.Core
{
    public interface IHttpConfiguration
    {

        ReputationProviderType Provider { get; }
        Uri Uri { get; }
        IList<KeyValuePair<string, string>> Headers { get; set; }
        int Timeout { get; }
        IWebProxy Proxy { get; }
        Encoding Encoding { get; }
        IList<KeyValuePair<string, string>> QueryParms { get; }

        void SetQueryParms(string resource);
        void SetBodyContent(string resource);
        void SetHeaders(string resource);
        void SetTimeout();
    }
}
