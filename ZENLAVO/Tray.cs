/*
 * Shows a Windows Forms notification-area icon with a context menu, and turns double-clicks and
 * menu clicks into events for opening the UI, About, on/off toggle and license refresh. Owners
 * drive the icon image, visibility and menu layout through IconType, HideIcon, ButtonsEnabled and
 * AreBladesEnabled. Three on/off items share one place in the menu: a greyed Enable item while
 * licensing is off, Disable while the feature is on, and Enable while it is off. The icon starts
 * hidden until HideIcon is set to false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using ZENLAVO.Utils;

namespace ZENLAVO
{
    public class Tray
    {
        /// <summary>
        /// Each value maps to an icon resource loaded in the IconType setter.
        /// </summary>
        public enum eTray_Icon
        {
            ENABLED,
            DISABLED,
            ALERT
        }

        private NotifyIcon ni = null;
        private ContextMenu contextMenu = null;
        private MenuItem menuItemShowUI = null;
        /// <summary>
        /// Greyed with no click handler; it stands in for the on/off control while licensing is
        /// off.
        /// </summary>
        private MenuItem menuItemOff_Disabled = null;
        private MenuItem menuItemOn_Enabled = null;
        private MenuItem menuItemOff_Enabled = null;
        private MenuItem menuItemRefreshLicense = null;
        private MenuItem menuItemAbout = null;

        /// <summary>
        /// Starts as DISABLED to match the icon loaded in the constructor, so a first set to
        /// DISABLED skips reloading.
        /// </summary>
        private eTray_Icon m_IconType = eTray_Icon.DISABLED;
        private bool m_ButtonsEnabled = false;
        /// <summary>
        /// The toggle click asks for the opposite of this value.
        /// </summary>
        private bool m_BladesEnabled = false;
        private bool m_HideIcon = false;

        public event Tray_OpenAbout         TrayOpenAboutEvent              ;
        public event Tray_OpenUI            TrayOpenUIEvent                 ;        
        public event Tray_ToggleAR          TrayToggleAREvent               ;
        public event Tray_RefreshLicense    TrayRefreshLicenseEvent         ;
        
        public Tray()
        {
            menuItemShowUI          = new MenuItem();
            menuItemShowUI.Text     = String.Format(App.LoadString("IDS_TRAY_CONTEXT_OPEN_UI"), App.ProductName);
            menuItemShowUI.Click   += new EventHandler(MenuItemShowUI_Click);

            menuItemOff_Disabled        = new MenuItem();
            menuItemOff_Disabled.Text   = String.Format(App.LoadString("IDS_TRAY_CONTEXT_ENABLE"), App.ProductName);
            // It stays visible from the start, so until ButtonsEnabled or AreBladesEnabled is set,
            // this greyed item is the only on/off item shown.
            menuItemOff_Disabled.Enabled= false;

            menuItemOn_Enabled          = new MenuItem();
            menuItemOn_Enabled.Text     = String.Format(App.LoadString("IDS_TRAY_CONTEXT_DISABLE"), App.ProductName);
            menuItemOn_Enabled.Visible  = false;
            menuItemOn_Enabled.Click   += new EventHandler(MenuItemOnOff_Click);

            menuItemOff_Enabled         = new MenuItem();
            menuItemOff_Enabled.Text    = String.Format(App.LoadString("IDS_TRAY_CONTEXT_ENABLE"), App.ProductName);
            menuItemOff_Enabled.Visible = false;
            menuItemOff_Enabled.Click  += new EventHandler(MenuItemOnOff_Click);

            menuItemAbout               = new MenuItem();
            menuItemAbout.Text          = App.LoadString("IDS_TRAY_CONTEXT_ABOUT");
            menuItemAbout.Click        += new EventHandler(MenuItemAbout_Click);

            menuItemRefreshLicense      = new MenuItem();
            menuItemRefreshLicense.Text = App.LoadString("IDS_TRAY_REFRESH_LICENSE");
            menuItemRefreshLicense.Click += new EventHandler(MenuItemRefreshLicense_Click);
            // Shown only while ButtonsEnabled is false.
            menuItemRefreshLicense.Visible = false;

            contextMenu = new ContextMenu();
            // Items with the caption "-" are drawn as separators.
            contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] { 
                menuItemShowUI, 
                new System.Windows.Forms.MenuItem("-"), 
                menuItemOff_Disabled, 
                menuItemOn_Enabled, 
                menuItemOff_Enabled, 
                menuItemRefreshLicense, 
                new System.Windows.Forms.MenuItem("-"), 
                menuItemAbout   });

            // Mirrors the menu for right-to-left UI cultures.
            contextMenu.RightToLeft     =  CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? RightToLeft.Yes : RightToLeft.No;
            contextMenu.Popup          += new EventHandler(ContextMenu_Popup);

            this.ni                 = new System.Windows.Forms.NotifyIcon();
            this.ni.Visible         = false;
            this.ni.ContextMenu     = contextMenu;
            this.ni.Icon            = App.LoadIcon("tray_disabled");
            // A double-click on the icon works the same as the Open UI menu item.
            this.ni.DoubleClick    += delegate(object sender, EventArgs args)
            {
                TrayOpenUIEvent?.Invoke(this, new EventArgs());
            };
            // The tooltip is rebuilt on every mouse move over the icon.
            ni.MouseMove           += new MouseEventHandler(Ni_MouseMove);
        }

        void Ni_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Reads the PanelTitleTB text block from the selected main-window tab. A null
                // anywhere in this chain throws, and the catch below logs it on every move.
                System.Windows.Controls.TextBlock tbToolTipText = ((App.mainWindow.MainTabControl.SelectedItem as System.Windows.Controls.TabItem)
                    .Content as System.Windows.Controls.UserControl)
                    .FindName("PanelTitleTB") as System.Windows.Controls.TextBlock;

                // NotifyIcon.Text rejects text longer than 63 characters with an exception, which
                // the catch below also logs.
                ni.Text = String.Format(App.LoadString("IDS_TRAY_TOOLTIP_TEXT"), tbToolTipText.Text);
            }
            catch (System.Exception ex)
            {
                Logger.Error("Failed to set tray tooltip text.", ex);
            }
        }

        public void Dispose()
        {
            // The icon is hidden and cleared before disposal. ni is nulled, so a second call does
            // nothing.
            if (ni != null)
            {
                ni.Visible = false;
                ni.Icon = null;
                ni.Dispose();
                ni = null;
            }
        }

        private void ContextMenu_Popup(object sender, EventArgs e)
        {
            // Telemetry is sent each time the context menu opens.
            Telemetry.Submit(Telemetry.ClientEventSubtype.Usr_Tray_RightClicked, null);
        }

        /// <summary>
        /// Licensing-off layout: only the greyed Enable item and Refresh License are visible.
        /// </summary>
        private void Licensing_DisableItems()
        {
            menuItemOff_Disabled.Visible    = true;
            menuItemOn_Enabled.Visible      = false;
            menuItemOff_Enabled.Visible     = false;
            menuItemRefreshLicense.Visible  = true;
        }

        /// <summary>
        /// Licensing-on layout: Refresh License is hidden, and the item shown depends on
        /// m_BladesEnabled.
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

        public eTray_Icon IconType     
        {
            get
            {
                return m_IconType;
            }

            set
            {
                // Setting the current value again skips the icon reload.
                if (value != m_IconType)
                {                    
                    switch (value)
                    {
                        case eTray_Icon.ENABLED:
                            ni.Icon = App.LoadIcon("tray_enabled");
                            break;

                        case eTray_Icon.DISABLED:
                            ni.Icon = App.LoadIcon("tray_disabled");
                            break;

                        case eTray_Icon.ALERT:
                            ni.Icon = App.LoadIcon("tray_alert");
                            break;
                    }

                    m_IconType = value;
                }
            }
        }

        public bool ButtonsEnabled
        {
            get
            {
                return m_ButtonsEnabled;
            }

            set
            {
                // The menu layout is reapplied even when the value is unchanged.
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

        public bool AreBladesEnabled
        {
            get
            {
                return m_BladesEnabled;
            }

            set
            {
                // This setter does not consult m_ButtonsEnabled. A change made while licensing is
                // off therefore replaces the greyed item with an active one.
                if (value == m_BladesEnabled)
                {
                    return;
                }

                m_BladesEnabled = value;
                
                menuItemOff_Disabled        .Visible = false;
                menuItemOn_Enabled          .Visible = (m_BladesEnabled);
                menuItemOff_Enabled         .Visible = (!m_BladesEnabled);
            }
        }

        public bool HideIcon
        {
            get
            {
                return m_HideIcon;
            }

            set
            {
                m_HideIcon = value;

                // Sets ni.Visible to match the flag.
                if (m_HideIcon)
                {
                    ni.Visible = false;
                }
                else
                {
                    ni.Visible = true;
                }
            }
        }       

        //
        // Menu item click handlers
        //
        private void MenuItemAbout_Click(object sender, EventArgs e)
        {
            Logger.Info("About button clicked");

            TrayOpenAboutEvent?.Invoke(this, new EventArgs());
        }

        private void MenuItemShowUI_Click(object sender, EventArgs e)
        {
            Logger.Info("Open UI clicked");
            TrayOpenUIEvent?.Invoke(this, new EventArgs());
        }

        private void MenuItemOnOff_Click(object sender, EventArgs e)
        {
            Logger.Info("AR toggle clicked");

            TrayPowerEventArgs args = new TrayPowerEventArgs();
            // m_BladesEnabled is not changed here; the menu changes only when the owner sets
            // AreBladesEnabled.
            args.EnableBlades = !m_BladesEnabled;

            TrayToggleAREvent?.Invoke(this, args);
        }

        private void MenuItemRefreshLicense_Click(object sender, EventArgs e)
        {
            Logger.Info("Refresh License clicked");

            // LicenseChecker's constructor subscribes to this event and starts a background
            // license fetch.
            TrayRefreshLicenseEvent?.Invoke(this, new EventArgs());
        }
    }
}
