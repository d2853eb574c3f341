/*
 * An ICommand that minimizes the Window passed as its parameter and ignores any other parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.ZAWindow
{
	public class WindowMinimizeCommand : ICommand
	{
		#region Methods
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			Window TargetWindow = parameter as Window;

			if (TargetWindow != null)
			{
				// On the main window, this also hides it through OnStateChanged.
				TargetWindow.WindowState = WindowState.Minimized;
			}
		}
		public event EventHandler CanExecuteChanged = delegate { };
		#endregion
	}
}
