/*
 * Counts every backup event per process, with no time window, and ranks the running total against
 * the policy's ranges. Entries are keyed by process ID and creation timestamp. They grow until
 * ClearDetect removes one process or ClearOldDetections trims the oldest entries once the
 * dictionary reaches the base class threshold. GetDetectArgs reports the trigger type and the base
 * class's Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ARActivityDetection.Entities;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;

namespace ARActivityDetection.Detections
{
    public class DetectTotalModifiedFiles : BaseDetection<BackupEntity, TotalModifiedFilesPolicy, RangRank<int>>
    {
        public DetectTotalModifiedFiles(TotalModifiedFilesPolicy policy, Enumeratios.DetectionType detectionType) : base(policy, detectionType) { }

        /// <summary>
        /// Unlike the per-minute detection, the stored total never resets by time, so it reflects
        /// all events seen for that process since its entry was created.
        /// </summary>
        Dictionary<ProcessKey, DetectDetails> processes = new Dictionary<ProcessKey, DetectDetails>(1000);

        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            // A null event returns 0 and does not touch the dictionary.
            if (args == null)
                return 0;

            DetectDetails data;
            ProcessKey id = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            // The retrieved object is a class instance, so incrementing Total updates the stored
            // entry without writing it back.
            if (this.processes.TryGetValue(id, out data))
                data.Total += 1;
            else
            {
                data = new DetectDetails();
                data.Total = 1;

                this.processes.Add(id, data);
            }

            return data.Total;
        }

        public override bool ClearDetect(BackupEntity args)
        {
            if (args == null)
            {
                return false;
            }

            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            // Returns whether an entry existed; after removal, the next event for that process
            // starts again at 1.
            return this.processes.Remove(key);
        }

        protected override int MaxValueFromPolicy { get { return this.Policy.MaxValueFromPolicy; } }

        public override Enumeratios.DetectionMode DetectionMode { get { return this.Policy.Mode; } }

        public override Enumeratios.TriggerType TriggerType
        {
            get { return Enumeratios.TriggerType.TotalModifiedFiles; }
        }

        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            DetectEventArgs eventArgs = new DetectEventArgs()
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = string.Format("{0}:{1}", this.TriggerType, this.Count),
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

            // Drops the oldest 30 percent by creation time; 500 entries remove 150. The list copy
            // lets removal run during the loop.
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
            foreach (var item in this.Policy.RangeRanks)
            {
                // The first matching range in policy order wins; if Count falls in none of them,
                // the rank is 0.
                if (item.Range.ContainsValue(this.Count))
                {
                    rank = item.Rank;
                    break;
                }
            }

            return rank;
        }

        /// <summary>
        /// Holds only the running count. As a class rather than a struct, the entry in the
        /// dictionary is modified in place.
        /// </summary>
        private class DetectDetails
        {
            public int Total { get; set; }
        }
    }
}
