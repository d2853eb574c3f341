namespace ZACSCommon
{
    /// <summary>
    /// The marketing codes (MID, CGID) the installer writes under the application's key.
    /// </summary>
    public static class MarketingUtils
    {
        public const string REG_ENTRY_MID = "MID";
        public const string REG_ENTRY_CGID = "CGID";
        public const string DEFAULT_MID = "0";
        public const string DEFAULT_CGID = "0";

        public static string MID { get; private set; } = DEFAULT_MID;
        public static string CGID { get; private set; } = DEFAULT_CGID;

        public static void SetMarketingCodes(string mid, string cgid)
        {
            MID = string.IsNullOrWhiteSpace(mid) ? DEFAULT_MID : mid;
            CGID = string.IsNullOrWhiteSpace(cgid) ? DEFAULT_CGID : cgid;
        }
    }
}
