using System;

namespace ReputationProvider.Common.Helper
{
    public partial class ConfigurationManagerVT
    {
        public string VT_APIKey { get; private set; }
        public Uri VT_HomePageUri { get; private set; }
        public Uri VT_FileReportUri { get; private set; }
        public Uri VT_FileSearchUri { get; private set; }
        public string VT_AllInfo { get; private set; }
        public bool VT_EnableBase64 { get; private set; }
    }
}
