using System.Diagnostics;

namespace EPNetUtils.Helper
{
    public static class ProcessHelper
    {
        /// <summary>
        /// The file version of the process's main module, empty when it can't be read.
        /// </summary>
        public static string GetVersion(Process process)
        {
            try
            {
                var version = process.MainModule.FileVersionInfo.FileVersion;
                return version ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
