using System;

namespace ReputationProvider.Common.Helper
{
    public partial class ConfigurationManagerTC
    {
        public Uri TC_HomePageUri { get; private set; }
        public Uri TC_HashinfoUri { get; private set; }
        public Uri TC_TokenUri { get; private set; }
        public bool TC_EnableBase64 { get; private set; }
        public string TC_ClientKey { get; private set; }
        public int TC_TokenRetryCount { get; private set; }
        public int TC_Timeout { get; private set; }

        public int TC_TokenRetry { get; set; }
        public string TC_Token { get; set; }
    }
}
