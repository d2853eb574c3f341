/*
 * Flags writes to the master boot record: each backed-up item named "MBR", compared
 * case-insensitively, scores 1. No per-process state is kept, so clearing is a no-op.
 */
using static BackupAndRestoration.Globals.Enumeratios;
using System;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Rank;

namespace ARActivityDetection.Detections
{
    public class DetectMBR : BaseDetection<BackupEntity, MBRPolicy, RangRank<int>>
    {
        #region Constructor(s)

        public DetectMBR(MBRPolicy policy, DetectionType detectionType)
            : base(policy, detectionType)
        {
        }

        #endregion Constructor(s)

        #region Implementation of base
        protected override int ProcessInspection(object sender, BackupEntity args)
        {
            // Items without a backup file name cannot match and score 0.
            if (args == null || args.BackupFileName == null)
            {
                return 0;
            }

            if (args.BackupFileName.Equals("MBR", StringComparison.CurrentCultureIgnoreCase))
            {
                return 1;
            }
            return 0;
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
            get { return TriggerType.MBRWrite; }
        }


        /// <summary>
        /// With nothing stored per process, there is nothing to remove and success is reported.
        /// </summary>
        public override bool ClearDetect(BackupEntity item)
        {
            return true;
        }

        public override void ClearOldDetections()
        {
            //Left it blank;
        }

        /// <summary>
        /// Unlike the other detectors, the description ends with a semicolon, for example
        /// "MBRWrite:1;".
        /// </summary>
        public override DetectEventArgs GetDetectArgs(BackupEntity t)
        {
            return new DetectEventArgs
            {
                TriggerType = this.TriggerType,
                DetectionMode = this.DetectionMode,
                DetectionDesc = string.Format("{0}:{1};", this.TriggerType, this.Count),
                DetectProcessData = t
            };
        }

        public override void Stop()
        {
        }

        #endregion Implementation of base
    }

}
