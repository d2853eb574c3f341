/*
 * Counts hits for a single process, optionally counting only distinct ones, and restarts the count
 * when hits arrive too far apart. Each Update first measures the gap since the previous hit, then
 * clears the count if that gap reached the interval, then adds the new hit. As a result, the hit
 * that triggers a reset becomes the first hit of the fresh count. The first gap is measured from
 * construction. NumberOfHitsMatch compares the running count with a threshold.
 */
using System;
using System.Collections.Generic;

namespace NGAV.Core.DataAggregation.Process
{
    public class ProcessCounter
    {
        private static Type _source = typeof(Engine);
     
        private DateTime _lastHitTime;
        private TimeSpan _diff;
        public HashSet<string> HitsInfo;
        
        public int Count { get; set; }

        public ProcessCounter()
        {
            _lastHitTime = DateTime.UtcNow;
            HitsInfo = new HashSet<string>();
        }

        /// <summary>
        /// The interval is in seconds, and 0 disables resetting. The window is the gap between
        /// consecutive hits, not the time since the first hit. With interval 10 and hits at 0, 5
        /// and 12 seconds, the gaps are 5 and 7, so Count reaches 3; a further hit at 30 seconds
        /// has a gap of 18, which resets Count to 1.
        /// </summary>
        public void Update(bool unique, double interval, string info)
    {
            SetIntervalDiff(interval);
            IntervalPast(interval);
            SetCounter(unique, info);
        }

        public bool NumberOfHitsMatch(int expectedHits)
        {
            return Count >= expectedHits;
        }

        private void IntervalPast(double interval)
        {
            if (interval == 0)
            {
                return;
            }
            if (_diff >= TimeSpan.FromSeconds(interval))
            {
                // HitsInfo is cleared as well, so in unique mode distinct strings are counted
                // again from this hit.
                Count = 0;
                HitsInfo.Clear();
            }
        }

        private void SetCounter(bool unique, string info)
        {
            if (unique)
            {
                if (!HitsInfo.Contains(info))
                {
                    HitsInfo.Add(info);
                    Count =  HitsInfo.Count;
                }
            }
            else
            {
                 Count++;
            }
        }

        private void SetIntervalDiff(double interval)
        {
            if (interval == 0)
            {
                return;
            }
            var now = DateTime.UtcNow;
            _diff = now.Subtract(_lastHitTime);
            _lastHitTime = now;
        }
    }
}
