using System;
using System.Runtime.InteropServices;

namespace EPNetUtils.Helper
{
    /// <summary>
    /// Turns WOW64 file-system redirection off for its scope (32-bit process on 64-bit Windows);
    /// nothing elsewhere.
    /// </summary>
    public class WowHelper : IDisposable
    {
        private IntPtr _oldValue;
        private readonly bool _disabled;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr oldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64RevertWow64FsRedirection(IntPtr oldValue);

        public static bool Is64BitOperatingSystem { get { return Environment.Is64BitOperatingSystem; } }

        public WowHelper(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                _disabled = Wow64DisableWow64FsRedirection(ref _oldValue);
        }

        public void Dispose()
        {
            if (_disabled)
                Wow64RevertWow64FsRedirection(_oldValue);
        }
    }
}
