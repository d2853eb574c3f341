/*
 * Performs one HTTP request described by an IHttpConfiguration and wraps the outcome in a
 * JRepObject tagged with the configuration's provider. GetInfo picks GET or POST from the verb
 * given to the constructor and sends the request synchronously. A non-empty body passes through
 * PostFetchingData and is parsed as a JSON object. Exceptions raised while sending, reading or
 * parsing are caught and become a JRepObject with an error status and text. Subclasses adjust the
 * flow through PostFetchingData before parsing, OnHttpException after an HTTP error, and
 * SetStatusCode as the last step before returning.
 */
using System;
using ReputationProvider.Entities.Core;
using System.Net;
using System.Web;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using EPNetUtils.Helper;
using EPNetUtils.Common.FlurorLog;
using EPNetUtils.Common.FlurorLog.Enum;
using FR.Entities.Telemetry;
using Telemetry;

namespace ReputationProvider.Core
{
    public abstract class DataFetcherBase : IDataFetcher
    {
        private HttpVerbs _command;
        private Type _source = typeof(DataFetcherBase);
        public DataFetcherBase(HttpVerbs command)
        {
            _command = command;
        }

        public virtual JRepObject GetInfo(IHttpConfiguration configuration)
        {
            JRepObject obj = null;
            System.IO.Stream result = null;
            try
            {
                // Only Get selects the GET path, and every other verb is sent as a POST. The
                // configuration must then implement IHttpConfigurationPost, or the cast fails and
                // the general catch reports it as InternalServerError.
                if (_command == HttpVerbs.Get)
                {
                    var config = (IHttpConfigurationGet)configuration;
                    result = HTTPHelperV40.GetSync(config.Uri, config.QueryParms, config.Proxy, config.Headers, config.Timeout).Content.ReadAsStreamAsync().Result;
                }
                else
                {
                    var config = (IHttpConfigurationPost)configuration;
                    result = HTTPHelperV40.PostSync(config.Uri, config.Data, config.QueryParms, config.Proxy, config.Headers, config.Timeout).Content.ReadAsStreamAsync().Result;
                }

                // A missing or empty body is not parsed; it gives a provider-only object with
                // NoContent.
                if (result != null && result.Length != 0)
                {
                    result = PostFetchingData(result);
                    // A body that is not a JSON object throws here and is reported by the general
                    // catch as InternalServerError.
                    obj = new JRepObject(Newtonsoft.Json.Linq.JObject.Parse(result.ToString(System.Text.Encoding.UTF8)), configuration.Provider);
                    obj.StatusCode = HttpStatusCode.OK;
                }
                else
                {
                    obj = new JRepObject(configuration.Provider);
                    obj.StatusCode = HttpStatusCode.NoContent;
                }
            }
            catch (HttpException we)
            {
                string errorMessage =
                    String.Format("An HTTP error occurred in GetInfo - provider={0}", configuration.Provider);

                CallbackLogManager.Instance.Error(_source, errorMessage, we, TelemetryTypes.ReputationProviderError);
                
                // The status comes from the exception, so a 403 from the service stays a 403 in
                // the result that OnHttpException inspects.
                obj = GetReputationObject(configuration.Provider, HTTPHelper.GetStatusCode(we), we.Message);

                obj = OnHttpException(we, obj);
            }
            catch (Exception e)
            {
                string message;
                Exception newException;

                // Blocking on .Result wraps task failures in AggregateException. A cancelled
                // request, such as one whose timeout expired, shows up as an inner
                // OperationCanceledException and is logged as a timeout naming the configured
                // limit.
                if (e is AggregateException && (e as AggregateException).InnerException is OperationCanceledException)
                {
                    message = String.Format("HTTP timeout - provider={0}, timeout={1}", configuration.Provider, configuration.Timeout);
                    newException = new TimeoutException(message);
                }
                else
                {
                    message = String.Format("Unexcepted error in GetInfo - provider={0}", configuration.Provider);
                    newException = e;
                }

                CallbackLogManager.Instance.Error(_source, message, newException, TelemetryTypes.ReputationProviderError);

                // The status text is the whole exception text from ToString, not only the message
                // as in the HTTP case.
                obj = GetReputationObject(configuration.Provider, HttpStatusCode.InternalServerError, newException.ToString());
            }

            // Runs after the success, empty and error paths alike.
            obj = SetStatusCode(obj);

            return obj;
        }

        #region Private methods
        private static JRepObject GetReputationObject(Entities.Core.Enum.ReputationProviderType provider, HttpStatusCode statusCode, string message)
        {
            JRepObject obj = new JRepObject(provider);
            obj.StatusCode = statusCode;
            obj.StatusText = message;

            return obj;
        }
        #endregion

        #region Virtual methods
        public virtual JRepObject OnHttpException(HttpException we, JRepObject obj)
        {
            return obj;
        }

        public virtual JRepObject SetStatusCode(JRepObject obj)
        {
            return obj;
        }

        public virtual System.IO.Stream PostFetchingData(System.IO.Stream input)
        {
            return input;
        }
        #endregion
    }
}
