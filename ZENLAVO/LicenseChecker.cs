/*
 * Keeps a cached license file in step with the server and decides whether the license counts as
 * valid. It bases that on activation state, on the cached license state and on timestamps held in
 * SQLite settings. The constructor sets up two timers: one retries automatic OTP activation while
 * the client is unactivated, and the other starts a background license fetch every 48 hours. The
 * tray's refresh event and the constructor itself start the same fetch, and a successful
 * activation runs a fetch directly. Three mutexes keep apart license-file access, overlapping
 * license checks and overlapping activations.
 */
using System;
using System.IO;
using System.Threading;
using ZENLAVO.Utils;
using System.Timers;

namespace ZENLAVO
{
    public class LicenseChecker
    {
        /// <summary>
        /// Whether this file exists mirrors the latest IsLicenseValid outcome from the disk
        /// license: it is created when the state is not valid and deleted when it is valid.
        /// </summary>
        public static readonly String         ExpirationFilePath      = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\WeldeVel\\Zenlavo\\Data\\licXp.dat";

        //
        // Variables
        //
        static readonly String      LICENSE_PATH                = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\WeldeVel\\Zenlavo\\Data";
        /// <summary>
        /// Joins a folder and a file name with a backslash.
        /// </summary>
        static readonly String      LIC_FULL_FILE_FMT           = "{0}\\{1}";

        /// <summary>
        /// Serialized license cache, read and written only while holding mut.
        /// </summary>
        static readonly String      LICENSE_SER_FULL_FILE       = String.Format(LIC_FULL_FILE_FMT, LICENSE_PATH, "sandblast_lc.dat");
        /// <summary>
        /// 172.8e6 ms is 48 hours, the normal interval between server checks.
        /// </summary>
        static readonly double      LicenseCheckInterval_mil    = 172.8e6;                    // (ms, not s!)
        /// <summary>
        /// 21.6e6 ms is 6 hours, the shorter retry interval used after a no-user or no-device error
        /// while the error count is still under the threshold.
        /// </summary>
        static readonly double      LicenseCheckErrInterval_mil =  21.6e6;                    // (ms, not s!)
        /// <summary>
        /// Filled through the out parameter in IsLicenseValid; the other methods read into their
        /// own locals instead.
        /// </summary>
        static CumulusAPI.License   license                     = null;
        /// <summary>
        /// Guards the license file so a read never overlaps a write.
        /// </summary>
        static readonly Mutex       mut                         = new Mutex();
        /// <summary>
        /// Serializes CheckLicenseFromServer across timer threads, tray refresh threads and
        /// activation threads. A Mutex is owned by a thread, so it is released in the same method's
        /// finally.
        /// </summary>
        static readonly Mutex       LicCheckMutex               = new Mutex();
        /// <summary>
        /// Serializes ActivateOTP, so the attempt counter is read and incremented by one activation
        /// at a time.
        /// </summary>
        static readonly Mutex       ActivationMutex             = new Mutex();

        /// <summary>
        /// Read once, when the type is initialized.
        /// </summary>
        static readonly double      ActivationCheckInterval_mil = LicenseConfig.GetActivationCheckInterval().TotalMilliseconds;

        /// <summary>
        /// Unix seconds of the last successful server check. It is seeded with the time of the
        /// first check if it is missing.
        /// </summary>
        static readonly String      SQL_LIC_CHECK_SETTING       = "lic_LastChecked";
        /// <summary>
        /// Count of consecutive no-user or no-device failures; it is reset to 0 after each
        /// successful fetch.
        /// </summary>
        static readonly String      SQL_NO_USR_ERR_COUNT        = "lic_NoUserErrCount";

        /// <summary>
        /// The count is incremented before the comparison. From a stored 0, the first error stores
        /// 1, the second stores 2, and the third gives 3 &gt; 2 and invalidates. The count is not
        /// stored on that branch, so it stays at 2 and each later such error also invalidates.
        /// </summary>
        static readonly uint        NoUserErrThreshold          = 2; //number of retries till invalidate

        /// <summary>
        /// Compared with Equals, so the match is exact and case-sensitive.
        /// </summary>
        static readonly string      LICENSESTATE_VALID          = "VALID";
        static readonly string      LICENSESTATE_INVALID        = "INVALID";

        /// <summary>
        /// Counted from the last successful check. Failures other than no-user or no-device
        /// invalidate only once this much time has passed.
        /// </summary>
        static readonly TimeSpan    LicenseGracePeriod          = TimeSpan.FromDays(15);
        /// <summary>
        /// All timestamps are stored as double seconds since this UTC epoch.
        /// </summary>
        static readonly DateTime    epochUtc                    = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Written into the expiration file; this code itself only checks whether the file exists.
        /// </summary>
        static readonly String      ExpirationFileContents      = "~";
        /// <summary>
        /// Once five automatic attempts are counted, the activation timer is no longer started. An
        /// unactivated client then needs grace days left to count as valid.
        /// </summary>
        static readonly int         ActivationAttemptsAllowed   = 5;
        static readonly String      ActivationDBSetting         = "ActivationAttempts";
        /// <summary>
        /// Unix seconds at which the activation grace period began.
        /// </summary>
        static readonly String      ActGreenSinceDBSetting      = "ActivationGreenSince";

        /// <summary>
        /// Only its whole Days part is used in the grace arithmetic.
        /// </summary>
        static readonly TimeSpan    GreenGracePeriod            = LicenseConfig.GetActivationGreenGracePeriod();

        //
        // Members
        //
        System.Timers.Timer       timer;
        /// <summary>
        /// Created disabled; StartActivationTimer enables it and a successful activation stops it.
        /// </summary>
        System.Timers.Timer       ActivationTimer;

        //
        // Events
        //
        public event LicenseUpdateEventHandler      LicenseEvent;
        /// <summary>
        /// Raised only for automatic (non-manual) activation attempts; LicenseEvent follows each
        /// server check that gets past the monitoring-mode test.
        /// </summary>
        public event ActivationEventHandler         ActivationEvent;

        public LicenseChecker(Tray tray)
        {
            // Created before the condition below so StartActivationTimer always has a timer to
            // dereference.
            ActivationTimer = new System.Timers.Timer(ActivationCheckInterval_mil);
            ActivationTimer.Elapsed += new ElapsedEventHandler(ActivationTimer_Elapsed);
            ActivationTimer.Enabled = false;

            // Automatic activation runs only outside monitoring mode, for an unactivated client,
            // and while the attempt count is under the limit.
            if (!App.MonitoringMode &&
                !IsClientActivated() &&
                 !ActivatedTooMuch())
            {
                // Besides enabling the timer, this makes one activation attempt immediately and
                // synchronously on the constructing thread.
                StartActivationTimer();
            }

            //periodically check for license status
            timer = new System.Timers.Timer(LicenseCheckInterval_mil);
            timer.Elapsed += new ElapsedEventHandler(CheckLicense_TimerElapsed);
            timer.Enabled = true;
            timer.AutoReset = true;

            // The tray's Refresh License item leads to the same background fetch.
            tray.TrayRefreshLicenseEvent += new Tray_RefreshLicense(Tray_TrayRefreshLicenseEvent);
            // Runs the first check at once instead of waiting 48 hours for the first tick.
            UpdateLicense();
        }

        /// <summary>
        /// Releases both timers when the object is collected; they are nulled so a repeated run
        /// skips them.
        /// </summary>
        ~LicenseChecker()
        {
            if (ActivationTimer != null)
            {
                ActivationTimer.Dispose();
                ActivationTimer = null;
            }

            if (timer != null)
            {
                timer.Dispose();
                timer = null;
            }
        }

        //
        // Public API
        //
        public static bool IsClientActivated()
        {
            string dummy;
            // Only the boolean result matters; the returned user information is discarded.
            return CumulusAPI.GetUserInformation(out dummy);
        }

        //
        // IsValid
        //
        public static bool IsLicenseValid()
        {
            // Monitoring mode is never licensed, whatever is on disk.
            if (App.MonitoringMode)
            {
                return false;
            }

            // An unactivated client under the attempt limit counts as valid without reading the
            // disk.
            if (!IsClientActivated() && !ActivatedTooMuch())
            {
                return true;
            }

            // After the attempt limit, an unactivated client stays valid while grace days remain.
            // An activated client skips both checks above and falls through to the disk license.
            if (!IsClientActivated() && DaysLeftInGracePeriod(DateTime.UtcNow) > 0)
            {
                return true;
            }

            // A missing or unreadable cache file means invalid; the expiration file is left as it
            // is.
            if (!GetLicenseFromDisk(out license))
            {
                Logger.Info("Failed to load license from disk");
                return false;
            }
            else
            {
                // The expiration file is deleted or created so that it tracks this result.
                if (license.licenseState.Equals(LICENSESTATE_VALID))
                {
                    DeleteExpirationFile();
                    return true;
                }
                else
                {
                    CreateExpirationFile();
                    return false;
                }
            }
        }

        public void RefreshLicense()
        {
            // Public entry point for the same background fetch the timers use.
            UpdateLicense();
        }

        //
        // GetLicenseKey
        //
        public static bool GetLicenseKey(out string licenseKey)
        {
            // The out value stays null whenever false is returned.
            licenseKey = null;
            CumulusAPI.License license = null;

            if (GetLicenseFromDisk(out license))
            {
                licenseKey = license.licenseKey;
            }
            else
            {
                Logger.Info("Failed to get license key");
                return false;
            }

            return true;
        }

        public static bool GetSKU(out String SKU)
        {
            // Same pattern as GetLicenseKey: null plus false when the cache cannot be read.
            SKU = null;
            CumulusAPI.License license = null;

            if (GetLicenseFromDisk(out license))
            {
                SKU = license.sku;
            }
            else
            {
                Logger.Info("Failed to get SKU");
                return false;
            }

            return true;
        }

        public static bool ActivatedTooMuch()
        {
            // With the limit of 5, a stored count of 5 or more blocks automatic activation.
            bool ret = GetNumberOfActivationAttempts() >= ActivationAttemptsAllowed;   // max retry attempts

            return ret;
        }

        public static int DaysLeftInGracePeriod(DateTime UtcNow)
        {
            // A missing or unparsable start yields 0 days, so the grace check in IsLicenseValid
            // fails.
            string greenStartString = SQLiteWrapper.GetSetting(ActGreenSinceDBSetting);

            if (string.IsNullOrEmpty(greenStartString))
            {
                return 0;
            }

            double greenStartEpoch;
            if (!double.TryParse(greenStartString, out greenStartEpoch))
            {
                return 0;
            }

            DateTime GraceStart = epochUtc.AddSeconds(greenStartEpoch);

            // A start later than now, such as after the clock moved back, is logged and reset to
            // now. The result is the whole days until the old start plus the full grace. With 10
            // grace days and a start 3 days 5 hours ahead, the result is 3 + 10 = 13. Because of
            // the reset, the next call yields about 10.
            if (GraceStart > UtcNow)
            {
                Logger.Error("Grace period started sometime in the future: {0}", GraceStart.ToString());
                StartActivationGracePeriod(true);
                return (GraceStart - UtcNow).Days + GreenGracePeriod.Days;
            }
            else
            {
                return DaysLeftInGracePeriod(UtcNow, GraceStart);
            }
        }

        static int DaysLeftInGracePeriod(DateTime UtcNow, DateTime GraceStart)
        {
            // Days truncates to whole days. With 7 grace days and 2 days 23 hours elapsed,
            // daysPassed is 2 and 5 is returned. When exactly 7 whole days have passed, the result
            // is 0.
            int daysPassed = UtcNow.Subtract(GraceStart).Days;


            if (daysPassed > GreenGracePeriod.Days)
            {
                return 0;
            }
            return (int)GreenGracePeriod.Days - daysPassed;
        }

        public static void StartActivationGracePeriod(bool force = false)
        {
            DateTime localUTC             = DateTime.UtcNow;
            // Stored with ToString and later parsed with double.TryParse, both in the current
            // culture.
            double activationGreenEpoch   =  localUTC.Subtract(epochUtc).TotalSeconds;

            // set the grace timer
            if (string.IsNullOrEmpty(SQLiteWrapper.GetSetting(ActGreenSinceDBSetting)) || force)
            {
                SQLiteWrapper.SetSetting(ActGreenSinceDBSetting, activationGreenEpoch.ToString());
            }
        }

        public void StartActivationTimer()
        {
            // Leaves the timer untouched for an activated client, and a timer that is already
            // running is not restarted.
            if (IsClientActivated())
            {
                Logger.Info("Client already activated. No need for activation timer");
                return;
            }

            if (ActivationTimer.Enabled)
            {
                Logger.Info("Activation timer already running");
                return;
            }

            Logger.Info("Starting activation timer");
            ActivationTimer.Enabled = true;
            ActivationTimer.AutoReset = true;
            // This immediate attempt passes manual = false, so it counts toward the five allowed
            // attempts and raises ActivationEvent.
            ActivateOTP(OSUtils.GetOTP(), false);
        }

        public void ActivateLicense(string OTP, bool manual = true)
        {
            // Runs the attempt on a new thread so the caller isn't blocked on ActivationMutex or
            // the server call. Callers such as the timer pass manual = false.
            Thread t = new Thread(delegate ()
            {
                ActivateOTP(OTP, manual);
            });

            t.Start();
        }

        //
        // InvalidateLicense
        //
        static bool InvalidateLicense()
        {
            CumulusAPI.License license = null;

            // Without a readable cache file nothing is written and false is returned.
            // IsLicenseValid already fails in that case.
            if (!GetLicenseFromDisk(out license))
            {
                Logger.Error("Unable to read license");
                return false;
            }

            // Only the state changes; the key and SKU in the cached file are kept.
            license.licenseState = LICENSESTATE_INVALID;

            if (!WriteLicenseToDisk(license))
            {
                Logger.Error("Unable to write license");
                return false;
            }
            return true;
        }

        //
        // Private
        //
        private void Tray_TrayRefreshLicenseEvent(object sender, EventArgs e)
        {
            UpdateLicense();
        }


        private void UpdateLicense()
        {
            // Each call starts a new thread; overlapping calls wait in turn on LicCheckMutex.
            Thread t = new Thread(CheckLicenseFromServer);
            t.Start();           
        }

        private void CheckLicense_TimerElapsed(Object sender, ElapsedEventArgs e)
        {
            Logger.Info("License check timer elapsed");
            UpdateLicense();
        }

        private void ActivationTimer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            Logger.Info("Activation timer elapsed");
            ActivateLicense(OSUtils.GetOTP(), false);
        }

        private void ActivateOTP(String OTP, bool manual)
        {
            // An activated client returns here before the mutex, so no attempt is counted and no
            // event is raised.
            if (IsClientActivated())
            {
                return;
            }

            ActivationEventArgs args = new ActivationEventArgs();
            // Set to true only after the server returns NO_ERROR. The finally block uses it to
            // report the outcome.
            args.ActivationSuccess = false;

            try
            {
                // Every return below still runs the finally block, which counts automatic
                // attempts, raises the event and releases the mutex.
                ActivationMutex.WaitOne();

                if (string.IsNullOrEmpty(OTP))
                {
                    Logger.Debug("No OTP provided");
                    App.StateMgr.ActivateStatus = CUMULUS_RETURN_CODE.ERROR_INVALID_OTP;
                    // For a manual call, the finally block then reports ActivateFailed to
                    // StateMgr.
                    return;
                }

                // Manual attempts ignore the limit and are never counted.
                if (!manual && ActivatedTooMuch())
                {
                    Logger.Info("[Lic_ActivateOTP] Activation attempts exceeded");
                    App.StateMgr.ActivateStatus = CUMULUS_RETURN_CODE.ERROR_INTERNAL;
                    return;
                }
                
                // The status is kept on StateMgr so the UI can show why activation failed.
                App.StateMgr.ActivateStatus = CumulusAPI.ActivateOTP(OTP);

                if (CUMULUS_RETURN_CODE.NO_ERROR != App.StateMgr.ActivateStatus)
                {
                    Logger.Info("[Lic_ActivateOtp] Failed OTP activation");
                    return;
                }

                // Done with the activation timer. If we ever get unbound in the future, we will start it as needed elsewhere
                ActivationTimer.Stop();

                Logger.Info("Successfully activated otp");
                args.ActivationSuccess = true;
                // The license fetch runs synchronously here, still holding ActivationMutex. It
                // takes LicCheckMutex inside, and it raises LicenseEvent before ActivationEvent.
                CheckLicenseFromServer();
                Telemetry.Refresh();
                if (manual)
                {
                    TrackingPixel.SendGetRequest(TrackingPixel.eTrackingPixelType.eACTIVATION);
                }
            }
            catch (Exception e)
            {
                Logger.Info("activate otp skipped because: {0}", e.Message);
            }
            finally
            {
                // Successful automatic attempts are counted too. The counter stops rising at the
                // limit: a stored 4 becomes 5, and then no more increments happen.
                if (!manual &&
                    !ActivatedTooMuch())
                {
                    int activationAttempts = GetNumberOfActivationAttempts() + 1;
                    SQLiteWrapper.SetSetting(ActivationDBSetting, activationAttempts.ToString());
                }
                
                if (!manual)
                {
                    // Raised before the mutex is released, on whatever thread ran the attempt.
                    ActivationEvent?.Invoke(this, args);
                }
                ActivationMutex.ReleaseMutex();

                // For manual attempts, StateMgr is told the outcome only after the mutex is
                // released.
                if (manual && !args.ActivationSuccess)
                {
                    App.StateMgr.ActivateFailed();
                }
                else if (manual && args.ActivationSuccess)
                {
                    App.StateMgr.ActivateComplete();
                }                
            }
        }

        //
        // Check for license
        //
        private void CheckLicenseFromServer()
        {
            LicensingEventArgs args = new LicensingEventArgs();
            // Stays LICENSE_CHECK_FAILED unless a branch below records a decision. The finally
            // block raises LicenseEvent with this value on every return inside the try.
            args.eventType = eLicenseEventType.LICENSE_CHECK_FAILED;

            // Returning before the try means no mutex is taken and no LicenseEvent is raised.
            if (App.MonitoringMode)
            {
                Logger.Info("License check bypassed: monitor mode");
                return;
            }

            try
            {
                LicCheckMutex.WaitOne();

                //do not attempt license check if client is not activated
                if (!IsClientActivated())
                {
                    Logger.Info("Client is not yet activated. Cannot perform license check");
                    return;
                }

                DateTime localUTC = DateTime.UtcNow;
                TimeSpan span = localUTC.Subtract(epochUtc);
                double localUTCEpoch = span.TotalSeconds;
                String lastSeconds = SQLiteWrapper.GetSetting(SQL_LIC_CHECK_SETTING);

                // On the very first check the current time is stored, so the 15-day grace starts
                // counting from that moment even if this fetch fails.
                if (String.IsNullOrEmpty(lastSeconds))
                {
                    Logger.Info("Adding lic check setting to db: {0}", localUTCEpoch.ToString());
                    SQLiteWrapper.SetSetting(SQL_LIC_CHECK_SETTING, localUTCEpoch.ToString());
                    lastSeconds = localUTCEpoch.ToString();
                }
                CumulusAPI.AccessToken access_token;
                CumulusAPI.License license = null;
                CUMULUS_RETURN_CODE ret = CUMULUS_RETURN_CODE.NO_ERROR;
                // GetLicense is called only if a token was obtained, so ret holds the code of
                // whichever call failed.
                if (!CumulusAPI.GetAccessToken(out access_token, out ret) || !CumulusAPI.GetLicense(access_token, out license, out ret))
                {
                    Logger.Info("Failed to get license");

                    // A no-user or no-device response is counted and retried every 6 hours instead
                    // of being judged against the 15-day grace.
                    if (ret == CUMULUS_RETURN_CODE.ERROR_NO_USER ||
                        ret == CUMULUS_RETURN_CODE.ERROR_NO_DEVICE)
                    {
                        uint count = 0;
                        String strcount = SQLiteWrapper.GetSetting(SQL_NO_USR_ERR_COUNT);
                        // A missing setting leaves count at 0. An unparsable one is logged, and
                        // TryParse leaves count at 0, so counting restarts.
                        if (!String.IsNullOrEmpty(strcount) && !uint.TryParse(strcount, out count))
                        {
                            Logger.Error("Failed to parse no user error count: {0}", strcount);
                        }
                        count++;
                        if (count > NoUserErrThreshold)
                        {
                            Logger.Info("NoUserErrorCount threshold reached. Invalidating license");
                            // On invalidation the normal 48-hour interval comes back. Both
                            // branches report SUCCEEDED.
                            timer.Interval = LicenseCheckInterval_mil;
                            InvalidateLicense();
                            args.eventType = eLicenseEventType.LICENSE_CHECK_SUCCEEDED;
                        }
                        else
                        {
                            SQLiteWrapper.SetSetting(SQL_NO_USR_ERR_COUNT, count.ToString());
                            timer.Interval = LicenseCheckErrInterval_mil;
                            Logger.Info("Cumulus NoUserError. Grace period in effect.");
                            args.eventType = eLicenseEventType.LICENSE_CHECK_SUCCEEDED;
                        }

                    }
                    else
                    {
                        // Other failures compare the time since the last success with 15 days. If
                        // the last success was 16 days ago, the license is invalidated. If it was
                        // 10 days ago, it is kept, the interval is unchanged and the event stays
                        // FAILED.
                        double lastChecked;
                        if (!double.TryParse(lastSeconds, out lastChecked))
                        {
                            Logger.Info("Unable to get last successful check, invalidating license");
                            InvalidateLicense();
                            // An unreadable last-check time invalidates immediately, and the event
                            // is FAILED.
                            return;
                        }

                        DateTime lastChkTime    = epochUtc.AddSeconds(lastChecked);
                        TimeSpan elapsedTime    = localUTC.Subtract(lastChkTime);

                        if (elapsedTime > LicenseGracePeriod)
                        {
                            Logger.Info("Grace period has expired. Invalidating license");
                            InvalidateLicense();
                        }
                        else
                        {
                            Logger.Info("Grace period still in effect.");
                        }
                    }
                    return;
                }

                Logger.Info("Successfully received license from server");

                uint clearErrCount = 0;
                // A success records the check time, clears the error count, restores the 48-hour
                // interval and overwrites the cache. The event reports SUCCEEDED whatever
                // WriteLicenseToDisk returns.
                SQLiteWrapper.SetSetting(SQL_LIC_CHECK_SETTING, localUTCEpoch.ToString());
                SQLiteWrapper.SetSetting(SQL_NO_USR_ERR_COUNT, clearErrCount.ToString());
                timer.Interval = LicenseCheckInterval_mil;
                WriteLicenseToDisk(license);
                args.eventType = eLicenseEventType.LICENSE_CHECK_SUCCEEDED;

            }
            finally
            {
                // Exceptions from LicenseEvent handlers are caught so the mutex release below
                // still runs.
                try
                {
                    LicenseEvent?.Invoke(this, args);
                }
                catch (Exception e)
                {
                    Logger.Info("Unable to invoke LicenseEvent: {0}", e.Message);
                }

                LicCheckMutex.ReleaseMutex();
                Logger.Info("LicCheckMutex.ReleaseMutex: released");
            }
        }

        static bool GetLicenseFromDisk(out CumulusAPI.License lic)
        {
            bool ret = true;
            lic = null;

            // Waits for any write in progress, so a partly written file is not read.
            mut.WaitOne();

            try
            {
                String ser = File.ReadAllText(LICENSE_SER_FULL_FILE);
                lic = CumulusAPI.DeserializeLicense(ser);
            }
            catch (Exception)
            {
                // Any exception, such as a missing file or a deserialization error, gives false
                // with lic left null.
                Logger.Info("Failed to Get license from disk");
                ret = false;
            }
            finally
            {
                mut.ReleaseMutex();
            }

            return ret;
        }

        static bool WriteLicenseToDisk(CumulusAPI.License lic)
        {
            // A null license returns before the mutex is taken.
            if (lic == null)
            {
                Logger.Error("Cannot write null license to disk");
                return false;
            }

            mut.WaitOne();

            try
            {
                // The early return inside the try still releases mut through the finally block.
                if (String.IsNullOrEmpty(CumulusAPI.JsonSerialize(lic)))
                {
                    Logger.Error("Failed to serialize license");
                    return false;
                }
                // WriteAllText replaces the whole file, so the cache holds only the latest
                // license.
                File.WriteAllText(LICENSE_SER_FULL_FILE, CumulusAPI.JsonSerialize(lic));
            }
            catch (Exception e)
            {
                Logger.Error("Failed to write license to disk", e);
                return false;
            }
            finally
            {
                mut.ReleaseMutex();
            }

            return true;
        }

        static void DeleteExpirationFile()
        {
            // A missing file is a no-op; a failed delete is logged and swallowed.
            if (!File.Exists(ExpirationFilePath))
            {
                return;
            }

            try
            {
                File.Delete(ExpirationFilePath);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to delete exp file", e);
            }
        }

        static void CreateExpirationFile()
        {
            // An existing file is left as it is. Errors such as a missing Data folder are logged
            // and swallowed.
            if (File.Exists(ExpirationFilePath))
            {
                return;
            }

            try
            {
                File.WriteAllText(ExpirationFilePath, ExpirationFileContents);
            }
            catch (Exception e)
            {
                Logger.Error("Failed to create exp file", e);
            }
        }

        static int GetNumberOfActivationAttempts()
        {
            // Reading the count has side effects: a missing setting is stored as 0, and an
            // unparsable value is reset to 0 and logged. Either way automatic activation becomes
            // possible again.
            String activationAttempts = SQLiteWrapper.GetSetting(ActivationDBSetting);
            int actAttempts = 0;

            if (String.IsNullOrEmpty(activationAttempts))
            {
                SQLiteWrapper.SetSetting(ActivationDBSetting, actAttempts.ToString());
                return actAttempts;
            }

            if (!Int32.TryParse(activationAttempts, out actAttempts))
            {
                actAttempts = 0;
                Logger.Error("Failed to parse ActivationAttempts: {0}", activationAttempts);
                SQLiteWrapper.SetSetting(ActivationDBSetting, actAttempts.ToString());
                return actAttempts;
            }

            return actAttempts;
        }
    }
}
