using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace EPNetUtils.Helper
{
    public static class AssemblyHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingAssemblyPath()
        {
            return Assembly.GetCallingAssembly().Location;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCallingAssemblyDirectoryPath()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }

        public static string GetEntryAssemblyVersion()
        {
            var entry = Assembly.GetEntryAssembly();
            return entry == null ? string.Empty : entry.GetName().Version.ToString();
        }
    }
}
