/*
 * Identifies a process by its ID and creation timestamp, with an optional trigger type, for use as
 * a dictionary and set key; equality and hashing use those three values.
 */
using System;
using BackupAndRestoration.Globals;
using BackupAndRestoration.Helpers;

namespace ARActivityDetection.Entities
{
    public class ProcessKey
    {
        public ProcessKey(string id, long time) : this(id, time, null) { }

        public ProcessKey(string id, long time, Enumeratios.TriggerType? triggerType)
        {
            this.Id = id;
            this.Time = time;
            this.TriggerType = triggerType != null ? (int)triggerType : -1;
            // FirstSighting records the construction time but takes no part in Equals or
            // GetHashCode. A lookup key built later therefore still matches an existing entry, and
            // the stored key keeps its own FirstSighting.
            this.FirstSighting = EpochConverter.ConvertDateTimeToLong(DateTime.Now);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode() + this.Time.GetHashCode() + this.TriggerType.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            ProcessKey other = obj as ProcessKey;
            if (other == null)
            {
                return false;
            }

            return (other.Id == this.Id && other.Time == this.Time && other.TriggerType == this.TriggerType);
        }

        public long Time { get; set; }
        public string Id { get; set; }

        public int TriggerType { get; set; }

        public long FirstSighting { get; set; }
    }
}
