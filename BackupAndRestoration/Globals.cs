using System;

namespace BackupAndRestoration.Globals
{
    public static class Enumeratios
    {
        /// <summary>
        /// What a detection reports. Four detectors report under a second name of the value the
        /// managers' policy switch tests, so both names keep one value.
        /// </summary>
        public enum TriggerType
        {
            BackupActivitiesDetection,
            RapidModifiedFiles,
            TotalModifiedFiles,
            ModifiedSpecificFileType,
            ModifiedDifferentFileTypes,
            DummyPotFilesModified,
            MBR_Modified,
            ModifiedSpecificFolders,
            FileChange = ModifiedDifferentFileTypes,
            DummyFilesPOT = DummyPotFilesModified,
            MBRWrite = MBR_Modified,
            SpecificFoldersDetection = ModifiedSpecificFolders
        }

        public enum DetectionMode
        {
            SkipDetect,
            DetectAsThreat
        }

        /// <summary>
        /// DoDetect: a detection fires by itself at its own maximum; CalcRank: it adds a rank to
        /// its manager's total. Each protection kind does both.
        /// </summary>
        [Flags]
        public enum DetectionType
        {
            DoDetect = 1,
            CalcRank = 2,
            RealTimeProtection = 4 | DoDetect | CalcRank,
            MBRProtection = 8 | DoDetect | CalcRank,
            SilentDetection = 16 | DoDetect | CalcRank
        }

        /// <summary>
        /// Groups of the users' shell folders; a policy path may start with a group's name.
        /// </summary>
        public enum ShellFoldersGroup
        {
            AnyFolder,
            Others,
            Documents,
            Pictures,
            Music,
            Videos,
            Desktop
        }

        /// <summary>
        /// Decoy file types.
        /// </summary>
        public enum Extension
        {
            txt,
            doc,
            docx,
            xls,
            xlsx,
            pdf,
            jpg,
            png
        }

        public enum BackupReason
        {
            Modified,
            Deleted,
            Renamed,
            SkippedAndNotified
        }

        /// <summary>
        /// True for a change that was not backed up and only reported; detections ignore it.
        /// </summary>
        public static bool IsBackupSkipAndNotify(BackupReason reason)
        {
            return reason == BackupReason.SkippedAndNotified;
        }
    }
}

// Namespaces the detections import without using a type from them.
namespace BackupAndRestoration.Globals.Constants { static class Placeholder { } }
namespace BackupAndRestoration.Entities.Backup { static class Placeholder { } }
namespace BackupAndRestoration.SystemInternalProcedures { static class Placeholder { } }
namespace BackupAndRestoration.Helpers.ExecutionInformation { static class Placeholder { } }
