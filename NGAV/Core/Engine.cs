/*
 * Runs the detection pipeline as one shared instance: records pushed into RecordsQueue are checked
 * for indicators by HandleRecord, matching records go on to IndicatorQueue, and HandleIndicator
 * passes them to the execution tree. Start configures logging first. It then runs the one-time
 * static setup: assembly search directories, the hourly tree-cleanup task, remediation, suspicious
 * events and the policy connector. Last comes the policy-dependent dynamic setup: parser
 * compilation, both queues and the scheduled tasks. Stop tears down both halves, and _isStarted
 * guards the dynamic half so that repeated dynamic initialization or teardown does nothing.
 * Failures in Start, Stop and the cleanup task are reported to telemetry rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using NGAV.Logging;
using NGAV.Core.Signatures;
using NGAV.Core.Configuration;
using System.IO;
using NGAV.Connectors;
using NGAV.Helper;
using NGAV.Const;
using NGAV.Core.Reporting;
using Telemetry;
using EPNetUtils.Helper;
using NGAV.Helpers;
using NGAV.FeedManager;
using NGAV.Engine.DataAggregation.Records;
using NGAV.Core.Exceptions;
using Telemetry.Core.Tasks;
using NGAV.Core.Enforcement;
using NGAV.Core.SuspiciousEvent;
using NGAV.Core.DataAggregation.Records;
using NGAV.Engine.DataAggregation.Tree;
using NGAV.Providers;
using EPNetUtils.Helper.Tasks;
using EPNetUtils.Helper.FailureHandling;
using NGAV.Tool;
using NGAV.Core.Signatures.ParserUnsharedFormat;

namespace NGAV.Core
{
    public class Engine
    {
        /// <summary>
        /// Set only by DynamicInitializion and cleared only by DynamicDeinitializion.
        /// EngineIsStarted exposes it, so the external-detection entry point can drop input while
        /// the engine is down.
        /// </summary>
        private bool _isStarted = false;
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor leaves Instance as
        /// the only way to reach it.
        /// </summary>
        private static readonly Engine _instance = new Engine();
        public RecordsBlockingQueue<RecordBase> RecordsQueue { get; set; }
        public RecordsBlockingQueue<RecordBase> IndicatorQueue { get; set; }

        /// <summary>
        /// Filled during static initialization. The tasks are handed to the scheduler on each
        /// dynamic initialization and removed on teardown, so the list itself outlives a stop and
        /// start of the dynamic half.
        /// </summary>
        private List<ScheduledTask> _tasks = new List<ScheduledTask>(); 

        private static Type _source = typeof(Engine);

        private Engine()
        {
            // Each queue is bound to its handler here; DynamicInitializion starts them and
            // DynamicDeinitializion stops them.
            RecordsQueue = new RecordsBlockingQueue<RecordBase>(HandleRecord);
            IndicatorQueue = new RecordsBlockingQueue<RecordBase>(HandleIndicator);
            _isStarted = false;
        }

        public static Engine Instance { get { return _instance; } }

        public void Start()
        {

            // Errors are reported to telemetry and swallowed, so the caller gets no exception and
            // how far startup got depends on which step threw.
            try
            {
            // Logging is configured first so that every later step, including the start message,
            // writes to the local log file.
            InitLog();
                Logger.Instance.Log(LogLevel.Info, _source, "##### Engine started ####");
                StaticInitializion();
                ApplyPolicy();

            }
            catch (Exception e)
            {
                ReporteringTelemetry.ReportException(_source, e, TelemetryStability.Exception, "Can't start signature engine");
            }
        }
        public void ApplyPolicy()
        {
            // Policy is initialized before DynamicInitializion runs. If the engine is already
            // started, only the policy is reinitialized, because DynamicInitializion returns at
            // once.
            Policy.Instance.Initialize();
            DynamicInitializion();
        }

        public void Stop()
        {
            try
            {
                // The static half, which disposes both queues, runs before the dynamic half, which
                // stops them and cleans the execution tree.
                StaticDeinitializion();
                DynamicDeinitializion();
                Logger.Instance.Log(LogLevel.Info, _source, "##### Engine stopped #####");

            }
            catch (Exception e)
            {
                ReporteringTelemetry.ReportException(_source, e, TelemetryStability.Exception, "Can't stop signature engine");
            }
        }
        public bool EngineIsStarted { get { return _isStarted; } }

        public void StaticInitializion()
        {
            InitTelemetry();

            // CreateDirectory does nothing when the program-data directory already exists.
            System.IO.Directory.CreateDirectory(Const.Constants.NgavProgramData);
            // Install directories read from the registry are added to the assembly resolver so
            // assemblies from those components can be found.
            AssemblyResolverHelper.AddDirectory(HelperRegistrys.ReadSoftwareRegistryKeyValue(Const.Constants.EPRegKey + @"\Reputation\", "InstallDir"));
            AssemblyResolverHelper.AddDirectory(HelperRegistrys.ReadSoftwareRegistryKeyValue(Const.Constants.EPRegKey + @"\Remediation", "InstallDir"));
            // This only adds the hourly cleanup task to _tasks; DynamicInitializion schedules it
            // later. Calling StaticInitializion twice adds a second copy.
            RemoveStoppedProcsTask();
            Remediation.Instance.Initialize();
            SuspiciousEvents.Instance.Initialized();
            PolicyConnector.Instance.Initialize();
        }

        public void DynamicInitializion()
        {
            if (_isStarted)
                return;
            // The flag is set before the remaining steps, so if one of them throws, later calls
            // still see the engine as started and skip this method.
            _isStarted = true;
            ParserManager.Instance.Compile();
            // The indicator queue starts before the records queue, because HandleRecord feeds
            // indicators into it.
            IndicatorQueue.Start();
            RecordsQueue.Start();
            _tasks.ForEach(task => Scheduler.instance.ScheduleTask(task));
        }

        public void DynamicDeinitializion()
        {
            if (!_isStarted)
                return;
            _isStarted = false;
            // Stopped in reverse order: the records queue, which produces indicators, stops first.
            RecordsQueue.Stop();
            IndicatorQueue.Stop();
            // The execution tree is cleared only after both queues are stopped.
            TreeExecution.Instance.Clean();
            _tasks.ForEach(task => Scheduler.instance.RemoveTask(task, false));
        }

        public void StaticDeinitializion()
        {
            PolicyConnector.Instance.Deinitialize();
            Remediation.Instance.Deinitialize();
            RecordsQueue.Dispose();
            IndicatorQueue.Dispose();
        }

        private void InitLog()
        {
            // Configures local-file logging at Trace level to the path from PathProvider; when no
            // logger instance exists, nothing is configured.
            if (Logger.Instance != null)
            {
                Logger.Instance.Configure(LogDestination.LocalFile, LogLevel.Trace,
                PathProvider.GetLogFilePath());
            }
        }
        #region AddScheduledTask
        private void AddWeeklyTelemeteryTask()
        {
            var task = new WeeklyPingTask(
                " Weekly Telemetry of signature engine ",
                TelemetryInformation.ExecutionStatus);
            _tasks.Add(task);
        }
        #endregion 

        #region Handle_*
        private void HandleIndicator(RecordBase rec)
        {
            TreeExecution.Instance.HandleIndicator(rec);
        }

        /// <summary>
        /// Runs for each record taken from RecordsQueue. Only records for which TryFindIndicators
        /// succeeds are written to the automation log and passed to IndicatorQueue; the rest are
        /// dropped.
        /// </summary>
        private void HandleRecord(RecordBase rec)
        {
            if(rec.TryFindIndicators())
            {
                AutomationLogs.Instance.WriteToLog(Const.AutomationLogType.Records, rec.ToString());
                IndicatorQueue.Enqueue(rec);
            }
        }

        #endregion
        #region Crash_Telemetry
        /// <summary>
        /// Writes the crash content to a log file, the event log and a dump, then posts crash
        /// telemetry, and logs any error from these at Crit level. WriteCrashEventLogAndExit runs
        /// in either case, with crashContent still null when building it failed.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = (Exception)e.ExceptionObject;
            string crashContent = null;

            try
            {
                crashContent = UnhandledExceptionHelper.GetCrashContent(ex, e.IsTerminating);
                UnhandledExceptionHelper.WriteCrashLog(Path.Combine(@"C:\programData\WeldeVel\Endpoint Security\EFR\Dump", $"{""}.txt"), crashContent, ex);
                UnhandledExceptionHelper.WriteCrashEventLog("", crashContent);
                UnhandledExceptionHelper.WriteCrashDump(@"C:\programData\WeldeVel\Endpoint Security\EFR\Dump");

                EPTelemetry.Instance.PostTelemetry(
                    TelemetryStability.Crash, ex.StackTrace, "", ex.Message, e.IsTerminating.ToString(), "", "", "", 0, 0, 0, 0, 0, 0, 0, 0,
                    ex.HResult, "");
            }
            catch (Exception exception)
            {
                Logger.Instance.Log(LogLevel.Crit, _source, "An exception occurred in EPNetUpdater.Engine.CurrentDomain_UnhandledException - Exception={0}", exception.ToString());
            }
            UnhandledExceptionHelper.WriteCrashEventLogAndExit(crashContent, ex);
        }
        #endregion 

        #region Telemetry
        /// <summary>
        /// Logs first, then adds the install directory of the shared telemetry component, read from
        /// the registry, to the assembly resolver.
        /// </summary>
        private void InitTelemetry()
        {
            Logger.Instance.Log(LogLevel.Info, _source, "Telemetry initialized");
            AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\WeldeVel\Endpoint Security\TPCommon",
                "InstallDir");
        }
        #endregion

        #region Tasks
        /// <summary>
        /// Starts now and repeats every 60 minutes for Int32.MaxValue runs. That is 2,147,483,647
        /// hours, roughly 245,000 years, so it effectively never ends while scheduled.
        /// </summary>
        private void RemoveStoppedProcsTask() {
            var task = new RemoveStoppedProcs();
            task.taskName = "Remove processes from execution tree";
            task.startsAt = DateTime.Now;
            task.occursEach = TimeSpan.FromMinutes(60);
            task.occurTimes = Int32.MaxValue;
            _tasks.Add(task);
        }

        private class RemoveStoppedProcs : ScheduledTask
        {
            public override void Run(object state)
            {
                try
                {
                        // A failure here is reported to telemetry instead of escaping the
                        // scheduler callback.
                        TreeExecution.Instance.RemoveOldProcs(15);
                }
                catch (Exception e)
                {
                    ReporteringTelemetry.ReportException(_source, e, TelemetryStability.Exception, "Can't remove old processes from tree");
                }
            }
        }
        #endregion 
    }
}
