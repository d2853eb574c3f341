/*
 * WPF command that closes the treated notice: it submits a telemetry event, then resets
 * StateManager by calling SetInitialState with false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AR.Telemetry;

namespace ZENLAVO.AR
{
    public class OKTreatmentCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            App.TelemSrc.Submit(TelemSubType.Usr_RwTreated_Close);
            StateManager.Instance.SetInitialState(false);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
