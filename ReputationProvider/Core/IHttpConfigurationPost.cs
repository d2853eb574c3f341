/*
 * Adds a string body to the request description, which DataFetcherBase passes to the POST call.
 */
namespace ReputationProvider.Core
{
    public interface IHttpConfigurationPost : IHttpConfiguration
    {
        #region Properties
        string Data { get; }
        #endregion
    }
}
