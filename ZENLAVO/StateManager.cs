using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using License;
using ZENLAVO.FileLists;
using ZENLAVO.SBA;

namespace ZENLAVO
{
    /// <summary>
    /// The application's state machine: the state follows the licence and the blades at rest,
    /// and the agent's events during an incident (detection, quarantine, repair or restore). The
    /// commands, the tray, the toasts and the windows ask it for changes; the windows show its
    /// properties (it is their DataContext).
    /// </summary>
    public class StateManager : StateSettings
    {
        private static readonly object InstanceLock = new object();
        private static StateManager _instance;
        private readonly object _lock = new object();
        private Timer _treatmentTimeout;

        private const string UPDATE_PIPE_NAME = "ZENLAVOUpdateServicePipe";
        private const string UPDATE_REQUEST = "UPDATE";
        private const int UPDATE_PIPE_TIMEOUT_MS = 5000;

        public static StateManager Instance
        {
            get
            {
                lock (InstanceLock)
                    return _instance ?? (_instance = new StateManager());
            }
        }

        public IStateSettings Settings { get { return this; } }

        /// <summary>
        /// Follows the controller's events and the licence checks, and sets the first state.
        /// </summary>
        public void Start(ARController controller)
        {
            ARController = controller;
            controller.ARDetectionEvent += OnDetection;
            controller.QuarantineCompleteEvent += OnQuarantineComplete;
            controller.RepairBeginEvent += OnRepairBegin;
            controller.RepairProgressEvent += (s, e) => RepairedFiles = controller.GetRepairedFiles(e.restorationStatus.IncidentID);
            controller.RepairCompleteEvent += OnRepairComplete;
            controller.RestoreBeginEvent += OnRestoreBegin;
            controller.RestoreProgressEvent += (s, e) => RestoredFiles = controller.GetRestoredFiles(e.RollbackStatus.IncidentID);
            controller.RestoreCompleteEvent += OnRestoreComplete;
            controller.ConnectionCompleteEvent += (s, e) => SetInitialState(false);
            LicenseManager.Manager.OnLicenseCheck += (s, e) => SetInitialState(false);
            SetInitialState(true);
        }

        #region Requests
        /// <summary>
        /// The state at rest, from the licence and the blades; an incident being handled is not
        /// interrupted unless the application starts.
        /// </summary>
        public void SetInitialState(bool startup)
        {
            lock (_lock)
            {
                if (!startup && global::ZENLAVO.ApplicationState.IsProcessingRansomwareState(Settings.ApplicationState))
                    return;
                bool licensed = LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.FID_AntiRansomware);
                AreBladesEnabled = licensed && ARController != null && ARController.AreBladesEnabled();
                switch (LicenseManager.Manager.LicenseState)
                {
                    case LicenseStates.eLS_Subscribed:
                        Settings.ApplicationState = AreBladesEnabled ? smApplicationState.eAS_On : smApplicationState.eAS_Off;
                        break;
                    case LicenseStates.eLS_TrialValid:
                        Settings.ApplicationState = AreBladesEnabled ? smApplicationState.eAS_ActivationGreen : smApplicationState.eAS_Off;
                        if (startup)
                            App.TelemSrc.Submit(TelemSubType.State_Green_Trial);
                        break;
                    case LicenseStates.eLS_TrialExpired:
                        Settings.ApplicationState = smApplicationState.eAS_ActivationRed;
                        break;
                    default:
                        Settings.ApplicationState = smApplicationState.eAS_Off_Canceled;
                        break;
                }
            }
        }

        /// <summary>
        /// A state the user asked for: On and Off switch the blades, the others are shown as
        /// they are.
        /// </summary>
        public void RequestState(smApplicationState state, IncidentStatus incident = null)
        {
            if (incident != null)
                CurrentIncident = incident;
            switch (state)
            {
                case smApplicationState.eAS_On:
                    if (ARController.EnableBlades())
                        SetInitialState(false);
                    break;
                case smApplicationState.eAS_Off:
                    if (ARController.DisableAR())
                    {
                        AreBladesEnabled = false;
                        Settings.ApplicationState = smApplicationState.eAS_Off;
                    }
                    break;
                default:
                    Settings.ApplicationState = state;
                    break;
            }
        }

        public void Tray_TrayToggleAREvent(object sender, TrayPowerEventArgs e)
        {
            App.TelemSrc.Submit(e.EnableBlades ? TelemSubType.Toggle_AR_On : TelemSubType.Toggle_AR_Off);
            RequestState(e.EnableBlades ? smApplicationState.eAS_On : smApplicationState.eAS_Off);
        }

        public void RefreshLicense()
        {
            LicenseManager.Manager.TriggerRefreshEvent(this, EventArgs.Empty);
        }
        #endregion

        #region Activation
        public void ActivateStart()
        {
            Settings.ApplicationState = smApplicationState.eAS_ActivateStart;
        }

        /// <summary>
        /// Activates with the key the user entered, off the UI thread.
        /// </summary>
        public void ActivateWithKey()
        {
            var key = Settings.ActivationKey;
            Settings.ApplicationState = smApplicationState.eAS_ActivateProcessing;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Settings.ActivateStatus = LicenseManager.Manager.Activate(key);
                if (Settings.ActivateStatus == CUMULUS_RETURN_CODE.OK)
                    ActivateComplete();
                else
                    ActivateFailed();
            });
        }

        public void ActivateComplete()
        {
            App.TelemSrc.Submit(TelemSubType.State_Activate_Success);
            CmnTelem.DataLakeManager.SubmitActivation();
            Settings.ApplicationState = smApplicationState.eAS_ActivateComplete;
        }

        public void ActivateFailed()
        {
            App.TelemSrc.Submit(TelemSubType.State_Activate_Failure);
            Settings.ApplicationState = smApplicationState.eAS_ActivateFailed;
        }
        #endregion

        #region Update
        /// <summary>
        /// Asks the update service to install the update it holds; not while an incident is
        /// handled or protection is off.
        /// </summary>
        public void CheckForUpdate()
        {
            if (Settings.UpdateState == smUpdateState.eUS_Checking || Settings.UpdateState == smUpdateState.eUS_Updating)
            {
                App.TelemSrc.Submit(TelemSubType.CFU_AlreadyChecking);
                return;
            }
            if (global::ZENLAVO.ApplicationState.IsProcessingRansomwareState(Settings.ApplicationState) || global::ZENLAVO.ApplicationState.IsOffState(Settings.ApplicationState))
            {
                App.TelemSrc.Submit(TelemSubType.CFU_TreatingOrOffState);
                return;
            }
            Settings.UpdateState = smUpdateState.eUS_Checking;
            try
            {
                using (var pipe = new NamedPipeClientStream(".", UPDATE_PIPE_NAME, PipeDirection.InOut))
                {
                    pipe.Connect(UPDATE_PIPE_TIMEOUT_MS);
                    var request = Encoding.UTF8.GetBytes(UPDATE_REQUEST);
                    pipe.Write(request, 0, request.Length);
                    pipe.Flush();
                }
                Settings.LastUpdateReason = eUPDATE_REASON.Manual_Upgrade.ToString();
                Settings.UpdateState = smUpdateState.eUS_Updating;
                App.TelemSrc.Submit(TelemSubType.Update_Calling_Service);
            }
            catch (TimeoutException e)
            {
                Logger.Error("Update service did not answer", e);
                Settings.UpdateState = smUpdateState.eUS_Unknown;
                App.TelemSrc.Submit(TelemSubType.Update_Failure_TimeoutException);
            }
            catch (Exception e)
            {
                Logger.Error("Unable to reach the update service", e);
                Settings.UpdateState = smUpdateState.eUS_Unknown;
                App.TelemSrc.Submit(TelemSubType.Update_Failure_ServiceConnError);
            }
        }
        #endregion

        #region Agent events
        private static List<FileData> ToFileData(IEnumerable<string> paths, IEnumerable<string> statuses)
        {
            return paths.Zip(statuses, (path, status) => new FileData { FilePath = path, FileName = Path.GetFileName(path?.Replace('\\', '/')), Status = status }).ToList();
        }

        private void OnDetection(object sender, ARDetectionEventArgs e)
        {
            CurrentIncident = e.incident;
            Settings.ApplicationState = smApplicationState.eAS_DetectionProcess;
            App.TelemSrc.Submit(TelemSubType.Detection);
            ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_RW_ATTACK);
        }

        /// <summary>
        /// The attack is stopped: the files it touched and the ones quarantined are listed, and
        /// the user is asked to repair (or it is done when nothing was touched).
        /// </summary>
        private void OnQuarantineComplete(object sender, ARDetectionEventArgs e)
        {
            CurrentIncident = e.incident;
            var affected = ARController.GetAffectedFiles(e.incident.IncidentID) ?? new AffectedFile[0];
            var quarantined = ARController.GetQuarantinedFiles(e.incident.IncidentID) ?? new QuarantinedFile[0];
            AffectedFiles = ToFileData(affected.Select(f => f.OriginalFileName), affected.Select(f => f.Status == FileStatus.Restored ? "_restored" : f.Status == FileStatus.RestoreFailed ? "_restoreFailed" : "_changed"));
            IncidentFiles = AffectedFiles;
            QuarantinedFiles = ToFileData(quarantined.Select(f => f.OriginalFileName), quarantined.Select(f => f.IsRestored ? "_restored" : f.IsDeleted ? "_deleted" : "_quarantined"));
            App.TelemSrc.Submit(TelemSubType.Quarantine_Success);
            Settings.ApplicationState = AffectedFiles.Count > 0 ? smApplicationState.eAS_EncryptedFiles : smApplicationState.eAS_TreatedSuccess;
            if (AffectedFiles.Count > 0)
                ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_REMINDER_FILE_REPAIR);
        }

        private void OnRepairBegin(object sender, RepairBeginEventArgs e)
        {
            Settings.ApplicationState = smApplicationState.eAS_RepairingProcess;
            App.TelemSrc.Submit(TelemSubType.Treatment_Start);
            ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_REPAIRING_FILES);
            StartTimeout(ZENLAVO.State_RepairTimeout_ms, smApplicationState.eAS_RepairingProcess, smApplicationState.eAS_RepairComplete, TelemSubType.Treatment_Failure);
        }

        /// <summary>
        /// Shown once the repairing state has been up for State_RepairMinimumTime_ms.
        /// </summary>
        private void OnRepairComplete(object sender, RepairProgressEventArgs e)
        {
            StopTimeout();
            RepairedFiles = ARController.GetRepairedFiles(e.restorationStatus.IncidentID);
            Thread.Sleep((int)ZENLAVO.State_RepairMinimumTime_ms);
            Settings.ApplicationState = smApplicationState.eAS_RepairComplete;
            ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_FILES_REPAIRED);
        }

        private void OnRestoreBegin(object sender, RestoreBeginEventArgs e)
        {
            CurrentIncident = e.Incident;
            Settings.ApplicationState = smApplicationState.eAS_RestoringProcess;
            App.TelemSrc.Submit(TelemSubType.Rollback_Start);
            StartTimeout(ZENLAVO.State_RestoreTimeout_ms, smApplicationState.eAS_RestoringProcess, smApplicationState.eAS_RestoreComplete, TelemSubType.Rollback_Timeout);
        }

        private void OnRestoreComplete(object sender, RestoreProgressEventArgs e)
        {
            StopTimeout();
            RestoredFiles = ARController.GetRestoredFiles(e.RollbackStatus.IncidentID);
            Settings.ApplicationState = smApplicationState.eAS_RestoreComplete;
        }

        /// <summary>
        /// A repair or restore that does not finish in time ends with what has come so far.
        /// </summary>
        private void StartTimeout(uint timeout_ms, smApplicationState waiting, smApplicationState next, TelemSubType report)
        {
            StopTimeout();
            _treatmentTimeout = new Timer(_ =>
            {
                if (Settings.ApplicationState != waiting)
                    return;
                App.TelemSrc.Submit(report);
                Settings.ApplicationState = next;
            }, null, timeout_ms, Timeout.Infinite);
        }

        private void StopTimeout()
        {
            _treatmentTimeout?.Dispose();
            _treatmentTimeout = null;
        }
        #endregion
    }
}
