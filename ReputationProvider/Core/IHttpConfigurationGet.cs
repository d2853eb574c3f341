namespace ReputationProvider.Core
{
    public interface IHttpConfigurationGet : IHttpConfiguration
    {
    }
}
