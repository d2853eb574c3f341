/*
 * A GET configuration that adds nothing to the base defaults, so Provider and Uri still throw.
 */
namespace ReputationProvider.Core
{
    public class HttpConfigurationGetBase : HttpConfigurationBase, IHttpConfigurationGet
    {
        public HttpConfigurationGetBase() { }
        public HttpConfigurationGetBase(string resource) : base(resource) { }
    }
}
