using System;
using System.Collections.Generic;
using System.Linq;
using ARAPI;
using ZACSCommon;
using System.Threading;
using System.Diagnostics;
using ZACS;
using ZENLAVO.Presenter;
using System.Security.Principal;
using ZENLAVO.StateMachine;
using CmnTelem;
using System.IO;
using ZENLAVO.SBA;

namespace ZENLAVO.SBA
{
    /// <summary>
    /// This Controller is to be interfaced on the UI side.
    /// It uses the  ARAPI exposed to talk to the SBA.
    /// For the UI to talk to this interface, it needs to use events.
    /// </summary>
    public class ARController
    {
        /// <summary>
        /// The constructor does no work. StartAR must run before any other member, because every
        /// call goes through api and api is only assigned there.
        /// </summary>
        public ARController()
        {
            
        }

        /// <summary>
        /// This is the controller of the entire ZENLAVO system. This will be started by the UI, and this will be 
        /// used to control the ARAPI. From here, ARAPI will be initialized for its callbacks to be received.
        /// The Event Listener will be set from here, together with the connection complete handler.
        /// 
        /// The returned boolean value indicates the whether everything was initialized properly.
        /// </summary>
        /// <returns></returns>
        public bool StartAR()
        {
            // Returns false only if creating or wiring ARAPI_Impl throws. A failure while creating
            // the stub is logged in the inner block and does not by itself make this method return
            // false.
            try
            {
                // If the stub cannot be built, SBAStub keeps its previous value (null on a first
                // start) and is still passed to ARAPI_Impl below.
                try
                {
                    this.SBAStub = new SBAStub.SBAStub();
                }
                catch(Exception ex)
                {
                    Logger.Error("Failed to initialize SbaStub", ex);
                }

                api = new ARAPI_Impl(this.SBAStub);
                // The listener and the connection handler are attached after the API object
                // exists. Events raised before these lines run have no subscriber here.
                api.RegisterEventListener(AREventListener);
                api.ARAPIConnectionCompleteEvent += new ARAPIConnectionEventHandler(Api_ARAPIConnectionCompleteEvent);
                Logger.Info("ZENLAVO STARTUP: ARController initialized");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("ZENLAVO STARTUP: Exiting in bad state, unable to set up ARController", ex);
                return false;
            }
        }

        /// <summary>
        /// Throws if StartAR has not assigned api yet.
        /// </summary>
        public bool HeartBeat()
        {
            return api.HeartBeat();
        }

        /// <summary>
        /// This is the AREvent listener. This is invoked by the ARAPI for each event it reports.
        /// </summary>
        /// <param name="ArEvent"></param>
        public void AREventListener(AREvent ArEvent)
        {
            Logger.Debug("AREventListener called. Event Type: {0}", ArEvent.EventType);
            // Event types not listed below are ignored without logging beyond the debug line
            // above.
            switch(ArEvent.EventType)
            {
                case AREventType.ARDetection:
                    {
                        ARDetectionEventArgs ardea = new ARDetectionEventArgs();
                        ardea.incident = (IncidentStatus)ArEvent.EventInfo;

                        // Only detections still in the Analyzing state reach the UI. The same
                        // incident reported in any other state is dropped here.
                        if(ardea.incident.IncidentState == IncidentStateEnum.Analyzing)
                        {
                            OnARDetectionEvent(ardea);
                        }
                    }
                    break;

                case AREventType.QuarantineComplete:
                    {
                        ARDetectionEventArgs ardea = new ARDetectionEventArgs();
                        ardea.incident = (IncidentStatus)ArEvent.EventInfo;
                        OnQuarantinedEvent(ardea);
                    }
                    break;

                case AREventType.FileRestorationStatus:
                    {
                        RepairProgressEventArgs repea = new RepairProgressEventArgs();
                        // EventInfo is cast directly. An EventInfo of another type throws
                        // InvalidCastException out of the listener.
                        repea.restorationStatus = (FileRestorationStatus)ArEvent.EventInfo;

                        // Accumulate before raising the event, so a handler that calls
                        // GetRepairedFiles already sees this package.
                        AccumulateFileRestorationStatuses(repea.restorationStatus);

                        OnRepairProgressEvent(repea);
                    }
                    break;

                case AREventType.FileRestorationComplete:
                    {
                        RepairProgressEventArgs repea = new RepairProgressEventArgs();
                        repea.restorationStatus = (FileRestorationStatus)ArEvent.EventInfo;

                        // The completion package is merged first so that its files are counted by
                        // GetRepairStatistics below.
                        AccumulateFileRestorationStatuses(repea.restorationStatus);

                        Dictionary<Key, string> attributes = new Dictionary<Key, string>();

                        // TimeTaken is measured from StartStopwatch in RepairEncryptedFiles. The
                        // value is truncated to whole seconds, so 12.9 s becomes 12.
                        long elapsedSeconds = StopStopwatch(repea.restorationStatus.IncidentID);
                        // If no stopwatch was started for this incident, the attribute is left out
                        // rather than sent as -1.
                        if(elapsedSeconds != STOPWATCH_ERROR)
                        {
                            Logger.Debug("Seconds elapsed: {0}", elapsedSeconds);
                            attributes.Add(Key.TimeTaken, elapsedSeconds.ToString());
                        }
                        else
                        {
                            Logger.Info("Unable to get stopwatch reading");
                        }

                        long successful, unsuccessful;
                        // Counts cover every package accumulated for this incident, not just this
                        // final one.
                        GetRepairStatistics(repea.restorationStatus.IncidentID, out successful, out unsuccessful);
                        attributes.Add(Key.FilesSuccesfullyTreated, successful.ToString());
                        attributes.Add(Key.FilesUnsuccesfullyTreated, unsuccessful.ToString());

                        // Telemetry is submitted before the UI is told the repair is complete.
                        App.TelemSrc.Submit(TelemSubType.Treatment_Success, attributes);

                        OnRepairCompleteEvent(repea);
                    }
                    break;

                case AREventType.RollbackStatus:
                    {
                        RestoreProgressEventArgs rollbackStatusEventArgs = new RestoreProgressEventArgs();
                        rollbackStatusEventArgs.RollbackStatus = (RollbackWrongReportedIncidentStatus)ArEvent.EventInfo;

                        AccumulateRollbackStatuses(rollbackStatusEventArgs.RollbackStatus);

                        OnRestoreProgressEvent(rollbackStatusEventArgs);
                    }
                    break;

                case AREventType.RollbackComplete:
                    {
                        RestoreProgressEventArgs rollbackCompleteArgs = new RestoreProgressEventArgs();
                        // Same order as the repair case: merge, read the timer, count, submit,
                        // then notify.
                        rollbackCompleteArgs.RollbackStatus = (RollbackWrongReportedIncidentStatus)ArEvent.EventInfo;

                        AccumulateRollbackStatuses(rollbackCompleteArgs.RollbackStatus);

                        Dictionary<Key, string> attributes = new Dictionary<Key, string>();

                        // This timer was started in RollbackIncident before the rollback request
                        // was sent.
                        long elapsedSeconds = StopStopwatch(rollbackCompleteArgs.RollbackStatus.IncidentID);
                        if (elapsedSeconds != STOPWATCH_ERROR)
                        {
                            Logger.Debug("Seconds elapsed: {0}", elapsedSeconds);
                            attributes.Add(Key.TimeTaken, elapsedSeconds.ToString());
                        }
                        else
                        {
                            Logger.Info("Unable to get a stopwatch reading");
                        }
                        
                        long successfullyRestored, deleted;
                        // Files whose IsRestored is not true are reported as deleted.
                        GetRestoreStatistics(rollbackCompleteArgs.RollbackStatus.IncidentID, out successfullyRestored, out deleted);
                        attributes.Add(Key.FilesSuccesfullyRestored, successfullyRestored.ToString());
                        attributes.Add(Key.FilesDeleted, deleted.ToString());

                        App.TelemSrc.Submit(TelemSubType.Rollback_Complete, attributes);

                        OnRestoreCompleteEvent(rollbackCompleteArgs);
                    }
                    break;
            }
        }

        public bool AreBladesEnabled()
        {
            Logger.Debug("Loading state from files");
            // The answer comes from the API. The "from files" wording in the log is only a
            // message.
            return api.AreBladesEnabled();
        }

        public bool EnableBlades()
        {
            Logger.Info("Enabling Blades.");
            bool blades = this.api.EnableBlades();
            // The enabled toast is shown only when the API reports success.
            if (blades)
            {
                ToastManager.SendToast(ToastManager.ToastMessageType.ZENLAVO_ENABLED);
                return true;
            }
            return false;
        }

        public bool EnableDataCollection()
        {
            Logger.Info("Enabling data collection");
            // Data collection maps to the API's monitoring mode.
            return this.api.EnableMonitoringMode();
        }

        public bool DisableDataCollection()
        {
            Logger.Info("Disabling data collection");
            return this.api.DisableMonitoringMode();
        }

        public bool DisableAR()
        {
            Logger.Info("Disabling AR.");
            // Disabling AR turns off the blades only. Monitoring mode is changed separately.
            return this.api.DisableBlades();
        }

        /// <summary>
        /// This method returns the latest incident that is identified as a Ransomware incident,
        /// by iterating over the list of all incidents.
        /// </summary>
        /// <returns></returns>
        public IncidentStatus GetLatestIncident()
        {
            Logger.Debug("Enter.");
            // An empty or null list returns null, the same as a list with no anti-ransomware
            // incidents.
            IncidentStatus[] list = this.api.GetIncidents();
            if (list == null || list.Length == 0)
            {
                return null;
            }

            DateTime latestTime = DateTime.MinValue;
            IncidentStatus incident = null;

            foreach (IncidentStatus ir in list)
            {
                // The comparison is strictly greater. With equal times the first incident in the
                // list wins, and incidents from other triggers are never returned.
                if (ir.IncidentTime > latestTime && ir.TriggeredBy == TriggeredByEnum.AntiRansomware)
                {
                    latestTime = ir.IncidentTime;
                    incident = ir;
                }
            }
            return incident;
        }

        /// <summary>
        /// This method returns all the Affected Files for a given incident.
        /// To get all the Affected Files for a given incident, give the method the guid for that incident 
        /// to which you need the affected files.
        /// </summary>
        /// <param name="IncidentID"></param>
        /// <returns></returns>
        public AffectedFile[] GetAffectedFiles(Guid IncidentID)
        {
            Logger.Debug("GetAffectedFiles. Guid: {0}", IncidentID);
            Guid g = Guid.Empty;
            // An empty Guid is rejected before calling the API and returns null, the same as a
            // missing list.
            if (g.Equals(IncidentID))
            {
                Logger.Error("IncidentID empty.");
                return null;
            }
            AffectedDataFilesStatus list = this.api.GetAffectedFiles(IncidentID);
            if (list == null)
            {
                return null;
            }
            return list.AffectedFiles;
        }

        /// <summary>
        /// This method returns all the quarantined files for a given incident.
        /// To get all the Quarantined Files for a given incident, give the method the guid for that incident 
        /// to which you need the quarantined files.
        /// </summary>
        /// <param name="IncidentID"></param>
        /// <returns></returns>
        public QuarantinedFile[] GetQuarantinedFiles(Guid IncidentID)
        {
            Logger.Debug("GetQuarantinedFiles. Guid: {0}", IncidentID);
            Guid g = Guid.Empty;
            // An empty Guid is rejected before calling the API and returns null, the same as a
            // missing list.
            if (g.Equals(IncidentID))
            {
                Logger.Error("IncidentID empty.");
                return null;
            }
            IncidentQuarantinedFilesStatus list = this.api.GetQuarantinedFiles(IncidentID);
            if (list == null)
            {
                return null;
            }
            return list.QuarantinedFiles;
        }

        /// <summary>
        /// This method returns the number of Ransomware incidents that have been detected so far.
        /// This method iterates over all the incidents logged in the Incident table and lists the total number
        /// that are classified as a Ransomware.
        /// </summary>
        /// <returns></returns>
        public int GetNumberOfIncidents()
        {
            Logger.Info("");
            int incidentCount = 0;
            IncidentStatus[] list = this.api.GetIncidents();
            // A null incident table counts as zero incidents.
            if (list == null)
            {
                return 0;
            }
            foreach(IncidentStatus i in list)
            {
                if(i.TriggeredBy == TriggeredByEnum.AntiRansomware)
                {
                    incidentCount++;
                }
            }
            return incidentCount;
        }
        
        /// <summary>
        /// The returns an IncidentSummary, which is an encapsulation of the Quarantined and Affected File counts for a given
        /// Ransomware incident.
        /// </summary>
        /// <param name="IncidentID"></param>
        /// <returns></returns>
        public IncidentSummary GetIncidentSummary(Guid IncidentID)
        {
            Guid gId = Guid.Empty;
            // Only an empty Guid gives null. A missing table or an unknown ID gives a summary with
            // both counts at zero.
            if (gId.Equals(IncidentID))
            {
                Logger.Error("IncidentID empty.");
                return null;
            }
            IncidentSummary incidentSummary = new IncidentSummary();
            incidentSummary.NumberOfAffectedFiles = 0;
            incidentSummary.NumberOfQurantinedFiles = 0;
            IncidentStatus[] list = this.api.GetIncidents();
            if (list == null)
            {
                Logger.Error("Failed to get incident table");
                return incidentSummary;
            }

            foreach (IncidentStatus i in list)
            {
                // The first matching ID wins, and the loop stops there.
                if(i.IncidentID.Equals(IncidentID))
                {
                    incidentSummary.NumberOfAffectedFiles = i.NumOfAffectedDataFiles;
                    incidentSummary.NumberOfQurantinedFiles = i.NumOfQuarantinedFiles;
                    break;
                }
            }

            return incidentSummary;
        }

        /// <summary>
        /// This method is used to start the repair of files currently encrypted by a Ransomware.
        /// The guid of the incident is required by this function to be able to repair all encrypted files.
        /// </summary>
        /// <param name="IncidentID"></param>
        public void RepairEncryptedFiles(Guid IncidentID)
        {
            Guid g = Guid.Empty;
            if(g.Equals(IncidentID))
            {
                Logger.Error("IncidentID empty.");
                return;
            }

            // The stopwatch starts after the repair request returns, so time spent inside that
            // call is not measured.
            this.api.RepairEncryptedFiles(IncidentID);
            // If a stopwatch already exists for this incident, it is kept and the earlier start
            // time is used.
            StartStopwatch(IncidentID);
            var args = new RepairBeginEventArgs { IncidentId = IncidentID };
            RepairBeginEvent?.Invoke(this, args);
        }

        public RestoredFile[] GetRepairedFiles(Guid guid)
        {
            // Returns the merged array for the incident across all packages received so far, or
            // null if none has arrived.
            foreach (FileRestorationStatus frs in m_AccumulatedFRS)
            {
                if (frs.IncidentID.Equals(guid))
                {
                    return frs.RestoredFiles;
                }
            }
            return null;
        }

        public QuarantinedFile[] GetRestoredFiles(Guid guid)
        {
            // Returns the merged unquarantined files for the incident, or null if no rollback
            // package has arrived.
            foreach(RollbackWrongReportedIncidentStatus rollbackStat in m_AccumulatedRollback)
            {
                if(rollbackStat.IncidentID.Equals(guid))
                {
                    return rollbackStat.UnquarantinedFiles;
                }
            }
            return null;
        }

        /// <summary>
        /// This method is used to facilitate the update of the ZENLAVO software.
        /// It asks the ARAPI to run the given installer with the given arguments (silent by default).
        /// </summary>
        /// <param name="updaterPath"></param>
        /// <param name="args"></param>
        public InstallerPackageExecutionStatus BeginUpdate(string updaterPath, string args = "/S")
        {
            // The default "/S" is passed to the installer unless the caller supplies other
            // arguments.
            return api.RunInstaller(updaterPath, args);
        }

        /// <summary>
        /// This method is used to rollback all files affected by an incident.
        /// </summary>
        /// <param name="incident"></param>
        public void RollbackIncident(IncidentStatus incident)
        {
            //Incident is given, and the files are restored
            if (incident == null || incident.IncidentID == Guid.Empty || 
                String.IsNullOrEmpty(incident.Trigger.Hash) || 
                String.IsNullOrEmpty(incident.Trigger.ProcessName))
            {
                // The incident needs an ID plus a trigger hash and a process name before the
                // rollback is sent.
                Logger.Error("[RollbackIncident] Invalid args");
                return;
            }

            // Timing starts before the request, so it includes the API call itself.
            StartStopwatch(incident.IncidentID);

            this.api.RollbackIncident(incident);
            RestoreBeginEventArgs args = new RestoreBeginEventArgs();
            args.Incident = incident;
            RestoreBeginEvent?.Invoke(this, args);
            
        }

        #region Events
        public event ARDetectionEventHandler ARDetectionEvent;
        public event ARDetectionEventHandler QuarantineCompleteEvent;
        public event RepairBeginEventHandler RepairBeginEvent;
        public event RepairProgressEventHandler RepairProgressEvent;
        public event RepairProgressEventHandler RepairCompleteEvent;
        public event ConnectionCompleteEventHandler ConnectionCompleteEvent;
        public event RestoreBeginEventHandler RestoreBeginEvent;
        public event RestoreProgressEventHandler RestoreProgressEvent;
        public event RestoreProgressEventHandler RestoreCompleteEvent;
        #endregion

        protected virtual void OnARDetectionEvent(ARDetectionEventArgs e)
        {
            ARDetectionEvent?.Invoke(this, e);
        }

        protected virtual void OnQuarantinedEvent(ARDetectionEventArgs e)
        {
            QuarantineCompleteEvent?.Invoke(this, e);
        }

        protected virtual void OnRepairProgressEvent(RepairProgressEventArgs e)
        {
            RepairProgressEvent?.Invoke(this, e);
        }

        protected virtual void OnRepairCompleteEvent(RepairProgressEventArgs e)
        {
            RepairCompleteEvent?.Invoke(this, e);
        }

        protected virtual void OnRestoreProgressEvent(RestoreProgressEventArgs e)
        {
            RestoreProgressEvent?.Invoke(this, e);
        }

        protected virtual void OnRestoreCompleteEvent(RestoreProgressEventArgs e)
        {
            RestoreCompleteEvent?.Invoke(this, e);
        }

        #region Private Helpers
        private void Api_ARAPIConnectionCompleteEvent(object sender, ARAPIConnectionEventArgs e)
        {
            // A null argument is handled as a failed connection and triggers a reload.
            if (e == null)
            {
                Logger.Error("Null args");
                api.ReloadConnection();
                return;
            }
            // ConnectionCompleteEvent is raised only on success, and it carries the incident table
            // from the service.
            if (e.success)
            {
                Logger.Info("Received connection ready message");
                ConnectionCompleteEventArgs args = new ConnectionCompleteEventArgs();
                args.IncidentTable = e.IncidentTable;
                ConnectionCompleteEvent?.Invoke(this, args);
            }
            else
            {
                // On failure the connection is reloaded. Subscribers are not notified.
                api.ReloadConnection();
            }
        }

        /// <summary>
        /// Allows us to accumulate restoreation statuses over several packages in order to achieve the
        /// same granularity that we will recieve in a signle large package.  We accumulate the packages
        /// rather than accumulating individual files to avoid confusion in the event that singles get out
        /// of order.
        /// </summary>
        private void AccumulateFileRestorationStatuses(FileRestorationStatus frs)
        {
            //This function will not be called on multiple threads at once
            bool found = false;
            // Packages for the same incident are merged into the first stored package. The stored
            // package is the one that changes and keeps growing.
            foreach (FileRestorationStatus frsStored in m_AccumulatedFRS)
            {
                if (frsStored.IncidentID.Equals(frs.IncidentID))
                {
                    try
                    {
                        // The mutex covers only the merge, not the list scan around it.
                        m_FRSMutex.WaitOne();
                        // The new array holds the stored files followed by the new ones, in
                        // arrival order. Example: 3 stored plus 4 new gives 7 entries, with the
                        // new files at positions 3 to 6.
                        RestoredFile[] newCombinedStatus = new RestoredFile[frsStored.RestoredFiles.Length + frs.RestoredFiles.Length];
                        frsStored.RestoredFiles.CopyTo(newCombinedStatus, 0);
                        frs.RestoredFiles.CopyTo(newCombinedStatus, frsStored.RestoredFiles.Length);
                        // If copying throws, found stays false and the package is added again as a
                        // separate entry below.
                        frsStored.RestoredFiles = newCombinedStatus;
                        found = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to accumulate restoration status", ex);
                    }
                    finally
                    {
                        m_FRSMutex.ReleaseMutex();
                    }
                }
            }

            if (!found)
            {
                try
                {
                    //We've never seen this Incident ID before, so store it and then early out without update telemetry
                    //At this point one of the vital parameters is missing, so we may not be able to update the totals 
                    m_FRSMutex.WaitOne();
                    // The first package for an incident is stored as the object received. Later
                    // packages are merged into it.
                    m_AccumulatedFRS.Add(frs);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to start accumulating restoration status", ex);
                }
                finally
                {
                    m_FRSMutex.ReleaseMutex();
                }
                
            }

        }

        /// <summary>
        /// Allows us to accumulate restoration statuses over several packages in order to achieve the
        /// same granularity that we will recieve in a signle large package.  We accumulate the packages
        /// rather than accumulating individual files to avoid confusion in the event that singles get out
        /// of order.
        /// </summary>
        private void AccumulateRollbackStatuses(RollbackWrongReportedIncidentStatus rollbackStatus)
        {
            //This function will not be called on multiple threads at once
            bool found = false;
            // Same merge scheme as the file restoration packages, applied to UnquarantinedFiles.
            foreach (RollbackWrongReportedIncidentStatus storedRollback in m_AccumulatedRollback)
            {
                if (storedRollback.IncidentID.Equals(rollbackStatus.IncidentID))
                {
                    try
                    {
                        m_RollbackMutex.WaitOne();
                        // Example: 5 stored plus 2 new gives 7 entries, with the new files at
                        // positions 5 and 6.
                        QuarantinedFile[] newCombinedStatus = new QuarantinedFile[storedRollback.UnquarantinedFiles.Length + rollbackStatus.UnquarantinedFiles.Length];
                        storedRollback.UnquarantinedFiles.CopyTo(newCombinedStatus, 0);
                        rollbackStatus.UnquarantinedFiles.CopyTo(newCombinedStatus, storedRollback.UnquarantinedFiles.Length);
                        storedRollback.UnquarantinedFiles = newCombinedStatus;
                        found = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to accumulate rollback status", ex);
                    }
                    finally
                    {
                        m_RollbackMutex.ReleaseMutex();
                    }
                }
            }

            if (!found)
            {
                try
                {
                    //We've never seen this Incident ID before, so store it and then early out without update telemetry
                    //At this point one of the vital parameters is missing, so we may not be able to update the totals 
                    m_RollbackMutex.WaitOne();
                    m_AccumulatedRollback.Add(rollbackStatus);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to start accumulating rollback status", ex);
                }
                finally
                {
                    m_RollbackMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Allows us to get a count of set successful and unsuccessful repairs for this repair session
        /// which is required for some telemetry.
        /// </summary>
        /// <param name="incidentId">The incident ID for the repair session of interest</param>
        /// <param name="succesfullyTreated">Output parameter into which we'll return the number of successfully treated files.</param>
        /// <param name="unsuccessfullyTreated">Output parameter into which we'll return the number of unsuccessfully treated files.</param>
        private void GetRepairStatistics(Guid incidentId, out long succesfullyTreated, out long unsuccessfullyTreated)
        {
            long successfulRepairs = 0, totalRepairs = 0;
            foreach (FileRestorationStatus frs in m_AccumulatedFRS)
            {
                //Get the file restoration status for this incident, if we have it.
                if (incidentId.Equals(frs.IncidentID))
                {
                    // Total is the length of the merged array. Example: 10 files with 7 successes
                    // gives 7 treated and 3 untreated.
                    totalRepairs = frs.RestoredFiles.Length;
                    foreach (RestoredFile rf in frs.RestoredFiles)
                    {
                        //A restored file with success set to true was successfully
                        //recreated from its shadow copy
                        if (rf.Success == true)
                        {
                            ++successfulRepairs;
                        }
                    }
                }
            }
            succesfullyTreated = successfulRepairs;
            // With no stored package for the incident, both outputs are 0.
            unsuccessfullyTreated = totalRepairs - successfulRepairs;
        }

        /// <summary>
        /// Allows us to get a count of set successful and unsuccessful restores for this restore session
        /// which is required for some telemetry.
        /// </summary>
        /// <param name="incident">The incident ID for the restore session of interest</param>
        /// <param name="successfullyRestored">Output parameter into which we'll return the number of successful restores.</param>
        /// <param name="deleted">Output parameter into which we'll return the number of deleted files.</param>
        private void GetRestoreStatistics(Guid incident, out long successfullyRestored, out long deleted)
        {
            long successfulRestores = 0, totalRestores = 0;
            foreach (RollbackWrongReportedIncidentStatus rollbackStat in m_AccumulatedRollback)
            {
                if (incident.Equals(rollbackStat.IncidentID))
                {
                    // Example: 8 unquarantined files with 6 restored gives 6 restored and 2
                    // deleted.
                    totalRestores = rollbackStat.UnquarantinedFiles.Length;
                    foreach (QuarantinedFile qf in rollbackStat.UnquarantinedFiles)
                    {
                        if (qf.IsRestored == true)
                        {
                            ++successfulRestores;
                        }
                    }
                }
            }
            successfullyRestored = successfulRestores;
            deleted = totalRestores - successfulRestores;
        }

        /// <summary>
        /// This function is used to start tracking the amount of time it takes for a repair (or restore)
        /// operation to complete.
        /// </summary>
        /// <param name="guid">Incident ID for this repair (or restore) operation.</param>
        private void StartStopwatch(Guid guid)
        {
            if (guid.Equals(Guid.Empty))
            {
                Logger.Error("[StartStopwatch] Invalid args");
                return;
            }
            // A second start for the same incident is refused, so an earlier timer keeps running
            // from its first start.
            if (!stopwatchMap.ContainsKey(guid))
            {
                Stopwatch sw = Stopwatch.StartNew();
                stopwatchMap.Add(guid, sw);
            }
            else
            {
                Logger.Error("[StartStopwatch] Stopwatch for incident {0} already started", guid.ToString());
                return;
            }
        }

        /// <summary>
        /// This function is used to stop tracking the amount of time it takes for a repair (or restore)
        /// operation to complete.
        /// </summary>
        /// <param name="guid">Incident ID for this repair (or restore) operation.</param>
        private long StopStopwatch(Guid guid)
        {
            if (guid.Equals(Guid.Empty))
            {
                Logger.Error("[StopStopwatch] Invalid args");
                return STOPWATCH_ERROR;
            }

            Stopwatch currentSw;
            // Reaching this means no start was recorded for the incident. The -1 sentinel tells
            // the caller to omit TimeTaken.
            if (!stopwatchMap.TryGetValue(guid, out currentSw))
            {
                Logger.Info("[StopStopwatch] Failed to find stopwatch for guid: {0}", guid.ToString());
                return STOPWATCH_ERROR;
            }
            // The stopwatch is stopped but stays in the map, so a later stop returns the same
            // reading.
            currentSw.Stop();
            return (long)currentSw.Elapsed.TotalSeconds;
        }
        #endregion

        #region Locks
        /// <summary>
        /// Each mutex guards only its own list's merge and add steps.
        /// </summary>
        private readonly Mutex m_FRSMutex = new Mutex();
        private readonly Mutex m_RollbackMutex = new Mutex();
        #endregion

        #region Private Attributes
        private ARAPI.ARAPI_Intf api;
        private SBAStub.ISBAStub SBAStub;

        //FileRestoration Status packages are fairly large, so we need to accumulate them over multiple 
        //packages, for some telemetry
        static private List<FileRestorationStatus> m_AccumulatedFRS = new List<FileRestorationStatus>();

        //Rollback status packages are fairly large, so we need to accumulate them
        //over multiple packages for some telemetry
        static private List<RollbackWrongReportedIncidentStatus> m_AccumulatedRollback = new List<RollbackWrongReportedIncidentStatus>();

        //For certain telemetry, we're required to get the amount of time it took for us to finish repairing incidents.
        //For that, we need to track each incident, and use a stopwatch to calculate the amount of time it took for the comploete process
        //to occur.
        static private Dictionary<Guid, Stopwatch> stopwatchMap = new Dictionary<Guid, Stopwatch>();
        /// <summary>
        /// -1 cannot be a real elapsed time, because TotalSeconds is never negative.
        /// </summary>
        static readonly private long STOPWATCH_ERROR = -1;

        #endregion
    }
}
