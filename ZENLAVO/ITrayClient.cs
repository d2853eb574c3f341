/*
 * Declares the tray icon states and the delegate types for tray actions that open the UI or About
 * view and toggle AR.
 */
namespace ZENLAVO
{
    public enum eTray_Icon
    {
        ENABLED,
        DISABLED,
        ALERT
    }

    public delegate void Tray_OpenUI(object sender, System.EventArgs e);
    public delegate void Tray_OpenAbout(object sender, System.EventArgs e);
    public delegate void Tray_ToggleAR(object sender, TrayPowerEventArgs e);
}
