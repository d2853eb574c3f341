/*
 * Runs a repeating telemetry job. Start creates one timer that calls OnTimerElapsed at the
 * configured interval, and Stop halts it. Each tick sends a data-lake heartbeat. Only when the
 * ARTelemetry feature is licensed does it go on to gather SBA statuses, add the service status,
 * possibly upload logs, and submit the set as a Cipolla_Status event. All state is static and
 * shared across the process.
 */
using System;
using System.Timers;
using ZACSCommon;
using EnvironmentSettings = ZENLAVO.Utils.EnvironmentSettings;
using System.Collections.Generic;
using CmnTelem;
using License;
using ZENLAVO.Utils;
using ZAData;

namespace ZENLAVO
{
    class PeriodicSandblastTelemetry
    {
        static Timer m_Timer = null;

        static private readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Starts at the Unix epoch, so the first problem seen uploads logs at once; it lives only
        /// in memory, so each process start allows a fresh upload.
        /// </summary>
        static private DateTime LastCipollaDeadUpload = Epoch;

        public static void Start()
        {
            if (m_Timer != null)
            {
                Logger.Error("PeriodicSandblastTelemetry.Start:  timer is non-null");
                return;
            }
            else
            {
                m_Timer = new PeriodicTask("SandblastTelemetry", OnTimerElapsed, EnvironmentSettings.ZENLAVO.SBA_TelemetryInterval );
                Logger.Info("PeriodicSandblastTelemetry.Start: timer started with interval {0} ", EnvironmentSettings.ZENLAVO.SBA_TelemetryInterval);
            }
        }

        public static void Stop()
        {
            // Assumes Start ran first. The field is not cleared, so a later Start finds it
            // non-null and logs an error instead of starting again.
            m_Timer.Stop();
            Logger.Info("PeriodicSandblastTelemetry Stopped");
        }

        private static void OnTimerElapsed()
        {
            try
            {
                Logger.InfoOnce("PeriodicSandblastTelemetry Triggered");

                //submit heartbeat to the datalake
                DataLakeManager.SubmitHeartbeat();

                //submit heartbeat and telemetry information only to the datalake.
                if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.ARTelemetry))
                {
                    //GET SBA Settings
                    Dictionary<Key, string> SBASettings = Diagnostics.GetSBAStatuses(out bool checkForLogicalMask);
                    //check if ZENLAVO/SBA/ZACS has arleady identified a missing service
                    if (EnvironmentSettings.ZENLAVO.CipollaIsAlive)
                    {
                        //try and send periodic message to check if alive
                        if (StateManager.Instance.Settings.ARController.HeartBeat())
                            SBASettings.Add(Key.zacs_service_status, "Up");
                        else
                        {
                            //zacs is running but radio is mute
                            checkForLogicalMask = true;
                            // Mute means the service is running but did not answer the heartbeat;
                            // this also turns on the log-upload check below.
                            SBASettings.Add(Key.zacs_service_status, "Mute");
                        }
                    }
                    else
                    {
                        // Down means the service is already known to be missing, so the log-upload
                        // check is forced on.
                        checkForLogicalMask = true;
                        SBASettings.Add(Key.zacs_service_status, "Down");
                    }

                    //send the log files due to isssues if it's been awhile...
                    if (checkForLogicalMask && ((DateTime.UtcNow - TimeSpan.FromDays(1)) > LastCipollaDeadUpload))
                    {
                        // At most one upload per day. After an upload at 10:00 on day 1, a tick at
                        // 09:00 on day 2 gives 09:00 on day 1, which is not later, so it skips; a
                        // tick at 10:30 on day 2 uploads again.
                        Logger.Info("Uploading due to some service being down");
                        LastCipollaDeadUpload = DateTime.UtcNow;
                        ZA_Upload.Upload("LogsServDead", false);
                        // Records the local time of this upload in the app settings.
                        StateManager.Instance.Settings.LastZupDate = DateTime.Now;
                    }

                    App.TelemSrc.Submit(TelemSubType.Cipolla_Status, SBASettings);
                    return;
                }
                else
                    Logger.InfoOnce("PeriodicSandblastTelemetry: not a staging client, no information sent");

            }
            catch (Exception x) { Logger.Error("[CheckForUpdate] Unable to submit telemetry.  {0}", x.Message); }
        }
    }
}
