/*
 * Keeps telemetry messages that could not be sent in a local database per process and retries them
 * once an hour. The constructor opens the database and schedules a TelemetryTask whose state is
 * this instance, so each run calls back into RetryPostAllStoredTelemetryMessages.
 * StoreTelemetryRequest adds messages, and RemoveAndCancel takes the schedule off the scheduler.
 * If the database cannot be created, the error is logged, and the store and retry methods
 * afterwards only log and return.
 */
using System;
using System.Diagnostics;
using EPNetUtils.Core;
using EPNetUtils.Helper.Log;
using EPNetUtils.Helper.Tasks;
using Telemetry.Core;

namespace Telemetry.OfflineTelemetry
{
    class PersistentTelemetry
    {
        #region class TelemetryTask

        /// <summary>
        /// Runs on the scheduler. A state that is not a PersistentTelemetry is ignored.
        /// </summary>
        private class TelemetryTask : ScheduledTask
        {
            public override void Run(object state)
            {
                var pt = state as PersistentTelemetry;
                if (pt != null)
                {
                    pt.RetryPostAllStoredTelemetryMessages();
                }
            }
        }
        #endregion class TelemetryTask

        #region ctor
        public PersistentTelemetry()
        {
            try
            {
                // The process name becomes the database file name, so each program using this
                // library keeps its own queue of messages.
                var dbName = Process.GetCurrentProcess().ProcessName;

                _db = new TelemetryDB(dbName);

                _task = new TelemetryTask();
                _task.taskName = "Offline Telemetry (hourly)";
                _task.startsAt = DateTime.Now;
                // Repeats every hour starting now, and the occurrence count of int.MaxValue keeps
                // it repeating.
                _task.occursEach = new TimeSpan(1, 0, 0);
                _task.occurTimes = int.MaxValue;
                _task.state = this;

                Scheduler.instance.ScheduleTask(_task);
            }
            catch (Exception ex)
            {
                logger.Error(source, "Failed to create Persistent DB", ex);
            }
        }
        #endregion ctor

        public void StoreTelemetryRequest(string msg)
        {
            if (_db == null)
            {
                logger.Error(source, "Failed to create Persistent DB, can't store in the DB");
                return;
            }
            _db.AddTelemetryEntry(msg);
        }

        /// <summary>
        /// Sends stored messages one at a time until the store is empty or a send reports
        /// NetIoFailure; that entry then stays for the next hourly run. Any other result, including
        /// ServerReject and OtherFailure, deletes the entry, so such a message is not tried again.
        /// </summary>
        public void RetryPostAllStoredTelemetryMessages()
        {
            if (_db == null)
            {
                logger.Error(source, "Failed to create Persistent DB, can't read from the DB");
                return;
            }

            while (true)
            {
                // Checked before each entry, so a cancellation stops a long pass between messages
                // by throwing OperationCanceledException out of Run.
                if (_task.Token.IsCancellationRequested) _task.Token.ThrowIfCancellationRequested();

                var entry = _db.GetTelemetryEntry();
                if (entry == null ||
                    EPTelemetryAPI.PostTelemetryString(entry.TelemetryEntry) == TelemetryResult.NetIoFailure)
                    break;

                _db.DeleteTelemetryEntry(entry);
            }
        }

        public void RemoveAndCancel()
        {
            Scheduler.instance.RemoveTask(_task, true);
        }

        internal static readonly ILog logger = CallbackLogManager.Instance;
        internal static readonly Type source = typeof(PersistentTelemetry);

        private TelemetryTask _task;
        private readonly TelemetryDB _db;
    }
}
