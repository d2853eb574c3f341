/*
 * Gives the GET and POST configurations their defaults: UTF-8 encoding, the default user proxy, no
 * query parameters or headers, and a fixed default timeout. Provider and Uri throw
 * NotSupportedException, so a concrete configuration must override both before a fetcher can use
 * it.
 */
using EPNetUtils.Helper;
using ReputationProvider.Entities.Core.Enum;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace ReputationProvider.Core
{
    public abstract class HttpConfigurationBase : IHttpConfiguration
    {
        #region Protected Members
        protected IList<KeyValuePair<string, string>> _parms;
        protected IList<KeyValuePair<string, string>> _headers;
        protected int _Timeout;

        private const int DefaultTimeout = 30000;
        #endregion

        #region Constructors
        public HttpConfigurationBase()
        {
            SetTimeout();
        }

        /// <summary>
        /// SetQueryParms and SetTimeout are virtual, so this constructor already runs a derived
        /// class's overrides with the given resource.
        /// </summary>
        public HttpConfigurationBase(string resource)
        {
            SetQueryParms(resource);
            SetTimeout();
        }
        #endregion

        #region IHttpConfiguration
        public virtual Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }

        public virtual IList<KeyValuePair<string, string>> Headers
        {
            get { return _headers; }
            set { _headers = value; }
        }

        public virtual IList<KeyValuePair<string, string>> QueryParms
        {
            get { return _parms; }
        }

        public virtual ReputationProviderType Provider
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Fetched again from ProxyHelper on each read rather than stored.
        /// </summary>
        public virtual IWebProxy Proxy
        {
            get { return ProxyHelper.GetDefaultUserProxy(); }
        }

        public virtual Uri Uri
        {
            get { throw new NotSupportedException(); }
        }

        public virtual int Timeout
        {
            get { return _Timeout; }
        }

        public virtual void SetQueryParms(string resource)
        {
            // The base builds no parameters, so QueryParms stays null unless an override fills
            // _parms.
            _parms = null;
        }

        public virtual void SetBodyContent(string resource)
        {
        }

        public virtual void SetHeaders(string resource)
        {
        }

        public virtual void SetTimeout()
        {
            _Timeout = DefaultTimeout;
        }
        #endregion
    }
}
