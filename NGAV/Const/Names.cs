namespace NGAV.Const
{
    // Codes of the native feed, and the names the signatures and policy write (lower-case, as
    // they are compared with ToLower()).

    public enum AntiDebugFunctionTypeName
    {
        QueryDebugPort = 1,
        QueryKernelDebug,
        ModifyLdt,
        HideThread,
        SwitchDesktop,
        BlockInput,
        FindWndw
    }

    public enum HttpActionType
    {
        Get = 7,
        Head,
        Post,
        Put,
        Delete,
        Connect,
        Options,
        Trace,
        Intranparent
    }

    public enum ProcessOpType
    {
        Started = 17,
        Stopped = 18
    }

    public enum Triggers
    {
        TestModeRanking = 1,
        DummyPotFilesModified = 2,
        MBRDetection = 3
    }

    public enum DetectionConfidenceType
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public static class EnforcementTypeName
    {
        public const string detect = "detect";
        public const string prevent = "prevent";
        public const string silent = "silent";
    }

    public static class EnforcementActionName
    {
        public const string Ignore = "ignore";
        public const string Delete = "delete";
        public const string Quarantine = "quarantine";
    }

    public static class DetectionConfidenceName
    {
        public const string Low = "low";
        public const string Medium = "medium";
        public const string High = "high";
    }

    public static class ProcessTypesName
    {
        public const string Root = "root";
        public const string Child = "child";
    }

    public static class ComponentTypeName
    {
        public const string SenTree = "sentree";
        public const string Yara = "yara";
    }

    public static class DataTypeName
    {
        public const string File = "file";
        public const string Network = "network";
        public const string Process = "process";
        public const string Registry = "registry";
        public const string External = "external";
    }

    public static class FileOpMaskName
    {
        public const string create = "create";
        public const string write = "write";
        public const string read = "read";
        public const string rename = "rename";
        public const string delete = "delete";
    }

    public static class RegistryOpMaskName
    {
        public const string create = "create";
        public const string modify = "modify";
        public const string delete = "delete";
        public const string read = "read";
    }
}
