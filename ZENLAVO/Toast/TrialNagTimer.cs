using ZENLAVO.Backup;
using ZACSCommon;
using License;
using System;
using System.Timers;
using System.Windows;
using System.Collections.Generic;

namespace ZENLAVO.Toast
{
    /// <summary>
    /// Timer that raises a trial reminder at most about once a day on set remaining days.
    /// </summary>
    public class TrialNagTimer : Timer
    {
        #region fields

        /// <summary>
        /// Reminders fire only when days left equals one of these, weekly then daily in the last
        /// week.
        /// </summary>
        private List<int> TRIAL_NAG_DAYS = new List<int>() { 28, 21, 14, 7, 6, 5, 4, 3, 2, 1 };
        private DateTime? runtimeLastNag;

        #endregion

        public delegate void ShowNagDelegate(object sender, EventArgs e);
        public event ShowNagDelegate OnShowNag;

        public TrialNagTimer(MainWindow win)
        {
            this.OnShowNag += win.OnNag;
            this.Interval = Utils.EnvironmentSettings.ZENLAVO.State_TrialCheckInterval_ms;
            this.Elapsed += new ElapsedEventHandler(this.TimerElapsed);
            this.AutoReset = true;
            this.Start();
        }

        public void DoNag()
        {
            try
            {
                if (!TRIAL_NAG_DAYS.Contains(StateManager.Instance.Settings.TrialDaysLeft))
                {
                    return;
                }
            
                // handle if uninitialized and we need to get it from registry
                if (runtimeLastNag == null)
                {
                    // The stored time survives restarts so a reminder is not repeated after
                    // relaunch.
                    runtimeLastNag = StateManager.Instance.Settings.LastTrialPopupDateTime;
                }

                var zenlavoNow = DateTime.UtcNow;
                // With no previous reminder the gap is huge, so the first check shows it.
                TimeSpan zenlavoNagDiff = zenlavoNow - (runtimeLastNag ?? DateTime.MinValue);

                // More than 22 hours also counts, so a timer tick a little early still nags daily.
                if (zenlavoNagDiff.Days >= 1 || zenlavoNagDiff.Hours > 22)
                {
                    if (LicenseManager.Manager.GetFeature(FeatureIdentifiers.TRIAL_NAG).Enabled)
                    {
                        // note: the nag behavior was moved to main window, since the window controls the behavior of the TNA in API's
                        // NOTE: THIS IS EXECUTED ON A WORKER THREAD, THIS CALL HAS TO BE DISPATCHED BY THE UI
                        OnShowNag?.Invoke(this, new EventArgs());
                    }

                    // The time is saved even when the feature is off, so the daily gate still
                    // advances.
                    runtimeLastNag = zenlavoNow;
                    StateManager.Instance.Settings.LastTrialPopupDateTime = runtimeLastNag;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Trial Popup had an error: ", ex);
            }
        }
        
        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Prompt the user if the time is up
           DoNag();
        }

    }
}
