/*
 * Provides the single manager instance for the silent detections, which run the
 * specific-file-type, specific-folder and total-modified-file checks against the silent section of
 * the policy. It mirrors the real-time manager in structure but keeps its own process set and
 * reads its ranking limit and mode from the silent ranking. It also marks its descriptions with a
 * prefix. On a policy change, each detection's policy is replaced by trigger type before the
 * detection is notified, and the shell-folders-finished notice is forwarded to every detection.
 */
using System.Collections.Generic;
using ARActivityDetection.Detections;
using ARActivityDetection.SilentDetections;
using ARActivityDetection.Entities;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Policy;

namespace ARActivityDetection
{
    public class ManageBackupSilentActivities : BaseManageDetections<IDetection<BackupEntity>>
    {
        private static volatile ManageBackupSilentActivities _self;
        /// <summary>
        /// This manager's own set of processes with found detections, separate from the real-time
        /// manager's set.
        /// </summary>
        private HashSet<ProcessKey> _p = new HashSet<ProcessKey>();
        private static object _sync = new object();

        private ManageBackupSilentActivities() { }

        public static ManageBackupSilentActivities Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        if (_self == null)
                        {
                            _self = new ManageBackupSilentActivities();
                        }
                    }
                }
                return _self;
            }
        }

        public override List<IDetection<BackupEntity>> GetDetectionsToRun()
        {
            // The same detection classes as the real-time manager are created here as separate
            // instances, so their per-process counts are independent of the real-time ones.
            return new List<IDetection<BackupEntity>>()
            {
                new DetectModifiedSpecificFileType(ARPolicy.Instance.SilentDetections.ModifiedSpecificFileType,Enumeratios.DetectionType.SilentDetection),
                new DetectModifiedSpecificFolders(ARPolicy.Instance.SilentDetections.ModifiedSpecificFolders,Enumeratios.DetectionType.SilentDetection),
                new DetectTotalModifiedFiles(ARPolicy.Instance.SilentDetections.TotalModifiedFiles,Enumeratios.DetectionType.SilentDetection),
            };
        }

        protected override int MaxValueFromPolicy { get { return ARPolicy.Instance.SilentDetections.Ranking.MaxValueFromPolicy; } }

        public override Enumeratios.DetectionMode DetectionMode { get { return ARPolicy.Instance.SilentDetections.Ranking.Mode; } }

        /// <summary>
        /// Overrides the base prefix; the real-time manager leaves the prefix as the base class
        /// defines it.
        /// </summary>
        public override string DetectDescPrefix
        {
            get
            {
                return "(Silent detection) ";
            }
        }

        protected override void Instance_PolicyChangedEvent()
        {
            if (this.lstDetections != null)
            {
                foreach (var item in this.lstDetections)
                {
                    // Only the three silent trigger types are handled, and each case reads the
                    // matching silent policy section, not the real-time one.
                    switch (item.TriggerType)
                    {
                        case Enumeratios.TriggerType.TotalModifiedFiles:
                            (item as DetectTotalModifiedFiles).Policy = ARPolicy.Instance.SilentDetections.TotalModifiedFiles;
                            break;
                        case Enumeratios.TriggerType.ModifiedSpecificFileType:
                            (item as DetectModifiedSpecificFileType).Policy = ARPolicy.Instance.SilentDetections.ModifiedSpecificFileType;
                            break;
                        case Enumeratios.TriggerType.ModifiedSpecificFolders:
                            (item as DetectModifiedSpecificFolders).Policy = ARPolicy.Instance.SilentDetections.ModifiedSpecificFolders;
                            break;
                    }
                    // Called after the policy swap so the detection sees the new settings.
                    item.PolicyChangedEvent();
                }
            }
        }

        protected override void Instance_ShellFoldersFinishEvent()
        {
            if (this.lstDetections != null)
            {
                foreach (var item in this.lstDetections)
                {
                    item.ShellFoldersFinishEvent();
                }
            }
        }

        protected override HashSet<ProcessKey> ProcessesDetectsFound
        {
            get { return this._p; }
        }
    }
}
