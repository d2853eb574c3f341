using System.ServiceModel;

namespace CipollaServiceLibrary
{
    /// <summary>
    /// Calls to the hub are two-way: each carries the authentication header, which Mono's WCF
    /// adds to request-reply messages only. Calls back to the clients are one-way.
    ///
    /// The blade side of the hub: a blade registers, asks for policies, and sends its status and
    /// incidents; the hub pushes policies and commands back through the callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICipollaCallback), SessionMode = SessionMode.Required)]
    public interface ICipolla
    {
        [OperationContract]
        void RegisterBlade(int bladeId);

        [OperationContract]
        void UnregisterBlade();

        /// <summary>
        /// Non-zero when the hub holds the policy.
        /// </summary>
        [OperationContract]
        int GetPolicy(int policyId, out string policyData, out string policyMetaData);

        [OperationContract]
        void SendStatus(string statusXml);

        [OperationContract]
        void ReportIncident(string incidentXml);
    }

    public interface ICipollaCallback
    {
        [OperationContract(IsOneWay = true)]
        void SetPolicy(int policyId, string policyData, string policyMetaData);

        [OperationContract(IsOneWay = true)]
        void OnAskingForInitialStatus();

        [OperationContract(IsOneWay = true)]
        void OnCommandReceived(string commandXml);

        [OperationContract(IsOneWay = true)]
        void OnIncidentReported(string incidentXml);
    }

    /// <summary>
    /// The UI side of the hub: the UI stub registers, sets policies, sends commands and asks the
    /// blades for their status; the blades' status comes back through the callback.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(ICipollaRootCallback), SessionMode = SessionMode.Required)]
    public interface ICipollaRoot
    {
        [OperationContract]
        void RegisterSBAStub(string name);

        [OperationContract]
        void UnregisterSBAStub();

        [OperationContract]
        void SetPolicy(int policyId, string policyData, string policyMetaData);

        [OperationContract]
        void SendCommand(string commandXml);

        [OperationContract]
        void AskForInitialStatus();
    }

    public interface ICipollaRootCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnStatusReceived(string statusXml);
    }
}
