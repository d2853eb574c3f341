/*
 * Reads the BT connection settings once from app settings and exposes them through one shared
 * instance, which the static Instance initializer builds with the private constructor.
 */
using System;
using EPNetUtils.Core;
using EPNetUtils.Helper;

namespace ReputationProvider.Common.Helper
{
    public sealed partial class ConfigurationManagerBT : ConfigurationManagerBase
    {
        private ConfigurationManagerBT()
            : base(AssemblyHelper.GetCallingAssemblyPath())
        {
            // load BT info parameters
            BT_HomePageUri = new Uri(_confManager.GetAppSetting<string>("BT_HomePageUri", null, true));
            BT_HashinfoUri = new Uri(BT_HomePageUri, _confManager.GetAppSetting<string>("BT_Hashinfo_relativeUri", null, true));
            BT_UserName = _confManager.GetAppSetting<string>("BT_UserName", null, true);
            BT_Password = _confManager.GetAppSetting<string>("BT_Password", null, true);
            BT_Flags = _confManager.GetAppSetting<string>("BT_Flags", null, true);
            BT_TrustLevel = _confManager.GetAppSetting<int>("BT_TrustLevel", 0, true);
            BT_ThreatLevel = _confManager.GetAppSetting<int>("BT_ThreatLevel", 0, true);
            BT_EnableBase64 = _confManager.GetAppSetting<bool>("BT_EnableBase64", false, true);
        }

        public static ConfigurationManagerBT Instance { get; } = new ConfigurationManagerBT();
    }
}
