using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using EPNetUtils.Helper;
using RemediationCommon;
using RemediationCommon.Entities;
using RemediationCommon.Helper;
using RemediationServiceContractLib;

namespace QuarantineOperationsLib
{
    /// <summary>
    /// Quarantine work on one file: the exclusion check, the encrypted archive (entry "file" and
    /// entry "metadata"), restore and delete.
    /// </summary>
    public class QuarantineOperations : IDisposable
    {
        internal const string FileEntry = "file";
        internal const string MetadataEntry = "metadata";

        private readonly string _filePath;
        private readonly string _quarantineFolder;
        private readonly string _password;
        private readonly byte[] _content;

        public QuarantineOperations(string filePath, string quarantineFolder, string password, byte[] content = null)
        {
            _filePath = filePath;
            _quarantineFolder = quarantineFolder;
            _password = password;
            _content = content;
        }

        /// <summary>
        /// Throws FalsePositiveDeletionException when the policy's exclusion list names the file.
        /// </summary>
        public void CheckFalsePositives(bool ignoreReputation)
        {
            if (IsExcluded(_filePath, _content, false))
                throw new FalsePositiveDeletionException("The file is excluded by policy: " + _filePath);
        }

        public FileMetadata BackupFile(ClientIdentifier clientId)
        {
            var info = new FileInfo(_filePath);
            FileMetadata metadata;
            using (var stream = File.OpenRead(_filePath))
                metadata = Backup(stream, clientId, info.Attributes, info.LastWriteTime);
            metadata.FileSecurity = ReadFileSecurity(_filePath);
            return metadata;
        }

        /// <summary>
        /// Quarantines uploaded content; its original path is the name it was sent under.
        /// </summary>
        public FileMetadata BackupFileStream(ClientIdentifier clientId)
        {
            using (var stream = new MemoryStream(_content))
                return Backup(stream, clientId, FileAttributes.Normal, DateTime.Now);
        }

        /// <summary>
        /// Deletes the original; a file that is in use throws RebootRequiredException.
        /// </summary>
        public void DeleteFile()
        {
            if (_content != null)
                return;
            try
            {
                File.SetAttributes(_filePath, FileAttributes.Normal);
                File.Delete(_filePath);
            }
            catch (IOException ex)
            {
                throw new RebootRequiredException("The file is in use and is deleted at the next reboot: " + ex.Message);
            }
        }

        /// <summary>
        /// Decrypts the archive's file to target; an existing file there is replaced only when
        /// overwrite is set. A target without a folder (the name an upload was sent under) is the
        /// metadata's original path, which the caller places in the streams folder. The file gets
        /// the modification time kept at quarantine, where one is known.
        /// </summary>
        public void RestoreFile(string target, FileMetadata metadata, bool overwrite)
        {
            target = string.IsNullOrEmpty(target) || string.IsNullOrEmpty(Path.GetDirectoryName(target)) ? metadata.OriginalPath : target;
            if (File.Exists(target) && !overwrite)
                throw new IOException("The file already exists: " + target);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            var temporary = target + ".restoring";
            ZipCryptoHelper.DecryptAndExtract(metadata.QuarantinePath, temporary, FileEntry, _password);
            if (!File.Exists(temporary))
                throw new InvalidDataException("The archive holds no file: " + metadata.QuarantinePath);
            if (File.Exists(target))
                File.Delete(target);
            File.Move(temporary, target);
            if (metadata.LastModificationTime != default(DateTime))
                File.SetLastWriteTime(target, metadata.LastModificationTime);
            File.SetAttributes(target, metadata.Attributes == 0 ? FileAttributes.Normal : metadata.Attributes);
            if (metadata.FileSecurity != null && Environment.OSVersion.Platform == PlatformID.Win32NT)
                File.SetAccessControl(target, metadata.FileSecurity);
        }

        /// <summary>
        /// Kills the process unless the policy excludes its file from termination.
        /// </summary>
        public static void TerminateProcess(Process process, bool ignoreFalsePositives)
        {
            string path = null;
            if (!ignoreFalsePositives && ProcessHelper.TryGetFullPath(process, ref path) && IsExcluded(path, null, true))
                throw new FalsePositiveTerminationException("The process is excluded by policy: " + path);
            ProcessHelper.Terminate(process, 1, 10000);
        }

        public void Dispose()
        {
        }

        private FileMetadata Backup(Stream content, ClientIdentifier clientId, FileAttributes attributes, DateTime lastWrite)
        {
            string md5;
            long size;
            using (var hash = MD5.Create())
            {
                var bytes = StreamHelper.GetBytes(content);
                md5 = StringHelper.ByteArrayToHexString(hash.ComputeHash(bytes));
                size = bytes.LongLength;
                content = new MemoryStream(bytes);
            }
            var metadata = new FileMetadata
            {
                OriginalPath = _filePath,
                QuarantinePath = Path.Combine(_quarantineFolder, Guid.NewGuid().ToString("N") + ".zip"),
                MD5HashString = md5,
                MachineName = Environment.MachineName,
                OriginalFileSize = (ulong)size,
                Attributes = attributes,
                LastModificationTime = lastWrite,
                QuarantineDate = DateTime.Now,
                ClientId = clientId
            };
            ZipCryptoHelper.EncryptAndCompress(content, XMLHelper.XMLSerialize(metadata, false), FileEntry, MetadataEntry, metadata.QuarantinePath, _password);
            return metadata;
        }

        private static System.Security.AccessControl.FileSecurity ReadFileSecurity(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return null;
            return File.GetAccessControl(path);
        }

        private static bool IsExcluded(string path, byte[] content, bool forTermination)
        {
            var entries = ExclusionListHelper.Instance.Entries;
            if (entries.Count == 0)
                return false;
            var bytes = content ?? (File.Exists(path) ? File.ReadAllBytes(path) : null);
            Func<HashAlgorithm, string> hashOf = algorithm => { using (algorithm) return bytes == null ? null : StringHelper.ByteArrayToHexString(algorithm.ComputeHash(bytes)); };
            string md5 = null, sha1 = null, signer = null;
            foreach (var entry in entries)
            {
                foreach (var item in entry.ExcludedItemList ?? new EFRPolicyRemediationPolicyEntryExcludedItem[0])
                {
                    if (forTermination && !item.AvoidTerminateProcess || string.IsNullOrEmpty(item.Value))
                        continue;
                    var value = Environment.ExpandEnvironmentVariables(item.Value);
                    bool match;
                    switch (entry.ListType)
                    {
                        case EFRPolicyRemediationPolicyEntryListType.File: match = PathHelper.IsSame(path, value); break;
                        case EFRPolicyRemediationPolicyEntryListType.Folder: match = Path.GetFullPath(path).StartsWith(Path.GetFullPath(value).TrimEnd('\\', '/') + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase); break;
                        case EFRPolicyRemediationPolicyEntryListType.FileExtension: match = string.Equals(Path.GetExtension(path).TrimStart('.'), value.TrimStart('.'), StringComparison.OrdinalIgnoreCase); break;
                        case EFRPolicyRemediationPolicyEntryListType.MD5: match = string.Equals(md5 = md5 ?? hashOf(MD5.Create()), value, StringComparison.OrdinalIgnoreCase); break;
                        case EFRPolicyRemediationPolicyEntryListType.SHA1: match = string.Equals(sha1 = sha1 ?? hashOf(SHA1.Create()), value, StringComparison.OrdinalIgnoreCase); break;
                        case EFRPolicyRemediationPolicyEntryListType.Certificate: match = File.Exists(path) && string.Equals(signer = signer ?? EPNetUtils.Helper.CertificateHelper.GetFileSigner(path), value, StringComparison.OrdinalIgnoreCase); break;
                        default: match = false; break;
                    }
                    if (match)
                        return true;
                }
            }
            return false;
        }
    }

    public static class QuarantineImport
    {
        /// <summary>
        /// Takes an exported archive into the quarantine: copies it there and reads its metadata;
        /// the file is to be restored into folderToRestoreImportedFiles.
        /// </summary>
        public static FileMetadata Import(string archivePath, string password, string folderToRestoreImportedFiles, string quarantineFolder)
        {
            var metadataXml = RemediationCommon.Helper.ZipHelper.GetEntryString(archivePath, QuarantineOperations.MetadataEntry);
            if (metadataXml == null)
                throw new InvalidDataException("Not a quarantine archive: " + archivePath);
            var metadata = XMLHelper.XMLDeserializeObject<FileMetadata>(metadataXml);
            Directory.CreateDirectory(quarantineFolder);
            metadata.QuarantinePath = Path.Combine(quarantineFolder, Guid.NewGuid().ToString("N") + ".zip");
            File.Copy(archivePath, metadata.QuarantinePath);
            var name = Path.GetFileName(metadata.OriginalPath.Replace('\\', Path.DirectorySeparatorChar));
            metadata.OriginalPath = Path.Combine(folderToRestoreImportedFiles, name);
            return metadata;
        }
    }
}
