namespace EPNetDAF
{
    /// <summary>
    /// Report Incident Type enum
    /// </summary>
    public enum ForensicsincidentType
    {
        /// <summary>
        /// The numeric value is passed as-is to the native ReportIncident call.
        /// </summary>
        ThreatEmulation = 11
    }

  
}
