using EPNetUtils.Helper;

namespace EPNetUtils.Core
{
    /// <summary>
    /// Base of the settings classes that read their own assembly's X.dll.config.
    /// </summary>
    public abstract class ConfigurationManagerBase
    {
        protected ConfigurationManagerHelper _confManager;

        protected ConfigurationManagerBase(string assemblyPath)
        {
            _confManager = new ConfigurationManagerHelper(ConfigurationManagerHelper.GetConfigurationFile(assemblyPath));
        }
    }
}
