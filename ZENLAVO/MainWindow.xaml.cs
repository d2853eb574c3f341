/*
 * Runs the main window's side of the app: it picks which dialogs and toasts to show, forwards user
 * choices to StateManager and its ARController, and submits a telemetry event for most user
 * actions. The DataContext is cast to IStateSettings throughout, so it must be set before any
 * dialog method runs. A window-message hook accepts activate, shutdown and license-refresh
 * requests only when they carry the expected wParam/lParam pair. Closing is turned into
 * minimize-and-hide unless the App permits shutdown. Tray and nag callbacks go through the
 * Dispatcher, so other threads can call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using CmnTelem;
using License;
using ZENLAVO.FileLists;
using ZENLAVO.Modal;
using ZENLAVO.Toast;
using ZENLAVO.Utils;
using ZACSCommon;
using ZAData;
using Key = CmnTelem.Key;
using LicenseManager = License.LicenseManager;

namespace ZENLAVO
{
	public partial class MainWindow
	{
		/// <summary>
		/// Holds the trial or expired toast while its modal dialog is open. It is null at all other
		/// times, so a second nag during that time re-shows this window instead of opening another.
		/// </summary>
		private Window icm;
		/// <summary>
		/// Non-null only while the About dialog is open, which lets ShowAboutWindow spot a
		/// re-entrant call.
		/// </summary>
		private About about = null;
		/// <summary>
		/// Created at most once, in OnInitialized, and only when the trial toast feature is on.
		/// </summary>
		private System.Timers.Timer m_TrialNagTimer = null;

		public MainWindow()
		{
			try
			{
				// This is set before InitializeComponent, so the XAML is built already mirrored
				// for right-to-left cultures.
				FlowDirection = (CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);
				InitializeComponent();
				// Every new DataContext that raises property changes gets the handler, so
				// activation prompts follow whichever settings object is assigned later.
				DataContextChanged += (s, e) =>
				{
					var settings = e.NewValue as INotifyPropertyChanged;
					if (settings != null)
						settings.PropertyChanged += Settings_PropertyChanged;
				};
			}
			catch (Exception e)
			{
				// The exception is logged and not rethrown, so a window that failed to build is
				// still returned to the caller.
				Logger.Error("Failed to initialize component", e);
			}
		}

		/// <summary>
		/// Activation asks for the key in its dialog; a cancelled dialog leaves activation.
		/// </summary>
		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change of ApplicationState to eAS_ActivateStart opens the dialog; all other
			// property changes are ignored.
			if (e.PropertyName != "ApplicationState" || ((IStateSettings)DataContext).ApplicationState != smApplicationState.eAS_ActivateStart)
				return;
			// BeginInvoke queues the modal dialog, so the code that raised PropertyChanged is not
			// blocked until the dialog closes.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				var dialog = new ActivateDialog { DataContext = DataContext, Owner = this };
				// ShowDialog returns null or false when the dialog is cancelled or closed, and
				// both reset the app to its initial state.
				if (dialog.ShowDialog() != true)
					StateManager.Instance.SetInitialState(false);
			}));
		}

		/// <summary>
		/// A newer version is offered in a toast; taking it runs the update (check-for-update dialog).
		/// </summary>
		public void ShowUpdateToast()
		{
			App.TelemSrc.Submit(TelemSubType.Update_Manual_ToastShown);
			var toast = new UpdateToast { DataContext = DataContext };
			if (toast.ShowDialog() == true)
			{
				App.TelemSrc.Submit(TelemSubType.Update_Manual_ClickedUpdate);
				new CheckForUpdate { DataContext = DataContext, Owner = this }.ShowDialog();
			}
			else
				App.TelemSrc.Submit(TelemSubType.Update_Manual_ClickedClose);
		}

		public void PopErrorDialog(string Message)
		{
			// Invoke marshals to the UI thread and blocks the calling thread until the error
			// dialog is dismissed.
			Dispatcher.Invoke(
				() =>
					new ErrorState { ErrorMessage = Message, Owner = this }.ShowDialog()
				);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);

			// The null check keeps a second OnInitialized call from creating a second timer.
			if (LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.TrialToast) && m_TrialNagTimer == null)
			{
				m_TrialNagTimer = new TrialNagTimer(this);
			}
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			// Hooking waits for OnSourceInitialized because the HWND source exists only from this
			// point.
			HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
			source.AddHook(WndProc);
		}

		private IntPtr WndProc(System.IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// Every WM_ACTIVATE is logged, including ordinary focus changes that don't carry the
			// private wParam/lParam pair.
			if (msg == WindowUtils.WM_ACTIVATE)
			{
				Logger.Info("Window message recieved {0} {1} {2}", msg, wParam, lParam);
			}

			// Each private message counts only when wParam equals WM_SECRET_WPARAM and lParam
			// WM_SECRET_LPARAM.
			// The hook never sets handled and always returns zero, so WPF still processes every
			// message.
			if (msg == WindowUtils.WM_ACTIVATE && wParam == WindowUtils.WM_SECRET_WPARAM && lParam == WindowUtils.WM_SECRET_LPARAM)
			{
				Logger.Info("Received activate message.");
				// Bundled builds ignore the activate request and leave the window hidden.
				if (!StateManager.Instance.Settings.IsBundle
					&& !StateManager.Instance.Settings.IsBundleForTelco)
				{
					ShowWindow();
				}

			}
			else if (msg == WindowUtils.WM_SHUTDOWN && wParam == WindowUtils.WM_SECRET_WPARAM && lParam == WindowUtils.WM_SECRET_LPARAM)
			{
				Logger.Info("Received shutdown message. Shutting down ZENLAVO.");
				// Close passes through OnClosing, so the window still just minimizes unless the
				// App permits shutdown.
				Close();
			}
			else if (msg == WindowUtils.WM_ENTER_KEY && wParam == WindowUtils.WM_SECRET_WPARAM && lParam == WindowUtils.WM_SECRET_LPARAM)
			{
				Logger.Info("Received enter key message, indicating ARStatus has updated license.");
				// Raises the license refresh event on the window's dispatcher thread.
				Dispatcher.Invoke(() =>
				{
					Logger.Info("Refreshing license from DB.");
					LicenseManager.Manager.TriggerRefreshEvent(this, new EventArgs());
				});
			}

			return IntPtr.Zero;
		}


		public void Tray_TrayOpenUIEvent(object sender, EventArgs e)
		{
			// The license is refreshed before the window is shown, so it opens with the current
			// license state.
			this.Dispatcher.Invoke(() =>
			{
				StateManager.Instance.RefreshLicense();
				ShowWindow();
				App.TelemSrc.Submit(TelemSubType.Usr_Tray_Open);
			});
		}

		public void Tray_AboutEvent(object sender, EventArgs e)
		{
			this.Dispatcher.Invoke(() =>
			{
				ShowAboutWindow();
				App.TelemSrc.Submit(TelemSubType.Usr_Tray_About);
			});
		}

		public void OnNag(object Sender, EventArgs EventArgs)
		{
			this.Dispatcher.Invoke(() =>
			{
				ShowICM();
			});
		}

		private void ShowAboutWindow()
		{
			// The feature check runs first, so a disabled About feature opens nothing and sends no
			// telemetry.
			if (!LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.About))
			{
				Logger.Warning("Attempt to open About blocked. Feature is off.");
				return;
			}

			if (about != null)
			{
				// In the case we were somehow over-initialized, just try to show an about window.
				about.Show();
				return;
			}
			
			about = new About();
			about.DataContext = this.DataContext;
			about.Owner = this;
			// ShowDialog blocks until the user closes About; the window is then closed, cleared
			// and the close is recorded.
			about.ShowDialog();
			about.Close();
			about = null;

			App.TelemSrc.Submit(TelemSubType.Usr_About_Close);
		}

		private void ShowICM()
		{
			if (!LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.TrialToast))
			{
				Logger.Warning("Suppressing Nag message. Feature is off.");
				return;
			}

			// The telemetry value is clamped at zero, so TrialDaysLeft = -3 is reported as "0".
			Dictionary<Key, string> TelemData = new Dictionary<Key, string>();
			int daysLeft = ((IStateSettings)DataContext).TrialDaysLeft;
			TelemData.Add(Key.DaysLeftTrial, daysLeft > 0 ? daysLeft.ToString() : "0");

			if (icm != null)
			{
				Logger.Warning("The ShowICM window was not null, showed the old one.");
				icm.Show();
				return;
			}
			// A positive day count shows the trial toast (for example 5 sends "5"). Zero or
			// negative shows the expired toast (for example -2 sends "0").
			if (((IStateSettings)DataContext).TrialDaysLeft > 0)
			{
				icm = new TrialToast();
				App.TelemSrc.Submit(TelemSubType.Toast_Trial_DaysLeft, TelemData);
			}
			else
			{
				icm = new ExpiredToast();
				App.TelemSrc.Submit(TelemSubType.Toast_Trial_Expired, TelemData);
			}
			icm.DataContext = this.DataContext;
			// The toast blocks here; once it returns, icm is cleared so that the next nag builds a
			// fresh toast.
			icm.ShowDialog();
			icm.Close();
			icm = null;
		}

		protected override void OnStateChanged(EventArgs e)
		{
			// Minimizing by any path, including the minimize command and OnClosing, hides the
			// window from the taskbar; ShowWindow brings it back.
			if (WindowState == WindowState.Minimized)
			{
				Hide();
			}

			base.OnStateChanged(e);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// When shutdown is permitted, the close goes ahead and the hook stays in place.
			if (!((App)Application.Current).ShutdownPermitted())
			{
				e.Cancel = true;
				// if someone asks to close the app, minimize it.
				WindowState = WindowState.Minimized;

				try
				{
					// Once the hook is removed, this window stops acting on the private activate,
					// shutdown and license messages.
					HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).RemoveHook(WndProc);
				}
				catch
				{
					// well we tried :(
				}

				Dictionary<Key, string> TelemDict = new Dictionary<Key, string>();
				TelemDict.Add(Key.Reason, "ApplicationState");
				// Telemetry records the ApplicationState the app was in when the user tried to
				// close.
				TelemDict.Add(Key.Value, ((IStateSettings)DataContext).ApplicationState.ToString());
				App.TelemSrc.Submit(TelemSubType.Usr_Main_Close, TelemDict);
			}
		}

		public void ShowWindow()
		{
			// Show and Activate bring the window forward, and setting Normal undoes the minimized
			// state left by HideWindow or OnClosing.
			this.Dispatcher.Invoke(() =>
			{
				Show();
				Activate();
				WindowState = WindowState.Normal;
			});
		}

		public void HideWindow()
		{
			this.Dispatcher.Invoke(() =>
			{
				Hide();
				// Setting Minimized fires OnStateChanged, which calls Hide again without effect.
				WindowState = WindowState.Minimized;
			});
		}

		public void ShowAffectedFiles()
		{
			AffectedFileListDialog FileListForm = new AffectedFileListDialog();
			FileListForm.DataContext = this.DataContext;
			FileListForm.Owner = this;

			FileListForm.ShowDialog();

			// Repair on an incident with zero affected files skips the controller and jumps
			// straight to eAS_TreatedSuccess.
			if (FileListForm.ChosenAction == AffectedFileListDialog.Action.REPAIR)
			{
				App.TelemSrc.Submit(TelemSubType.Usr_AffectedList_Repair);

				if (((IStateSettings)DataContext).AffectedFileCount == 0)
				{
					Logger.Info("No affected files. Moving straight to treated success");
					StateManager.Instance.RequestState(smApplicationState.eAS_TreatedSuccess, ((IStateSettings)DataContext).CurrentIncident);
				}
				else
				{
					Logger.Info("Starting to recover files");
					// Repair is keyed by the incident ID, whereas rollback below receives the
					// whole incident object.
					StateManager.Instance.Settings.ARController.RepairEncryptedFiles(((IStateSettings)DataContext).CurrentIncident.IncidentID);
                }
			}
			else if (FileListForm.ChosenAction == AffectedFileListDialog.Action.RESTORE)
			{
				// Restore treats the incident as a false positive and rolls it back.
				Logger.Info("Starting to restore files. False Positive");
				App.TelemSrc.Submit(TelemSubType.Usr_AffectedList_Restore);

				StateManager.Instance.Settings.ARController.RollbackIncident(((IStateSettings)DataContext).CurrentIncident);
			}
			// close just falls back to our current state.
			else
			{
				App.TelemSrc.Submit(TelemSubType.Usr_AffectedList_Close);
			}
		}

		public void ShowRepairedFiles()
		{
			RepairedFileListDialog FileListForm = new RepairedFileListDialog();
			FileListForm.DataContext = this.DataContext;
			FileListForm.Owner = this;

			FileListForm.ShowDialog();
			// A null DialogResult, as when the window is closed from its frame, counts as Close,
			// not OK.
			if (FileListForm.DialogResult ?? false)
			{
				App.TelemSrc.Submit(TelemSubType.Usr_RepairedList_OK);
			}
			else
			{
				App.TelemSrc.Submit(TelemSubType.Usr_RepairedList_Close);
			}
		}
		public void ShowRestoredFiles()
		{
			RestoredFileListDialog FileListForm = new RestoredFileListDialog();
			FileListForm.DataContext = this.DataContext;
			FileListForm.Owner = this;

			// No telemetry and no follow-up action come after this dialog.
			FileListForm.ShowDialog();
		}
		public void ShowQuarantinedFiles()
		{
			QuarantineFileListDialog FileListForm = new QuarantineFileListDialog();
			FileListForm.DataContext = this.DataContext;
			FileListForm.Owner = this;

			// Confirmed twice as no ransomware: the incident's files are restored.
			if (FileListForm.ShowDialog() == true)
				StateManager.Instance.Settings.ARController.RollbackIncident(((IStateSettings)DataContext).CurrentIncident);
		}
	}
}
