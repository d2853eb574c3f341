using System;
using System.IO;

namespace EPNetUtils.Helper
{
    public static class FileHelper
    {
        /// <summary>
        /// Copies over the destination, creating its folder.
        /// </summary>
        public static void CopyFile(string source, string destination)
        {
            var folder = Path.GetDirectoryName(destination);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            if (File.Exists(destination))
                File.SetAttributes(destination, FileAttributes.Normal);
            File.Copy(source, destination, true);
        }

        /// <summary>
        /// Replaces a file that may be in use: the old one is renamed into tempDirectory (a file in
        /// use can be renamed, not overwritten), then the new one is copied in. With deleteOld the
        /// renamed file is deleted where that is possible.
        /// </summary>
        public static void ReplaceFile(string source, string destination, string tempDirectory, bool deleteOld)
        {
            if (File.Exists(destination))
            {
                Directory.CreateDirectory(tempDirectory);
                var old = Path.Combine(tempDirectory, Path.GetFileName(destination) + "." + Guid.NewGuid().ToString("N"));
                File.Move(destination, old);
                if (deleteOld)
                {
                    try { DeleteFile(old); }
                    catch (Exception) { }
                }
            }
            CopyFile(source, destination);
        }

        /// <summary>
        /// The total size in bytes of the files that exist.
        /// </summary>
        public static long GetFilesSize(System.Collections.Generic.IEnumerable<string> files)
        {
            long size = 0;
            foreach (var file in files)
            {
                if (File.Exists(file))
                    size += new FileInfo(file).Length;
            }
            return size;
        }

        /// <summary>
        /// Deletes the file, read-only or not; a missing file is no error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (!File.Exists(path))
                return;
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }
    }
}
