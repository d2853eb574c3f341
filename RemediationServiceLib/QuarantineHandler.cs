/*
 * Copies a file, or file bytes passed in, into the quarantine folder and records the archive's
 * metadata; unless the type is plain Quarantine, it then removes the original. A handler can be
 * built from a stored row, from a path, or from in-memory content. The first two carry a
 * remediation type and a reputation flag, which AddRequestDetails packs into QuarantineFlags and
 * the stored-row constructor unpacks again. The quarantine id is set to the request id, and
 * SaveMetadata adds the Quarantine row to the same database context the base class uses.
 */
using EPNetUtils.Helper.Log;
using RemediationDBLib;
using RemediationServiceContractLib;
using System;
using System.Data.Linq;
using QuarantineOperationsLib;
using EPNetUtils.Helper;
using RemediationCommon;

namespace RemediationServiceLib
{
    sealed class QuarantineHandler : RequestHandlerBase
    {
        #region ctor

        public QuarantineHandler(Int64 unfinishedRequestId) :
            base(unfinishedRequestId, RequestType.Quarantine)
        {
            RemediationDBLib.Request r = null;
            _db.GetRequest(unfinishedRequestId, out r);
            var quarantineRequest = r.QuarantineRequest;
            // The quarantine is keyed by its request id: MetadataToQuarantine stores the same id,
            // and GetQuarantineById reads it back.
            _requestInfo.QuarantineId = _requestInfo.RequestId;
            _ignoreReputation = quarantineRequest.Flags.HasFlag(QuarantineFlags.IgnoreReputation);
            // Only DeleteOriginalFile decides the type: if it is present the type is
            // QuarantineAndDelete, and if it is absent the type is Quarantine.
            _remediationType = quarantineRequest.Flags.HasFlag(QuarantineFlags.DeleteOriginalFile) ? RemediationType.QuarantineAndDelete : RemediationType.Quarantine;
            _requestInfo.IncidentId = quarantineRequest.IncidentId;
            _filePath = quarantineRequest.FilePath ?? RemediationServiceLib.Helper.RequestHandlerHelper.GetOriginalFilePath(_db, _requestInfo);
        }

        public QuarantineHandler(string path, RemediationType type, bool ignoreReputation, string incidentId, long requestId) :
            base(requestId, RequestType.Quarantine)
        {
            _ignoreReputation = ignoreReputation;
            _filePath = path;
            _requestInfo.IncidentId = incidentId;
            _requestInfo.QuarantineId = requestId;
            _remediationType = type;
        }

        /// <summary>
        /// Used for content sent as bytes. fileName is kept as the path, the reputation flag stays
        /// false, and because _fileContent is non-null, ExecuteOperation later picks
        /// BackupFileStream.
        /// </summary>
        public QuarantineHandler(string fileName, byte[] fileContent, string incidentId, long requestId) :
            base(requestId, RequestType.Quarantine)
        {
            _requestInfo.IncidentId = incidentId;
            _fileContent = fileContent;
            _requestInfo.QuarantineId = requestId;
            _filePath = fileName;
        }

        #endregion

        #region RequestHandlerBase Override Methods

        protected override void AddRequestDetails()
        {
            // The reverse of the decoding in the stored-row constructor: QuarantineAndDelete with
            // ignoreReputation true is stored as DeleteOriginalFile | IgnoreReputation and read
            // back as the same pair.
            QuarantineFlags flags = _remediationType == RemediationType.Quarantine ?
                QuarantineFlags.None :
                QuarantineFlags.DeleteOriginalFile;
            if (_ignoreReputation)
                flags |= QuarantineFlags.IgnoreReputation;

            RemediationDBLib.QuarantineRequest r = new RemediationDBLib.QuarantineRequest()
            {
                RequestId = _requestInfo.RequestId,
                IncidentId = _requestInfo.IncidentId,
                FilePath = _filePath,
                Flags = flags
            };
            _db.AddRequest(r);
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for file {0}", _filePath);
            using (WowHelper wowHelper = new WowHelper(_filePath))
            {
                using (QuarantineOperations quarantineOperations = new QuarantineOperations(_filePath,
                    PathProvider.QuarantineFolder,
                    SettingsPolicyProvider.Instance.SettingsPolicies.Settings.Password,
                    _fileContent))
                {
                    FileMetadata metadata = null;
                    // The upper 32 bits of the request id name the client, as in the base
                    // constructor. For request id 21474836496, which is (5 << 32) + 16, the client
                    // value is 5.
                    ClientIdentifier clientId = (ClientIdentifier)(int)(_requestInfo.RequestId >> 32);
                    quarantineOperations.CheckFalsePositives(_ignoreReputation);
                    if (_fileContent != null)
                        metadata = quarantineOperations.BackupFileStream(clientId);
                    else
                        metadata = quarantineOperations.BackupFile(clientId);
                    // Metadata is saved before the optional DeleteFile, so the archive row has
                    // already been added if deleting the original then fails.
                    SaveMetadata(metadata);
                    if (_remediationType != RemediationType.Quarantine)
                        quarantineOperations.DeleteFile();
                }
            }
        }

        public RemediationDBLib.Quarantine MetadataToQuarantine(FileMetadata metadata)
        {
            EPNetUtils.Helper.FileSecurityInfo securityinfo = null;
            securityinfo = EPNetUtils.Helper.FileSecurityConverter.ToFileSecurityInfo(metadata.FileSecurity);

            // ArchiveSize is the length of the archive actually written to the quarantine folder,
            // while Size is the original file's size taken from the metadata.
            System.IO.FileInfo fInfo = new System.IO.FileInfo(metadata.QuarantinePath);
            UInt64 size = (UInt64)fInfo.Length;

            // The hex MD5 string becomes bytes, the same conversion GetQuarantineListByMD5 applies
            // to its query. The converted file security is split into the explicit DACL and SACL,
            // their inheritance flags and the owner.
            return new RemediationDBLib.Quarantine()
            {
                RequestId = _requestInfo.RequestId,
                ArchivePath = metadata.QuarantinePath,
                ArchiveSize = size,
                MD5 = StringHelper.HexStringToByteArray(metadata.MD5HashString),
                Size = metadata.OriginalFileSize,
                Attributes = metadata.Attributes,
                LastModificationTime = metadata.LastModificationTime,
                ExplicitDACL = securityinfo.DACL,
                ExplicitSACL = securityinfo.SACL,
                InheritsDACL = securityinfo.InheritDACL,
                InheritsSACL = securityinfo.InheritSACL,
                Owner = securityinfo.Owner,
                ClientID = metadata.ClientId,
                MachineName = metadata.MachineName
            };
        }

        public void SaveMetadata(FileMetadata metadata)
        {
            RemediationDBLib.Quarantine quarantine = MetadataToQuarantine(metadata);

            // Adds the row to _db without submitting it here.
            _db.AddRequest(quarantine);
        }

        #endregion

        #region Fields
        static readonly Type _source = typeof(QuarantineHandler);

        string _filePath;
        byte[] _fileContent;
        RemediationType _remediationType;
        readonly bool _ignoreReputation;
        #endregion
    }
}
