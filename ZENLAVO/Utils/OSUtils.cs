/*
 * Gathers Windows helpers for several jobs: posting window messages to a process, reading version
 * fields from executables, waiting on and killing a process, reading values from the registry, and
 * placing a toast window beside the taskbar. SendMessageToProcess posts to every window found by
 * enumerating the windows of each of the process's threads. The registry readers go through
 * GetRegistryValue, which turns an absent key or value into the caller's default. PositionToast
 * relies on FindDockedTaskBars, which compares each screen's bounds with its working area to find
 * the strips taken by docked bars.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;


namespace ZENLAVO.Utils
{
    class OSUtils
    {
        /// <summary>
        /// The ProductMode registry value that IsZAESInstalled compares against.
        /// </summary>
        private static readonly int ProductCodeZAES = 16;

        /// <summary>
        /// Callback for EnumThreadWindows, which keeps enumerating while the callback returns true.
        /// </summary>
        public delegate bool EnumThreadDelegate(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumThreadWindows(int dwThreadId,
            EnumThreadDelegate lpfn, IntPtr lParam);

        private const int HWND_BROADCAST = 0xffff;
        /// <summary>
        /// Posted unchanged as the wParam and lParam of every message from SendMessageToProcess.
        /// </summary>
        public static IntPtr wParam = new IntPtr(0xddaa);
        public static IntPtr lParam = new IntPtr(0xdd00);
        public static uint WM_ACTIVATE = 0x0006;
        public static uint WM_UPGRADE = 0x1006;
        /// <summary>
        /// Evaluates to 0x9007.
        /// </summary>
        public static uint WM_SHUTDOWN = 0x8000 + 0x1007; // WM_APP + 0x1007, as the window checks it
        public static readonly Version VERSION_NONE = new Version(0, 0, 0, 0);

        [DllImport("user32", EntryPoint = "PostMessage")]
        static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Handles are added inside the callback, and EnumThreadWindows runs synchronously, so the
        /// list is complete when returned. Process.GetProcessById throws ArgumentException if no
        /// process has that id.
        /// </summary>
        public static IEnumerable<IntPtr> EnumerateProcessWindowHandles(int processId)
        {
            var handles = new List<IntPtr>();

            foreach (ProcessThread thread in Process.GetProcessById(processId).Threads)
                EnumThreadWindows(thread.Id,
                    (hWnd, lParam) => { handles.Add(hWnd); return true; }, IntPtr.Zero);

            return handles;
        }

        /// <summary>
        /// PostMessage only queues the message, so this returns before any window has handled it.
        /// The result of each post is not checked.
        /// </summary>
        public static void SendMessageToProcess(int processId, int msg)
        {
            foreach (var handle in EnumerateProcessWindowHandles(processId))
              PostMessage (handle, msg, wParam, lParam); 
        }

        public static Version GetProductVersion(string path)
        {
            if (!File.Exists(path))
            {
                return new Version(0, 0, 0, 0);
            }

            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(path);
            return new Version(ver.ProductMajorPart, ver.ProductMinorPart, ver.ProductBuildPart, ver.ProductPrivatePart);
        }

        /// <summary>
        /// Same as GetProductVersion, but it reads the file version fields, which can differ from
        /// the product version stored in the same resource.
        /// </summary>
        public static Version GetFileVersion(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return new Version (0, 0, 0, 0);
            }

            FileVersionInfo ver = FileVersionInfo.GetVersionInfo (path);
            return new Version (ver.FileMajorPart, ver.FileMinorPart, ver.FileBuildPart, ver.FilePrivatePart);
        }

        /// <summary>
        /// Sleeps before the first check, so it always blocks at least one second. For example,
        /// with wait 3500 it checks after 1000, 2000 and 3000 ms. After 4000 ms sleeptime is no
        /// longer below 3500, so the loop ends, and the process is killed if it still exists.
        /// </summary>
        public static void WaitToKillProcess (Process proc, long wait)
        {
            long sleeptime = 0; 
            do {
                System.Threading.Thread.Sleep (1000);
                sleeptime += 1000;
            } while (ProcessExists (proc) == true && sleeptime < wait);

            // Checked again because the loop may have ended on the time limit rather than on the
            // process exiting.
            if (ProcessExists (proc)) { 
                Console.WriteLine("kill to " + proc.Id);
                proc.Kill ();
            } else {
                Console.WriteLine("kill not neeed for " + proc.Id );

            }
        }

        /// <summary>
        /// Looks the id up again and also compares names. If a process with a different name now
        /// holds the same id, the original is treated as gone.
        /// </summary>
        static private bool ProcessExists (Process proc)
        {
            Process pr;
            try
            {
                pr = Process.GetProcessById (proc.Id);
            }
            catch (ArgumentException)
            {
                // GetProcessById throws ArgumentException when no process with that id is running.
                return false;
            }
            if (pr != null) {
                if (pr.ProcessName.Equals (proc.ProcessName) == true) {
                    return true;
                }
            } 
            return false;
        }

        /// <summary>
        /// Registry.GetValue returns null when the key is missing and defaultValue when only the
        /// value is missing, so both cases yield defaultValue.
        /// </summary>
        static object GetRegistryValue(string Key, string registryEntry, object defaultValue)
        {
            object value = Microsoft.Win32.Registry.GetValue(Key, registryEntry, defaultValue);
            if (value != null)
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Reads from the application's machine-wide key. A value stored with a non-string type
        /// becomes null through the as cast rather than throwing.
        /// </summary>
        static string GetZENLAVORegistryString(string registryEntry, string defaultValue)
        {
            object value = GetRegistryValue (App.ZENLAVO_LM_REG_KEY, registryEntry, defaultValue);
            if (value != null)
            {
                return value as string;
            }
            return defaultValue;
        }

        public static string GetPartnerId()
        {
            return GetZENLAVORegistryString("partnerId", "ZA");
        }

        public static bool GetTesterName(out string testerName)
        {
            // The default acts as a marker. A missing value, a blank or whitespace value, or one
            // equal to the marker gives false, with testerName set to null.
            testerName = GetZENLAVORegistryString("testerName", "NOTESTERFOUND");
            if(!string.IsNullOrWhiteSpace(testerName) && !testerName.Equals("NOTESTERFOUND"))
            {
                return true; 
            }
            testerName = null;
            return false;
        }

        public static string GetSI()
        {
            // The default acts as a marker for a missing value.
            string SI = GetZENLAVORegistryString("SI", "NOSI46833F5C401FA804BDEF7A829670");

            string di;
            // The device ID is used only when the registry has no value. If GetDeviceID also
            // fails, the marker string itself is returned.
            if (SI.Equals("NOSI46833F5C401FA804BDEF7A829670") && CumulusAPI.GetDeviceID(out di))
            {
                Logger.Info("Could not find SI in the registry, using the backup location");
                return di;
            }

            return SI;
        }

        public static bool IsZAESInstalled()
        {
            // The default of 0 makes a missing ProductMode read as not installed.
            object installed = OSUtils.GetRegistryValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WeldeVel\\EvnoNia\\Installed", "ProductMode", 0);
            if (installed != null && (int)installed == ProductCodeZAES)
            {
                return true;
            }
            return false;
        }

        public static string GetInstallDate()
        {
            // Returns the stored text unchanged, or "0" when it is absent; no date parsing is done
            // here.
            return GetZENLAVORegistryString ("InstalledOn", "0");
        }

        /// <summary>
        /// Returns an empty string if there was no key found. 
        /// </summary>
        /// <returns>One Time Password</returns>
        public static string GetOTP()
        {
            var blank = string.Empty;
            return GetZENLAVORegistryString ("OTP", blank);
        }

        /// <summary>
        /// Positions the toast window above the system tray.
        /// 
        /// x,y coordinate system where origin is x:0 y:0 is top left
        /// 
        /// Screen Real Estate within the origin, we can find taskbars by comparing the working area with the bounds: 
        /// +---------------------------------------------------------------+
        /// |                                                  |l            |
        /// |     t                                            |e            |
        /// |     a                                            |f            |
        /// |     s                                            |t            |
        /// |     k           w o r k i n g     a r e a        |r            |
        /// |     b                                            |i            |
        /// |     a                                            |g            |
        /// |     r                                            |h            |
        /// |                                                  |t            |
        /// +--------------------------------------------------+-------------+
        /// |                           taskbar                             |
        /// +---------------------------------------------------------------+
        /// As a result FindDockedTaskBars returns the left and bottom areas
        /// of this diagram, along with treating the outermost box as a screen. 
        /// </summary>
        /// <param name="win">The window we wish to position.  Just Toast for this application.</param>
        public static void PositionToast (Window win)
        {
            int            DockedRectCounter = 0;
            Screen         PrimaryScreen = Screen.PrimaryScreen;
            Rectangle      WorkingArea = PrimaryScreen.WorkingArea;
            // FromVisual needs the window to be attached to a presentation source, that is,
            // already shown; otherwise source is null.
            PresentationSource      source = PresentationSource.FromVisual(win);
            System.Windows.Media.Matrix    TransformToDevice = source.CompositionTarget.TransformFromDevice;

            // Find what side of the screen the toast needs to be next to
            Rectangle[]    TaskBarRectangles = FindDockedTaskBars(ref DockedRectCounter);
            // When no screen's working area differs from its bounds, for example with an
            // auto-hidden taskbar, the toast goes to the bottom-right corner of the work area with
            // a margin of 10.
            if (DockedRectCounter == 0)
            {
              // SystemParameters.WorkArea is in device-independent units, like win.Left and
              // win.Top, whereas the Screen rectangles compared below are in pixels.
              var workArea = SystemParameters.WorkArea;
              win.Left = workArea.Right - win.Width - 10;
              win.Top = workArea.Bottom - win.Height - 10;
              return;
            }

            // Only the first rectangle decides the corner. FindDockedTaskBars fills slots in the
            // order left, right, top, bottom for each screen, taking screens in AllScreens order.
            int Width  = TaskBarRectangles[0].Width;
            int Height = TaskBarRectangles[0].Height;
            int X      = TaskBarRectangles[0].X;
            int Y      = TaskBarRectangles[0].Y;

            // if the width is greater than the height then the taskbar is along the horizontal path 
            if (Width > Height)
            {
                // if its x and y are the same then the taskbar is at the top
                if (X == Y)
                {
                    // For a 1920x1080 screen with a 40-pixel bar at the top, the first rectangle
                    // is X 0, Y 0, 1920x40. It is wider than tall and X equals Y, so the toast
                    // sits at the top right, 10 below the work area's top edge.
                    var workArea = SystemParameters.WorkArea;
                    win.Left = workArea.Right - win.Width - 10;
                    win.Top = workArea.Top + 10;
                }
                else
                {
                    // A 40-pixel bottom bar on the same screen gives X 0, Y 1040, so X differs
                    // from Y and the toast sits at the bottom right.
                    var workArea = SystemParameters.WorkArea;
                    win.Left = workArea.Right - win.Width - 10;
                    win.Top = workArea.Bottom - win.Height - 10;
                }
            }
            // else the task bar is along the vertical path
            else
            {
                // if its x and y are the same then the taskbar is on the left.
                if (X == Y)
                {
                    // A 60-pixel left bar gives X 0, Y 0, 60x1080, which is taller than wide, so
                    // the toast goes to the bottom left.
                    var workArea = SystemParameters.WorkArea;
                    win.Left = workArea.Left + 10;
                    win.Top = workArea.Bottom - win.Height - 10;
                }
                else
                {
                    // A right bar gives X 1860, Y 0, so X differs from Y and the toast stays at
                    // the bottom right.
                    var workArea = SystemParameters.WorkArea;
                    win.Left = workArea.Right - win.Width - 10;
                    win.Top = workArea.Bottom - win.Height - 10;
                }
            }
            
        }

        /// <summary>
        /// Finds the possible task bar locations.
        /// </summary>
        /// <param name="DockedRectCounter"></param>
        /// <returns></returns>
        private static Rectangle[] FindDockedTaskBars(ref int DockedRectCounter)
        {
            // Strip sizes for the current screen, recomputed for each screen that has docked bars.
            int   LeftDockedWidth   = 0,
                  TopDockedHeight   = 0,
                  RightDockedWidth  = 0,
                  BottomDockedWidth = 0;

            // Room for up to four strips per screen. Unused slots stay as empty rectangles, so
            // callers must use DockedRectCounter rather than the array length.
            Rectangle[] DockedRects = new Rectangle[Screen.AllScreens.Length * 4];

            DockedRectCounter = 0;

            foreach (Screen Screen in Screen.AllScreens)
            {
                // Bounds equal to the working area means nothing is docked on that screen, so it
                // adds no strips.
                if (Screen.Bounds.Equals (Screen.WorkingArea) == false)
                {
                    // Find the real estate that the task bar sits in.
                    LeftDockedWidth   = (int)Math.Abs ((Math.Abs (Screen.Bounds.Left) - Math.Abs (Screen.WorkingArea.Left)));
                    // For bounds 0,0,1920,1080 and working area 0,0,1920,1040, left and top are 0.
                    // Right is 1920 - 0 - 1920 = 0 and bottom is 1080 - 0 - 1040 = 40, so only a
                    // bottom strip is recorded.
                    TopDockedHeight   = (int)Math.Abs((Math.Abs (Screen.Bounds.Top)  - Math.Abs (Screen.WorkingArea.Top)));
                    RightDockedWidth  = Screen.Bounds.Width  - LeftDockedWidth - Screen.WorkingArea.Width;
                    BottomDockedWidth = Screen.Bounds.Height - TopDockedHeight - Screen.WorkingArea.Height;

                    if (LeftDockedWidth > 0)
                    {
                        // Rectangle is a struct, but array elements are variables, so these field
                        // assignments change the stored entry itself.
                        DockedRects[DockedRectCounter].X      = Screen.Bounds.Left;
                        DockedRects[DockedRectCounter].Y      = Screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width  = LeftDockedWidth;
                        DockedRects[DockedRectCounter].Height = Screen.Bounds.Height;
                        DockedRectCounter++;
                    }

                    if (RightDockedWidth > 0)
                    {
                        // The right strip starts where the working area ends.
                        DockedRects[DockedRectCounter].X      = Screen.WorkingArea.Right;
                        DockedRects[DockedRectCounter].Y      = Screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width  = RightDockedWidth;
                        DockedRects[DockedRectCounter].Height = Screen.Bounds.Height;
                        DockedRectCounter++;
                    }

                    if (TopDockedHeight > 0)
                    {
                        DockedRects[DockedRectCounter].X      = Screen.WorkingArea.Left;
                        DockedRects[DockedRectCounter].Y      = Screen.Bounds.Top;
                        DockedRects[DockedRectCounter].Width  = Screen.WorkingArea.Width;
                        DockedRects[DockedRectCounter].Height = TopDockedHeight;
                        DockedRectCounter++;
                    }

                    if (BottomDockedWidth > 0)
                    {
                        DockedRects[DockedRectCounter].X      = Screen.WorkingArea.Left;
                        // The bottom strip starts just below the working area and spans its width.
                        DockedRects[DockedRectCounter].Y      = Screen.WorkingArea.Bottom;
                        DockedRects[DockedRectCounter].Width  = Screen.WorkingArea.Width;
                        DockedRects[DockedRectCounter].Height = BottomDockedWidth;
                        DockedRectCounter++;
                    }
                }
            }
            return DockedRects;
        }

    }


}
