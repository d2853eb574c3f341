/*
 * Adds the POST body to the base configuration. Data exposes _data, which stays null until a
 * derived SetBodyContent fills it.
 */
using ReputationProvider.Core;

namespace ReputationProvider.Core
{
    public abstract class HttpConfigurationPostBase : HttpConfigurationBase, IHttpConfigurationPost
    {
        #region Protected Fields
        protected string _data;
        #endregion

        #region Constructors
        public HttpConfigurationPostBase() { }
        public HttpConfigurationPostBase(string resource) : base(resource) { }
        #endregion

        #region IHttpConfigurationPost
        public string Data
        {
            get { return _data; }
        }
        #endregion
    }
}
