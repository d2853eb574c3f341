/*
 * Maps a remediation request store onto database tables with LINQ to SQL attributes. Each Request
 * row is the parent, and each kind of request keeps its details in its own child table whose
 * RequestId equals the parent's Id. Child rows reach the parent through an EntityRef marked as the
 * foreign-key side, and the parent reaches them back through the association that has the same
 * Name. Quarantine rows hold the archived copy's location, hash, size, attributes, security
 * descriptors and owner. MetaDataInfo is a separate key/value table.
 */
using System;
using System.Data.SqlServerCe;
using EPNetUtils;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Data.Linq.SqlClient;
using System.IO;
using RemediationServiceContractLib;

namespace RemediationDBLib
{
    /// <summary>
    /// Parent row for every request; Type decides which child association is expected to hold the
    /// details.
    /// </summary>
    [Table(Name = "Requests")]
    public class Request
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long Id
        {
            get;
            set;
        }


        [Column()]
        public RequestType Type
        { get; set; }

        [Column()]
        public RequestStatus Status
        { get; set; }

        [Column()]
        public DateTime DateTime
        { get; set; }

        /// <summary>
        /// Only deletion and quarantine requests carry a source path, so any other Type,
        /// restoration included, reaches the throw. If the matching child entity is not loaded or
        /// does not exist, the property is null and reading FilePath throws NullReferenceException.
        /// </summary>
        public string GetOriginalFilePath()
        {
            if (Type == RequestType.QuarantineDeletion)
            {
                return DeletionRequest.FilePath;
            }
            else if (Type == RequestType.QuarantineFile)
            {
                return QuarantineRequest.FilePath;
            }
            else
            {
                throw new Exception("Unexpected request type");
            }
        }

        /// <summary>
        /// Storage names this field, so LINQ to SQL reads and writes the association through it
        /// rather than through the property; renaming either side breaks the mapping. default
        /// leaves the reference empty until the DataContext fills or defers it.
        /// </summary>
        private EntityRef<Quarantine> quarantine_ = default(EntityRef<Quarantine>);
        /// <summary>
        /// One-to-one: the Quarantines row whose RequestId equals this Id.
        /// </summary>
        [Association(Name = "FK_Requests_Quarantines", Storage = "quarantine_", ThisKey = "Id", OtherKey = "RequestId")]
        public Quarantine Quarantine
        {
            get
            {
                return this.quarantine_.Entity;
            }
            set
            {
                this.quarantine_.Entity = value;
            }
        }

        private EntityRef<DeletionRequest> deletionRequest_ = default(EntityRef<DeletionRequest>);
        [Association(Name = "FK_Requests_DeletionRequests", Storage = "deletionRequest_", ThisKey = "Id", OtherKey = "RequestId")]
        public DeletionRequest DeletionRequest
        {
            get
            {
                return this.deletionRequest_.Entity;
            }
            set
            {
                this.deletionRequest_.Entity = value;
            }
        }

        private EntityRef<QuarantineRequest> quarantineRequest_ = default(EntityRef<QuarantineRequest>);
        [Association(Name = "FK_Requests_QuarantineRequests", Storage = "quarantineRequest_", ThisKey = "Id", OtherKey = "RequestId")]
        public QuarantineRequest QuarantineRequest
        {
            get
            {
                return this.quarantineRequest_.Entity;
            }
            set
            {
                this.quarantineRequest_.Entity = value;
            }
        }

        private EntityRef<RestorationRequest> restorationRequest_ = default(EntityRef<RestorationRequest>);
        [Association(Name = "FK_Requests_RestorationRequests", Storage = "restorationRequest_", ThisKey = "Id", OtherKey = "RequestId")]
        public RestorationRequest RestorationRequest
        {
            get
            {
                return this.restorationRequest_.Entity;
            }
            set
            {
                this.restorationRequest_.Entity = value;
            }
        }

        /// <summary>
        /// The Storage string below must keep this exact field name, spelling included.
        /// </summary>
        private EntityRef<QuarantinedFileDeletionRequest> quarantineDeleteionRequest_ = default(EntityRef<QuarantinedFileDeletionRequest>);
        [Association(Name = "FK_Requests_QuarantinedFileDeletionRequests", Storage = "quarantineDeleteionRequest_", ThisKey = "Id", OtherKey = "RequestId")]
        public QuarantinedFileDeletionRequest QuarantinedFileDeletionRequest
        {
            get
            {
                return this.quarantineDeleteionRequest_.Entity;
            }
            set
            {
                this.quarantineDeleteionRequest_.Entity = value;
            }
        }


        /// <summary>
        /// Unlike the EntityRef fields, this is created eagerly, so Add works on a new Request
        /// before it is attached to a DataContext. It is one-to-many: a single request may list
        /// several processes.
        /// </summary>
        private EntitySet<ProcessTerminationRequest> processTerminationRequest_ = new EntitySet<ProcessTerminationRequest>();
        [Association(Name = "FK_Requests_ProcessTerminationRequests", Storage = "processTerminationRequest_", ThisKey = "Id", OtherKey = "RequestId")]
        public EntitySet<ProcessTerminationRequest> ProcessTerminationRequest
        {
            get
            {
                return this.processTerminationRequest_;
            }
            set
            {
                this.processTerminationRequest_ = value;
            }
        }
    }

    /// <summary>
    /// Per-request record of a file that was moved into an archive, keyed by the same value as its
    /// Request.
    /// </summary>
    [Table(Name="Quarantines")]
    public class Quarantine
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        [Column()]
        public ClientIdentifier ClientID
        { get; set; }

        private EntityRef<Request> request_ = default(EntityRef<Request>);
        /// <summary>
        /// Foreign-key side of FK_Requests_Quarantines; matches by RequestId with the parent's
        /// primary key.
        /// </summary>
        [Association(Name = "FK_Requests_Quarantines", IsForeignKey = true, Storage = "request_", ThisKey = "RequestId")]
        public Request Request
        {
            get 
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        /// <summary>
        /// The property name and the column name differ, so queries use ArchivePath while SQL sees
        /// ArchiveName.
        /// </summary>
        [Column(Name = "ArchiveName")]
        public string ArchivePath
        { get; set; }

        [Column()]
        public ulong ArchiveSize
        { get; set; }

        /// <summary>
        /// Fixed 16-byte column, the length of an MD5 digest.
        /// </summary>
        [Column(DbType = "BINARY(16)")]
        public System.Data.Linq.Binary MD5
        { get; set; }

        [Column()]
        public ulong Size
        { get; set; }

        [Column()]
        public FileAttributes Attributes
        { get; set; }

        [Column()]
        public DateTime LastModificationTime
        { get; set; }

        /// <summary>
        /// Each ACL is stored as an inherit flag plus an optional explicit string, so restoring
        /// permissions needs both columns of a pair.
        /// </summary>
        [Column()]
        public bool InheritsDACL
        { get; set; }
        [Column()]
        public string ExplicitDACL
        { get; set; }
        [Column()]
        public bool InheritsSACL
        { get; set; }
        [Column()]
        public string ExplicitSACL
        { get; set; }
        [Column()]
        public string Owner
        { get; set; }
        [Column()]
        public string MachineName
        { get; set; }

        /// <summary>
        /// Nullable ids, so a quarantine row may exist with either or both still null in storage.
        /// </summary>
        [Column()]
        public Int64? RestoreId
        { get; set; }

        [Column()]
        public Int64? DeleteId
        { get; set; }
    }

    /// <summary>
    /// Detail row for a QuarantineDeletion request; GetOriginalFilePath reads its FilePath.
    /// </summary>
    [Table(Name="DeletionRequest")]
    public class DeletionRequest
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        [Association(Name = "FK_Requests_DeletionRequests", IsForeignKey = true, Storage = "request_", ThisKey = "RequestId")]
        public Request Request
        {
            get
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        [Column()]
        public string FilePath
        { get; set; }

        [Column()]
        public bool IgnoreReputation
        { get; set; }

        /// <summary>
        /// Declared after the property that uses it; order does not matter because Storage looks
        /// the field up by name.
        /// </summary>
        private EntityRef<Request> request_ = default(EntityRef<Request>);
    }

    /// <summary>
    /// Detail row for a QuarantineFile request; GetOriginalFilePath reads its FilePath.
    /// </summary>
    [Table(Name="QuarantineRequest")]
    public class QuarantineRequest
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        [Association(Name = "FK_Requests_QuarantineRequests", IsForeignKey = true, Storage = "request_", ThisKey = "RequestId")]
        public Request Request
        {
            get
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        [Column()]
        public string FilePath
        { get; set; }


        [Column()]
        public QuarantineFlags Flags
        { get; set; }

        /// <summary>
        /// Stored in the Tag column, though code refers to it as IncidentId.
        /// </summary>
        [Column(Name="Tag")]
        public string IncidentId
        { get; set; }

        private EntityRef<Request> request_ = default(EntityRef<Request>);
    }

    [Table(Name="RestorationRequest")]
    public class RestorationRequest
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        [Association(Name = "FK_Requests_RestorationRequests", IsForeignKey = true, Storage = "request_", ThisKey = "RequestId")]
        public Request Request
        {
            get
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        /// <summary>
        /// A plain column with no Association, so finding the Quarantine row it names takes a
        /// separate query on RequestId.
        /// </summary>
        [Column()]
        public long QuarantineId
        { get; set; }


        [Column()]
        public FileRestoreFlags Flags
        {
            get;
            set;
        }

        /// <summary>
        /// Used together with Flags; the column allows null.
        /// </summary>
        [Column()]
        public string CustomRestorePath
        {
            get;
            set;
        }

        private EntityRef<Request> request_ = default(EntityRef<Request>);
    }

    [Table(Name="QuarantinedFileDeletionRequest")]
    public class QuarantinedFileDeletionRequest
    {
        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        [Association(Name = "FK_Requests_QuarantinedFileDeletionRequest", IsForeignKey = true, Storage ="request_", ThisKey="RequestId")]
        public Request Request
        {
            get 
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        /// <summary>
        /// Like RestorationRequest.QuarantineId, a bare key value with no mapped navigation.
        /// </summary>
        [Column()]
        public long QuarantineId
        { get; set; }

        private EntityRef<Request> request_ = default(EntityRef<Request>);
    }

    [Table(Name="MetaDataInfo")]
    public class MetaDataInfo
    {
        /// <summary>
        /// Public fields are mapped like properties; with Key as the sole primary key, each
        /// MetadataInfoType value has at most one row.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public MetadataInfoType Key;

        [Column]
        public string Value;
    }

    [Table(Name = "ProcessTerminationRequest")]
    public class ProcessTerminationRequest
    {
        /// <summary>
        /// Pid and RequestId are both marked IsPrimaryKey, giving a composite key, so the same Pid
        /// may appear under different requests but only once per request.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated=false)]
        public long Pid;

        [Column]
        public string Path;

        [Column]
        public long CreationTime;

        [Column]
        public bool IgnoreFalsePositives;


        /// <summary>
        /// The unique request ID
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = false)]
        public long RequestId
        {
            get;
            set;
        }

        /// <summary>
        /// Many rows may point at one Request, which collects them in its ProcessTerminationRequest
        /// EntitySet.
        /// </summary>
        [Association(Name = "FK_Requests_ProcessTerminationRequests", IsForeignKey = true, Storage = "request_", ThisKey = "RequestId")]
        public Request Request
        {
            get
            {
                return this.request_.Entity;
            }
            set
            {
                this.request_.Entity = value;
            }
        }

        [Column()]
        public string IncidentId
        { get; set; }


        private EntityRef<Request> request_ = default(EntityRef<Request>);
    }
}
