using System;
using System.Runtime.InteropServices;

namespace EPNetUtils.NativeCode
{
    /// <summary>
    /// Loading a native library by hand: kernel32 on Windows, libdl elsewhere.
    /// </summary>
    public static class Kernel32
    {
        private static readonly bool Windows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr WinLoadLibrary(string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr WinGetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary", SetLastError = true)]
        private static extern bool WinFreeLibrary(IntPtr module);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        public static IntPtr LoadLibrary(string fileName)
        {
            return Windows ? WinLoadLibrary(fileName) : dlopen(fileName, 2);
        }

        public static IntPtr GetProcAddress(IntPtr module, string procName)
        {
            return Windows ? WinGetProcAddress(module, procName) : dlsym(module, procName);
        }

        public static bool FreeLibrary(IntPtr module)
        {
            return Windows ? WinFreeLibrary(module) : dlclose(module) == 0;
        }
    }
}
