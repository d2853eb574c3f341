/*
 * Turns a fetched JRepObject into a parsed result, which may be a derived DTO.
 */
using EPNetUtils.Common;
using ReputationProvider.Entities.Core;

namespace ReputationProvider.Core
{
    public interface IParser
    {
        JRepObject Parse(JRepObject obj);
    }
}
