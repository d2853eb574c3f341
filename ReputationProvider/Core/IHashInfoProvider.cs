using ReputationProvider.Entities.Core;
using ReputationProvider.Entities.TC;
using ReputationProvider.Entities.TC.Enum;

namespace ReputationProvider.Core
{
    /// <summary>
    /// A hash lookup that gives the same result as GetInfo with the hash as the resource.
    /// </summary>
    public interface IHashInfoProvider : IProvider
    {
        /// <summary>
        /// Récupère la réputation d'un hash
        /// </summary>
        JRepObject GetHashInfo(string hash);
    }
}
