/*
 * WPF command that asks StateManager to activate with the entered key and submits activation
 * telemetry only after that call returns.
 */
using System;
using System.Windows.Input;
using AR.Telemetry;

namespace ZENLAVO.AR
{
    public class ProcessActivationKeyCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            StateManager.Instance.ActivateWithKey();
			App.TelemSrc.Submit(TelemSubType.Usr_Activation_Activate);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
