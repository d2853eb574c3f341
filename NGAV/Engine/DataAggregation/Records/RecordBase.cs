/*
 * An abstract base for event records. It stores the pid, creation and operation times, a
 * pid_creationTime key, and a list of matched indicator names. IsValid applies a shared pid and
 * time rule, then the subclass's FurtherValidate, and logs any record that fails.
 * TryFindIndicators passes the record to the Signatures singleton for matching.
 */
using System;
using System.Collections.Generic;
using NGAV.Const;
using NGAV.Core.Signatures;
using NGAV.Logging;

namespace NGAV.Engine.DataAggregation.Records
{
    public abstract class RecordBase
    {
        private static Type _source = typeof(RecordBase);

        #region Public Members
        public Int32 Pid { get; set; }
        public Int64 CreationTime { get; set; }
        public Int64 OpTime { get; set; }
        public DataType RecordType { get; set; }
        public List<string> MatchedIndicators { get; set; }
        public string PidCreationTime { get; set; }
        #endregion

        #region Public methods

        public RecordBase(int pid, long creationTime, long opTime)
        {
            RecordType = DataType.Unknown;
            Pid = pid;
            CreationTime = creationTime;
            OpTime = opTime;
            MatchedIndicators = new List<string>();
            SetPidCreationTime();
        }

        public void SetPidCreationTime()
        {
            // Produces a key such as "1234_5678". The Pid and CreationTime setters do not refresh
            // it, so call this again after changing either one.
            PidCreationTime = Pid + "_" + CreationTime;
        }

        public virtual bool TryFindIndicators()
        {
            return Signatures.Instance.MatchIndicators(this);
        }

        protected abstract bool FurtherValidate();

        public bool IsValid()
        {
            var isValid = true;
            // && binds tighter than ||. A record passes when both pid and time are nonzero, or
            // when pid is 0 or 4 and time is 0. Example: pid 4 with time 0 passes, pid 100 with
            // time 0 fails without calling FurtherValidate, and pid 0 with time 7 fails.
            if (Pid != 0 && CreationTime != 0 || (Pid == 0 || Pid == 4) && CreationTime == 0)
            {
                if(! FurtherValidate())
                {
                    isValid = false;
                }
            }
            else
            {
                isValid = false;
            }

            if (!isValid)
            {
                // The message formats the record through its subclass's ToString.
                Logger.Instance.Log(LogLevel.Info, _source, "Record not valid: {0}", this);
            }

            return isValid;
        }
        #endregion
    }
}
