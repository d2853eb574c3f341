/*
 * Tracks, per process, the set of distinct modified-file extensions that appear in the policy's
 * extension list, and ranks the size of that set. ProcessInspection takes the extension from each
 * event's original file name and filters it against the policy. It adds each matching extension to
 * a per-process set keyed by process ID and creation timestamp, then returns the set size.
 * GetDetectArgs reads the same set back to list the extensions in the description, so it can list
 * them only while that process's entry has not yet been removed by ClearDetect or
 * ClearOldDetections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARActivityDetection.Entities;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using System.Text;

namespace ARActivityDetection.Detections
{
    public class DetectModifiedSpecificFileType : BaseDetection<BackupEntity, ModifiedSpecificFileTypePolicy, RangRank<int>>
    {
        public DetectModifiedSpecificFileType(ModifiedSpecificFileTypePolicy policy, Enumeratios.DetectionType detectionType) : base(policy, detectionType) { }

        /// <summary>
        /// Each set compares extensions case-insensitively, so its Count is the number of distinct
        /// listed types for that process.
        /// </summary>
        Dictionary<ProcessKey, HashSet<string>> processes = new Dictionary<ProcessKey, HashSet<string>>(1000);

        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            if (args == null)
            {
                return 0;
            }

            // Without a file name there is no extension to test, so the event returns 0 and
            // creates no entry.
            if (string.IsNullOrEmpty(args.OriginalFileName))
            {
                return 0;
            }

            string extenssion = args.OriginalFileName.GetFileExtenssion(true);

            // A null extension list disables the detection: every event returns 0 and no
            // dictionary entry is created.
            if (this.Policy.Extenssions == null || !this.Policy.Extenssions.Contains(extenssion))
            {
                return 0;
            }
            else
            {
                HashSet<string> types;
                var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
                if (this.processes.TryGetValue(key, out types))
                {
                    // Adding an extension already in the set does nothing, so repeated writes of
                    // one type leave the count unchanged. Extensions that differ only in letter
                    // case also count once.
                    types.Add(extenssion);
                }
                else
                {
                    types = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    types.Add(extenssion);
                    this.processes.Add(key, types);
                }

                // If docx and pdf both pass the policy check, writes of .docx, .docx and .pdf
                // return 1, 1 and 2.
                return types.Count;
            }
        }

        public override bool ClearDetect(BackupEntity args)
        {
            if (args == null)
            {
                return false;
            }

            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            return this.processes.Remove(key);
        }

        protected override int MaxValueFromPolicy { get { return this.Policy.MaxValueFromPolicy; } }

        public override Enumeratios.DetectionMode DetectionMode { get { return this.Policy.Mode; } }

        public override Enumeratios.TriggerType TriggerType
        {
            get { return Enumeratios.TriggerType.ModifiedSpecificFileType; }
        }

        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            HashSet<string> types;
            StringBuilder sb = new StringBuilder();
            var key = new ProcessKey(t.ProcessID, t.ProcessCreationTimeStamp);
            // If the process has no entry, the list part stays empty and the description ends in
            // ";".
            if (this.processes.TryGetValue(key, out types))
                foreach (var item in types)
                    sb.AppendFormat("{0}, ", item);

            DetectEventArgs eventArgs = new DetectEventArgs()
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = string.Format("{0}:{1};{2}", this.TriggerType, this.Count, sb.ToString()),
                DetectProcessData = t
            };

            return eventArgs;
        }

        /// <summary>
        /// Clear old detections from dictionary
        /// </summary>
        public override void ClearOldDetections()
        {
            var dictionary = this.processes;
            if (dictionary == null) return;

            if (dictionary.Count < MaxProcessesStartClear) return;

            // Removes the oldest 30 percent by process creation time; the list copy allows removal
            // during the loop.
            var itemsToRemove = dictionary.ToList().OrderBy(f => f.Key.Time).Take((int)(dictionary.Count * .3));
            int removeCount = 0;
            foreach (var item in itemsToRemove)
            {
                if (dictionary.Remove(item.Key))
                    removeCount++;
            }

            ValteTra.Helper.Log.Loghelper.Instance.InfoFormat(this.GetType(), "ClearOldDetections remove {0} items from dictionary", removeCount);
        }

        public override void Stop()
        {
        }

        protected override int CalcRankInternal()
        {
            int rank = 0;
            // Ranges are checked in policy order, and the first one that contains Count supplies
            // the rank; no match gives 0.
            foreach (var item in this.Policy.RangeRanks)
            {
                if (item.Range.ContainsValue(this.Count))
                {
                    rank = item.Rank;
                    break;
                }
            }

            return rank;
        }
    }
}
