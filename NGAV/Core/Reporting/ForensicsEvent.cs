/*
 * Holds the process details and enforcement decision that Remediation.EnforceAction consumes,
 * copied once from a ProcessExecutionTree when the event is constructed.
 */
using NGAV.Const;
using NGAV.Core.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Process;
using NGAV.Tool;
using System;

namespace NGAV.Core.Reporting
{
    public class ForensicsEvent
    {
        public string incidentId { get; set; }  
        public int ProcessID { get; set; }
        public long processCreationTime { get; set; }              
        public string Path { get; set; }           
        public string MD5 { get; set; }
        public string PidCreationTime { get; set; }
        public bool IsEnforcementSuccessful { get; set; }
        public ComponentType ComponentType { get; set; }
        public EnforcementType EnforcementType { get; set; }
        public EnforcementAction EnforcementAction { get; set; }

        public ForensicsEvent(ProcessExecutionTree procInfo
                              , EnforcementType enforcementType
                              , EnforcementAction enforcementAction
                              , ComponentType componentType)
        {            
            // Each event gets a fresh GUID string as its incident ID, which Remediation passes to
            // the remediation service with each request for this event.
            this.incidentId             = Guid.NewGuid().ToString();
            this.ProcessID              = procInfo.Pid;
            this.processCreationTime    = procInfo.CreationTime;
            this.Path                   = procInfo.Path;
            this.MD5                    = procInfo.MD5;
            this.PidCreationTime        = procInfo.PidCreationTime;
            this.EnforcementType        = enforcementType;
            this.EnforcementAction      = enforcementAction;
            this.ComponentType          = componentType;
            // Starts false; Remediation.EnforceAction sets it true for Ignore and unlisted actions
            // and leaves it alone for Quarantine and Delete.
            this.IsEnforcementSuccessful = false;
        }
    }
}
