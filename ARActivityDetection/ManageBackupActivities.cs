/*
 * Provides the single manager instance for the real-time and MBR backup detections. It supplies
 * the base manager with the detections to run, the ranking limit and mode from the policy, and its
 * own set of processes with found detections. When the policy changes, each detection gets its
 * fresh policy section by trigger type and is then told of the change. The shell-folders-finished
 * notice is passed on to every detection. All settings are read from ARPolicy.Instance at the
 * moment each member is called.
 */
using System.Collections.Generic;
using ARActivityDetection.Detections;
using ARActivityDetection.Entities;
using BackupAndRestoration.Entities;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Interfaces;
using BackupAndRestoration.Policy;

namespace ARActivityDetection
{
    public class ManageBackupActivities : BaseManageDetections<IDetection<BackupEntity>>
    {
        /// <summary>
        /// volatile makes the instance written under the lock visible to threads that read it in
        /// the unlocked first check.
        /// </summary>
        private static volatile ManageBackupActivities _self;
        /// <summary>
        /// Backing set for ProcessesDetectsFound. It belongs to this manager alone, so it is not
        /// shared with the silent manager.
        /// </summary>
        private HashSet<ProcessKey> _p = new HashSet<ProcessKey>();
        private static object _sync = new object();

        private ManageBackupActivities() { }

        public static ManageBackupActivities Instance
        {
            get
            {
                if (_self == null)
                {
                    lock (_sync)
                    {
                        // The second check stops two threads that both passed the first check from
                        // each creating an instance.
                        if (_self == null)
                        {
                            _self = new ManageBackupActivities();
                        }
                    }
                }
                return _self;
            }
        }

        public override List<IDetection<BackupEntity>> GetDetectionsToRun()
        {
            // Every call builds new detection objects with empty per-process state, reading each
            // policy section as it stands at that moment.
            return new List<IDetection<BackupEntity>>()
            {
                new DetectDummyPotFilesModified(ARPolicy.Instance.Detections.DummyPotFiles, Enumeratios.DetectionType.RealTimeProtection),
                new DetectMBR(ARPolicy.Instance.Detections.MBR, Enumeratios.DetectionType.MBRProtection),
                new DetectModifiedDifferentFileTypes(ARPolicy.Instance.Detections.ModifiedDifferentFileTypes, Enumeratios.DetectionType.RealTimeProtection),
                new DetectModifiedFilesPerMinute(ARPolicy.Instance.Detections.ModifiedFilesPerMinute, Enumeratios.DetectionType.RealTimeProtection),
                new DetectModifiedSpecificFileType(ARPolicy.Instance.Detections.ModifiedSpecificFileType,Enumeratios.DetectionType.RealTimeProtection),
                new DetectTotalModifiedFiles(ARPolicy.Instance.Detections.TotalModifiedFiles,Enumeratios.DetectionType.RealTimeProtection),
            };
        }

        protected override int MaxValueFromPolicy { get { return ARPolicy.Instance.Detections.Ranking.MaxValueFromPolicy; } }

        public override Enumeratios.DetectionMode DetectionMode { get { return ARPolicy.Instance.Detections.Ranking.Mode; } }

        protected override void Instance_PolicyChangedEvent()
        {
            if (this.lstDetections != null)
            {
                foreach (var item in this.lstDetections)
                {
                    // Detections are matched by trigger type and cast to their concrete class to
                    // replace their policy, so each trigger type here pairs with one class created
                    // in GetDetectionsToRun.
                    switch (item.TriggerType)
                    {
                        case Enumeratios.TriggerType.RapidModifiedFiles:
                            (item as DetectModifiedFilesPerMinute).Policy = ARPolicy.Instance.Detections.ModifiedFilesPerMinute;
                            break;
                        case Enumeratios.TriggerType.TotalModifiedFiles:
                            (item as DetectTotalModifiedFiles).Policy = ARPolicy.Instance.Detections.TotalModifiedFiles;
                            break;
                        case Enumeratios.TriggerType.ModifiedDifferentFileTypes:
                            (item as DetectModifiedDifferentFileTypes).Policy = ARPolicy.Instance.Detections.ModifiedDifferentFileTypes;
                            break;
                        case Enumeratios.TriggerType.ModifiedSpecificFileType:
                            (item as DetectModifiedSpecificFileType).Policy = ARPolicy.Instance.Detections.ModifiedSpecificFileType;
                            break;
                        case Enumeratios.TriggerType.DummyPotFilesModified:
                            (item as DetectDummyPotFilesModified).Policy = ARPolicy.Instance.Detections.DummyPotFiles;
                            break;
                        case Enumeratios.TriggerType.MBR_Modified:
                            (item as DetectMBR).Policy = ARPolicy.Instance.Detections.MBR;
                            break;
                    }
                    // Runs after the policy swap so the detection reacts to the new settings, and
                    // it runs for every detection even when no case matched.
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
