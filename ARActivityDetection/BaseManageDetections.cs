/*
 * Combines a list of detectors into one score per backup event, and raises process-level and
 * file-level detection events at most once per process and trigger. The constructor gets the
 * detectors from GetDetectionsToRun, routes each detector's own DetectEvent into
 * DetectProcessEventFound, and subscribes to policy changes and system stop. Detection runs every
 * active detector on an event and sums their ranks. It raises a combined event when the sum
 * reaches the policy threshold. A table of seen processes, keyed by process id and creation
 * timestamp, supplies FirstSighting for outgoing events and is trimmed once it grows large.
 */
using BackupAndRestoration.Entities;
using BackupAndRestoration.Globals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BackupAndRestoration.Policy;
using EPNetUtils.Helper.Log;
using BackupAndRestoration.Threading;
using BackupAndRestoration.Helpers;
using ARActivityDetection.Entities;
using BackupAndRestoration.Interfaces;
using static BackupAndRestoration.Globals.Enumeratios;

namespace ARActivityDetection
{
    public abstract class BaseManageDetections<T> : IManageDetections<BackupEntity> where T : IDetection<BackupEntity>
    {
        #region Attributes

        /// <summary>
        /// Used here only as the initial capacity of trackProcesses; the dictionary can grow past
        /// it, and MaxProcessesStartClear decides when trimming starts.
        /// </summary>
        public const int MaxProcesses = 1000;
        public const int MaxProcessesStartClear = 850;
        /// <summary>
        /// Maps each process key to itself, so GetCurrentProcess returns the instance first stored
        /// for that process rather than the new key built from the event.
        /// </summary>
        private readonly Dictionary<ProcessKey, ProcessKey> trackProcesses = new Dictionary<ProcessKey, ProcessKey>(MaxProcesses);

        #endregion

        #region Ctor

        public BaseManageDetections()
        {
            // This runs inside the base constructor, before any derived constructor body executes.
            lstDetections = this.GetDetectionsToRun();
            if (lstDetections != null)
            {
                foreach(var item in lstDetections)
                {
                    Loghelper.Instance.InfoFormat(typeof(ManageBackupActivities),
                        "ManageBackupActivities is initialize type {0}", item.GetType().ToString());
                    // A single detector that reaches its own threshold reaches subscribers through
                    // the same prefix and dedup path as the combined score.
                    item.DetectEvent += DetectProcessEventFound;
                }
            }

            ARPolicy.Instance.PolicyChangedEvent += Instance_PolicyChangedEvent;
            SystemState.StopSysteEvent += Stop;
        }

        #endregion

        #region Protected Properies

        protected List<T> lstDetections;

        /// <summary>
        /// Keys of process id, creation timestamp and trigger that were already reported; both
        /// event methods check and fill this set.
        /// </summary>
        protected abstract HashSet<ProcessKey> ProcessesDetectsFound { get; }

        #endregion

        #region Abstract Functions

        protected abstract int MaxValueFromPolicy { get; }
        public abstract DetectionMode DetectionMode { get; }
        public abstract List<T> GetDetectionsToRun();
        protected abstract void Instance_PolicyChangedEvent();
        protected abstract void Instance_ShellFoldersFinishEvent();

        #endregion

        #region Virtual Functions

        public virtual string DetectDescPrefix => null;

        #endregion

        #region Functions

        public ProcessKey GetCurrentProcess(BackupEntity args)
        {
            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            if (trackProcesses.TryGetValue(key, out var p))
            {
                return p;
            }
            return null;
        }

        public void SetCurrentProcess(BackupEntity args)
        {
            var key = new ProcessKey(args.ProcessID, args.ProcessCreationTimeStamp);
            if (!trackProcesses.ContainsKey(key))
                trackProcesses.Add(key, key);
        }

        /// <summary>
        /// Returns 0 for a process that SetCurrentProcess never recorded or that trimming has since
        /// removed.
        /// </summary>
        public long FirstSighting(BackupEntity args)
        {
            var process = GetCurrentProcess(args);
            if (process == null)
                return 0;

            return process.FirstSighting;
        }
        public virtual void Detection(object sender, BackupEntity args)
        {
            if (lstDetections == null)
                return;

            // Events flagged skip-and-notify are neither tracked nor scored.
            if (Enumeratios.IsBackupSkipAndNotify(args.BackupReason))
                return;

            // The process is recorded first, so FirstSighting can find it when a detector raises
            // an event during the loop below.
            this.SetCurrentProcess(args);

            int totalRank = 0;
            StringBuilder detail = new StringBuilder();
            // The description starts as "BackupActivitiesDetection"{ and gains one
            // "Trigger":[desc], item for each detector with a positive rank.
            detail.AppendFormat("\"{0}\"{{", Enumeratios.TriggerType.BackupActivitiesDetection);
            foreach (var item in lstDetections)
            {
                if (item.DetectionMode == Enumeratios.DetectionMode.SkipDetect)
                    continue;

                // Process must run before CalcRank because it sets the detector's Count, which
                // CalcRank reads.
                item.Process(sender, args);

                string desc = null;
                int rank = item.CalcRank(sender, args, ref desc);
                if (rank > 0)
                {
                    detail.AppendFormat("\"{0}\":[{1}],", item.TriggerType, desc);

                    totalRank += rank;
                }
            }
            // The opening brace means the builder is never empty here; with no ranked detector the
            // result is "BackupActivitiesDetection"{}.
            if (detail[detail.Length - 1] == ',')
                detail.Remove(detail.Length - 1, 1);

            detail.Append("}");

            if (this.DetectionMode != Enumeratios.DetectionMode.SkipDetect)
            {
                // Example: two detectors ranked 3 and 4 give a total of 7, which raises the
                // combined event when the policy threshold is 7 or less.
                if (totalRank >= MaxValueFromPolicy)
                {
                    DetectEventArgs detectArgs = new DetectEventArgs()
                    {
                        TriggerType = Enumeratios.TriggerType.BackupActivitiesDetection,
                        DetectionMode = this.DetectionMode,
                        DetectionDesc = detail.ToString(),
                        DetectProcessData = args
                    };

                    // The combined event takes the same prefix, FirstSighting and per-process
                    // dedup steps as detector events, and its key includes the manager's trigger
                    // type.
                    DetectProcessEventFound(null, detectArgs);
                }

            }

            this.InternalClearOldDetections();
        }
       
        public virtual void Stop()
        {
            if (lstDetections == null)
                return;

            lstDetections.ForEach(detection => 
            {               
                detection.Stop();
            });
        }

        public event EventHandler<DetectEventArgs> DetectProcessEvent;
        /// <summary>
        /// An event is forwarded only once per process and trigger. The key is recorded only when a
        /// subscriber exists, so events raised with no listener are not remembered.
        /// </summary>
        public virtual void DetectProcessEventFound(object sender, DetectEventArgs args)
        {
            if (args.DetectionMode == Enumeratios.DetectionMode.SkipDetect)
                return;

            // DetectDescPrefix is null by default, and null interpolates as nothing.
            args.DetectionDesc = $"{DetectDescPrefix}{args.DetectionDesc}";

            args.FirstSighting = this.FirstSighting(args.DetectProcessData);
            var tmpEvent = DetectProcessEvent;
            if (tmpEvent != null)
            {
                ProcessKey p = new ProcessKey(args.DetectProcessData.ProcessID, args.DetectProcessData.ProcessCreationTimeStamp, args.TriggerType);
                if (!ProcessesDetectsFound.Contains(p))
                {
                    ProcessesDetectsFound.Add(p);
                    tmpEvent(null, args);
                }             
            }
        }


        public event EventHandler<DetectEventArgs> DetectFileEvent;
        public virtual void DetectFileEventFound(object sender, DetectEventArgs args)
        {
            if (args.DetectionMode == Enumeratios.DetectionMode.SkipDetect)
                return;

            args.DetectionDesc = $"{DetectDescPrefix}{args.DetectionDesc}";

            var tmpEvent = DetectFileEvent;
            if (tmpEvent != null)
            {
                ProcessKey p = new ProcessKey(args.DetectProcessData.ProcessID, args.DetectProcessData.ProcessCreationTimeStamp, 
                    args.TriggerType);

                if (!ProcessesDetectsFound.Contains(p))
                {
                    // Unlike process events, a file event is remembered only in DetectAsThreat
                    // mode, so other modes can report the same process and trigger again.
                    if (args.DetectionMode == Enumeratios.DetectionMode.DetectAsThreat)
                        ProcessesDetectsFound.Add(p);

                    tmpEvent(null, args);
                }
            }
        }

        #endregion

        /// <summary>
        /// Wraps the cleanup so that a failure is logged and does not propagate out of Detection.
        /// </summary>
        public void InternalClearOldDetections()
        {
            try
            {
                this.ClearOldDetections();

            }
            catch(Exception e)
            {
                Loghelper.Instance.ErrorFormat(this.GetType(), "InternalClearOldDetections is failed, error [{0}]",
                    e.ToString());
            }
        }

        public virtual void ClearOldDetections()
        {
            if (trackProcesses == null)
                return;
           
            // Below 850 entries nothing is removed; the 30% share is computed from the size before
            // any removal.
            if (trackProcesses.Count < MaxProcessesStartClear)
                return;

            // Removes 30% of the entries, ordered by Time ascending, so the lowest Time values
            // are removed. Example: 850 entries remove 255. The list is copied first so removal
            // does not modify the collection being enumerated.
            var items = trackProcesses.ToList().OrderBy(item => item.Key.Time).Take((int)(trackProcesses.Count * 0.3));
            int countRemoved = 0;
            foreach (var item in items)
            {
                if (trackProcesses.Remove(item.Key))
                    countRemoved++;
            }
            Loghelper.Instance.InfoFormat(this.GetType(), "ClearOldDetections remove {0} items from dictionary", countRemoved);
        }
    }
}
