/*
 * Scores each process by how many distinct file extensions it has modified, tracked per process
 * key. The count feeds CalcRankInternal through the policy's ranges. ClearDetect forgets one
 * process, and ClearOldDetections trims the map once it grows past MaxProcessesStartClear.
 */
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Extensions;
using BackupAndRestoration.Globals.Constants;
using static BackupAndRestoration.Globals.Enumeratios;
using ARActivityDetection.Entities;
using EPNetUtils.Helper.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;

namespace ARActivityDetection.Detections
{
    public class DetectModifiedDifferentFileTypes : BaseDetection<BackupEntity, ModifiedDifferentFileTypesPolicy, RangRank<int>>
    {
        #region Fields

        /// <summary>
        /// Maps each process, keyed by PID and creation time, to the extensions it has written. The
        /// extension sets compare case-insensitively.
        /// </summary>
        private Dictionary<ProcessKey, HashSet<string>> processes = new Dictionary<ProcessKey, HashSet<string>>(1000);
        #endregion

        #region Constructor(s)

        public DetectModifiedDifferentFileTypes(ModifiedDifferentFileTypesPolicy policy, DetectionType detectionType)
            : base(policy, detectionType)
        {
        }

        #endregion Constructor(s)

        #region Implementation of base

        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            if (args == null)
            {
                return 0;
            }
            // The extension comes from OriginalFileName, so "a.docx", "b.DOCX" and "c.pdf" written
            // by one process yield a count of 2.
            string extension = args.OriginalFileName.GetFileExtenssion(true);
            HashSet<string> processHash;
            ProcessKey pk = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            // A repeated extension leaves the set unchanged, so the result grows only when a new
            // type appears.
            if (processes.TryGetValue(pk, out processHash))
            {
                if (!processHash.Contains(extension))
                {
                    processHash.Add(extension);
                }
            }
            else
            {
                processHash = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                processHash.Add(extension);
                processes.Add(pk, processHash);
            }

            // The running total of distinct extensions for this process, including the current
            // file.
            return processHash.Count;
        }

        protected override int MaxValueFromPolicy
        {
            get { return Policy.MaxValueFromPolicy; }
        }

        /// <summary>
        /// Removes the process's set so its count starts over. Returns false for null input or an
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

        public override DetectionMode DetectionMode
        {
            get { return Policy.Mode; }
        }

        public override TriggerType TriggerType
        {
            get { return TriggerType.FileChange; }
        }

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

        /// <summary>
        /// Once MaxProcessesStartClear entries exist, the oldest 30% by Key.Time are removed. The
        /// log reports only removals that actually succeeded.
        /// </summary>
        public override void ClearOldDetections()
        {
            if (processes == null)
            {
                return;
            }
            if (processes.Count < MaxProcessesStartClear)
            {
                return;
            }

            // Once MaxProcessesStartClear is reached, 30% of the entries are dropped, ordered by
            // Key.Time ascending, so the oldest go first.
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

        public override void Stop()
        {
        }

        #endregion Implementation of base

        #region Implementation of BaseDetection

        /// <summary>
        /// Takes the rank of the first policy range that holds Count and returns 0 if no range
        /// matches. Ranges are checked in policy order.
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
