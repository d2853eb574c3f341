/*
 * WPF command that submits reboot telemetry, then runs the Windows shutdown tool with /r /t 0,
 * which restarts the machine immediately.
 */
using AR.Telemetry;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace ZENLAVO.AR
{
	public class RebootCommand :
		ICommand
	{
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			App.TelemSrc.Submit(TelemSubType.Usr_RebootNeeded_Reboot);
			Process.Start("shutdown", "/r /t 0");
		}

		public event EventHandler CanExecuteChanged = delegate { };
	}
}
