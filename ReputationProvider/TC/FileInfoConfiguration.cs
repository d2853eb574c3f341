/*
 * Builds the TC file-information POST request for one resource. The resource is sent both as a
 * query parameter and inside a JSON body, with the token and client key as headers and the TC
 * timeout. Provider and Uri are fixed, so an instance built without a resource still answers them.
 */
using System.Collections.Generic;
using ReputationProvider.Core;
using System;
using ReputationProvider.Entities.Core.Enum;
using ReputationProvider.Common.Helper;

namespace ReputationProvider.TC
{
    public class FileInfoConfiguration : HttpConfigurationPostBase
    {
        private Type _source = typeof(FileInfoConfiguration);
        private const string ClientKey = "Client-Key";
        private const string Token = "token";
        /// <summary>
        /// Doubled braces are literal braces for String.Format. For resource abc with findings on,
        /// the body is {"request": [{"resource": "abc", "findings": true}]}.
        /// </summary>
        private const string BodyContent = "{{\"request\": [{{\"resource\": \"{0}\", \"findings\": {1}}}]}}";

        public FileInfoConfiguration() { }

        /// <summary>
        /// The base constructor has already run the overridden SetQueryParms and SetTimeout, and
        /// running them again gives the same values. Only this body sets the POST body and the
        /// headers.
        /// </summary>
        public FileInfoConfiguration(string resource) :
            base(resource)
        {
            SetQueryParms(resource);
            SetBodyContent(resource);
            SetHeaders(resource);
            SetTimeout();
        }

        public override ReputationProviderType Provider
        {
            get
            {
                return ReputationProviderType.TC_FileInfo;
            }
        }

        public override Uri Uri
        {
            get
            {
                return ConfigurationManagerTC.Instance.TC_HashinfoUri;
            }
        }

        public override void SetHeaders(string resource)
        {
            Headers = new List<KeyValuePair<string, string>>();
            // GetToken returns the cached token and only calls the token service when none is
            // held.
            Headers.Add(new KeyValuePair<string, string>(Token, TokenGenerator.GetToken()));
            Headers.Add(new KeyValuePair<string, string>(ClientKey, ConfigurationManagerTC.Instance.TC_ClientKey));
        }

        public override void SetBodyContent(string resource)
        {
            // A bool formats as "True" or "False", so the flag is written out in lower case
            // to give a JSON literal, for example "findings": true.
            _data = String.Format(BodyContent, resource, RetrieveExtendedInformation ? "true" : "false");
        }

        public override void SetQueryParms(string resource)
        {
            _parms = new List<KeyValuePair<string, string>>();
            _parms.Add(new KeyValuePair<string, string>("resource", resource));
        }

        public override void SetTimeout()
        {
            _Timeout = ConfigurationManagerTC.Instance.TC_Timeout;
        }

        /// <summary>
        /// Sets the findings flag in the body; a subclass can return false to request no findings.
        /// </summary>
        protected virtual bool RetrieveExtendedInformation
        {
            get { return true; }
        }
    }
}
