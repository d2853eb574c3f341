// Stand-in for the native file-operations wrapper, which can't be had here: its log hook, and a
// reboot that only logs, never reboots the machine.
using System;

namespace FileOperationsWrapperLib
{
    public static class Log
    {
        private static Action<int, string> _write;

        /// <summary>
        /// The wrapper's lines go to write, with the level as a number (2 = info).
        /// </summary>
        public static void Initialize(Action<int, string> write)
        {
            _write = write;
        }

        internal static void Write(int level, string message)
        {
            var write = _write;
            if (write != null)
                write(level, message);
        }
    }

    public static class ForceReboot
    {
        public static void RebootNow()
        {
            Log.Write(2, "Reboot requested (stand-in: the machine is not rebooted)");
        }
    }
}
