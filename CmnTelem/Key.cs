using System;

namespace CmnTelem
{
    /// <summary>
    /// The names of the values an event carries. The last group is what every event carries
    /// (CTelemetry adds it); service and process names are the diagnostics' values.
    /// </summary>
    public enum Key
    {
        NONE,
        NO_KEY_MAPPING,
        ArchiveName,
        ArchiveNameValue,
        CD,
        EL,
        TINVALID,
        TLABEL,
        DaysLeftTrial,
        FilesDeleted,
        FilesSuccesfullyRestored,
        FilesSuccesfullyTreated,
        FilesUnsuccesfullyTreated,
        NumFilesRepaired,
        Message,
        MethodName,
        Payload,
        Reason,
        TimeTaken,
        Value,
        zacs_service_status,
        cposfw,
        cpepmon,
        epregflt,
        cpbak,
        EFRService,
        RemediationService,
        SBACipollaSrvHost,
        ZENLAVOUpdateService,
        MessageSentTime,
        EventType,
        UserName,
        DeviceId,
        SKU,
        OS,
        Architecture,
        OEM,
        Version,
    }

    public enum InstallTypes
    {
        Bundle,
        BundleForTelco,
        ESET,
        Standard,
    }

    public static class Utils
    {
        /// <summary>
        /// The key of that name (any case); NO_KEY_MAPPING when there is none.
        /// </summary>
        public static Key ParseKeyName(string name)
        {
            Key key;
            return Enum.TryParse(name, true, out key) ? key : Key.NO_KEY_MAPPING;
        }
    }
}
