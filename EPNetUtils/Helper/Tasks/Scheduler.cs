using System;
using System.Collections.Generic;
using System.Threading;
using EPNetUtils.Helper.Log;

namespace EPNetUtils.Helper.Tasks
{
    /// <summary>
    /// Runs scheduled tasks on timers; a task's runs never overlap and its exceptions are logged.
    /// </summary>
    public sealed class Scheduler
    {
        public static readonly Scheduler instance = new Scheduler();

        private readonly Dictionary<ScheduledTask, Entry> _tasks = new Dictionary<ScheduledTask, Entry>();

        private class Entry
        {
            public Timer Timer;
            public int RunsLeft;
            public int Running;
        }

        private Scheduler() { }

        public void ScheduleTask(ScheduledTask task)
        {
            var entry = new Entry { RunsLeft = task.occurTimes };
            lock (_tasks)
            {
                RemoveTask(task, false);
                _tasks[task] = entry;
                var due = task.startsAt - DateTime.Now;
                if (due < TimeSpan.Zero)
                    due = TimeSpan.Zero;
                var period = task.occursEach > TimeSpan.Zero ? task.occursEach : Timeout.InfiniteTimeSpan;
                entry.Timer = new Timer(_ => Fire(task, entry), null, due, period);
            }
        }

        public void RemoveTask(ScheduledTask task, bool cancelRunning)
        {
            if (task == null)
                return;
            lock (_tasks)
            {
                Entry entry;
                if (_tasks.TryGetValue(task, out entry))
                {
                    entry.Timer.Dispose();
                    _tasks.Remove(task);
                }
            }
            if (cancelRunning)
                task.Cancellation.Cancel();
        }

        private void Fire(ScheduledTask task, Entry entry)
        {
            if (Interlocked.CompareExchange(ref entry.Running, 1, 0) != 0)
                return;
            try
            {
                lock (_tasks)
                {
                    if (!_tasks.ContainsKey(task) || entry.RunsLeft <= 0)
                        return;
                    if (entry.RunsLeft != int.MaxValue && --entry.RunsLeft == 0)
                    {
                        entry.Timer.Dispose();
                        _tasks.Remove(task);
                    }
                }
                task.Run(task.state);
            }
            catch (Exception ex)
            {
                CallbackLogManager.Instance.Error(typeof(Scheduler), "Scheduled task '" + task.taskName + "' failed", ex);
            }
            finally
            {
                Interlocked.Exchange(ref entry.Running, 0);
            }
        }
    }
}
