/*
 * WPF command that opens the product download page in the default browser and stores a manual
 * download-and-upgrade value as the last update reason in settings.
 */
using System;
using System.Windows.Input;
using ZACSCommon;

namespace ZENLAVO.AR
{
    public class OpenUpdateToastCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/anti-ransomware/download/");
			StateManager.Instance.Settings.LastUpdateReason = eUPDATE_REASON.Manual_DownloadAndUpgrade.ToString();
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
