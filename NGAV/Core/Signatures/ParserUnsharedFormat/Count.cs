/*
 * Tracks how many times an indicator hit within each process, keyed by PidCreationTime, and
 * decides whether the configured threshold has been reached. SetInfo records each hit through
 * ProcessCounter.Update with the unique and interval settings, and ReachToLimit checks one process
 * against number.
 */
using NGAV.Core.DataAggregation.Process;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NGAV.Core.Signatures.ParserUnsharedFormat
{
    public class Count
    {
        private static Type _source = typeof(Count);
        private Dictionary<string,ProcessCounter> _processesHits { get; set; }
        public int number { get; set; }
        public double interval { get; set; }
        public bool unique { get; set; }
        public Count()
        {
            //default values
            interval = 0;
            number = 0;
            unique = false;
            _processesHits = new Dictionary<string, ProcessCounter>();
        }

        public bool NeedToUse()
        {
            // A number of 0 disables counting, and ReachToLimit then reports every process as
            // having reached its limit.
            return number != 0;
        }

        public void SetInfo(RecordBase rec, string hitInfo)
        {
            ProcessCounter val;
            // Check if pidcrationtime extist if not create new one ProcessCounter and update it in map
            if (!_processesHits.TryGetValue(rec.PidCreationTime, out val))
            {
                val = new ProcessCounter();
            }    
            // The counter is written back after the update so that a newly created one gets
            // stored.
            val.Update(unique, interval, hitInfo);  
            _processesHits[rec.PidCreationTime] = val;
        }

        public bool ReachToLimit(string pidCreationTime)
        {
            if (!NeedToUse()) 
            {
                return true;
            }

            ProcessCounter val;
          
            // A process with no recorded hits has not reached the limit.
            if (!_processesHits.TryGetValue(pidCreationTime, out val))
            {
                return false;
            }

            if (!val.NumberOfHitsMatch(number))
            {
                return false;
            }

            // Logged at Error level; hit details are included only when unique is true.
            Logger.Instance.Log(LogLevel.Error, _source, "Recent counter for PidCreationTime: {0} CounterInfo: Count: {1} Unique: {2} HitsInfo: {3}", pidCreationTime,
                number, (unique == true) ? "True" : "False", (unique == true) ? string.Join(",", val.HitsInfo) : "Not required because unique is false");
            return true;
        }

        // Only for unit tests
        public int GetCount(string pidCreationTime)
        {
            ProcessCounter val;
            if(_processesHits.TryGetValue(pidCreationTime, out val))
            {
                return val.Count;
            }
 
            // A process with no recorded hits counts as 0.
            return 0;
        }
    }
}
