/*
 * Entry point for looking up the reputation of a resource and for naming the provider that
 * answers.
 */
using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.Core.Enum;
using System.Web;
using System.Net.Http;

namespace ReputationProvider.Core
{
    public interface IProvider
    {
        JRepObject GetInfo(string resource);
        ReputationProviderType Provider { get; }
    }
}
