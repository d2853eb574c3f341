using System;

namespace ZACSCommon
{
    public static class Extensions
    {
        /// <summary>
        /// A null version is older than any other.
        /// </summary>
        public static bool NewerThan(this Version version, Version other)
        {
            if (version == null)
                return false;
            return other == null || version > other;
        }

        /// <summary>
        /// Seconds since the Unix epoch, as the installer writes them.
        /// </summary>
        public static DateTime? ToUtcDateTime(this long? seconds)
        {
            if (seconds == null)
                return null;
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds.Value);
        }
    }

    /// <summary>
    /// A timer, running from its creation, that runs its action every interval, logging what the
    /// action throws.
    /// </summary>
    public class PeriodicTask : System.Timers.Timer
    {
        public PeriodicTask(string name, Action action, int interval_ms) : base(interval_ms)
        {
            AutoReset = true;
            Elapsed += (s, e) =>
            {
                try { action(); }
                catch (Exception ex) { Logger.Error("Periodic task " + name + " failed", ex); }
            };
            Start();
        }
    }
}
