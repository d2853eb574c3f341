/*
 * Takes in a quarantine archive and records it as a completed quarantine. Import hands the
 * archive, the settings password and the policy's restore and quarantine folders to
 * QuarantineImport.Import and gets back the file's metadata. SaveMetadata then writes a Request, a
 * QuarantineRequest and a Quarantine row under the same request id.
 */
using Quarantine = RemediationDBLib.Quarantine;
using Request = RemediationDBLib.Request;
using System;
using System.IO;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using QuarantineOperationsLib;
using RemediationCommon.Entities;
using RemediationDBLib;
using RemediationServiceContractLib;

namespace RemediationServiceLib
{
    internal static class QuarantineImportManagement
    {
        public static void Import(long requestId, string archivePath)
        {
            var metadata = QuarantineImport.Import(archivePath, 
                RemediationCommon.SettingsPolicyProvider.Instance.SettingsPolicies.Settings.Password,
                RemediationCommon.SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy.FolderToRestoreImportedFiles,
                RemediationCommon.SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy.QuarantineFolder
                );
            
            // Copymove of quarantined data to QuarantinePath is done by QuarantineImport.Import .
            // Only need to save the metadata

            SaveMetadata(requestId, metadata);
        }

        private static void SaveMetadata(long requestId, FileMetadata metadata)
        {
            // ArchiveSize is read from the archive now on disk at QuarantinePath, not from the
            // metadata. FileInfo.Length throws FileNotFoundException if that file is missing.
            FileInfo archiveFile = new FileInfo(metadata.QuarantinePath);
            ulong archiveFilePath = (ulong)archiveFile.Length;

            // The MD5 arrives as a hex string and is stored as bytes. Imported entries get fixed
            // security fields: empty explicit DACL and SACL, both inherited, and the built-in
            // Administrators group as owner.
            var quarantine = new Quarantine()
            {
                RequestId = requestId,
                ClientID = metadata.ClientId,
                ArchivePath = metadata.QuarantinePath,
                ArchiveSize = archiveFilePath,
                MD5 = metadata.MD5HashString.HexStringToByteArray(),
                Size = metadata.OriginalFileSize,
                Attributes = metadata.Attributes,
                LastModificationTime = metadata.LastModificationTime,
                ExplicitDACL = "",
                ExplicitSACL = "",
                InheritsDACL = true,
                InheritsSACL = true,
                Owner = "BUILTIN\\Administrators",
                MachineName = metadata.MachineName,
            };

            var quarantineRequest = new QuarantineRequest()
            {
                RequestId = requestId,
                FilePath = metadata.OriginalPath
            };

            var request = new Request()
            {
                Id = requestId,
                Type = RequestType.Quarantine,
                Status = RequestStatus.Completed,
                DateTime = metadata.QuarantineDate
            };

            // All three rows share requestId and are added to one context, then written by a
            // single Submit.
            using (var db = new RemediationDB())
            {
                db.AddRequest(request);
                db.AddRequest(quarantineRequest);
                db.AddRequest(quarantine);
                db.Submit();
            }
        }
    }
}
