/*
 * Keeps one shared TC token and fetches a new one from the token URI when none is cached or a
 * caller forces it. Requests send the client key as a header and use the TC timeout, and only an
 * OK response replaces the cached token. Both methods take the same lock, so two callers cannot
 * generate a token at once.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using EPNetUtils.Helper;
using ReputationProvider.Core;
using System.Web;
using ReputationProvider.Common.Helper;
using EPNetUtils.Common.FlurorLog.Enum;
using System.Runtime.Caching;
using EPNetUtils.Common.FlurorLog;
using EPNetUtils.Helper.Message;
using EPNetUtils.Helper.Log;
using EPNetUtils.Core;
using EPNetUtils.Helper.Cache;
using FR.Entities.Telemetry;
using Telemetry;

namespace ReputationProvider.TC
{
    public static class TokenGenerator
    {
        #region Private fields
        private static Type _source = typeof(TokenGenerator);
        private static object _lock = new object();
        /// <summary>
        /// Stays null until the first OK response; a failed attempt leaves the previous value in
        /// place.
        /// </summary>
        private static string _token;
        internal const string ClientKey = "Client-Key";
        #endregion

        #region Internal methods
        internal static void GenerateToken(string clientKey)
        {
            // GetToken already holds this lock when it calls in. C# locks are reentrant, so taking
            // it again does not block.
            lock (_lock)
            {
                try
                {
                    CallbackLogManager.Instance.Debug(_source, "Generate TC Token");
                    var response = HTTPHelperV40.GetSync(ConfigurationManagerTC.Instance.TC_TokenUri, null, headers: new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>(ClientKey, ConfigurationManagerTC.Instance.TC_ClientKey) }, timeOut: ConfigurationManagerTC.Instance.TC_Timeout);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        _token = HTTPHelperV40.ReadAsStringSync(response.Content);
                        CallbackLogManager.Instance.Debug(_source, "TC Token generated");
                    }
                }
                catch (Exception e)
                {
                    string message;
                    Exception newException;

                    // A timeout comes out of the blocking call as an AggregateException around an
                    // OperationCanceledException and is logged as a TimeoutException.
                    if (e is AggregateException && (e as AggregateException).InnerException is OperationCanceledException)
                    {
                        message = "HTTP timeout - Unable to generate token";
                        newException = new TimeoutException(message);
                    }
                    else
                    {
                        message = "Unable to generate token";
                        newException = e;
                    }

                    CallbackLogManager.Instance.Error(_source, message, newException, TelemetryTypes.ReputationProviderError);
                }
            }
        }
        #endregion

        #region Public methods
        public static string GetToken(bool forceGeneration = false)
        {
            lock (_lock)
            {
                // With a cached token and forceGeneration false, no request is made and the cached
                // value is returned.
                if (string.IsNullOrEmpty(_token) | forceGeneration)
                {
                    GenerateToken(ConfigurationManagerTC.Instance.TC_ClientKey);
                }

                return _token;
            }
        }
        #endregion
    }
}
