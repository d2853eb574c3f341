/*
 * Places a toast window in a screen corner chosen from where the taskbar is docked, and defines
 * window message ids. FindDockedTaskBars collects, across all screens, the strips where a screen's
 * bounds exceed its working area. PositionToast uses only the first strip to pick a corner, then
 * sets Left and Top inside the WPF work area with a 10-unit margin.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Forms;


namespace ZENLAVO.Utils
{
    public class WindowUtils
    {
        public static int WM_ACTIVATE = 0x0006;

        /// <summary>
        /// Start of the Win32 range for application-defined messages; the ids below are offsets
        /// into it, e.g. WM_SHUTDOWN = 0x8000 + 0x1007 = 0x9007.
        /// </summary>
        public static int WM_APP = 0x8000;
        public static int WM_SHUTDOWN = WM_APP + 0x1007;
        public static int WM_ENTER_KEY = WM_APP + 0x1010;
        public static nint WM_SECRET_WPARAM = (nint)56746;
        public static nint WM_SECRET_LPARAM = (nint)56576;

        public static void PositionToast(Window win)
        {
            int DockedRectCounter = 0;
            var screen = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            // The window must already have a presentation source (be shown); otherwise FromVisual
            // returns null and this line throws.
            var dpi = PresentationSource.FromVisual(win).CompositionTarget.TransformFromDevice;
            // DockedRectCounter receives the number of filled entries; later slots in the array
            // are empty rectangles.
            Rectangle[] DockedRects = FindDockedTaskBars(ref DockedRectCounter);

            // weird edge case where for some reason we have a counter of 0
            if (DockedRectCounter == 0)
            {
                // No strip is found when every screen's working area equals its bounds, e.g. an
                // auto-hidden taskbar, and the toast then goes to the bottom right.
                Rect r_fallback = SystemParameters.WorkArea;
                win.Left = r_fallback.Right - win.Width - 10;
                win.Top = r_fallback.Bottom - win.Height - 10;
                return;
            }

            // Only the first strip is used. It comes from the first docked screen in
            // Screen.AllScreens order, checked left, right, top, then bottom. A strip wider than
            // tall is treated as horizontal.
            var w = DockedRects[0].Width;
            var h = DockedRects[0].Height;
            var left = DockedRects[0].X;
            var top = DockedRects[0].Y;

            // standard case: bottom always, bottom right if like left X's
            if (w > h)
            {
                // A top strip starts at (WorkingArea.Left, Bounds.Top), which is (0, 0) on a
                // primary screen, so it picks top right; a bottom strip such as (0, 1040) differs
                // and picks bottom right.
                if (left == top)
                {
                    // top right
                    Rect r = SystemParameters.WorkArea;
                    // Work area and window size are both in device-independent units; e.g. work
                    // area right 1536 and width 300 give Left 1526 - 300 = 1226.
                    win.Left = r.Right - win.Width - 10;
                    win.Top = r.Top + 10;
                    return;
                }
                else
                {
                    //  bottom right
                    Rect r = SystemParameters.WorkArea;
                    win.Left = r.Right - win.Width - 10;
                    win.Top = r.Bottom - win.Height - 10;
                    return;
                }
            }
            // vertical case: left vs weird right case
            else
            {
                // A left strip starts at the screen origin, (0, 0) on a primary screen, and picks
                // bottom left; a right strip starts at WorkingArea.Right, e.g. (1880, 0), and
                // picks bottom right.
                if (left == top)
                {
                    // bottom left - we'll never actually see this case
                    Rect r = SystemParameters.WorkArea;
                    win.Left = r.Left + 10;
                    win.Top = r.Bottom - win.Height - 10;
                    return;
                }
                else
                {
                    // bottom right, weird case
                    Rect r = SystemParameters.WorkArea;
                    win.Left = r.Right - win.Width - 10;
                    win.Top = r.Bottom - win.Height - 10;
                    return;
                }
            }
        }

        private static Rectangle[] FindDockedTaskBars(ref int DockedRectCounter)
        {
            int leftDockedWidth = 0;
            int rightDockedWidth = 0;
            int topDockedHeight = 0;
            int bottomDockedHeight = 0;
            // Four slots per screen, one per edge, so the counter can never pass the array length.
            Rectangle[] DockedRects = new Rectangle[Screen.AllScreens.Length * 4];

            DockedRectCounter = 0;

            foreach (Screen screen in Screen.AllScreens)
            {
                // Screens whose working area equals their bounds have nothing docked and add no
                // strip.
                if (!screen.Bounds.Equals(screen.WorkingArea))
                {
                    // Thickness is the gap between the outer edge and the working area; e.g.
                    // bounds Left -1920 and working Left -1860 give |1920 - 1860| = 60.
                    leftDockedWidth = Math.Abs(Math.Abs(screen.Bounds.Left) - Math.Abs(screen.WorkingArea.Left));
                    topDockedHeight = Math.Abs(Math.Abs(screen.Bounds.Top) - Math.Abs(screen.WorkingArea.Top));
                    // Right and bottom thickness are what remains; e.g. height 1080, top 0 and
                    // working height 1040 give a bottom strip of 40.
                    rightDockedWidth = screen.Bounds.Width - leftDockedWidth - screen.WorkingArea.Width;
                    bottomDockedHeight = screen.Bounds.Height - topDockedHeight - screen.WorkingArea.Height;

                    if (leftDockedWidth > 0)
                    {
                        DockedRects[DockedRectCounter].X = screen.Bounds.Left;
                        DockedRects[DockedRectCounter].Y = screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width = leftDockedWidth;
                        DockedRects[DockedRectCounter].Height = screen.Bounds.Height;

                        DockedRectCounter++;
                    }
                    if (rightDockedWidth > 0)
                    {
                        DockedRects[DockedRectCounter].X = screen.WorkingArea.Right;
                        DockedRects[DockedRectCounter].Y = screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width = rightDockedWidth;
                        DockedRects[DockedRectCounter].Height = screen.Bounds.Height;

                        DockedRectCounter++;
                    }
                    if (topDockedHeight > 0)
                    {
                        DockedRects[DockedRectCounter].X = screen.WorkingArea.Left;
                        DockedRects[DockedRectCounter].Y = screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width = screen.WorkingArea.Width;
                        DockedRects[DockedRectCounter].Height = topDockedHeight;

                        DockedRectCounter++;
                    }
                    if (bottomDockedHeight > 0)
                    {
                        DockedRects[DockedRectCounter].X = screen.WorkingArea.Left;
                        DockedRects[DockedRectCounter].Y = screen.WorkingArea.Bottom;
                        DockedRects[DockedRectCounter].Width = screen.WorkingArea.Width;
                        DockedRects[DockedRectCounter].Height = bottomDockedHeight;

                        DockedRectCounter++;
                    }
                }
            }

            // The whole array is returned, so callers must read only the first DockedRectCounter
            // entries.
            return DockedRects;
        }


    }
}
