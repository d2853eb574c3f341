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

        /// <summary>
        /// Copies the tree into the destination, creating the folders it lacks.
        /// </summary>
        public static void CopyAll(string source, string destination, bool overwrite)
        {
            Directory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), overwrite);
            foreach (var directory in Directory.GetDirectories(source))
                CopyAll(directory, Path.Combine(destination, Path.GetFileName(directory)), overwrite);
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
