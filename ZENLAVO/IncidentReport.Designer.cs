/// <remarks/>
public enum IndicatorTypeEnum {
    
    /// <remarks/>
    FileHash,
    
    /// <remarks/>
    FilePath,
    
    /// <remarks/>
    Behavior,
    
    /// <remarks/>
    HighCPUUsageByProcess,
}

/// <remarks/>
public enum FileStatus {
    
    /// <remarks/>
    Affected,
    
    /// <remarks/>
    NotFound,

    /// <remarks/>
    Inaccessible
}

/// <remarks/>
public enum IncidentStateEnum {
    
    /// <remarks/>
    Ongoing,
    
    /// <remarks/>
    Done,
}

/// <remarks/>
public enum TriggeredByEnum {
    
    /// <remarks/>
    Realtime,
    
    /// <remarks/>
    OnDemand,
    
    /// <remarks/>
    Manual,
}

/// <remarks/>
public enum IncidentConfidenceEnum {
    
    /// <remarks/>
    None,
    
    /// <remarks/>
    Low,
    
    /// <remarks/>
    Medium,
    
    /// <remarks/>
    High,
}
