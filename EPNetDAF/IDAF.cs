/*
 * Contract for the DAF connector, which NetDAF implements. InitializeDAF must succeed before the
 * other calls do any work, and FinalizeDAF ends the session. In NetDAF, queries and sends return
 * an empty string or false instead of throwing when the connector is not ready. The events deliver
 * policy arrivals, activation status changes and payload responses pushed from the connector, and
 * State reports where the session stands.
 */
using System;
using System.Collections.Generic;
namespace EPNetDAF
{
    public interface IDAF
    {
        bool InitializeDAF(eBladeType bladeType, HashSet<ePAC> supportedActivationStatuses);
        void FinalizeDAF();
        String GetPolicy(ePolicyType policyType);
        Boolean ReportIncident(String IncidentID, ForensicsincidentType IncidentType, String MaliciousPath,
            String Action, String ProtectionName, Int64 TimeStamp, Int32 HitCount, String IncindentXml);
        Boolean SendDataToLogServer(Int32 eventId, String eventTypeString, LogConvertorSeverity severity, String productName, String productDescription, IEnumerable<String> userSpecificData);
        Boolean SendBladePayload(PayloadType payloadType, String payloadData);
        String GetLicenses();
        String GetLicensesFromEpsServer();
        void SendStatus(String StatusXML);
        event EventHandler<PolicyReceivedEventArgs> PolicyReceived;
        event EventHandler<ActivationStatusNotificationEventArgs> ActivationStatusChanged;
        event EventHandler<PayloadArrivedEventArgs> PayloadArrived;
        DAFState State { get; }
        event EventHandler<XMLEventArgs> CommandRecieved;
        
    }
    
}
