/*
 * Reads the VT API key, endpoints and flags once from app settings into one shared instance, which
 * the static Instance initializer creates.
 */
using System;
using EPNetUtils.Core;
using EPNetUtils.Helper;

namespace ReputationProvider.Common.Helper
{
    public sealed partial class ConfigurationManagerVT : ConfigurationManagerBase
    {
        private ConfigurationManagerVT()
            : base(AssemblyHelper.GetCallingAssemblyPath())
        {
            // load VT parameters
            VT_APIKey = _confManager.GetAppSetting<string>("VT_APIKey", null, true);
            VT_HomePageUri = new Uri(_confManager.GetAppSetting<string>("VT_HomePageUri", null, true));
            VT_FileReportUri = new Uri(VT_HomePageUri, _confManager.GetAppSetting<string>("VT_fileReport_relativeUri", null, true));
            VT_FileSearchUri = new Uri(VT_HomePageUri, _confManager.GetAppSetting<string>("VT_fileSearch_relativeUri", null, true));
            VT_AllInfo = _confManager.GetAppSetting<string>("VT_allinfo", null, true);
            VT_EnableBase64 = _confManager.GetAppSetting<bool>("VT_EnableBase64", false, true);
        }

        public static ConfigurationManagerVT Instance { get; } = new ConfigurationManagerVT();
    }
}
