using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Runs its scope as the user of the active console session (on Windows, for a service that
    /// needs the user's view of the file system); nothing elsewhere.
    /// </summary>
    public class ImpersonatorHelper : IDisposable
    {
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        private readonly WindowsImpersonationContext _context;

        public ImpersonatorHelper()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            IntPtr token;
            if (WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out token))
            {
                try { _context = WindowsIdentity.Impersonate(token); }
                finally { CloseHandle(token); }
            }
        }

        public void Dispose()
        {
            if (_context != null)
                _context.Undo();
        }
    }
}
