using System;
using System.Threading;

namespace EPNetUtils.Helper.Tasks
{
    /// <summary>
    /// A task the Scheduler runs first at startsAt, then every occursEach, occurTimes times.
    /// </summary>
    public abstract class ScheduledTask
    {
        public string taskName;
        public DateTime startsAt;
        public TimeSpan occursEach;
        public int occurTimes;
        public object state;

        internal CancellationTokenSource Cancellation = new CancellationTokenSource();

        public CancellationToken Token { get { return Cancellation.Token; } }

        public abstract void Run(object state);
    }
}
