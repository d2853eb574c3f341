/*
 * Opens a window's native system menu at a given screen point and runs the command the user picks
 * there.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace ZENLAVO.ZAWindow
{
	public static class SystemMenuManager
	{
		#region Methods

		public static void ShowMenu(Window targetWindow, Point menuLocation)
		{
			if (targetWindow == null)
			{
				// A null window fails at once, before any native call.
				throw new ArgumentNullException("TargetWindow is null.");
			}

			int X;
			int Y;
			try
			{
				// Convert.ToInt32 rounds to the nearest integer; a coordinate beyond the int
				// range, such as 1e10, places the menu at 0,0 instead.
				X = Convert.ToInt32(menuLocation.X);
				Y = Convert.ToInt32(menuLocation.Y);
			}
			catch (OverflowException)
			{
				X = 0;
				Y = 0;
			}

			const uint TPMLEFTALIGN = 0x0000;
			const uint WM_SYSCOMMAND = 0x0112;
			const uint TPMRETURNCMD = 0x100;

			IntPtr windowHandle = new WindowInteropHelper(targetWindow).Handle;
			IntPtr systemMenuHandle = NativeMethods.GetSystemMenu(windowHandle, false);

			// TPM_RETURNCMD makes the call return the picked command ID; zero means the menu was
			// dismissed without a choice.
			int command = NativeMethods.TrackPopupMenuEx(systemMenuHandle,
				TPMLEFTALIGN | TPMRETURNCMD, X, Y, windowHandle, IntPtr.Zero);

			if (command == 0)
				return;

			// Posting the ID as WM_SYSCOMMAND lets the window carry out the move, size or close
			// itself.
			NativeMethods.PostMessage(windowHandle, WM_SYSCOMMAND, new IntPtr(command), IntPtr.Zero);
		}
		#endregion
	}
}
