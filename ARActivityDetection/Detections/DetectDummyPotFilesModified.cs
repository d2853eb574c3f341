/*
 * Plants decoy files in randomly named folders next to each folder the policy watches, then counts
 * how many of those decoys each process writes to. PolicyChangedEvent and ShellFoldersFinishEvent
 * both call CreateDummyFiles under a lock. CreateDummyFiles first removes the decoys recorded in
 * SQLite by the previous run, writes the new ones, and records their paths encrypted so a later
 * run or Stop can find and delete them. ProcessInspection turns each backed-up file into a
 * per-process count of distinct decoys touched. CalcRankInternal maps that count to a rank through
 * the policy ranges, and ClearOldDetections bounds the per-process map.
 */
using BackupAndRestoration.DataLayer;
using BackupAndRestoration.DataLayer.Constants;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals.Constants;
using static BackupAndRestoration.Globals.Enumeratios;
using BackupAndRestoration.Helpers;
using ARActivityDetection.Entities;
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ServiceModel.Channels;
using BackupAndRestoration.Helpers.RandomFiles;
using BackupAndRestoration.Entities.Backup;
using BackupAndRestoration.Policy;
using System.IO;
using System.Threading;

namespace ARActivityDetection.Detections
{
    public class DetectDummyPotFilesModified : BaseDetection<BackupEntity, DummyPotFilesFilesPolicy, RangRank<int>>
    {
        #region Fields

        /// <summary>
        /// Key passed to EncryptHelper both when paths are stored in InsertDummyIntoDB and when
        /// they are read back in DeleteDummyFromFileSystem. Both sides must use the same value or
        /// the stored decoys can no longer be found for cleanup.
        /// </summary>
        private const string PHRASE = "PLACEHOLDER_PHRASE";

        /// <summary>
        /// Full paths of decoy files that were written successfully, compared case-insensitively.
        /// ProcessInspection counts only writes to paths in this set.
        /// </summary>
        private HashSet<string> dummyFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Folders that EnsureValidPath reported as newly created while placing decoys. They are
        /// stored alongside the files so cleanup can remove them.
        /// </summary>
        private HashSet<string> dummyFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// For each process, maps every decoy path to whether that process has written it. The key
        /// pairs PID with creation time, so a reused PID does not inherit an earlier process's
        /// hits.
        /// </summary>
        private Dictionary<ProcessKey, Dictionary<string, bool>> processes = new Dictionary<ProcessKey, Dictionary<string, bool>>(1000);
        /// <summary>
        /// Serializes CreateDummyFiles, since both the policy event and the shell-folders event can
        /// trigger it.
        /// </summary>
        private object _objSyncCreate = new object();

        /// <summary>
        /// Snapshot of ShellFolders.Instance.IsInitSuccess taken when the policy event ran.
        /// ShellFoldersFinishEvent uses it to decide whether that run already had resolved shell
        /// folders.
        /// </summary>
        private bool _isShellFoldersSuceess = false;
        private bool _isCallPolicyChangedEvent = false;

        #endregion Fields

        #region Constructor(s)

        public DetectDummyPotFilesModified(DummyPotFilesFilesPolicy policy, DetectionType detectionType)
            : base(policy, detectionType)
        {
        }

        #endregion Constructor(s)

        #region Implementation of base

        /// <summary>
        /// Recreates the decoys for the new policy and records that this happened, so a later
        /// ShellFoldersFinishEvent can skip a redundant rebuild.
        /// </summary>
        public override void PolicyChangedEvent()
        {
            Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "Instance_PolicyChangedEvent is called, call to DeleteDummy and CreateDummyFiles");
            _isShellFoldersSuceess = ShellFolders.Instance.IsInitSuccess;
            _isCallPolicyChangedEvent = true;
            CreateDummyFiles();
        }

        /// <summary>
        /// Rebuilds decoys once shell folders are resolved, unless the policy event already built
        /// them with successfully initialized shell folders. If the policy event ran while
        /// ShellFolders had failed, the files are rebuilt here so special-folder paths get
        /// resolved.
        /// </summary>
        public override void ShellFoldersFinishEvent()
        {
            //Because this event cshell_ShellFoldersFinishEvent called before policy changed event (when start), we don't want to recreate the files
            if (_isCallPolicyChangedEvent && _isShellFoldersSuceess)
            {
                Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "ShellFoldersFinishEvent is called, but because PolicyChangedEvent already called and ShellFolders was init succesfully, we return and not re-creating the files");
                return;
            }
            Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "ShellFoldersFinishEvent is called, call to DeleteDummy and CreateDummyFiles");
            CreateDummyFiles();
        }
        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            if (args == null)
            {
                return 0;
            }

            // Non-decoy files return 0 before any dictionary entry is made, so only processes that
            // touch a decoy are tracked.
            string originalPath = Path.Combine(args.OriginalPath, args.OriginalFileName).ToLower();
            if (!dummyFiles.Contains(originalPath))
            {
                return 0;
            }

            Dictionary<string, bool> processDic;
            ProcessKey pk = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            if (processes.TryGetValue(pk, out processDic))
            {
                // Only paths present when this process's dictionary was built are updated. A decoy
                // added later is not counted for that process.
                if (processDic.ContainsKey(originalPath))
                {
                    processDic[originalPath] = true;
                }
            }
            else
            {
                //Start new process
                processDic = new Dictionary<string, bool>(dummyFiles.Count, StringComparer.OrdinalIgnoreCase);
                bool val;
                // A new process starts with every current decoy set to false except the one just
                // written. For example, with 5 decoys the first hit gives 5 entries, one of them
                // true.
                foreach (string pot in dummyFiles)
                {
                    if (!processDic.ContainsKey(pot))
                    {
                        val = originalPath.Equals(pot, StringComparison.CurrentCultureIgnoreCase);
                        processDic.Add(pot, val);
                    }
                }
                processes.Add(pk, processDic);
            }

            // Counts distinct decoys touched. Writing A then B gives 2, and writing A again still
            // gives 2.
            return processDic.Sum(item => item.Value == false ? 0 : 1);
        }

        /// <summary>
        /// Forgets the process so its count restarts from zero. Returns false for null input or an
        /// untracked process.
        /// </summary>
        public override bool ClearDetect(BackupEntity args)
        {
            if (args == null)
            {
                return false;
            }

            ProcessKey pk = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);

            return processes.Remove(pk);
        }

        protected override int MaxValueFromPolicy
        {
            get { return Policy.MaxValueFromPolicy; }
        }

        public override DetectionMode DetectionMode
        {
            get { return Policy.Mode; }
        }

        public override TriggerType TriggerType
        {
            get { return TriggerType.DummyFilesPOT; }
        }

        /// <summary>
        /// DetectionDesc joins the trigger name and the current Count, for example
        /// "DummyFilesPOT:3".
        /// </summary>
        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            return new DetectEventArgs
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = string.Format("{0}:{1}", this.TriggerType, this.Count),
                DetectProcessData = t
            };
        }

        #endregion Implementation of base

        #region Private Method(s)

        /// <summary>
        /// Removes the previous decoys, then, only if anti-ransomware is enabled, creates fresh
        /// ones for every policy path and persists their paths. The whole operation runs under
        /// _objSyncCreate.
        /// </summary>
        private void CreateDummyFiles()
        {
            bool locked = false;
            try
            {
                // Passing locked by ref lets the finally block release the monitor only if it was
                // actually acquired.
                Monitor.Enter(_objSyncCreate, ref locked);
                Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "Start DeleteDummyFromFileSystem");
                // The cleanup runs before the enabled check, so turning the feature off still
                // removes decoys left on disk.
                DeleteDummyFromFileSystem();
                Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "End DeleteDummyFromFileSystem");

                if (!ARPolicy.Instance.AntiRansomewareEnabled)
                {
                    Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "Not created dummy files (AntiRansomeware is disabled)");
                    return;
                }

                Random rnd = new Random();
                // One buffer manager is shared by every random file written in this run.
                BufferManager bufferManager = BufferManager.CreateBufferManager(1, 1024);
                DateTime dtRunning = DateTime.Now;
                string strRunning = dtRunning.ToString("D");

                foreach (string policyPath in Policy.PolicyExtensionsPerPath.Keys)
                {
                    string path = policyPath;
                    if (!String.IsNullOrEmpty(path))
                    {
                        Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "GetMonitoredFolders for policyPath = '{0}'", path);
                        // Policy paths may hold environment variables, and these are expanded
                        // before folder resolution.
                        path = BackupAndRestoration.Helpers.EnvironmentVariables.Instance.ExpandEnvironmentVariables(path, false);
                        List<string> paths = GetMonitoredFolders(path);
                        Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "GetMonitoredFolders return {0} paths", paths.Count);
                        foreach (string monitoredfolder in paths)
                        {
                            if (!String.IsNullOrEmpty(monitoredfolder))
                            {
                                // The decoy folder sits beside the monitored folder: the last
                                // folder name is swapped for one produced by RandomSynonymWords
                                // from that name.
                                string curFolder = PathHelper.GetLastFolder(monitoredfolder);
                                string newFolder = rnd.RandomSynonymWords(curFolder);
                                string newPath = monitoredfolder.Replace(curFolder, newFolder);
                                string folderCreated = null;
                                // Nothing is written for this folder unless the path can be made
                                // valid. When the folder had to be created, folderCreated receives
                                // it.
                                if (PathHelper.EnsureValidPath(newPath, ref folderCreated, FileAttributes.Normal))
                                {
                                    // The .txt file is named from the current ticks and exists to
                                    // carry the folder icon. It is not added to dummyFiles, so
                                    // writes to it are never counted.
                                    RandomFileName rndFileName = new RandomFileName(rnd, newPath, DateTime.Now.Ticks.ToString(), Extension.txt);
                                    BaseRandomFile rf = BaseRandomFile.CreateRandomFile(rndFileName, bufferManager);
                                    if (rf.WriteFile())
                                    {
                                        FolderIconHelper fh = new FolderIconHelper(newPath, rndFileName.FullPath);
                                        fh.SetFolderIcon(false, true, string.Empty, true);
                                    }

                                    // The extensions are looked up under the raw policy key.
                                    foreach (Extension pe in Policy.PolicyExtensionsPerPath[policyPath])
                                    {
                                        // Each configured extension gets one decoy with a random
                                        // name. Only decoys whose write succeeded are tracked and
                                        // stored.
                                        RandomFileName rndPotFileName = new RandomFileName(rnd, newPath, null, pe);
                                        BaseRandomFile potRf = BaseRandomFile.CreateRandomFile(rndPotFileName, bufferManager);
                                        Loghelper.Instance.DebugFormat(typeof(DetectDummyPotFilesModified), "CreateDummyFiles - call to WriteFile FullPath [{0}] Extension [{1}] ", rndPotFileName.FullPath, rndPotFileName.Extension);
                                        if (potRf != null && potRf.WriteFile())
                                        {
                                            dummyFiles.Add(rndPotFileName.FullPath);
                                        }
                                    }
                                    if (folderCreated != null)
                                    {
                                        dummyFolders.Add(folderCreated);
                                    }
                                }
                            }
                        }
                    }
                }
                Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "Start insert into db");
                // Persists both sets so the next run or Stop can remove them from disk.
                InsertDummyIntoDB();
                Loghelper.Instance.Info(typeof(DetectDummyPotFilesModified), "End insert into db");
            }
            finally
            {
                if (locked)
                {
                    Monitor.Exit(_objSyncCreate);
                }
            }
        }

        /// <summary>
        /// Turns one policy path into the concrete folders it covers. A path starting with a
        /// shell-folder group name expands to every path ShellFolders knows for that group,
        /// combined through ReplaceFirstEntry. Any other path is returned as a single-item list.
        /// </summary>
        private List<string> GetMonitoredFolders(string path)
        {
            List<string> paths = null;
            ShellFoldersGroup folderGroup;
            if (IsSpecialFolder(path, out folderGroup))
            {
                paths = ShellFolders.Instance.GetAllPaths(folderGroup);
                for (int i = 0; i < paths.Count; i++)
                {
                     paths[i] = path.ReplaceFirstEntry(Path.DirectorySeparatorChar, paths[i]);
                }
            }
            if (paths == null)
            {
                paths = new List<string>(1);
                paths.Add(path);
            }

            return paths;
        }

        /// <summary>
        /// Checks the ShellFoldersGroup names in enum order and takes the first one the path starts
        /// with, ignoring case. If one name is a prefix of another, the earlier declared value
        /// wins. With no match it returns false with AnyFolder.
        /// </summary>
        private bool IsSpecialFolder(string path, out ShellFoldersGroup folderGroup)
        {
            IEnumerable<ShellFoldersGroup> folders = Enum.GetValues(typeof(ShellFoldersGroup)).Cast<ShellFoldersGroup>();
            bool retVal = false;
            folderGroup = ShellFoldersGroup.AnyFolder;
            foreach (ShellFoldersGroup folder in folders)
            {
                if (path.StartsWith(folder.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    folderGroup = folder;
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        public override void ClearOldDetections()
        {
            if (processes == null)
            {
                return;
            }
            // Below the threshold nothing is removed, so small maps are left untouched.
            if (processes.Count < MaxProcessesStartClear)
            {
                return;
            }

            // Once MaxProcessesStartClear is reached, 30% of the entries are dropped, ordered by
            // Key.Time ascending, so the oldest go first. For example, 1000 entries remove 300.
            var pidDel = processes.ToList().OrderBy(item => item.Key.Time).Take((int)(processes.Count * 0.3));
            int counter = 0;
            foreach (var pid in pidDel)
            {
                if (processes.Remove(pid.Key))
                {
                    ++counter;
                }
            }
            Loghelper.Instance.InfoFormat(GetType(), "ClearOldDetections remove {0} items from dictionary", counter);
        }

        /// <summary>
        /// On stop, the decoys recorded in the database are removed from disk and their records
        /// cleared.
        /// </summary>
        public override void Stop()
        {
            DeleteDummyFromFileSystem();
        }

        #endregion Private Method(s)

        #region DB

        /// <summary>
        /// Writes every decoy file and folder path, encrypted with PHRASE, into one table inside a
        /// single transaction. Files and folders use the same command and are told apart only when
        /// read back. Errors are logged, not rethrown.
        /// </summary>
        private void InsertDummyIntoDB()
        {
            string encryptStr = null;
            using (SQLiteAccess obj = new SQLiteAccess())
            {
                try
                {
                    obj.BeginTransaction();

                    Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "Start iteration dummyFiles");
                    foreach (string df in dummyFiles)
                    {
                        // A path that fails to encrypt is skipped, so it is not stored and will
                        // not be cleaned up by a later run.
                        if (EncryptHelper.TryEncryptString(ref encryptStr, df, PHRASE))
                        {
                            obj.ExecuteNonQuery(SQLCommands.InsertInternalUsedDirectory, encryptStr);
                        }
                    }
                    Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "End iteration dummyFiles");

                    Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "Start iteration dummyFolders");
                    foreach (string df in dummyFolders)
                    {
                        if (EncryptHelper.TryEncryptString(ref encryptStr, df, PHRASE))
                        {
                            obj.ExecuteNonQuery(SQLCommands.InsertInternalUsedDirectory, encryptStr);
                        }
                    }
                    Loghelper.Instance.InfoFormat(typeof(DetectDummyPotFilesModified), "End iteration dummyFolders");
                }
                catch (Exception e)
                {
                    Loghelper.Instance.ErrorFormat(typeof(DetectDummyPotFilesModified), "Failed InsertDummyIntoDB, ex  {0} ", e);
                    obj.RollbackTransaction();
                }
                finally
                {
                    obj.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Reads back and decrypts every stored path, then deletes the files and the folders, then
        /// empties the table. Entries that fail to decrypt or decrypt to empty are ignored.
        /// </summary>
        private void DeleteDummyFromFileSystem()
        {
            List<string> dummyFilesDelete = new List<string>();
            List<string> dummyFoldersDelete = new List<string>();

            string strDescryptValue = null;
            using (SQLiteAccess obj = new SQLiteAccess())
            {

                foreach (NameValueCollection item in obj.ExecuteReader(SQLCommands.GetInternalUsedDirectories))
                {
                    if (EncryptHelper.TryDecryptString(ref strDescryptValue, item["Path"], PHRASE))
                    {
                        if (string.IsNullOrEmpty(strDescryptValue))
                        {
                            continue;
                        }
                        // An entry with an extension is treated as a file and one without as a
                        // folder. That matches what InsertDummyIntoDB stores: decoys with
                        // extensions and bare folder paths.
                        if (Path.HasExtension(strDescryptValue))
                        {
                            dummyFilesDelete.Add(strDescryptValue);
                        }
                        else
                        {
                            dummyFoldersDelete.Add(strDescryptValue);
                        }
                    }
                }
            }

            // Files go first, so folders holding only decoys are empty by the time
            // DeleteDummyFolders checks them.
            DeleteDummyFiles(dummyFilesDelete);
            DeleteDummyFolders(dummyFoldersDelete);

            using (SQLiteAccess obj = new SQLiteAccess())
            {
                // The table is cleared after the delete attempts, even for entries whose deletion
                // failed.
                obj.ExecuteNonQuery(SQLCommands.DeleteInternalUsedDirectories);
            }
        }
        /// <summary>
        /// Best-effort deletion through FileHelper.TryDeleteFile, one path at a time.
        /// </summary>
        private void DeleteDummyFiles(List<string> dummyFilesDelete)
        {
            if (dummyFilesDelete == null) { return; }
            foreach (string s in dummyFilesDelete)
            {
                Loghelper.Instance.DebugFormat(typeof(DetectDummyPotFilesModified), "Delete File {0} ", s);
                FileHelper.TryDeleteFile(s);
            }
        }
        private void DeleteDummyFolders(List<string> dummyFoldersDelete)
        {
            if (dummyFoldersDelete == null) { return; }
            foreach (string folderPath in dummyFoldersDelete)
            {
                if (Directory.Exists(folderPath))
                {
                    DirectoryInfo di = new DirectoryInfo(folderPath);
                    var files = di.GetFiles();
                    // A folder is removed only if none of its top-level files are visible. Hidden
                    // files do not block deletion, and subfolders are not checked here.
                    if (files.Where(f => f.Attributes.HasFlag(FileAttributes.Hidden) == false).Count() == 0)
                    {
                        Loghelper.Instance.DebugFormat(typeof(DetectDummyPotFilesModified), "Delete Directory {0} ", folderPath);
                        PathHelper.TryDeleteDirectory(folderPath);
                    }
                }
            }
        }
        #endregion DB

        #region Implementation of BaseDetection

        /// <summary>
        /// Returns the rank of the first policy range that contains Count, or 0 when none does. For
        /// example, with ranges 1–2 giving rank 1 and 3–10 giving rank 5, a Count of 3 yields 5.
        /// </summary>
        protected override int CalcRankInternal()
        {
            int retVal = 0;
            foreach (RangRank<int> policyItem in Policy.RangeRanks)
            {
                if (policyItem.Range.ContainsValue(Count))
                {
                    retVal = policyItem.Rank;
                    break;
                }
            }

            return retVal;
        }

        #endregion
    }
}
