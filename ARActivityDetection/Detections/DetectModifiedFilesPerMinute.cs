/*
 * Counts, per process, how many backup events arrive within a 60-second window that starts at the
 * first event of that window, and ranks that count against the policy's ranges. ProcessInspection
 * updates a dictionary keyed by process ID and creation timestamp and returns the window count.
 * ClearDetect drops one process's entry, and ClearOldDetections trims the dictionary once it
 * reaches the base class threshold. CalcRankInternal maps the base class's Count to a rank, and
 * GetDetectArgs builds the event description from the trigger type and that Count.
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
    public class DetectModifiedFilesPerMinute : BaseDetection<BackupEntity, ModifiedFilesPerMinutePolicy, RangRank<int>>
    {
        public DetectModifiedFilesPerMinute(ModifiedFilesPerMinutePolicy policy, Enumeratios.DetectionType detectionType) : base(policy, detectionType) { }

        /// <summary>
        /// Holds the window state for each process; an entry stays until ClearDetect or
        /// ClearOldDetections removes it. The initial capacity only presizes the table.
        /// </summary>
        Dictionary<ProcessKey, DetectDetails> processes = new Dictionary<ProcessKey, DetectDetails>(1000);

        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            // A null event counts as zero and leaves the dictionary untouched.
            if (args == null)
            {
                return 0;
            }

            DetectDetails data;
            // Keying on the creation timestamp as well as the ID keeps a reused process ID from
            // inheriting an earlier process's count.
            ProcessKey id = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            if (this.processes.TryGetValue(id, out data))
            {
                // The span is measured from the window start, not from the previous event. With a
                // start of 10:00:00, events at 10:00:45 and 10:00:59 raise Total to 3, and an
                // event at 10:01:05 (65 seconds later) opens a new window at 10:01:05 with Total
                // 1.
                if ((EpochConverter.ConvertLongToDateTime(args.BackupTimeStamp)).Subtract(data.time).TotalSeconds < 60)
                    data.Total += 1;
                else
                {
                    data.time = EpochConverter.ConvertLongToDateTime(args.BackupTimeStamp);
                    data.Total = 1;
                }
            }
            else
            {
                data = new DetectDetails();
                data.time = EpochConverter.ConvertLongToDateTime(args.BackupTimeStamp);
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
            return this.processes.Remove(key);
        }

        protected override int MaxValueFromPolicy { get { return this.Policy.MaxValueFromPolicy; } }

        public override Enumeratios.DetectionMode DetectionMode { get { return this.Policy.Mode; } }

        public override Enumeratios.TriggerType TriggerType
        {
            get { return Enumeratios.TriggerType.RapidModifiedFiles; }
        }

        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            DetectEventArgs eventArgs = new DetectEventArgs()
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = string.Format("{0}:{1}", this.TriggerType, this.Count),
                DetectProcessData = t,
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

            // Ordering by ascending creation time removes the oldest 30 percent of processes;
            // with 1000 entries, 300 go. The list copy lets the loop remove from the dictionary
            // while iterating.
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

            // The first range that contains Count wins, so list order decides overlaps; if none
            // matches, the rank stays 0.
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

        private class DetectDetails
        {
            public DateTime time { get; set; }

            public int Total { get; set; }
        }
    }
}
