using System;
using System.IO;
using System.Security.AccessControl;
using System.Xml.Serialization;
using RemediationServiceContractLib;

namespace QuarantineOperationsLib
{
    /// <summary>
    /// What is known of a quarantined file; kept as the archive's metadata entry.
    /// </summary>
    public class FileMetadata
    {
        public string OriginalPath { get; set; }
        /// <summary>
        /// The archive's full path.
        /// </summary>
        public string QuarantinePath { get; set; }
        public string MD5HashString { get; set; }
        public string MachineName { get; set; }
        public ulong OriginalFileSize { get; set; }
        public FileAttributes Attributes { get; set; }
        public DateTime LastModificationTime { get; set; }
        public DateTime QuarantineDate { get; set; }
        public ClientIdentifier ClientId { get; set; }
        [XmlIgnore]
        public FileSecurity FileSecurity { get; set; }
        public bool InheritsAccess { get; set; }
        public bool InheritsAudit { get; set; }
    }
}
