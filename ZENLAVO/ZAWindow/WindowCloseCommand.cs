/*
 * An ICommand that closes the Window passed as its parameter; it is always executable, and other
 * parameters do nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.ZAWindow
{
	public class WindowCloseCommand : ICommand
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
				TargetWindow.Close();
			}
		}
		public event EventHandler CanExecuteChanged = delegate { };
		#endregion
	}
}
