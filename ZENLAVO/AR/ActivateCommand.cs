/*
 * WPF command that asks the shared StateManager to start activation and then submits a telemetry
 * event for the main-screen activate click.
 */
using AR.Telemetry;
using System;
using System.Windows.Input;

namespace ZENLAVO.AR
{
    public class ActivateCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            StateManager.Instance.ActivateStart();
            App.TelemSrc.Submit(TelemSubType.Usr_Main_Activate);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
