/*
 * Declares the contract a client uses to reach the AR service: listing incidents and their
 * affected or quarantined files, repairing or rolling back an incident, switching blades and
 * monitoring mode, running an installer and checking liveness. Callers learn of connection
 * completion through an event and of AR events through a registered listener delegate.
 */
using System;

namespace ARAPI
{
    public delegate void ARAPIConnectionEventHandler(object sender, ARAPIConnectionEventArgs e);

    public delegate void AREventListener(AREvent arEvent);

    public enum AREventType : int
    {
        ARDetection,
        QuarantineComplete,
        FileRestorationStatus,
        FileRestorationComplete,
        RollbackStatus,
        RollbackComplete,
    }

    public interface ARAPI_Intf
    {
        event ARAPIConnectionEventHandler ARAPIConnectionCompleteEvent;

        void ReloadConnection();
        IncidentStatus[] GetIncidents();
        AffectedDataFilesStatus GetAffectedFiles(Guid incidentID);
        IncidentQuarantinedFilesStatus GetQuarantinedFiles(Guid incidentID);
        bool RegisterEventListener(AREventListener eventListener);
        bool RepairEncryptedFiles(Guid IncidentId);
        bool RollbackIncident(IncidentStatus Incident);
        bool AreBladesEnabled();
        bool EnableBlades();
        bool DisableBlades();
        bool EnableMonitoringMode();
        bool DisableMonitoringMode();
        /// <summary>
        /// When no arguments are passed, the installer runs with "/S".
        /// </summary>
        InstallerPackageExecutionStatus RunInstaller(string installerPath, string args = "/S");
        bool HeartBeat();
    }
}
