/*
 * Scores file changes by the folder they land in, using folder groups and point values from the
 * ARPolicy silent-detection settings. The policy's ranked groups are expanded into concrete folder
 * paths, and the Others group is kept apart as the fallback for paths that match none of them.
 * Each event adds its matched folder to a per-process set and reports that folder's points as the
 * count for the base threshold check. CalcRank sums the points of every distinct folder the
 * process has touched. Entries leave the per-process table only through ClearDetect and trimming,
 * while a policy change rebuilds only the folder list.
 */
using ARActivityDetection.Detections;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Policy;
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using ARActivityDetection.Entities;
using static BackupAndRestoration.Globals.Enumeratios;

namespace ARActivityDetection.SilentDetections
{
    public class DetectModifiedSpecificFolders : BaseDetection<BackupEntity, ModifiedSpecificFoldersPolicy, SpecificFolderRank>
    {
        /// <summary>
        /// Pairs a policy rank entry with one concrete path; equality and hash use both, so each
        /// per-process set holds a folder entry once.
        /// </summary>
        private class Folder
        {
            public SpecificFolderRank RankDetails { get; set; }
            public string Path { get; set; }

            public override int GetHashCode()
            {
                return RankDetails.GetHashCode() + Path.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                Folder item = obj as Folder;
                if (item == null)
                    return false;

                // RankDetails is compared with ==, so two folders match only when that operator
                // treats their rank entries as equal and their paths are the same.
                return item.RankDetails == this.RankDetails && item.Path == this.Path;
            }
        }
       
        private List<Folder> folders = new List<Folder>();
        /// <summary>
        /// Fallback folder for the Others group, with an empty path; it is null until a policy with
        /// an Others entry has been loaded.
        /// </summary>
        private Folder otherFolders;
        
        /// <summary>
        /// For each process id and creation timestamp, the distinct folders that process has
        /// modified.
        /// </summary>
        private Dictionary<ProcessKey, HashSet<Folder>> processes = new Dictionary<ProcessKey, HashSet<Folder>>(MaxProcesses);
        
        #region ctor
        public DetectModifiedSpecificFolders(ModifiedSpecificFoldersPolicy policy, DetectionType detectionType) : 
            base(policy, detectionType)
        {

            this.SetFoldersDetails();
        }
        #endregion

        #region Privates

        public override void PolicyChangedEvent()
        {
            Loghelper.Instance.Info(typeof(DetectModifiedSpecificFolders), "Instance_PolicyChangedEvent is called, call to SetGroupFlders");
            this.SetFoldersDetails();
        }

        private void SetFoldersDetails()
        {
            Loghelper.Instance.Info(typeof(DetectModifiedSpecificFolders), "SetGroupFolders is called");
            // The list is emptied before the try, so an exception partway through leaves only the
            // folders added before it.
            folders.Clear();
            try
            {
                // Reads from the ARPolicy singleton rather than the Policy property, so a refresh
                // follows the current global policy.
                foreach (var item in ARPolicy.Instance.SilentDetections.ModifiedSpecificFolders.RangeRanks)
                {
                    switch (item.Group)
                    {
                        case Enumeratios.ShellFoldersGroup.Others:
                            otherFolders = new Folder()
                            {
                                RankDetails = item,
                                Path = string.Empty
                            };
                            break;
                        default:
                            // One group can expand into several paths. Each path becomes its own
                            // Folder that shares the same rank entry, and empty paths are skipped.
                            List<string> paths = ShellFolders.Instance.GetAllPaths(item.Group);
                            foreach (var path in paths)
                            {
                                if (string.IsNullOrEmpty(path))
                                    continue;

                                folders.Add(new Folder()
                                {
                                    RankDetails = item,
                                    Path = path
                                });

                            }
                            break;
                    }

                    // Logs the running total of paths after each rank entry, not a count for each
                    // group.
                    Loghelper.Instance.InfoFormat(typeof(DetectModifiedSpecificFolders), "SetGroupFolders, Add [TotalPaths={0}]", folders.Count);
                }
            }
            catch (Exception e)
            {
                Loghelper.Instance.Error(typeof(DetectModifiedSpecificFolders), "SetGroupFolders failed", e);
            }

        }

        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            if (args == null)
                return 0;

            string lowerPath = args.OriginalPath?.ToLower();

            if (String.IsNullOrEmpty(lowerPath))
                return 0;

            Folder folder = GetFolderByPath(lowerPath);
            // Null only when no policy folder matches and there is no Others fallback.
            if (folder == null)
                return 0;
            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            HashSet<Folder> p;
            if(processes.TryGetValue(key, out p))
            {
                //if process exists, add to the set to make sure it called only once
                if (!p.Contains(folder))
                    p.Add(folder);
            }
            else
            {
                p = new HashSet<Folder>();
                p.Add(folder);
                this.processes.Add(key, p);
            }
            // The count is only this event's folder points, not a running total. Example: a write
            // into a 5-point folder gives a Count of 5 for the base threshold check, whatever
            // earlier writes there were.
            return folder.RankDetails.Points;
        }

        private Folder GetFolderByPath(string path)
        {
            // The first folder in policy order whose path is a case-insensitive prefix wins, so
            // earlier rank entries take precedence over later overlapping ones; with no match, the
            // Others fallback is returned.
            Folder retFolder = this.otherFolders;

            foreach (var folder in this.folders)
            {
                if (path.StartsWith(folder.Path, StringComparison.CurrentCultureIgnoreCase))
                {
                    retFolder = folder;
                    break;
                }
            }

            return retFolder;
        }

        /// <summary>
        /// Replaces the base ranking. It ignores the CalcRank flag, Count and the count ranges, and
        /// sums points over every distinct folder the process touched. Example: folders worth 5 and
        /// 3 give rank 8 and two comma-joined fragments in desc.
        /// </summary>
        public override int CalcRank(object sender, BackupEntity args, ref string desc)
        {
            int rank = 0;

            if (args == null)
                return rank;

            HashSet<Folder> set;
            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            if (this.processes.TryGetValue(key, out set))
            {
                foreach (var folder in set)
                {
                    desc += $"{{\"FolderGroup\"=\"{folder.RankDetails.Group}\", \"Path\"=\"{folder.Path}\", \"Rank\"={ folder.RankDetails.Points}}},";
                    rank += folder.RankDetails.Points;
                }

                // Drops the comma after the last fragment; desc also keeps any text the caller
                // passed in ahead of the fragments.
                if (desc != null && desc.EndsWith(","))
                {
                    desc = desc.TrimEnd(',');
                }
            }

            return rank;
        }
        #endregion

        #region Override
        /// <summary>
        /// NeedClearDetect is not overridden here, so the base Process does not call this after a
        /// detection.
        /// </summary>
        public override bool ClearDetect(BackupEntity args)
        {
            if (args == null)
                return false;

            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            return this.processes.Remove(key);
        }

        protected override int MaxValueFromPolicy => ARPolicy.Instance.SilentDetections.ModifiedSpecificFolders.MaxValueFromPolicy;
        public override DetectionMode DetectionMode => ARPolicy.Instance.SilentDetections.ModifiedSpecificFolders.Mode;
        public override TriggerType TriggerType => TriggerType.SpecificFoldersDetection;
        /// <summary>
        /// Example: a Count of 5 gives the description SpecificFoldersDetection:5.
        /// </summary>
        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            return new DetectEventArgs()
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = $"{this.TriggerType}:{this.Count}",
                DetectProcessData = t
            };
        }

        public override void ClearOldDetections()
        {
            if (this.processes == null)
                return;

            if (this.processes.Count < MaxProcessesStartClear)
                return;

            // Same trimming rule as the manager: at 850 or more processes, the 30% with the
            // lowest Time values are removed.
            var items = processes.ToList().OrderBy(item => item.Key.Time).Take((int)(processes.Count * 0.3));
            int countRemoved = 0;
            foreach (var item in items)
            {
                if(processes.Remove(item.Key))
                    countRemoved++;
            }
            Loghelper.Instance.InfoFormat(this.GetType(), "ClearOldDetections remove {0} items from dictionary", countRemoved);
        }
        /// <summary>
        /// Nothing to release here; the folder list and per-process table are left as they are.
        /// </summary>
        public override void Stop()
        {
        }
        #endregion
    }
}
