/*
 * Reads the TC endpoint, token and timeout settings once from app settings into one shared
 * instance, which the static Instance initializer creates.
 */
using System;
using EPNetUtils.Core;
using EPNetUtils.Helper;

namespace ReputationProvider.Common.Helper
{
    public partial class ConfigurationManagerTC : ConfigurationManagerBase
    {
        private ConfigurationManagerTC()
            : base(AssemblyHelper.GetCallingAssemblyPath())
        {
            // load TC parameters
            TC_HomePageUri = new Uri(_confManager.GetAppSetting<string>("TC_HomePageUri", null, true));
            // This and TC_TokenUri both resolve against TC_HomePageUri, which must be an absolute
            // URI or the Uri constructor throws UriFormatException.
            TC_HashinfoUri = new Uri(TC_HomePageUri, _confManager.GetAppSetting<string>("TC_Hashinfo_relativeUri", null, true));
            TC_EnableBase64 = _confManager.GetAppSetting<bool>("TC_EnableBase64", false, true);

            TC_TokenUri = new Uri(TC_HomePageUri, _confManager.GetAppSetting<string>("TC_Token_relativeUri", null, true));
            TC_ClientKey = _confManager.GetAppSetting<string>("TC_ClientKey", null, true);
            TC_TokenRetryCount = _confManager.GetAppSetting<int>("TC_TokenRetryCount", 0, true);

            TC_Timeout = _confManager.GetAppSetting<int>("TC_Timeout", 0, true);
        }

        /// <summary>
        /// Any exception thrown in the constructor shows up as a TypeInitializationException the
        /// first time Instance is read.
        /// </summary>
        public static ConfigurationManagerTC Instance { get; } = new ConfigurationManagerTC();
    }
}
