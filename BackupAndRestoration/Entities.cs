using System;
using BackupAndRestoration.Interfaces;
using static BackupAndRestoration.Globals.Enumeratios;

namespace BackupAndRestoration.Entities
{
    /// <summary>
    /// One file change reported by the backup driver: the process, the file, when (epoch
    /// seconds) and why. A write to the master boot record has the backup file name "MBR".
    /// </summary>
    public class BackupEntity : IBackupEntity
    {
        public string ProcessID { get; set; }
        public long ProcessCreationTimeStamp { get; set; }
        public string ProccessPath { get; set; }
        public BackupReason BackupReason { get; set; }
        public string BackupFileName { get; set; }
        public string OriginalFileName { get; set; }
        public string OriginalPath { get; set; }
        public long BackupTimeStamp { get; set; }
    }

    public class DetectEventArgs : EventArgs
    {
        public TriggerType TriggerType { get; set; }
        public DetectionMode DetectionMode { get; set; }
        public string DetectionDesc { get; set; }
        public BackupEntity DetectProcessData { get; set; }
        public long FirstSighting { get; set; }
    }
}

namespace BackupAndRestoration.Interfaces
{
    using BackupAndRestoration.Entities;

    public interface IBackupEntity
    {
        string ProccessPath { get; }
    }

    public interface IDetection<T>
    {
        event EventHandler<DetectEventArgs> DetectEvent;
        DetectionMode DetectionMode { get; }
        TriggerType TriggerType { get; }
        void Process(object sender, T args);
        int CalcRank(object sender, T args, ref string desc);
        void Stop();
        void PolicyChangedEvent();
        void ShellFoldersFinishEvent();
    }

    public interface IManageDetections<T>
    {
        event EventHandler<DetectEventArgs> DetectProcessEvent;
        void Detection(object sender, T args);
        void Stop();
    }
}

namespace BackupAndRestoration.Threading
{
    public static class SystemState
    {
        public static event Action StopSysteEvent;

        /// <summary>
        /// The system stops: every detection manager stops its detections.
        /// </summary>
        public static void RaiseStopSystemEvent()
        {
            var handler = StopSysteEvent;
            if (handler != null)
                handler();
        }
    }
}
