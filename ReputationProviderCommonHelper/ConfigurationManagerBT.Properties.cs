using System;

namespace ReputationProvider.Common.Helper
{
    public partial class ConfigurationManagerBT
    {
        public Uri BT_HomePageUri { get; private set; }
        public Uri BT_HashinfoUri { get; private set; }
        public string BT_UserName { get; private set; }
        public string BT_Password { get; private set; }
        public string BT_Flags { get; private set; }
        public int BT_TrustLevel { get; private set; }
        public int BT_ThreatLevel { get; private set; }
        public bool BT_EnableBase64 { get; private set; }
    }
}
