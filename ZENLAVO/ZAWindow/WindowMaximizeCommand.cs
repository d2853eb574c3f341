/*
 * An ICommand that switches the Window passed as its parameter between Maximized and Normal.
 * Non-Window parameters are ignored.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace ZENLAVO.ZAWindow
{
	public class WindowMaximizeCommand : ICommand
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
				// A minimized window counts as not maximized, so it becomes maximized.
				if (TargetWindow.WindowState == WindowState.Maximized)
				{
					TargetWindow.WindowState = WindowState.Normal;
				}
				else
				{
					TargetWindow.WindowState = WindowState.Maximized;
				}
			}
		}
		public event EventHandler CanExecuteChanged = delegate { };
		#endregion
	}
}
