/*
 * Integer-backed enums shared by the collector: event and task kinds, upload destinations, content
 * types, reputation and trigger codes, and the outcomes of loading a policy. XmlSerializer reads
 * enum values by member name, so renaming a member breaks existing XML. The numbers matter
 * wherever a value is cast: a reputation check casts Reputation to another library's
 * classification enum, so renumbering breaks that comparison.
 */
using DataCollection.Settings;
using FR.Entities.Enums;

namespace DataCollection.Const
{
    public enum EventType: int
    {
        Unkwon = 0,
        EFRreportGeneration = 1,
        AntexDumpGeneration = 2,
        Cli = 3
    }

    public enum TaskType : int
    {
        None = 0,
        OnEvent = 1,
        Cli = 2,
        Scheduled = 3
    }

    public enum DestServer: int
    {
        None = 0,
        ZA = 1,
        SBA = 2
    }

    public enum CONTENT_TYPE : int
    {
        None = 0,
        eCT_XML = 1,
        eCT_BINARY = 2,
        eCT_JSON = 3,
        eCT_WWW_FORM = 4,
        /// <summary>
        /// 0x000003E8 is 1000 in decimal.
        /// </summary>
        eCT_WINDOWS_ICON = 0x000003E8
    }

    public enum ObfuscationTypes: int
    {
        None = 0,
        UN = 1,
        MN = 2,
        DN = 3
    }

    public enum TelemetryInformation : int
    {
        Ping = 104400
    }

    public enum Reputation : int
    {
        None = 0,
        Trusted = 1,
        Unknown = 2,
        Suspicious = 3,
        Malicious = 4,
        Unavailable = 5,
        Uncalculated = 6
    }

    public enum TriggerType : int
    {
        None = 0,
        AB = 1,
        AM = 2,
        URLF = 3,
        GWAM = 4,
        GWAB = 5,
        GWTE = 6,
        GWURLF = 7,
        GWDLP = 8,
        PushOperation = 9,
        ForensicsApi = 10,
        TE = 11,
        ANTEX = 12,
        AR = 13
    }
    /// <summary>
    /// Returned by Policy.Init(string): Faile when loading or parsing throws, SamePolicy when the
    /// pushed XML equals the loaded one ignoring case.
    /// </summary>
    public enum InitPolicy
    {
        Faile,
        Succeeded,
        SamePolicy
    }
    /// <summary>
    /// Chooses which file UpdatesManager.ReloadPolicyXml re-reads; None falls into its default
    /// branch, which only logs.
    /// </summary>
    public enum ConfigType
    {
        None,
        InternalPolicy,
        Policy
    }
}
