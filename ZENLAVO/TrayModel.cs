/*
 * Drives the notification-area icon and its context menu from application state. TrayModel is a
 * singleton that holds setting values while no Tray exists and passes them to the Tray once
 * GenerateTray has built it. GenerateTray also subscribes to settings changes, and each
 * ApplicationState change runs UpdateTray, which maps the state to an icon and to which menu items
 * are shown. The nested Tray owns the NotifyIcon and its menu, turns clicks and double-clicks into
 * events handled by StateManager and MainWindow, and builds its tooltip when the mouse moves over
 * the icon. Its nested Resources supplies branded icons and localized strings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Forms;
using CmnTelem;
using License;
using ZENLAVO;
using ZACSCommon;
using MenuItem = System.Windows.Forms.MenuItem;

namespace ZENLAVO
{
	/// <summary>
	/// Carries the toggle request from the tray menu; EnableBlades is the opposite of the blade
	/// state the tray showed when the item was clicked.
	/// </summary>
	public class TrayPowerEventArgs : EventArgs
	{
		public bool EnableBlades { get; set; }
	}

	public sealed class TrayModel
	{
		private TrayModel() { }

		public static TrayModel Instance
		{
			get { return SingletonImpl.instance; }
		}

		/// <summary>
		/// The instance is created by this nested class's type initializer, which the runtime runs
		/// once, so every read of Instance returns the same object.
		/// </summary>
		private class SingletonImpl
		{
			internal static readonly TrayModel instance = new TrayModel();
		}

		private Tray m_Tray;
		/// <summary>
		/// These hold the last value set on each property while no Tray exists, so the getters
		/// still answer and GenerateTray can pass icon type and blade state on; the icon type
		/// starts as DISABLED, matching the image a new Tray shows.
		/// </summary>
		private eTray_Icon m_cachedIconType = eTray_Icon.DISABLED;
		private bool m_cachedButtonsEnabled;
		private bool m_cachedAreBladesEnabled;
		private bool m_cachedHideIcon;


		/// <summary>
		/// Builds the tray once; a second call while a tray exists returns without subscribing the
		/// handlers again. The new tray takes the cached icon type and blade state but always
		/// starts hidden with buttons disabled. Because Tray.AreBladesEnabled ignores a value equal
		/// to its initial false, passing false leaves the greyed enable item shown, and
		/// ButtonsEnabled = false then adds the refresh-license item.
		/// </summary>
		public void GenerateTray(StateManager sm, MainWindow win)
		{
			if (m_Tray != null)
			{
				return;
			}
			m_Tray = new Tray();
			m_Tray.IconType = this.IconType;
			m_Tray.AreBladesEnabled = this.AreBladesEnabled;
			m_Tray.HideIcon = true;
			m_Tray.ButtonsEnabled = false;
			sm.Settings.PropertyChanged += new PropertyChangedEventHandler(Tray_PropertyChanged);
			m_Tray.TrayToggleAREvent += new Tray_ToggleAR(sm.Tray_TrayToggleAREvent);
			m_Tray.TrayOpenAboutEvent += new Tray_OpenAbout(win.Tray_AboutEvent);
			m_Tray.TrayOpenUIEvent += new Tray_OpenUI(win.Tray_TrayOpenUIEvent);
		}

		/// <summary>
		/// Disposes the tray and drops the reference, so later property sets only update the caches
		/// and GenerateTray can build a new tray; with no tray it only logs.
		/// </summary>
		public void RemoveTray()
		{
			if (m_Tray != null)
			{
				m_Tray.Dispose();
			}
			m_Tray = null;
			Logger.Info("RemoveTray");
		}

		#region Paramters

		/// <summary>
		/// Each of these four properties reads from the tray when one exists and from its cached
		/// field otherwise; a set always updates the cache first and then forwards the value to the
		/// tray, if any.
		/// </summary>
		public eTray_Icon IconType
		{
			get
			{
				return (m_Tray != null) ? m_Tray.IconType : this.m_cachedIconType;
			}
			set
			{
				m_cachedIconType = value;
				if (m_Tray != null)
					m_Tray.IconType = value;
			}
		}

		public bool ButtonsEnabled
		{
			get
			{
				return (m_Tray != null) ? m_Tray.ButtonsEnabled : this.m_cachedButtonsEnabled;
			}
			set
			{
				m_cachedButtonsEnabled = value;
				if (m_Tray != null)
					m_Tray.ButtonsEnabled = value;
			}
		}


		public bool AreBladesEnabled
		{
			get
			{
				return (m_Tray != null) ? m_Tray.AreBladesEnabled : this.m_cachedAreBladesEnabled;
			}
			set
			{
				m_cachedAreBladesEnabled = value;
				if (m_Tray != null)
					m_Tray.AreBladesEnabled = value;
			}
		}

		public bool HideIcon
		{
			get
			{
				return (m_Tray != null) ? m_Tray.HideIcon : this.m_cachedHideIcon;
			}
			set
			{
				m_cachedHideIcon = value;
				if (m_Tray != null)
					m_Tray.HideIcon = value;
			}
		}

		#endregion

		#region Propertychange-handling

		/// <summary>
		/// Only ApplicationState changes refresh the tray; a change to AreBladesEnabled alone is
		/// picked up at the next ApplicationState change, when UpdateTray reads it.
		/// </summary>
		void Tray_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "ApplicationState":
					{
						UpdateTray();
						break;
					}
				default:
					break;
			}
		}

		/// <summary>
		/// Reads the blade setting first so the icon choices below use the current value. For
		/// example, eAS_On with blades disabled gives the DISABLED icon and enabled buttons. States
		/// not listed change nothing but write a log line.
		/// </summary>
		private void UpdateTray()
		{
			AreBladesEnabled = StateManager.Instance.Settings.AreBladesEnabled;

			var state = StateManager.Instance.Settings.ApplicationState;
			switch (state)
			{
				case smApplicationState.eAS_Off:
					IconType = AreBladesEnabled ? eTray_Icon.ENABLED : eTray_Icon.DISABLED;
					ButtonsEnabled = true;
					break;

				case smApplicationState.eAS_On:
				case smApplicationState.eAS_ActivationGreen:
					IconType = AreBladesEnabled ? eTray_Icon.ENABLED : eTray_Icon.DISABLED;
					ButtonsEnabled = true;
					break;

				case smApplicationState.eAS_Off_ServerNotFound:
				case smApplicationState.eAS_Off_Canceled:
				case smApplicationState.eAS_ActivationRed:
					IconType = eTray_Icon.DISABLED;
					ButtonsEnabled = false;
					break;

				case smApplicationState.eAS_DetectionProcess:
					IconType = eTray_Icon.ALERT;
					ButtonsEnabled = false;
					break;

				// ButtonsEnabled is not assigned here, so the menu keeps whichever items the
				// previous state left visible.
				case smApplicationState.eAS_NoDiskSpace:
				case smApplicationState.eAS_TreatedSuccess:
					{
						IconType = eTray_Icon.ALERT;
						break;
					}
				default:
					Logger.Info(string.Format("Tray state did not change"));
					break;
			}

			// The state summary is logged only when the license enables the debug-mode feature.
			if (License.LicenseManager.Manager.IsFeatureEnabled(FeatureIdentifiers.DebugMode))//if loggingEnabled
			{
				Logger.Info(string.Format("Tray icon set to {0} with application state at {1}", IconType.ToString(), state.ToString()));
			}
		}

		#endregion

		#region Tray

		/// <summary>
		/// Three menu items share the enable/disable slot and exactly one of them is visible at any
		/// time: the greyed enable item while buttons are disabled, otherwise the disable or enable
		/// item matching the blade state.
		/// </summary>
		private class Tray
		{
			public event Tray_OpenAbout TrayOpenAboutEvent;
			public event Tray_OpenUI TrayOpenUIEvent;
			public event Tray_ToggleAR TrayToggleAREvent;

			private NotifyIcon m_trayIcon;
			ContextMenu contextMenu;
			MenuItem menuItemShowUI;
			MenuItem menuItemAbout;
			MenuItem menuItemOff_Disabled;
			MenuItem menuItemOn_Enabled;
			MenuItem menuItemOff_Enabled;
			MenuItem menuItemRefreshLicense;

			private bool m_HideIcon;
			private bool m_BladesEnabled;
			private bool m_ButtonsEnabled;
			private Resources TrayResources;

			#region Constructors and initalisers

			/// <summary>
			/// Builds the menu with only Show UI, the greyed enable item and About visible, and a
			/// hidden icon with the disabled image, matching the initial m_IconType of DISABLED;
			/// the menu reads right to left when the current UI culture does.
			/// </summary>
			public Tray()
			{
				// Creating Resources runs the Resourcestore constructor, which reapplies culture
				// and branding only if the brand ID differs from the one last applied.
				TrayResources = new Resources();

				menuItemShowUI = new MenuItem();
				menuItemShowUI.Text = TrayResources.TrayContextOpenUI;
				menuItemShowUI.Click += MenuItemShowUI_Click;

				menuItemOff_Disabled = new MenuItem();
				menuItemOff_Disabled.Text = TrayResources.TrayContextEnable;
				menuItemOff_Disabled.Enabled = false;

				menuItemOn_Enabled = new MenuItem();
				menuItemOn_Enabled.Text = TrayResources.TrayContextDisable;
				menuItemOn_Enabled.Visible = false;
				menuItemOn_Enabled.Click += MenuItemOnOff_Click;

				menuItemOff_Enabled = new MenuItem();
				menuItemOff_Enabled.Text = TrayResources.TrayContextEnable;
				menuItemOff_Enabled.Visible = false;
				menuItemOff_Enabled.Click += MenuItemOnOff_Click;

				menuItemAbout = new MenuItem();
				menuItemAbout.Text = TrayResources.TrayContextAbout;
				menuItemAbout.Click += MenuItemAbout_Click;

				menuItemRefreshLicense = new MenuItem();
				menuItemRefreshLicense.Text = TrayResources.TrayRefreshLicense;
				menuItemRefreshLicense.Click += MenuItemRefreshLicense_Click;
				menuItemRefreshLicense.Visible = false;

				contextMenu = new ContextMenu();
				contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[]
				{
					menuItemShowUI,
					new MenuItem("-"),
					menuItemOff_Disabled,
					menuItemOn_Enabled,
					menuItemOff_Enabled,
					menuItemRefreshLicense,
					new System.Windows.Forms.MenuItem("-"),
					menuItemAbout
				});

				contextMenu.RightToLeft = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft
					? RightToLeft.Yes
					: RightToLeft.No;

				contextMenu.Popup += ContextMenu_Popup;

				m_trayIcon = new NotifyIcon();
				m_trayIcon.Visible = false;
				m_trayIcon.ContextMenu = contextMenu;
				m_trayIcon.Icon = TrayResources.TrayDisabledIcon;
				// Double-clicking the icon raises the same open-UI event as the Show UI item,
				// without its log line.
				m_trayIcon.DoubleClick += (sender, args) =>
				{
					TrayOpenUIEvent?.Invoke(this, new EventArgs());
				};
				// The tooltip is rebuilt on each mouse move, so it follows the current state
				// without listening for state changes.
				m_trayIcon.MouseMove += Ni_MouseMove;
			}

			#endregion

			#region Localized tooltip text

			/// <summary>
			/// Maps the current application state to a localized title; any state not listed here
			/// throws, and Ni_MouseMove catches that.
			/// </summary>
			public string LocalizedTooltipText
			{
				get
				{
					switch (StateManager.Instance.Settings.ApplicationState)
					{
						case smApplicationState.eAS_On:
							return TrayResources.ARStateTitleOnSimple;
						case smApplicationState.eAS_DetectionProcess:
							return TrayResources.ARStateTitleDetectionProcess;
						case smApplicationState.eAS_EncryptedFiles:
							return TrayResources.ARStateTitleEncrypted;
						case smApplicationState.eAS_RepairingProcess:
							return TrayResources.ARStateTitleRepairingMany;
						case smApplicationState.eAS_RepairComplete:
							return TrayResources.ARStateTitleRepairedMany;
						case smApplicationState.eAS_TreatedSuccess:
							return TrayResources.ARStateTitleTreated;
						case smApplicationState.eAS_NoDiskSpace:
							return TrayResources.ARStateTitleDiskSpace;
						case smApplicationState.eAS_Off:
						case smApplicationState.eAS_Off_ServerNotFound:
						case smApplicationState.eAS_Off_Canceled:
							return TrayResources.ARStateTitleOffSimple;
						case smApplicationState.eAS_RestoringProcess:
							return TrayResources.ARStateTitleRestoringMany;
						case smApplicationState.eAS_RestoreComplete:
							return TrayResources.ARStateTitleRestoredMany;
						case smApplicationState.eAS_DetectRestartNeeded:
							return TrayResources.ARStateTitleReboot;
						case smApplicationState.eAS_ActivationGreen:
							return TrayResources.ARStateTitleOnNoKey;
						case smApplicationState.eAS_ActivationRed:
							return TrayResources.ARStateTitleOffNoKey;
						case smApplicationState.eAS_ActivateStart:
							return TrayResources.ButtonActivate;
						case smApplicationState.eAS_ActivateProcessing:
							return TrayResources.ButtonActivationStateText;
						case smApplicationState.eAS_ActivateComplete:
							return TrayResources.ActivationSuccess;
						case smApplicationState.eAS_ActivateFailed:
							return TrayResources.ActivationError;
					}
					throw new Exception("TrayTooltip state error");
				}
			}
			/// <summary>
			/// Any failure, such as the throw from LocalizedTooltipText or a formatting error, is
			/// logged and not rethrown into the WinForms event handling.
			/// </summary>
			private void Ni_MouseMove(Object sender, MouseEventArgs e)
			{
				try
				{
					m_trayIcon.Text = string.Format(TrayResources.TrayTooltip, LocalizedTooltipText);
				}
				catch (Exception exc)
				{
					Logger.Error("Failed to set tray tooltip text.", exc);
				}
			}

			#endregion

			#region Dispose

			/// <summary>
			/// Hides the icon before disposing so it leaves the notification area at once;
			/// afterwards m_trayIcon is null, so the setters below must not be called again, and
			/// TrayModel drops its reference right after this call.
			/// </summary>
			public void Dispose()
			{
				if (m_trayIcon != null)
				{
					m_trayIcon.Visible = false;
					m_trayIcon.Icon = null;
					m_trayIcon.Dispose();
					m_trayIcon = null;
				}
			}

			#endregion

			#region Paramters

			private eTray_Icon m_IconType = eTray_Icon.DISABLED;
			public eTray_Icon IconType
			{
				get
				{
					return m_IconType;
				}
				set
				{
					// Same-value assignments return early so no icon is reloaded; a value outside
					// the three cases changes no image but is still stored.
					if (value == m_IconType)
						return;

					switch (value)
					{
						case eTray_Icon.ENABLED:
							m_trayIcon.Icon = TrayResources.TrayEnabledIcon;
							break;

						case eTray_Icon.DISABLED:
							m_trayIcon.Icon = TrayResources.TrayDisabledIcon;
							break;

						case eTray_Icon.ALERT:
							m_trayIcon.Icon = TrayResources.TrayAlertIcon;
							break;
					}
					m_IconType = value;
				}
			}

			/// <summary>
			/// Always reapplies menu visibility, even for an unchanged value, so setting true also
			/// restores the toggle item that matches the blade state.
			/// </summary>
			public bool ButtonsEnabled
			{
				get
				{
					return m_ButtonsEnabled;
				}
				set
				{
					m_ButtonsEnabled = value;
					if (m_ButtonsEnabled)
					{
						Licensing_EnableItems();
					}
					else
					{
						Licensing_DisableItems();
					}
				}
			}


			/// <summary>
			/// Ignores unchanged values; otherwise shows the disable item when blades are on and
			/// the enable item when they are off, and hides the greyed item even if buttons are
			/// disabled.
			/// </summary>
			public bool AreBladesEnabled
			{
				get
				{
					return m_BladesEnabled;
				}
				set
				{
					if (value == m_BladesEnabled)
						return;

					m_BladesEnabled = value;
					menuItemOff_Disabled.Visible = false;
					if (m_BladesEnabled)
					{
						menuItemOn_Enabled.Visible = true;
						menuItemOff_Enabled.Visible = false;
					}
					else
					{
						menuItemOn_Enabled.Visible = false;
						menuItemOff_Enabled.Visible = true;
					}
				}
			}

			/// <summary>
			/// True hides the icon, false shows it.
			/// </summary>
			public bool HideIcon
			{
				get
				{
					return m_HideIcon;
				}
				set
				{
					m_HideIcon = value;
					if (m_HideIcon)
						m_trayIcon.Visible = false;
					else
						m_trayIcon.Visible = true;
				}
			}

			/// <summary>
			/// Sends one telemetry event each time the context menu opens.
			/// </summary>
			private void ContextMenu_Popup(object sender, EventArgs e)
			{
				App.TelemSrc.Submit(TelemSubType.Usr_Tray_RightClicked);
			}

			#endregion

			#region Button enabled handling

			private void Licensing_DisableItems()
			{
				menuItemOff_Disabled.Visible = true;
				menuItemOn_Enabled.Visible = false;
				menuItemOff_Enabled.Visible = false;
				menuItemRefreshLicense.Visible = true;
			}

			/// <summary>
			/// Uses the stored blade state, so enabling buttons after a blade change shows the
			/// matching toggle item.
			/// </summary>
			private void Licensing_EnableItems()
			{
				menuItemRefreshLicense.Visible = false;
				menuItemOff_Disabled.Visible = false;
				if (m_BladesEnabled)
				{
					menuItemOn_Enabled.Visible = true;
					menuItemOff_Enabled.Visible = false;
				}
				else
				{
					menuItemOn_Enabled.Visible = false;
					menuItemOff_Enabled.Visible = true;
				}
			}

			#endregion

			#region Tray context menu events

			private void MenuItemAbout_Click(Object sender, EventArgs e)
			{
				Logger.Info("About button clicked");
				TrayOpenAboutEvent?.Invoke(this, new EventArgs());
			}

			private void MenuItemShowUI_Click(Object sender, EventArgs e)
			{
				Logger.Info("Open UI clicked");
				TrayOpenUIEvent?.Invoke(this, new EventArgs());
			}

			/// <summary>
			/// Both toggle items share this handler; it asks for the opposite of the shown state
			/// and changes no menu item itself, so the menu only switches once AreBladesEnabled is
			/// set.
			/// </summary>
			private void MenuItemOnOff_Click(Object sender, EventArgs e)
			{
				Logger.Info("AR toggle clicked");
				TrayPowerEventArgs a = new TrayPowerEventArgs();
				a.EnableBlades = !m_BladesEnabled;
				TrayToggleAREvent?.Invoke(this, a);
			}

			/// <summary>
			/// Passes the click's sender and arguments straight to the license manager's refresh
			/// event.
			/// </summary>
			private void MenuItemRefreshLicense_Click(Object sender, EventArgs e)
			{
				Logger.Info("Refresh License clicked");
				License.LicenseManager.Manager.TriggerRefreshEvent(sender, e);
			}

			#endregion

			/// <summary>
			/// Each property loads its resource when it is read: icons through LoadBrandedIcon,
			/// which tries the ID with the brand suffix before the plain ID, and strings through
			/// LoadString; the menu texts put the cached ProductName into placeholder 0.
			/// </summary>
			private class Resources : Resourcestore
			{
				#region Icons

				/// <summary>
				/// Icon for Tray
				/// </summary>
				public Icon TrayDisabledIcon
				{
					get
					{
						return LoadBrandedIcon("tray_disabled");
					}
				}
				/// <summary>
				/// Icon for Tray
				/// </summary>
				public Icon TrayEnabledIcon
				{
					get
					{
						return LoadBrandedIcon("tray_enabled");
					}
				}
				/// <summary>
				/// Icon for Tray
				/// </summary>
				public Icon TrayAlertIcon
				{
					get
					{
						return LoadBrandedIcon("tray_alert");
					}
				}

				#endregion

				#region Localized UI strings (tray context)

				/// <summary>
				/// Localized context menu text, open UI menu item.
				///
				/// The following parameter(s) should be included:
				/// 0 - Product name
				/// </summary>
				/// <returns></returns>
				public string TrayContextOpenUI
				{
					get
					{
						return string.Format(LoadString("IDS_TRAY_CONTEXT_OPEN_UI"), ProductName);
					}
				}

				/// <summary>
				/// Tray context menu, disabled version. Localized string.
				/// </summary>
				/// <returns></returns>
				public string TrayContextEnable
				{
					get
					{
						return string.Format(LoadString("IDS_TRAY_CONTEXT_ENABLE"), ProductName);
					}
				}

				/// <summary>
				/// Localized context menu text, disable menu item.
				///
				/// The following parameter(s) should be included:
				/// 0 - Product name
				/// </summary>
				/// <returns></returns>
				public string TrayContextDisable
				{
					get
					{
						return string.Format(LoadString("IDS_TRAY_CONTEXT_DISABLE"), ProductName);
					}
				}

				/// <summary>
				/// Localized context menu text, about menu item.
				///
				/// The following parameter(s) should be included:
				/// 0 - Product name
				/// </summary>
				/// <returns></returns>
				public string TrayContextAbout
				{
					get
					{
						return string.Format(LoadString("IDS_TRAY_CONTEXT_ABOUT"), ProductName);
					}
				}


				/// <summary>
				/// Localized context menu text, refresh license menu item.
				///
				/// The following parameter(s) should be included:
				/// 0 - Product name
				/// </summary>
				/// <returns></returns>
				public string TrayRefreshLicense
				{
					get
					{
						return string.Format(LoadString("IDS_TRAY_REFRESH_LICENSE"), ProductName);
					}
				}

				/// <summary>
				/// Tray tooltip.
				///
				/// The following parameter(s) should be included:
				/// 0 - Current state
				///
				/// </summary>
				/// <returns></returns>
				public string TrayTooltip
				{
					get
					{
						return LoadString("IDS_TRAY_TOOLTIP_TEXT");
					}
				}

				/// <summary>
				/// Finished state #1: AR is ON
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleOnSimple
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_ON_SIMPLE");
					}
				}
				/// <summary>
				/// Finished state #2: AR is ON (no license key)
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleOnNoKey
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_ON_NOKEY");
					}
				}
				/// <summary>
				/// Finished state #3: AR is OFF
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleOffSimple
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_OFF_SIMPLE");
					}
				}
				/// <summary>
				/// Finished state #4: AR is OFF (no license key)
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleOffNoKey
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_OFF_NOKEY");
					}
				}

				/// <summary>
				/// Spotlight text - Detection in progress
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleDetectionProcess
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_DETECTION");
					}
				}

				/// <summary>
				/// Spotlight text - Encrypted files error
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleEncrypted
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_ENCRYPTED");
					}
				}

				/// <summary>
				/// Spotlight text - Repair in progress
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleRepairingMany
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_REPAIRING_MANY");
					}
				}

				/// <summary>
				/// Spotlight text - Repair complete
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleRepairedMany
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_REPAIRED_MANY");
					}
				}

				/// <summary>
				/// Spotlight text - Repair complete, No Repairs needed
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleTreated
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_TREATED");
					}
				}

				/// <summary>
				/// Spotlight text - Repair complete, insufficient disk space
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleDiskSpace
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_DISKSPACE");
					}
				}

				/// <summary>
				/// Spotlight text - Processing restoration
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleRestoringMany
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_RESTORING_MANY");
					}
				}

				/// <summary>
				/// Spotlight text - Restoration complete
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleRestoredMany
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_RESTORED_MANY");
					}
				}

				/// <summary>
				/// Spotlight text - restart needed to complete restoration
				/// </summary>
				/// <returns></returns>
				public string ARStateTitleReboot
				{
					get
					{
						return LoadString("IDS_STATE_TITLE_REBOOT");
					}
				}
				/// <summary>
				/// Used as the tooltip state text for eAS_ActivateStart.
				/// </summary>
				public string ButtonActivate
				{
					get
					{
						return LoadString("IDS_BTN_ACTIVATE");
					}
				}
				/// <summary>
				/// Used as the tooltip state text for eAS_ActivateProcessing.
				/// </summary>
				public string ButtonActivationStateText
				{
					get { return LoadString("IDS_ACTIVATION_STATETEXT"); }
				}
				/// <summary>
				/// Used as the tooltip state text for eAS_ActivateComplete.
				/// </summary>
				public string ActivationSuccess
				{
					get { return LoadString("IDS_ACTIVATION_SUCCESS"); }
				}
				/// <summary>
				/// Used as the tooltip state text for eAS_ActivateFailed.
				/// </summary>
				public string ActivationError
				{
					get
					{
						return LoadString("IDS_ACTIVATION_ERROR");
					}
				}

				#endregion
			}
		}

		#endregion
	}
}
