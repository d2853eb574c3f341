using Quarantine = RemediationDBLib.Quarantine;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using QuarantineOperationsLib;
using RemediationCommon;
using RemediationCommon.Helper;
using RemediationCommon.Helper.Log;
using RemediationDBLib;
using RemediationServiceContractLib;
using RemediationServiceLib.Helper;
using System;
using System.IO;

namespace RemediationServiceLib
{
    /// <summary>
    /// Restores one quarantined file, either to a custom path or to the path it was quarantined
    /// from, as a recorded request.
    /// </summary>
    internal sealed class RestoreHandler : RequestHandlerBase
    {
        private readonly static Type _source = typeof(RestoreHandler);

        private string _filePath;
        private readonly FileRestoreFlags _flags;
        private readonly string _customRestorePath;

        /// <summary>
        /// Rebuilds a handler for a request already stored in the database, so its quarantine id,
        /// flags and custom path come from the stored restoration request.
        /// </summary>
        public RestoreHandler(long unfinishedRequestId) : base(unfinishedRequestId, RequestType.RESTORE)
        {
            _db.GetRequest(unfinishedRequestId, out var request);
            var restoreInfo = request.RestorationRequest;

            _requestInfo.QuarantineId = restoreInfo.QuarantineId;
            _flags = restoreInfo.Flags;
            _customRestorePath = restoreInfo.CustomRestorePath;
            // A null custom path means the file goes back to its original location; an empty
            // string is still treated as a custom path.
            _filePath = _customRestorePath ?? RequestHandlerHelper.GetOriginalFilePath(_db, _requestInfo);
        }

        public RestoreHandler(long requestId, long quarantineId, string customRestorePath, FileRestoreFlags flags)
            : base(requestId, RequestType.RESTORE)
        {
            _requestInfo.QuarantineId = quarantineId;
            _flags = flags;
            _customRestorePath = customRestorePath;
            // Same target rule as the resuming constructor: the custom path wins whenever it is
            // not null.
            _filePath = _customRestorePath ?? RequestHandlerHelper.GetOriginalFilePath(_db, _requestInfo);
        }

        /// <summary>
        /// Helper for converting the Quarantine model to the one needed for restore operation
        /// </summary>
        /// <param name="quarantine">Quarantine item to convert</param>
        private FileMetadata QuarantineToMetadata(Quarantine quarantine)
        {
            var request = quarantine.Request;

            var metadata = new FileMetadata()
            {
                Attributes = quarantine.Attributes,
                OriginalPath = request.GetOriginalFilePath(),
                QuarantinePath = PathProvider.QuarantineFullPath(quarantine.ArchivePath),
                FileSecurity = string.IsNullOrEmpty(quarantine.Owner)
                    ? FileSecurityConverter.MakeAdministratorFileSecurity()
                    : FileSecurityConverter.MakeFileSecurity(quarantine.ExplicitDACL, quarantine.InheritsDACL, quarantine.ExplicitSACL, quarantine.InheritsSACL, quarantine.Owner),
                InheritsAccess = quarantine.InheritsDACL,
                InheritsAudit = quarantine.InheritsSACL,
                LastModificationTime = quarantine.LastModificationTime,
                MD5HashString = StringHelper.ByteArrayToHexString(quarantine.MD5.ToArray())
            };

            // If the item that should be restored come from pre version 8.0.0.7004, there is a small chance the 
            // request doesn't hold the initial path when it was quarantined, it only holds the name of the file
            // So we need to determine the restore path of the file to handle this scenario
            // The paths from the request could in theory be modified, so we can not use the request database for this information
            if(string.IsNullOrWhiteSpace(Path.GetDirectoryName(metadata.OriginalPath)))
            {
                // A bare file name has no directory part, so it is placed under the configured
                // restore folder rather than the working directory.
                metadata.OriginalPath = Path.Combine(SettingsPolicyProvider.Instance.SettingsPolicies.Settings.FolderToRestoreFileStreams, metadata.OriginalPath);
            }

            return metadata;
        }

        /// <summary>
        /// Stores the restore parameters so an unfinished request can later be resumed through the
        /// id constructor.
        /// </summary>
        protected override void AddRequestDetails()
        {
            var restoreRequest = new RestorationRequest()
            {
                RequestId = _requestInfo.RequestId,
                QuarantineId = _requestInfo.QuarantineId,
                Flags = _flags,
                CustomRestorePath = _customRestorePath
            };

            _db.AddRequest(restoreRequest);
        }

        protected override void ExecuteOperation()
        {
            CallbackLogManager.Instance.InfoFormat(_source, "ExecuteOperation called for file {0}", _filePath);

            //We want to make sure we are restoring either a 32bit to a 32bit path or a 64 bit to a 64bit path
            using (var wowHelper = new WowHelper(_filePath))
            using (var quarantineOperations = new QuarantineOperations(_filePath, PathProvider.QuarantineFolder, SettingsPolicyProvider.Instance.SettingsPolicies.Settings.Password, null))
            {
                _db.GetQuarantine(_requestInfo.QuarantineId, out var quarantine);

                var overWriteExisting = _flags.HasFlag(FileRestoreFlags.OverrideExisting);
                var fileToRestore = QuarantineToMetadata(quarantine);

                // The restore runs before any deletion, so a failed restore throws before the
                // archive is removed.
                quarantineOperations.RestoreFile(_filePath, fileToRestore, overWriteExisting);

                if (_flags.HasFlag(FileRestoreFlags.DeleteEntryOnSuccess))
                {
                    var fullFilePath = PathProvider.QuarantineFullPath(quarantine.ArchivePath);
                    var fInfo = new FileInfo(fullFilePath);
                    // Removes the archive file itself; DeleteId marks the database entry as
                    // deleted by this request.
                    fInfo.Delete();

                    quarantine.DeleteId = _requestInfo.RequestId;
                }

                // Set on every successful restore, whether or not the entry was deleted.
                quarantine.RestoreId = _requestInfo.RequestId;
            }
        }
    }
}
