/*
 * POST fetcher for the TC service. When a request gets a 403, it forces a new token and flags the
 * result for retry, up to a limit held in the shared ConfigurationManagerTC.
 */
using ReputationProvider.Core;
using ReputationProvider.Entities.Core;
using System;
using EPNetUtils.Helper;
using ReputationProvider.Common.Helper;
using EPNetUtils.Helper.Message;
using System.Web;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using System.Net;
using EPNetUtils.Common.FlurorLog.Enum;
using EPNetUtils.Common.FlurorLog;
using ReputationProvider.Entities.Core.Enum;

namespace ReputationProvider.TC
{
    public class DataFetcher : DataFetcherBase
    {
        private Uri _TokenURI = ConfigurationManagerTC.Instance.TC_TokenUri;
        private Type _source = typeof(DataFetcher);

        public DataFetcher()
            : base(HttpVerbs.Post)
        {
            // The retry counter sits on a shared singleton, so every new fetcher resets it to 1
            // for all users, and each provider construction creates one.
            ConfigurationManagerTC.Instance.TC_TokenRetry = 1;
        }

        public override JRepObject OnHttpException(HttpException we, JRepObject obj)
        {
            // With TC_TokenRetryCount at 2, the first two 403s retry (counter 1, then 2). The
            // third 403, at counter 3, returns the error object unchanged.
            if (HTTPHelper.GetStatusCode(we) == HttpStatusCode.Forbidden && ConfigurationManagerTC.Instance.TC_TokenRetry <= ConfigurationManagerTC.Instance.TC_TokenRetryCount)
            {
                CallbackLogManager.Instance.DebugFormat(_source, "Retry {0}/{1} to get TC Token", ConfigurationManagerTC.Instance.TC_TokenRetry, ConfigurationManagerTC.Instance.TC_TokenRetryCount);
                string token = TokenGenerator.GetToken(forceGeneration: true);
                if (token != null)
                    ConfigurationManagerTC.Instance.TC_Token = token;
                obj.Retry = true;
                ConfigurationManagerTC.Instance.TC_TokenRetry++;
            }

            return obj;
        }
    }
}
