/*
 * Finds, fetches and verifies updater files from the download service through a single shared
 * instance. Init must run first: it sets up native error logging, credentials and proxy, builds a
 * filter from product, lowercased version and certificate key, and caches the metadata list that
 * every later step reads. IsUpToDate picks the newest update-definition entry and compares it with
 * the local version. DownloadUpdateDefinition fetches that entry and checks its SHA1.
 * DownloadUpdateContent maps each archive of an update to metadata by SHA1, downloads those files
 * and checks the archives in the download directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CP.IS.Sic;
using EPNetUpdater.Config;
using EPNetUpdater.Entities;
using EPNetUpdater.Helper;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;
using ManagedFDT;
using ManagedFDT.FileDownloadTool;

namespace EPNetUpdater.WAL
{
    public class WalManager
    {

        private static readonly WalManager _instance = new WalManager();

        private static Type _source = typeof (WalManager);

        private Uri _downloadDir;

        private DCFileFilter _filter;

        /// <summary>
        /// Holds the metadata for every file offered under the current filter. It is fetched once
        /// in Init and is null before that.
        /// </summary>
        private List<DCFileMetadata> _filesMetadata;

        public FDTNativeWrapper Fdt { get; private set; }

        /// <summary>
        /// Holds the content files for an update, filled by FillUpdateContentMetadata. Only Init
        /// creates the list empty, so entries accumulate across calls until Init runs again.
        /// </summary>
        public List<DCFileMetadata> UpdaterContentMetadata { get; private set; }

        /// <summary>
        /// Holds the newest update-definition entry chosen by IsUpToDate, or null when the metadata
        /// holds none. DownloadUpdateDefinition needs it set.
        /// </summary>
        public DCFileMetadata UpdaterDefinitionMetadata { get; private set; }

        public static WalManager Instance
        {
            get { return _instance; }
        }

        public void Init(string product, string CK, string policyVersion)
        {
            CallbackLogManager.Instance.Debug(_source, "Wal manager Init");

            TderrorNativeCaller.initTdError(ConfigurationManager.Instance.LogDirectory);
            TderrorNativeCaller.enableTdError();

            UpdaterContentMetadata = new List<DCFileMetadata>();

            _downloadDir = new Uri(ConfigurationManager.Instance.DownloadDirectory);

            Fdt = new FDTNativeWrapper();
            Fdt.ConnParams.ClientID = "YOUR_CLIENT_ID";
            // The password is computed from the certificate key by CryptoHelper.CalculateHMACMD5
            // and stored as a SecureString, so each certificate key gives its own credential.
            Fdt.ConnParams.Password = StringHelper
                .ToSecureString(
                    CryptoHelper.CalculateHMACMD5(
                        "YOUR_HMAC_KEY", CK
                        ));
            Fdt.ConnParams.Username = StringHelper.ToSecureString("");


            Fdt.FileDownloadComplete += CompleteDownloadedCollback;

            Fdt.proxyURL = Helper.ProxyHelper.GetProxy();

            CallbackLogManager.Instance.DebugFormat(_source, "Setting proxy => {0}",
                (Fdt.proxyURL == null) ? "ProxyNone" : Fdt.proxyURL);

            CallbackLogManager.Instance.DebugFormat(_source, "Product version: {0}", policyVersion);

            // The version is lowercased before filtering; IsUpToDate also compares product
            // versions without regard to case.
            _filter = Fdt.CreateFilter(product, policyVersion.ToLower(), "Windows");
            _filter["CertificateKey"] = CK;

            // One metadata request is made per Init; all later lookups filter this cached list
            // instead of querying again.
            _filesMetadata = Fdt.downloadMetadata(_filter);
        }

        public bool IsUpToDate(string version, string productVersion)
        {
            //get update definition file from cloud
            CallbackLogManager.Instance.DebugFormat(_source, "Checking if version is up to date");

            FillUpdateDefinitionMetadata();

            if (UpdaterDefinitionMetadata == null)
            {
                // When the service offers no definition there is nothing newer to fetch, so the
                // local copy counts as current.
                return true;
            }

            //Is latest  version
            if (String.IsNullOrEmpty(version))
            {
                // An empty local version is treated as out of date, so the newest definition will
                // be downloaded.
                return false;
            }

            //Validate product version
            var localProductVersion = Helper.RegistryHelper.GetProductVersion();

            // A product version that differs from the installed one, ignoring case, also forces an
            // update.
            if (localProductVersion.ToLower() != productVersion.ToLower())
            {
                return false;
            }

            // Version check with update-definition file version
            string protocolarVersion = UpdaterDefinitionMetadata[DCFileProperties.ContentVersion];
            // The local version is put into the same file-name form as the cloud entry, e.g. 1.9
            // becomes UpdateDefinition_1.9.cab. CompareDefinitionVersions strips the prefix and
            // extension again.
            string updateVersion = ("UpdateDefinition_" + version + ".cab");

            int result = CompareDefinitionVersions(updateVersion, protocolarVersion);

            //localVersion < cloudVersion
            if (result < 0)
            {
                return false;
            }

            return true;
        }

        public void DownloadUpdateDefinition()
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Starts to download update definition file: {0}",
                UpdaterDefinitionMetadata[DCFileProperties.ContentVersion]);

            // The file is saved in the download directory, and ValidateUpdateDefinition then
            // expects it under its ContentVersion name.
            Fdt.downloadFile(UpdaterDefinitionMetadata, _downloadDir);

            //Validate Update Definition
            ValidateUpdateDefinition();
        }

        public void DownloadUpdateContent(UpdateXml update)
        {
            // Throws before any download if the service does not offer the SHA1 of one of the
            // archives.
            FillUpdateContentMetadata(update);

            foreach (var localUpdaterContentMetadata in UpdaterContentMetadata)
            {
                CallbackLogManager.Instance.DebugFormat(_source, "Starts to download update content file: {0}",
                    localUpdaterContentMetadata[DCFileProperties.ContentVersion]);

                Fdt.downloadFile(localUpdaterContentMetadata, _downloadDir);
            }

            //Validate all the diffs
            ValidateUpdateContent(update);
        }


        private void FillUpdateDefinitionMetadata()
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Filling update definition metadata");

            // Aggregate, seeded with null, keeps the entry with the highest version. Because of >=
            // 0, the later of two equal versions in the list wins. With no matching entries the
            // result stays null. E.g. entries 1.9 and 1.10 yield 1.10, since parts compare as
            // numbers.
            UpdaterDefinitionMetadata = _filesMetadata
                .Where(
                    Metadata => Metadata[DCFileProperties.ContentVersion].StartsWith("UpdateDefinition_",
                        StringComparison.OrdinalIgnoreCase))
                .Aggregate((DCFileMetadata) null,
                    (latest, Metadata) => latest == null ||
                                          CompareDefinitionVersions(Metadata[DCFileProperties.ContentVersion],
                                              latest[DCFileProperties.ContentVersion]) >= 0
                        ? Metadata
                        : latest);
        }

        /// <summary>
        /// Compares the dot-separated parts from left to right: as numbers when both parse as long,
        /// otherwise as strings ignoring case. The first difference decides, and if all shared
        /// parts match, the version with more parts is greater. E.g. UpdateDefinition_1.10.cab
        /// against UpdateDefinition_1.9.cab: 1 equals 1, then 10 &gt; 9, so the result is positive.
        /// 1.2 against 1.2.0 gives a negative result.
        /// </summary>
        private static int CompareDefinitionVersions(string left, string right)
        {
            string[] leftParts = DefinitionVersionParts(left);
            string[] rightParts = DefinitionVersionParts(right);

            for (int i = 0; i < Math.Min(leftParts.Length, rightParts.Length); i++)
            {
                long l, r;
                int result = long.TryParse(leftParts[i], out l) && long.TryParse(rightParts[i], out r)
                    ? l.CompareTo(r)
                    : string.Compare(leftParts[i], rightParts[i], true);
                if (result != 0)
                {
                    return result;
                }
            }

            return leftParts.Length.CompareTo(rightParts.Length);
        }

        private static string[] DefinitionVersionParts(string name)
        {
            string value = name ?? string.Empty;
            if (value.StartsWith("UpdateDefinition_", StringComparison.OrdinalIgnoreCase))
            {
                // The prefix and the extension are removed ignoring case, so
                // "updatedefinition_2.0.CAB" yields the parts 2 and 0; a null name becomes one
                // empty part.
                value = value.Substring("UpdateDefinition_".Length);
            }
            if (value.EndsWith(".cab", StringComparison.OrdinalIgnoreCase))
            {
                value = value.Substring(0, value.Length - ".cab".Length);
            }
            return value.Split('.');
        }


        private void ValidateUpdateDefinition()
        {
            CallbackLogManager.Instance.Debug(_source, "Validating update definition");

            //validate SHA1
            var updateDefinitionFilePath =
                Path.Combine(ConfigurationManager.Instance.DownloadDirectory,
                    UpdaterDefinitionMetadata[DCFileProperties.ContentVersion]);

            var receivedSHA1 = UpdaterDefinitionMetadata[DCFileProperties.FileSHA1];
            var calculatedSHA1 = HashHelper.ComputeSHA1(updateDefinitionFilePath);

            // Hashes are compared ignoring case; the exception message carries the path and both
            // hashes.
            if (string.Compare(calculatedSHA1, receivedSHA1, true) != 0)
            {
                throw new Exception(string.Format(
                    "Failed to verify update definition - file hash is different the one specified in metadata - path={0} received={1} calculated={2} ",
                    updateDefinitionFilePath,
                    receivedSHA1,
                    calculatedSHA1));
            }
        }

        private void FillUpdateContentMetadata(UpdateXml update)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Filling update content metadata");

            // Keyed by lower-cased SHA1 so that lookups ignore case. When several files share a
            // hash, the first one listed is kept.
            var metadataFromServer = new Dictionary<string, DCFileMetadata>();
            foreach (var fileMetadata in _filesMetadata)
            {
                var SHA1 = fileMetadata[DCFileProperties.FileSHA1];
                if (!metadataFromServer.ContainsKey(SHA1.ToLower()))
                    metadataFromServer.Add(SHA1.ToLower(), fileMetadata);
            }

            foreach (var xmlArchive in update.Archives)
            {
                var sha1 = xmlArchive.SHA1.ToLower();

                // Every archive the update lists must be offered by the service, or the whole fill
                // fails. Archives added before the failing one stay in UpdaterContentMetadata.
                if (!metadataFromServer.ContainsKey(sha1))
                {
                    throw new Exception(string.Format("Failed to build update definition - archive {0} not found in the cloud", xmlArchive.Name));
                }

                var MetadataToAdd = metadataFromServer[sha1];
                UpdaterContentMetadata.Add(MetadataToAdd);
                CallbackLogManager.Instance.DebugFormat(_source, "Adding archive: {0} with SHA1 {1} to UpdaterContentMetadata",
                    MetadataToAdd[DCFileProperties.ContentVersion], sha1);
            }
        }

        /// <summary>
        /// Validate all archives downloaded
        /// </summary>
        /// <param name="update"></param>
        private void ValidateUpdateContent(UpdateXml update)
        {
            var archiveExtensions = new[] { ".zip", ".tar.gz" };

            // Searches all subdirectories for .zip and .tar.gz files, so every matching archive in
            // the tree is checked, not only those downloaded in this call.
            var FilesToProcess =
                Directory.EnumerateFiles(ConfigurationManager.Instance.DownloadDirectory, "*.*", SearchOption.AllDirectories)
                    .Where(fileName => archiveExtensions.Any(extension => fileName.EndsWith(extension, StringComparison.InvariantCultureIgnoreCase)));

            foreach (var fileToProcess in FilesToProcess)
            {
                //Calculate SHA1
                var localFileSHA1 = HashHelper.ComputeSHA1(fileToProcess);

                //Validate SHA1
                if (!update.Archives.Any(
                    xmlArchive => xmlArchive.SHA1.ToLower() == localFileSHA1.ToLower()))
                {
                    throw new Exception("Failed to verify update Content file: " + fileToProcess);
                }
            }
        }

        /// <summary>
        /// Registered in Init on the download wrapper's completion event; it only logs the path of
        /// the completed file.
        /// </summary>
        private void CompleteDownloadedCollback(FileDownloadTool sender, FileDownloadTool.FDTEventArgs eventArgs)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Complete Download File {0}",
                Path.Combine(eventArgs.filePath.LocalPath, eventArgs.fileName));
        }
    }
}
