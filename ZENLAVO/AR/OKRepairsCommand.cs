/*
 * WPF command for the OK button after a repair or restore: it logs which completion screen was
 * acknowledged, then asks StateManager to move to the treated-success state with the current
 * incident.
 */
using AR.Telemetry;
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.AR
{
	public class OKRepairsCommand :
		ICommand
	{
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			// Any other application state submits no telemetry but still reaches the state request
			// below.
			switch (StateManager.Instance.Settings.ApplicationState)
			{
				case smApplicationState.eAS_RepairComplete:
					App.TelemSrc.Submit(TelemSubType.Usr_RepairComplete_OK);
					break;
				case smApplicationState.eAS_RestoreComplete:
					App.TelemSrc.Submit(TelemSubType.Usr_QrntRestored_OK);
					break;
			}

            StateManager.Instance.RequestState(smApplicationState.eAS_TreatedSuccess, StateManager.Instance.Settings.CurrentIncident);
		}

		public event EventHandler CanExecuteChanged = delegate { };
	}
}
