using System;
using System.Runtime.InteropServices;

namespace ZENLAVO.ZAWindow
{
	/// <summary>
	/// The window's system menu calls of user32 that SystemMenuManager makes.
	/// </summary>
	internal static class NativeMethods
	{
		[DllImport("user32.dll")]
		internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		internal static extern int TrackPopupMenuEx(IntPtr hmenu, uint fuFlags, int x, int y, IntPtr hwnd, IntPtr lptpm);

		[DllImport("user32.dll")]
		internal static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
	}
}
