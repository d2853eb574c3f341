/*
 * WPF command that submits the main-off enable telemetry event and then asks StateManager to move
 * to the eAS_On application state.
 */
using AR;
using AR.Telemetry;
using System;
using System.Windows.Input;
using ZACSCommon;

namespace ZENLAVO.AR
{
    public class TurnOnCommand :
        ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            App.TelemSrc.Submit(TelemSubType.Usr_MainOff_Enable);

			// Only the target state is passed here, with no incident argument.
			StateManager.Instance.RequestState(
                smApplicationState.eAS_On);
        }

        public event EventHandler CanExecuteChanged = delegate { };
    }
}
