/*
 * Defines the contract shared by the remediation service and its clients: where they connect, the
 * data records they exchange, the enums coded into those records, and the duplex service
 * interface. A client opens a session with IRemediationService, which the contract requires, and
 * sends requests that carry their own request id. Results come back asynchronously through
 * IRemediationClientCallback.Notify as a RequestInfo. The list queries return ids through out
 * parameters, and those ids are then passed to the GetXById operations to fetch Request,
 * Quarantine or TerminatedProcess records.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.IO;
using System.Runtime.Serialization;

namespace RemediationServiceContractLib
{
    /// <summary>
    /// Holds the endpoint addresses, so that the service and its clients build the same address
    /// from one place.
    /// </summary>
    public static class RemediationServiceContrac
    {
        /// <summary>
        /// Named-pipe address on the local machine, so it can only be reached by processes on the
        /// same host.
        /// </summary>
        public static string RemediationPipeUri { get { return "net.pipe://localhost/fileremediationservice"; } }

        /// <summary>
        /// Mono's WCF has no net.pipe client: there, service and clients meet on net.tcp on this
        /// machine, at the port in the environment variable REMEDIATION_TCP_PORT (8087 if unset).
        /// </summary>
        public static bool UseTcp { get { return Type.GetType("Mono.Runtime") != null; } }

        public static string RemediationTcpUri
        {
            get { return "net.tcp://127.0.0.1:" + (Environment.GetEnvironmentVariable("REMEDIATION_TCP_PORT") ?? "8087") + "/fileremediationservice"; }
        }
    }

    /// <summary>
    /// A quarantined file as it is stored by the service and returned by GetQuarantineById.
    /// RestoreId and DeleteId are nullable, so a record can exist without either id.
    /// </summary>
    [DataContract]
    public class Quarantine
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public ClientIdentifier ClientId { get; set; }
        [DataMember]
        public DateTime DateTime { get; set; }
        [DataMember]
        public string OriginalPath { get; set; }
        [DataMember]
        public string ArchivePath { get; set; }
        [DataMember]
        public ulong ArchiveSize { get; set; }
        [DataMember]
        public string Password { get; set; }
        [DataMember]
        public byte[] MD5 { get; set; }
        [DataMember]
        public ulong Size { get; set; }
        [DataMember]
        public FileAttributes Attributes { get; set; }
        [DataMember]
        public DateTime LastModificationTime { get; set; }
        [DataMember]
        public string Owner { get; set; }
        [DataMember]
        public string IncidentId { get; set; }
        [DataMember]
        public long? RestoreId { get; set; }
        [DataMember]
        public long? DeleteId { get; set; }
    }

    /// <summary>
    /// Returned by GetRequestById. Type and Status use the enums below, so both sides must agree on
    /// their numeric values.
    /// </summary>
    [DataContract]
    public class Request
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public RequestType Type { get; set; }
        [DataMember]
        public RequestStatus Status { get; set; }
        [DataMember]
        public DateTime DateTime { get; set; }
    }

    /// <summary>
    /// The payload of Notify. It ties a result to the RequestId the client sent and, where one
    /// applies, to a QuarantineId.
    /// </summary>
    [DataContract]
    public class RequestInfo
    {
        [DataMember]
        public long RequestId { get; set; }
        [DataMember]
        public long QuarantineId { get; set; }
        [DataMember]
        public string IncidentId { get; set; }
        [DataMember]
        public ClientIdentifier ClientId { get; set; }
        [DataMember]
        public RequestStatus Status { get; set; }
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public ulong Value { get; set; }
    }

    /// <summary>
    /// GetProcessTerminationById returns these records as an array, even though it is called with a
    /// single id.
    /// </summary>
    [DataContract]
    public class TerminatedProcess
    {
        [DataMember]
        public long Id { get; set; }
        [DataMember]
        public long ProcessId { get; set; }
        [DataMember]
        public string Path { get; set; }
        [DataMember]
        public long CreationTime { get; set; }
    }

    /// <summary>
    /// Several names share one value, because each alias equals an earlier member. ToString on such
    /// a value may return either name, so compare by value. The Description text can be read
    /// through reflection, and NGAV has no Description.
    /// </summary>
    public enum ClientIdentifier
    {
        [Description("All")]
        Master = 0,
        [Description("Internal")]
        Internal = 1,
        [Description("Management UI")]
        UI = 2,
        [Description("Anti Bot")]
        AB = 3,
        [Description("Threat Emulation")]
        TE = 4,
        [Description("Forensics")]
        EFR = 5,
        [Description("Anti Malware")]
        AM = 6,
        NGAV = 7,

        // Names the callers use for the same clients.
        All = Master,
        RemediationSvc = Internal,
        TEST = UI,
        AntibotSP = AB,
        SandBlastSP = TE,
        ForensicsSP = EFR,
        AntimalwareSP = AM,
    }

    /// <summary>
    /// The values are fixed explicitly because this enum is passed to RemediateFile across the
    /// wire.
    /// </summary>
    public enum RemediationType
    {
        Backup = 0,
        Delete = 1,
        Quarantine = 2,
        QuarantineAndDelete = 3
    }

    /// <summary>
    /// DeleteOriginalFile is the same bit as QuarantineAndDelete, so setting both still gives 1.
    /// </summary>
    [Flags]
    [Obsolete]
    public enum QuarantineFlags
    {
        None = 0,
        QuarantineAndDelete = 1,
        IgnoreReputation = 2,
        DeleteOriginalFile = QuarantineAndDelete,
    }

    /// <summary>
    /// Combine the flags with bitwise OR. For example, OverwriteIfExists | FullPath is 0x05. The
    /// aliases reuse the same bits, so OverrideExisting | OverwriteIfExists stays 0x01.
    /// </summary>
    [Flags]
    public enum FileRestoreFlags
    {
        None = 0x00,
        OverwriteIfExists = 0x01,
        DeleteQuarantinedFile = 0x02,
        FullPath = 0x04,
        OverrideExisting = OverwriteIfExists,
        DeleteEntryOnSuccess = DeleteQuarantinedFile,
        RemoveFromQuarantine = DeleteQuarantinedFile,
    }

    /// <summary>
    /// The values count up from Pending = 0, so CompletedBeforeShutdown is 11. Inserting a member
    /// in the middle would shift every later value and change the meaning of any number already
    /// stored or in flight.
    /// </summary>
    public enum RequestStatus
    {
        Pending = 0,
        InProgress,
        Success,
        Failure,
        Canceled,
        FileNotExist,
        ProcessNotExists,
        RebootRequired,
        FalsePositive,
        PartialFailure,
        FailedNoChanges,
        CompletedBeforeShutdown,

        // Names the callers use for the same states.
        Unprocessed = Pending,
        Enqueued = Pending,
        Processing = InProgress,
        Done = InProgress,
        Completed = Success,
        Failed = Failure,
        Cancelled = Canceled,
        FileNotFound = FileNotExist,
        ProcessNotExist = ProcessNotExists,
        ProcessingRepairTask = CompletedBeforeShutdown
    }

    /// <summary>
    /// Implicit numbering makes Terminate 4 and DeleteAllQuarantineFiles 5. The aliases share those
    /// values.
    /// </summary>
    public enum RequestType
    {
        Delete = 0,
        Quarantine,
        Restore,
        DeleteQuarantinedFile,
        Terminate,
        DeleteAllQuarantineFiles,

        // Names the callers use for the same types.
        Deletion = Delete,
        QuarantineFile = Quarantine,
        RESTORE = Restore,
        QuarantineDeletion = DeleteQuarantinedFile,
        PermanentDelete = DeleteQuarantinedFile,
        TERMINATE_PROCESS = Terminate,
        QuarantinesDeletion = DeleteAllQuarantineFiles
    }

    /// <summary>
    /// EncryptAndSign requires a binding that protects messages. SessionMode.Required requires a
    /// binding with sessions, such as net.pipe or net.tcp. The CallbackContract makes the channel
    /// duplex, so Notify travels back over the same session.
    /// </summary>
    [ServiceContract(
        ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign,
        CallbackContract = typeof(IRemediationClientCallback),
        SessionMode = SessionMode.Required)]
    public interface IRemediationService
    {
        [OperationContract(IsOneWay = true)]
        void Subscribe();

        /// <summary>
        /// The default of false is filled in by the C# compiler at the call site, so callers that
        /// use another proxy must pass the value themselves.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RemediateFile(long requestId, string path, RemediationType type, string incident_id, bool ignoreReputation = false);

        /// <summary>
        /// The whole file travels in one message, so its size is bounded by the binding's message
        /// size quota.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RemediateFileStream(long requestId, string fileName, byte[] fileContent, string incident_id);

        /// <summary>
        /// Passing the process creation time together with the pid identifies one process instance,
        /// because the operating system can reuse pids.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TerminateProcess(int pid, long creationTime, long requestId, string incident_id, bool ignoreFalsePositives = false);

        [OperationContract(IsOneWay = true)]
        void TerminateProcessByPath(string executable, long creationTime, long requestId, string incident_id, bool ignoreFalsePositives = false);

        /// <summary>
        /// This operation is two-way, unlike the remediation calls, so the caller waits until the
        /// service returns and sees any fault it raises.
        /// </summary>
        [OperationContract]
        void QuarantineImport(long requestId, string archivePath);

        [OperationContract(IsOneWay = true)]
        void RestoreFileFromQuarantine(long quarantineId, long requestId, string pathToRestore, FileRestoreFlags flags);

        [OperationContract(IsOneWay = true)]
        void DeleteQuarantinedFileById(long quarantineId, long requestId);

        [OperationContract(IsOneWay = true)]
        void DeleteAllQuarantinedFiles(long id);

        /// <summary>
        /// This operation is two-way, so the call blocks until the service replies.
        /// </summary>
        [OperationContract]
        void ForceReboot();

        /// <summary>
        /// Out parameters come back in the reply message, which is why every query here is two-way.
        /// </summary>
        [OperationContract]
        void GetRequestsList(out long[] ids);

        [OperationContract]
        void GetQuarantineList(out long[] ids);

        [OperationContract]
        void GetQuarantineListByIncidentId(string incidentId, out long[] ids);

        [OperationContract]
        void GetQuarantineListByPath(string path, out long[] ids);

        [OperationContract]
        void GetQuarantineListByMD5(string md5, out long[] ids);

        [OperationContract]
        void GetProcessTerminationsByIncidentId(string incidentId, out long[] ids);

        [OperationContract]
        void GetRequestById(long requestId, out Request request);

        [OperationContract]
        void GetQuarantineById(long id, out Quarantine quarantine);

        [OperationContract]
        void GetProcessTerminationById(long id, out TerminatedProcess[] processes);
    }

    public interface IRemediationClientCallback
    {
        /// <summary>
        /// The callback is one-way, so the service does not wait for the client to handle a
        /// notification.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Notify(RequestInfo requestInfo);
    }
}
