/*
 * Runs the service's lifetime through one instance. The static constructor builds it, sets up
 * logging and adds assembly search folders. Start then prepares folders, the database, the policy
 * callback and the WCF host for IRemediationService, resumes requests the database left
 * unfinished, and schedules three recurring tasks. Shutdown drops client callbacks, removes those
 * tasks, aborts the host and waits for resumed requests that are running. _state, read by
 * IsShutdown, turns Off only at the end of Shutdown. QuarantineSizeManagementTask trims the
 * quarantine when it grows past the policy maximum.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.Threading.Tasks;
using EPNetUtils;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.FailureHandling;
using EPNetUtils.Helper.Log;
using EPNetUtils.Helper.Tasks;
using FileOperationsWrapperLib;
using QuarantineOperationsLib;
using RemediationCommon;
using RemediationCommon.Entities;
using RemediationCommon.Helper;
using RemediationCommon.Misc;
using RemediationDBLib;
using RemediationServiceContractLib;
using RemediationServiceLib.Engine.Tasks;
using Telemetry;
using Telemetry.Core.Tasks;

namespace RemediationServiceLib.Engine
{
	public class Engine
	{
		private Type _source = typeof(Engine);
		/// <summary>
		/// Start moves this from Initializing to Running, and Shutdown from ShuttingDown to Off. If
		/// Start throws, it stays Initializing.
		/// </summary>
		private EngineStatus _state;
		/// <summary>
		/// Holds only tasks whose ScheduleTask call succeeded, so Shutdown removes exactly those.
		/// </summary>
		private List<ScheduledTask> _scheduledTasks = new List<ScheduledTask>();
		/// <summary>
		/// Set by InitServiceHost and set back to null by Shutdown after Abort. Null means no host
		/// is open.
		/// </summary>
		private static ServiceHost _host;
		private static readonly Engine _instance;
		/// <summary>
		/// Tasks from the last ProcessUnfinishedRequests call; Shutdown may wait on them.
		/// </summary>
		private List<Task> _unfinishedRequests = new List<Task>();

		static Engine()
		{
			// The private constructor is empty, so creating the instance first needs neither
			// logging nor the extra assembly folders.
			_instance = new Engine();
			InitLogging();
			ResolveRemoteDependencies();
		}

		private Engine()
		{
		}

		public void Start()
		{
			try
			{
				_state = EngineStatus.Initializing;
				CallbackLogManager.Instance.InfoFormat(_source,
					"-------------- Service version: '{0}' started --------------",
					AssemblyHelper.GetEntryAssemblyVersion());

				// The crash handler is hooked only when no debugger is attached, so a debugging
				// session sees unhandled exceptions itself.
				if (!Debugger.IsAttached)
				{
					AppDomain.CurrentDomain.UnhandledException += OnCurrentDomain_UnhandledException;
				}

				// Must come before InitDb, which is handed DataFolder and WorkingFolder.
				CreateFolders();

				InitTelemetry();

				InitDb();

				// Subscribed after InitDb so OnPolicyReceived only runs once the database is
				// configured.
				SetupCallbacks();

				InitServiceHost();

				// Resumed requests start only after the host is open, and Start returns without
				// waiting for them.
				ProcessUnfinishedRequests();

				ConfigureTelemetryPing();

				ConfigureQuarantineSizeManagement();

				ConfigureDeleteExpiredDumpFiles();

				_state = EngineStatus.Running;
			}
			catch (Exception e)
			{
				CallbackLogManager.Instance.Error(_source,
					"Service initialization failed",
					e,
					TelemetryStability.ServiceStartFailure);

				throw;
			}
		}

		private void InitServiceHost()
		{
			if (RemediationServiceContrac.UseTcp)
			{
				_host = new ServiceHost(typeof(RemediationService), new Uri(RemediationServiceContrac.RemediationTcpUri));
				// A ReceiveTimeout of TimeSpan.MaxValue means an idle client session is not closed
				// for inactivity, so its callback channel stays usable between notifications.
				_host.AddServiceEndpoint(typeof(IRemediationService), new NetTcpBinding(SecurityMode.None) {ReceiveTimeout = TimeSpan.MaxValue}, "");
			}
			else
			{
				_host = new ServiceHost(typeof(RemediationService), new Uri(RemediationServiceContrac.RemediationPipeUri));
				_host.AddServiceEndpoint(typeof(IRemediationService), new NetNamedPipeBinding {ReceiveTimeout = TimeSpan.MaxValue},
					"");
			}
			// Any failure to open propagates out of Start, which logs and rethrows it.
			_host.Open();
		}

		private void InitTelemetry()
		{
			// The value is discarded; only the access to EPTelemetry.Instance matters here.
			var i = EPTelemetry.Instance;
		}

		private static void InitDb()
		{
			RemediationDB.Initialize(PathProvider.DataFolder, PathProvider.WorkingFolder);
			RemediationDB.ConfigureDB();
		}

		private void CreateFolders()
		{
			// create Rem Data (ProgramData) folder if not exists
			if (!Directory.Exists(PathProvider.DataFolder))
			{
				Directory.CreateDirectory(PathProvider.DataFolder);
			}

			// create Rem Quarantine folder if not exists
			if (!Directory.Exists(PathProvider.QuarantineFolder))
			{
				Directory.CreateDirectory(PathProvider.QuarantineFolder);
			}

			//delete WorkingFolder if exists
			if (Directory.Exists(PathProvider.WorkingFolder))
			{
				// WorkingFolder is wiped and recreated on every start, so nothing in it survives a
				// restart and RemediationDB.Initialize always gets an empty folder.
				DirectoryHelper.ForceDeleteDirectory(PathProvider.WorkingFolder, true);
			}

			//create WorkingFolder
			Directory.CreateDirectory(PathProvider.WorkingFolder);
		}

		private void CheckExecutableSignature()
		{
			// If this registry value exists at all, whatever its content, the signature check is
			// skipped.
			var registrySkipSigCheck =
				(string)
					EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false),
						"WeldeVel\\Endpoint Security\\Remediation", "SkipSignatureCheck");

			if (registrySkipSigCheck == null)
			{
				var currProcess = Process.GetCurrentProcess();
				var currProcessModule = currProcess.MainModule;
				// Takes the signing certificate of the running executable; CreateFromSignedFile
				// throws for an unsigned file.
				var cert = new X509Certificate2(X509Certificate.CreateFromSignedFile(currProcessModule.FileName));
				var subject = cert.Subject;

				// Only subjects containing one of the two accepted signer names go on to Verify.
				// Any other subject is logged and rejected with a CryptographicException.
				if (subject.Contains("WeldeVel Software Technologies Ltd.") || subject.Contains("Microsoft Corporation"))
				{
					cert.Verify();
				}
				else
				{
					var errorMsg = string.Format("{0} does not sign correctly", Process.GetCurrentProcess().ProcessName);

					Loghelper.Instance.Error(_source, errorMsg);
					throw new CryptographicException(errorMsg);
				}
			}
		}

		/// <summary>
		/// All registrations should happened only after Engine initialized, 
		/// ot else in the case of callbacks happente beofre init of SettingsPolicyProvider,
		/// we will get NullReferenceException.
		/// </summary>
		private void SetupCallbacks()
		{
			SettingsPolicyProvider.Instance.PolicyReceived += OnPolicyReceived;  
		}

		private static void InitLogging()
		{
			if (!Loghelper.HasInstance())
			{
				// A Loghelper is created only if none exists yet, using a config path expanded
				// from %ProgramData%.
				Loghelper.CreateInstance(Environment.ExpandEnvironmentVariables(
					Path.Combine(
					"%ProgramData%\\Weldevel\\Endpoint Security\\Remediation",
					"Log4net.config")));
			}

			var logManager = CallbackLogManager.Instance;
			logManager += Loghelper.Instance;

			// Routes FileOperationsWrapperLib messages to CallbackLogManager. The integer level is
			// cast straight to LogLevel, so both sides must use the same numbers.
			FileOperationsWrapperLib.Log.Initialize(
				(level, msg) => CallbackLogManager.Instance.WriteLog(typeof(FileOperationsWrapperLib.Log), 
					(LogLevel) level, msg));
		}

		private static void ResolveRemoteDependencies()
		{
			AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry("WeldeVel\\Endpoint Security\\Reputation", "InstallDir");
			AssemblyResolverHelper.AddDirectoryFromSoftwareRegistry("WeldeVel\\Endpoint Security\\TPCommon", "InstallDir");
		}

		private void OnCurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			var ex = (Exception)e.ExceptionObject;
			// content stays null if GetCrashContent throws, and WriteCrashEventLogAndExit below
			// still receives it.
			String content = null;
			try
			{
				content = UnhandledExceptionHelper.GetCrashContent(ex, e.IsTerminating);
				const string name = "RemediationUnhlandledEx.txt";
				// The reporting steps run in order. The first one that throws skips the rest, and
				// the catch logs it.
				UnhandledExceptionHelper.WriteCrashLog(Path.Combine(PathProvider.DataFolder, name), content, ex);
				UnhandledExceptionHelper.WriteCrashEventLog("RemediationService", content);
				UnhandledExceptionHelper.WriteCrashDump(PathProvider.DataFolder);
				EPTelemetry.Instance.PostTelemetry(TelemetryStability.UnhandledException, ex.StackTrace, "", ex.Message,
					 e.IsTerminating.ToString(), "", "", "",
					 0, 0, 0, 0, 0, 0, 0, 0, 
					 ex.HResult , "");
			}
			catch (Exception exception)
			{
				CallbackLogManager.Instance.ErrorFormat(_source,
					"An exception occurred in RemediationServiceHost.CurrentDomain_UnhandledException - Exception={0}",
					exception.ToString());
			}
			// Sits outside the try so the exit path is reached even when reporting failed.
			UnhandledExceptionHelper.WriteCrashEventLogAndExit(content, ex);
		}

		private void OnPolicyReceived(object sender, EventArgs e)
		{
			// Runs on each policy received: it refreshes the hidden-button UI settings, then
			// passes the EFR remediation policy, serialized to XML, to the exclusion list.
			RemediationCommon.Helper.RegistryHelper.UpdateHiddenButtonsUIConfiguration();

			//update ExclusionList according to EFRPolicy , we should do it after configure DB
			ExclusionListHelper.Instance.UpdateExclusionList(
				XMLHelper.XMLSerialize<EFRPolicyRemediationPolicy>(SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy, false, false), false);
		}

		public static Engine Instance
		{
			get { return _instance; }
		}

		public void Shutdown()
		{
			try
			{
				// IsShutdown stays false while ShuttingDown, so until Off is set ClientCallback
				// still acts on calls.
				_state = EngineStatus.ShuttingDown;

				CallbackLogManager.Instance.Info(_source, "Service is shutting down");

				// Clients and scheduled tasks are removed before the host is aborted. Abort closes
				// it at once without waiting for calls in progress.
				ClientCallback.UnregisterAll();
				_scheduledTasks.ForEach(task => { Scheduler.instance.RemoveTask(task, false); });

				if (_host != null)
				{
					_host.Abort();
					_host = null;
				}

				// Waits only if at least one resumed request is Running, but then waits for every
				// task in the list.
				if (IsUnfinishedRequestsProcessing) Task.WaitAll(_unfinishedRequests.ToArray());

				_state = EngineStatus.Off;

				CallbackLogManager.Instance.Info(_source, "-------------- Service shutdown -------------- ");
			}
			catch (Exception e)
			{
				CallbackLogManager.Instance.Error(_source,
					"Service shutdown failed",
					e,
					TelemetryStability.ServiceStartFailure);

				throw;
			}
		}

		internal bool IsShutdown()
		{
			// True only after Shutdown has finished; Initializing, Running and ShuttingDown all
			// give false.
			return _state == EngineStatus.Off;
		}

		internal void ProcessUnfinishedRequests()
		{
			// Clearing the list means a second call forgets earlier tasks, and Shutdown no longer
			// waits on them.
			var requests = RemediationDB.GetUnfinishedRequests();

			//create the list with all Tasks and run them
			_unfinishedRequests.Clear();

			foreach (var request in requests)
			{
				//Create task
				var task = new UnfinishedRequestTask(request).Task;
				// The Task getter builds a new Task on every read, so it is read once and the same
				// instance is both listed and started.
				_unfinishedRequests.Add(task);

				// Starting goes through a thread-pool task, so this loop returns at once.
				Task.Factory.StartNew(() => { task.Start(); });
			}
		}

		internal bool IsUnfinishedRequestsProcessing
		{
			// Tasks still Created or WaitingToRun, or already finished, do not count.
			get { return _unfinishedRequests.Any(t => t.Status == TaskStatus.Running); }
		}

		internal void ConfigureDeleteExpiredDumpFiles() 
		{
			try
			{
				// First runs now, then every 15 days; occurTimes of Int32.MaxValue keeps it
				// repeating for the service's life.
				var deleteTask = new DeleteExpiredDumpFilesTask {
					   taskName = "Delete expired dump files (bi-monthly)",
					   startsAt = DateTime.Now,
					   occursEach = TimeSpan.FromDays(15),
					   occurTimes = Int32.MaxValue 
				 };
				Scheduler.instance.ScheduleTask(deleteTask)  ;
				_scheduledTasks.Add(deleteTask);
			}
			catch (Exception ex)
			{
				// Logged and not rethrown, so Start goes on without this task and it is not added
				// to _scheduledTasks.
				CallbackLogManager.Instance.Error(_source,
					"Failed to create ScheduleTask for DeleteExpiredDumpFilesTask", ex);
			}
		}

		internal void ConfigureTelemetryPing()
		{
			try
			{
				// Same pattern as the other scheduled tasks: if creating or scheduling it throws,
				// Start continues without it.
				ScheduledTask telemetryTask = new WeeklyPingTask(
					"Remediation Telemetry ping (weekly)",
					TelemetryStability.ServicePing);

				Scheduler.instance.ScheduleTask(telemetryTask);

				_scheduledTasks.Add(telemetryTask);
			}
			catch (Exception ex)
			{
				CallbackLogManager.Instance.Error(_source,
					"Failed to create ScheduleTask for TelemetryPingTask", ex);
			}
		}

		internal void ConfigureQuarantineSizeManagement()
		{
			try
			{
				// Same 15-day schedule as the dump cleanup.
				var quarantineTask = new QuarantineSizeManagementTask
				{
					taskName = "Enforce maximum quarantine size (bi-monthly)",
					startsAt = DateTime.Now,
					occursEach = TimeSpan.FromDays(15),
					occurTimes = Int32.MaxValue
				};
				Scheduler.instance.ScheduleTask(quarantineTask);
				_scheduledTasks.Add(quarantineTask);
			}
			catch (Exception ex)
			{
				CallbackLogManager.Instance.Error(_source,
					"Failed to create ScheduleTask for QuarantineSizeManagementTask", ex);
			}
		}
	}

	public class QuarantineSizeManagementTask : ScheduledTask
	{
		private Type _source = typeof(QuarantineSizeManagementTask);

		/// <summary>
		/// Adds 2^32 to a random Int32 hash, so the result lies between 2147483648 and 6442450943,
		/// above any Int32 value. For example, a hash of -5 gives 4294967291.
		/// </summary>
		internal static long GetRandomRequestId()
		{
			var hashCode = Guid.NewGuid().GetHashCode();
			return 0x100000000 + hashCode;
		}

		public override void Run(object state)
		{
			Loghelper.Instance.Debug(_source, "QuarantineSizeManagementTask is running...");

			long maxQuarantineSizeInBytes = SettingsPolicyProvider.Instance.SettingsPolicies.EFRPolicy.RemediationPolicy.QuarantinePolicy.MaxQuarantineSizeBytes;
			long quarantineStorageInBytesNow = RemediationDB.GetQuarantineSize();

			Loghelper.Instance.DebugFormat(_source, "Current quarantine size: {0} bytes", quarantineStorageInBytesNow);

			// Trimming starts only when the size is strictly above the maximum.
			if (quarantineStorageInBytesNow > maxQuarantineSizeInBytes)
			{
				// we should REMOVE down to 80% of the configured max size
				long servingStorageSizeBytes = (long)(quarantineStorageInBytesNow -  (QuarantineSizeThreshold * maxQuarantineSizeInBytes));

				// Get the list of files that we want to delete
				Loghelper.Instance.InfoFormat(_source, "Quarantine storage ({0}) is above maximum size ({1}), clearing {2}", 
					SizeHelper.ToPrettySize(quarantineStorageInBytesNow, 2), 
					SizeHelper.ToPrettySize(maxQuarantineSizeInBytes, 2), 
					SizeHelper.ToPrettySize(servingStorageSizeBytes, 2));

				// servingStorageSizeBytes is how much must go. With a 1,000,000-byte maximum and
				// 1,200,000 bytes stored, it is 1,200,000 - 0.8 × 1,000,000 = 400,000. A null list
				// is treated as empty.
				var requestIds = RemediationDB.GetQuarantineListByQuota(servingStorageSizeBytes) ?? Enumerable.Empty<long>();

				// Clear those files
				Loghelper.Instance.InfoFormat(_source, "{0} files will be deleted", requestIds.Count());
				foreach (var requestId in requestIds)
				{
					// Each file gets its own handler, with a fresh id from GetRandomRequestId and
					// the quarantined request id as its target. The handler is disposed after each
					// file.
					using (var handler = new DeleteQuarantinedFileHandler(GetRandomRequestId(), requestId ))
					{
						handler.ProcessIncomingRequest();
					}
				}
			}
		}

		/// below this number, server starts to clear quarantine .
		/// It's expressed in ratio to max quarantine size - so 0.8 means that f the quarantine is as big as 80% of  max size or 
		/// bigger, we will free up space until it's only 80% as big
		/// This could be exposed to endpoint server via policy.. but at this stage, we are not doing it
		internal static double QuarantineSizeThreshold = 0.8;
	}
}
