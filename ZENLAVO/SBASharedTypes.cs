using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

[Serializable]
[GeneratedCode("xsd", "4.6.1055.0")]
public enum FileStatus
{
    Changed,
    Restored,
    RestoreFailed,
}

[Serializable]
[GeneratedCode("xsd", "4.6.1055.0")]
[XmlRoot(Namespace = "", IsNullable = false)]
public enum IncidentConfidenceEnum
{
    High,
    Medium,
    Low,
}

[Serializable]
[GeneratedCode("xsd", "4.6.1055.0")]
[XmlRoot(Namespace = "", IsNullable = false)]
public enum IncidentStateEnum
{
    New,
    Detected,
    Queued,
    Analyzing,
    ReportReady,
    ReportDeleted,
    Terminated,
}

[Serializable]
[GeneratedCode("xsd", "4.6.1055.0")]
[XmlRoot(Namespace = "", IsNullable = false)]
public enum IndicatorTypeEnum
{
    Url,
    File,
    MD5,
    IpAddress
}

[Serializable]
[GeneratedCode("xsd", "4.6.1055.0")]
[XmlRoot(Namespace = "", IsNullable = false)]
public enum TriggeredByEnum
{
    Unknown,
    AntiBot,
    Antimalware,
    URLF,
    ThreatEmulation,
    AntiRansomware,
    CommandLine,
    GatewayAM,
    GatewayAB,
    GatewayTE,
    GatewayURLF,
    GatewayDLP,
    Antex,
}
