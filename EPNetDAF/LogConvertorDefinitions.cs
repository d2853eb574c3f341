/*
 * Enumerations whose members carry StringAttribute codes: log actions, log severities and payload
 * type names. NetDAF and CPLogBuilder turn severity and payload type values into strings with
 * GetEnumStringAttribute before they reach native code, so the attribute strings matter, not the
 * member order.
 */
using EPNetUtils.Attribute;




namespace EPNetDAF
{
    public enum LogConvertorAction
    {
        [StringAttribute("43")]
        Allow,
        [StringAttribute("32")]
        Quarantine,
        [StringAttribute("34")]
        Detect,
        [StringAttribute("42")]
        Prevent,
        [StringAttribute("44")]
        Inform,
        [StringAttribute("46")]
        Ask,        
        [StringAttribute("61")]
        Extract,

    }

    public enum LogConvertorSeverity
    {
        [StringAttribute("0")]
        NA,
        [StringAttribute("1")]
        Low,
        [StringAttribute("2")]
        Medium,
        [StringAttribute("3")]
        High,
        [StringAttribute("4")]
        Critical,
    }
    public enum PayloadType
    {
        [StringAttribute("INCIDENT_REPORT")]
        IncidentReport,
        [StringAttribute("EFR_INCIDENT_REPORT")]
        EFRIncidentReport
    }
}
