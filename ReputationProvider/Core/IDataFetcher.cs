/*
 * Contract for running one configured request and applying a final status step to its JRepObject.
 */
using ReputationProvider.Entities.Core;
using System.Net.Http;

namespace ReputationProvider.Core
{
    public interface IDataFetcher
    {
        JRepObject GetInfo(IHttpConfiguration configuration);
        JRepObject SetStatusCode(JRepObject obj);
    }
}
