using System;

namespace ZENLAVO.SBA
{
    public delegate void RepairBeginEventHandler(object sender, RepairBeginEventArgs e);
    public delegate void RepairProgressEventHandler(object sender, RepairProgressEventArgs e);
    public delegate void RestoreBeginEventHandler(object sender, RestoreBeginEventArgs e);
    public delegate void RestoreProgressEventHandler(object sender, RestoreProgressEventArgs e);

    public class ARDetectionEventArgs : EventArgs
    {
        public IncidentStatus incident { get; set; }
    }

    public class ConnectionCompleteEventArgs : EventArgs
    {
        public IncidentTableStatus IncidentTable { get; set; }
    }

    public class RepairBeginEventArgs : EventArgs
    {
        public Guid IncidentId { get; set; }
    }

    public class RepairProgressEventArgs : EventArgs
    {
        public FileRestorationStatus restorationStatus { get; set; }
    }

    public class RestoreBeginEventArgs : EventArgs
    {
        public IncidentStatus Incident { get; set; }
    }

    public class RestoreProgressEventArgs : EventArgs
    {
        public RollbackWrongReportedIncidentStatus RollbackStatus { get; set; }
    }

    public class IncidentSummary
    {
        public int NumberOfAffectedFiles { get; set; }
        public int NumberOfQurantinedFiles { get; set; }
    }
}
