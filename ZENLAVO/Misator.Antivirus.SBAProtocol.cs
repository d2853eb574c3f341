using System;

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class Indicator
{

    private IndicatorTypeEnum indicatorTypeField;

    private string indicatorDataField;

    /// <remarks/>
    public IndicatorTypeEnum IndicatorType
    {
        get
        {
            return this.indicatorTypeField;
        }
        set
        {
            this.indicatorTypeField = value;
        }
    }

    /// <remarks/>
    public string IndicatorData
    {
        get
        {
            return this.indicatorDataField;
        }
        set
        {
            this.indicatorDataField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class SBAMessageInfo
{

    private string messageIDField;

    private int frameIndexField;

    private int totalNumOfFramesField;

    private System.DateTime timeField;

    /// <remarks/>
    public string MessageID
    {
        get
        {
            return this.messageIDField;
        }
        set
        {
            this.messageIDField = value;
        }
    }

    /// <remarks/>
    public int FrameIndex
    {
        get
        {
            return this.frameIndexField;
        }
        set
        {
            this.frameIndexField = value;
        }
    }

    /// <remarks/>
    public int TotalNumOfFrames
    {
        get
        {
            return this.totalNumOfFramesField;
        }
        set
        {
            this.totalNumOfFramesField = value;
        }
    }

    /// <remarks/>
    public System.DateTime Time
    {
        get
        {
            return this.timeField;
        }
        set
        {
            this.timeField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class RestoredFile
{

    private string originalFileNameField;

    private string restoredFileNameField;

    private bool successField;

    /// <remarks/>
    public string OriginalFileName
    {
        get
        {
            return this.originalFileNameField;
        }
        set
        {
            this.originalFileNameField = value;
        }
    }

    /// <remarks/>
    public string RestoredFileName
    {
        get
        {
            return this.restoredFileNameField;
        }
        set
        {
            this.restoredFileNameField = value;
        }
    }

    /// <remarks/>
    public bool Success
    {
        get
        {
            return this.successField;
        }
        set
        {
            this.successField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class AffectedFile
{

    private string originalFileNameField;

    private FileStatus statusField;

    private System.DateTime backupTimeField;

    /// <remarks/>
    public string OriginalFileName
    {
        get
        {
            return this.originalFileNameField;
        }
        set
        {
            this.originalFileNameField = value;
        }
    }

    /// <remarks/>
    public FileStatus Status
    {
        get
        {
            return this.statusField;
        }
        set
        {
            this.statusField = value;
        }
    }

    /// <remarks/>
    public System.DateTime BackupTime
    {
        get
        {
            return this.backupTimeField;
        }
        set
        {
            this.backupTimeField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class QuarantinedFile
{

    private string originalFileNameField;

    private bool isRestoredField;

    private bool isDeletedField;

    private System.DateTime quarantineTimeField;

    /// <remarks/>
    public string OriginalFileName
    {
        get
        {
            return this.originalFileNameField;
        }
        set
        {
            this.originalFileNameField = value;
        }
    }

    /// <remarks/>
    public bool IsRestored
    {
        get
        {
            return this.isRestoredField;
        }
        set
        {
            this.isRestoredField = value;
        }
    }

    /// <remarks/>
    public bool IsDeleted
    {
        get
        {
            return this.isDeletedField;
        }
        set
        {
            this.isDeletedField = value;
        }
    }

    /// <remarks/>
    public System.DateTime QuarantineTime
    {
        get
        {
            return this.quarantineTimeField;
        }
        set
        {
            this.quarantineTimeField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class TriggerProcess
{

    private string processNameField;

    private string hashField;

    private string signatureField;

    private string applicationDescriptionField;

    /// <remarks/>
    public string ProcessName
    {
        get
        {
            return this.processNameField;
        }
        set
        {
            this.processNameField = value;
        }
    }

    /// <remarks/>
    public string Hash
    {
        get
        {
            return this.hashField;
        }
        set
        {
            this.hashField = value;
        }
    }

    /// <remarks/>
    public string Signature
    {
        get
        {
            return this.signatureField;
        }
        set
        {
            this.signatureField = value;
        }
    }

    /// <remarks/>
    public string ApplicationDescription
    {
        get
        {
            return this.applicationDescriptionField;
        }
        set
        {
            this.applicationDescriptionField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class IncidentStatus
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    private System.DateTime incidentTimeField;

    private IncidentStateEnum incidentStateField;

    private TriggeredByEnum triggeredByField;

    private Indicator[] indicatorsListField;

    private string protectionNameField;

    private string actionField;

    private string reportPathField;

    private int numOfAffectedDataFilesField;

    private int numOfQuarantinedFilesField;

    private bool isRepairedField;

    private bool isUnquarantinedField;

    private TriggerProcess triggerField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public System.DateTime IncidentTime
    {
        get
        {
            return this.incidentTimeField;
        }
        set
        {
            this.incidentTimeField = value;
        }
    }

    /// <remarks/>
    public IncidentStateEnum IncidentState
    {
        get
        {
            return this.incidentStateField;
        }
        set
        {
            this.incidentStateField = value;
        }
    }

    /// <remarks/>
    public TriggeredByEnum TriggeredBy
    {
        get
        {
            return this.triggeredByField;
        }
        set
        {
            this.triggeredByField = value;
        }
    }

    /// <remarks/>
    public Indicator[] IndicatorsList
    {
        get
        {
            return this.indicatorsListField;
        }
        set
        {
            this.indicatorsListField = value;
        }
    }

    /// <remarks/>
    public string ProtectionName
    {
        get
        {
            return this.protectionNameField;
        }
        set
        {
            this.protectionNameField = value;
        }
    }

    /// <remarks/>
    public string Action
    {
        get
        {
            return this.actionField;
        }
        set
        {
            this.actionField = value;
        }
    }

    /// <remarks/>
    public string ReportPath
    {
        get
        {
            return this.reportPathField;
        }
        set
        {
            this.reportPathField = value;
        }
    }

    /// <remarks/>
    public int NumOfAffectedDataFiles
    {
        get
        {
            return this.numOfAffectedDataFilesField;
        }
        set
        {
            this.numOfAffectedDataFilesField = value;
        }
    }

    /// <remarks/>
    public int NumOfQuarantinedFiles
    {
        get
        {
            return this.numOfQuarantinedFilesField;
        }
        set
        {
            this.numOfQuarantinedFilesField = value;
        }
    }

    /// <remarks/>
    public bool IsRepaired
    {
        get
        {
            return this.isRepairedField;
        }
        set
        {
            this.isRepairedField = value;
        }
    }

    /// <remarks/>
    public bool IsUnquarantined
    {
        get
        {
            return this.isUnquarantinedField;
        }
        set
        {
            this.isUnquarantinedField = value;
        }
    }

    /// <remarks/>
    public TriggerProcess Trigger
    {
        get
        {
            return this.triggerField;
        }
        set
        {
            this.triggerField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class IncidentTableStatus
{

    private SBAMessageInfo messageInfoField;

    private IncidentStatus[] incidentsListField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public IncidentStatus[] IncidentsList
    {
        get
        {
            return this.incidentsListField;
        }
        set
        {
            this.incidentsListField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class FileRestorationStatus
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    private RestoredFile[] restoredFilesField;

    private bool isLastMessageField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public RestoredFile[] RestoredFiles
    {
        get
        {
            return this.restoredFilesField;
        }
        set
        {
            this.restoredFilesField = value;
        }
    }

    /// <remarks/>
    public bool IsLastMessage
    {
        get
        {
            return this.isLastMessageField;
        }
        set
        {
            this.isLastMessageField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class RestoreAffectedFilesCommand
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class AskAffectedDataFilesCommand
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class AffectedDataFilesStatus
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    private AffectedFile[] affectedFilesField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public AffectedFile[] AffectedFiles
    {
        get
        {
            return this.affectedFilesField;
        }
        set
        {
            this.affectedFilesField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class AskIncidentQuarantinedFilesCommand
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class IncidentQuarantinedFilesStatus
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    private QuarantinedFile[] quarantinedFilesField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public QuarantinedFile[] QuarantinedFiles
    {
        get
        {
            return this.quarantinedFilesField;
        }
        set
        {
            this.quarantinedFilesField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class RollbackWrongReportedIncidentCommand
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class RollbackWrongReportedIncidentStatus
{

    private SBAMessageInfo messageInfoField;

    private System.Guid incidentIDField;

    private QuarantinedFile[] unquarantinedFilesField;

    private bool isLastMessageField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public QuarantinedFile[] UnquarantinedFiles
    {
        get
        {
            return this.unquarantinedFilesField;
        }
        set
        {
            this.unquarantinedFilesField = value;
        }
    }

    /// <remarks/>
    public bool IsLastMessage
    {
        get
        {
            return this.isLastMessageField;
        }
        set
        {
            this.isLastMessageField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class RunInstallerPackageCommand
{

    private SBAMessageInfo messageInfoField;

    private string installerPackagePathField;

    private string installerPackageArgumentsField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public string InstallerPackagePath
    {
        get
        {
            return this.installerPackagePathField;
        }
        set
        {
            this.installerPackagePathField = value;
        }
    }

    /// <remarks/>
    public string InstallerPackageArguments
    {
        get
        {
            return this.installerPackageArgumentsField;
        }
        set
        {
            this.installerPackageArgumentsField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class InstallerPackageExecutionStatus
{

    private SBAMessageInfo messageInfoField;

    private int installerPIDField;

    private System.DateTime installerProcessCreationTimeField;

    private int installerProcessExitCodeField;

    /// <remarks/>
    public SBAMessageInfo MessageInfo
    {
        get
        {
            return this.messageInfoField;
        }
        set
        {
            this.messageInfoField = value;
        }
    }

    /// <remarks/>
    public int InstallerPID
    {
        get
        {
            return this.installerPIDField;
        }
        set
        {
            this.installerPIDField = value;
        }
    }

    /// <remarks/>
    public System.DateTime InstallerProcessCreationTime
    {
        get
        {
            return this.installerProcessCreationTimeField;
        }
        set
        {
            this.installerProcessCreationTimeField = value;
        }
    }

    /// <remarks/>
    public int InstallerProcessExitCode
    {
        get
        {
            return this.installerProcessExitCodeField;
        }
        set
        {
            this.installerProcessExitCodeField = value;
        }
    }
}

/// <remarks/>
[System.SerializableAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = true)]
public class EFREvent
{

    private IncidentConfidenceEnum incidentConfidenceField;

    private Indicator[] indicatorsListField;

    private TriggeredByEnum triggeredByField;

    private System.Guid incidentIDField;

    private long incidentTimeField;

    private string protectionNameField;

    private string actionField;

    /// <remarks/>
    public IncidentConfidenceEnum IncidentConfidence
    {
        get
        {
            return this.incidentConfidenceField;
        }
        set
        {
            this.incidentConfidenceField = value;
        }
    }

    /// <remarks/>
    public Indicator[] IndicatorsList
    {
        get
        {
            return this.indicatorsListField;
        }
        set
        {
            this.indicatorsListField = value;
        }
    }

    /// <remarks/>
    public TriggeredByEnum TriggeredBy
    {
        get
        {
            return this.triggeredByField;
        }
        set
        {
            this.triggeredByField = value;
        }
    }

    /// <remarks/>
    public System.Guid IncidentID
    {
        get
        {
            return this.incidentIDField;
        }
        set
        {
            this.incidentIDField = value;
        }
    }

    /// <remarks/>
    public long IncidentTime
    {
        get
        {
            return this.incidentTimeField;
        }
        set
        {
            this.incidentTimeField = value;
        }
    }

    /// <remarks/>
    public string ProtectionName
    {
        get
        {
            return this.protectionNameField;
        }
        set
        {
            this.protectionNameField = value;
        }
    }

    /// <remarks/>
    public string Action
    {
        get
        {
            return this.actionField;
        }
        set
        {
            this.actionField = value;
        }
    }
}
