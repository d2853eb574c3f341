using ReputationProvider.Core;
using ReputationProvider.Entities.Core;

namespace ReputationProvider
{
    public abstract partial class ProviderBase<Configuration, Parser, DataFetcher>
    {
        /// <summary>
        /// Builds a fresh configuration for the resource on each call, so a retry after a refused
        /// token carries the new one, then fetches and parses the answer.
        /// </summary>
        public JRepObject GetInfo(string resource)
        {
            var configuration = new Configuration();
            configuration.SetQueryParms(resource);
            configuration.SetBodyContent(resource);
            configuration.SetHeaders(resource);
            configuration.SetTimeout();
            _configuration = configuration;
            return _parser.Parse(_dataFetcher.GetInfo(configuration));
        }
    }
}
