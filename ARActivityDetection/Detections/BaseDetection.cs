/*
 * Base for a single detector that turns each event into a count, compares it with a policy
 * threshold, and converts it to a rank through the policy's count ranges. Process must run first
 * on each event. It stores the count from ProcessInspection and records telemetry. When the
 * DoDetect flag is set and the threshold is reached, it also raises DetectEvent and can clear
 * per-process state. CalcRank then reuses that stored count, so the two calls share Count and must
 * come in that order.
 */
using BackupAndRestoration.Entities;
using BackupAndRestoration.Entities.Policy;
using BackupAndRestoration.Entities.Rank;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;
using BackupAndRestoration.Helpers.ExecutionInformation;
using BackupAndRestoration.SystemInternalProcedures;
using BackupAndRestoration.Threading;
using System;
using System.Linq;
using BackupAndRestoration.Interfaces;
using ARActivityDetection.Entities;
using Microsoft.Win32;
using EPNetUtils.Helper.Log;
using static BackupAndRestoration.Globals.Enumeratios;

namespace ARActivityDetection.Detections
{
    public abstract class BaseDetection<T, J, R> : IDetection<T> 
        where T: IBackupEntity 
        where J : BaseDetectionPolicy<R>
    {
        #region Confurations

        /// <summary>
        /// Derived detectors use these for their own per-process tables; trimming starts at 850
        /// entries.
        /// </summary>
        public const int MaxProcesses = 1000;
        public const int MaxProcessesStartClear = 850;
        #endregion

        private bool _isDetectionFound;

        public virtual bool IsDetectionFound => _isDetectionFound;
        public DetectionType DetectionType { get; set; }
        public virtual bool NeedClearDetect => false;
        /// <summary>
        /// Holds the result of the last ProcessInspection; CalcRank and GetDetectArgs read it
        /// afterwards.
        /// </summary>
        public virtual int Count { get; set; }
        private J _policy = default(J);
        public J Policy
        {
            get
            {
                return _policy;
            }
            set
            {
                _policy = value;
            }
        }

        public BaseDetection(J policy, DetectionType detectionType)
        {
            Policy = policy;
            this.DetectionType = detectionType;
        }

        public event EventHandler<DetectEventArgs> DetectEvent;


        #region Abstract
        protected abstract int ProcessInspection(object sender, T args);
        public abstract bool ClearDetect(T item);
        public abstract void ClearOldDetections();
        protected abstract int MaxValueFromPolicy { get; }
        public abstract DetectionMode DetectionMode { get; }
        public abstract TriggerType TriggerType { get; }
        public abstract DetectEventArgs GetDetectArgs(T t);
        #endregion

        #region Virtual

        /// <summary>
        /// used to clear old items in the dictionaries
        /// </summary>
        public void InternalClearOldDetections()
        {
            try
            {
                this.ClearOldDetections();

            }
            catch (Exception e)
            {
                Loghelper.Instance.ErrorFormat(this.GetType(), "InternalClearOldDetections is failed, error [{0}]",
                    e.ToString());
            }
        }
        protected virtual int CalcRankInternal()
        {
            // The first count range of the policy that holds the count wins; no match gives rank 0.
            var range = this.Policy.RangeRanks.OfType<RangRank<int>>().FirstOrDefault(item => item.Range.ContainsValue(this.Count));
            return range == null ? 0 : range.Rank;
        }

        public virtual void PolicyChangedEvent()
        {
        }
        public virtual void ShellFoldersFinishEvent()
        {

        }

        #endregion

        public virtual string GetProcessName(T args)
        {
            return args.ProccessPath;
        }

        public void Process(object sender, T args)
        {
            // Reset on every event, so IsDetectionFound reflects only the current one.
            _isDetectionFound = false;
            this.Count = this.ProcessInspection(sender, args);

            TelemetryData.SetMaxValue(TriggerType, this.Count, this.GetProcessName(args));

            // A zero count returns here, before the threshold check and before old entries are
            // trimmed.
            if (this.Count == 0)
                return;

            // DetectionType is a flag set: DoDetect enables this threshold check and CalcRank
            // enables ranking, each on its own.
            if (this.DetectionType.HasFlag(DetectionType.DoDetect))
            {
                _isDetectionFound = this.Count >= MaxValueFromPolicy;
                if (_isDetectionFound)
                {
                    if(DetectEvent != null)
                    {
                        var retArgs = this.GetDetectArgs(args);
                        DetectEvent(this, retArgs);
                    }
                    // A detector resets a process's state after reporting it only when it
                    // overrides NeedClearDetect to return true.
                    if (this.NeedClearDetect)
                        this.ClearDetect(args);
                }
            }

            this.InternalClearOldDetections();
        }
        
        public virtual int CalcRank(object sender, T args, ref string desc)
        {
            int rank = 0;

            if (!this.DetectionType.HasFlag(DetectionType.CalcRank))
                return rank;

            if (this.Count == 0)
                return rank;

            //if not range
            J policy = this.Policy;
            // Without any ranges in the policy, the detector adds nothing to the combined score.
            if (policy.RangeRanks == null || policy.RangeRanks.Count == 0)
                return rank;

            rank = CalcRankInternal();
            if (rank > 0)
            {
                // Example: a Count of 12 that falls in a range with rank 5 gives desc {"Count"=12,
                // "Rank"=5}.
                desc = $"{{\"Count\"={this.Count}, \"Rank\"={rank}}}";
            }

            return rank;
        }

        public abstract void Stop();
    }
}
