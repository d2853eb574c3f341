/*
 * Builds a provider from a configuration type, a parser type and a fetcher type, creating one of
 * each through its parameterless constructor. The configuration created here gets no resource, so
 * it only serves fixed values such as Provider.
 */
using ReputationProvider.Core;
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.Core.Enum;
using System.Web;
using EPNetUtils.Helper;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using ReputationProvider.Entities.TC;
using Newtonsoft.Json.Linq;
using EPNetUtils.Helper.Message;

namespace ReputationProvider
{
    public abstract partial class ProviderBase<Configuration, Parser, DataFetcher> : IProvider
            where Configuration : IHttpConfiguration, new()
            where Parser : IParser, new()
            where DataFetcher : DataFetcherBase, new()
    {
        private Parser _parser;
        private DataFetcher _dataFetcher;
        private Configuration _configuration;

        /// <summary>
        /// Explicit implementation, so it can be reached only through an IProvider reference.
        /// </summary>
        ReputationProviderType IProvider.Provider
        {
            get { return _configuration.Provider; }
        }

        public ProviderBase()
        {
            _parser = new Parser();
            _dataFetcher = new DataFetcher();
            _configuration = new Configuration();
        }
    }
}
