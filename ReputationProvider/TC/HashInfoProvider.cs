/*
 * TC hash reputation provider built from the file-information configuration, the hash parser and
 * the token-retrying fetcher. GetHashInfo hands the hash to the inherited GetInfo.
 */
using ReputationProvider;
using ReputationProvider.Core;
using ReputationProvider.TC;
using ReputationProvider.Entities.TC;
using ReputationProvider.Entities.TC.Enum;
using ReputationProvider.Entities.Core;

namespace ReputationProvider.TC
{
    public class HashInfoProvider : ProviderBase<FileInfoConfiguration, HashInfoParser, DataFetcher>, IHashInfoProvider
    {
        public JRepObject GetHashInfo(string hash)
        {
            return GetInfo(hash);
        }
    }
}
