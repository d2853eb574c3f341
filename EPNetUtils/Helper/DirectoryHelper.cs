using System.IO;

namespace EPNetUtils.Helper
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Deletes the folder, clearing read-only attributes first; a missing folder is no error.
        /// </summary>
        public static void ForceDeleteDirectory(string path, bool recursive)
        {
            if (!Directory.Exists(path))
                return;
            foreach (var file in Directory.GetFiles(path, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(path, true);
        }
    }

    public static class PathHelper
    {
        /// <summary>
        /// True when both name the same full path, whatever the case.
        /// </summary>
        public static bool IsSame(string first, string second)
        {
            if (first == null || second == null)
                return first == second;
            return string.Equals(Path.GetFullPath(first).TrimEnd('\\', '/'), Path.GetFullPath(second).TrimEnd('\\', '/'), System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
