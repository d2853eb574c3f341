/*
 * File-system helpers for the collection tasks: a retrying folder delete and two searches for the
 * newest matching file. Both searches return null instead of throwing when the path is null, empty
 * or missing, or when nothing matches.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using EPNetUtils.Core;
using EPNetUtils.Helper;
using EPNetUtils.Helper.Log;

namespace DataCollection.Helper
{
    public class IOHelper
    {
        public static void DeleteFolder(string folder)
        {
            CallbackLogManager.Instance.DebugFormat(_source, "Deleting folder: {0}", folder);

            // Tries at most twice. An exception from the first attempt triggers the second, and
            // one from the second is swallowed, so the folder may remain.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    DirectoryHelper.ForceDeleteDirectory(folder, true);
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }
        }

        public static string GetLastFileInDirectoryLatestDirecotry(string dirPath, string pattern)
        {
            if (string.IsNullOrEmpty(dirPath))
            {
                return null;
            }

            if (!Directory.Exists(dirPath))
            {
                return null;
            }

            // Subdirectories are ranked newest first by last write time. The first one containing
            // a match wins, even if an older directory holds a newer file.
            var dirsOrdered = new DirectoryInfo(dirPath).GetDirectories().OrderByDescending(d => d.LastWriteTimeUtc).ToList();

            foreach (var dirInfo in dirsOrdered)
            {
                var filesInDir = dirInfo.GetFiles().ToList();
                foreach (var file in filesInDir)
                {
                    // Regex.Match is unanchored, so the pattern may match anywhere in the file
                    // name.
                    if (Regex.Match(file.Name, pattern).Success)
                    {
                        return file.FullName;
                    }
                }
            }

            return null;
        }

        public static string GetLastFileInDirectory(string dirPath, string pattern)
        {
            if (string.IsNullOrEmpty(dirPath))
            {
                return null;
            }

            if (!Directory.Exists(dirPath))
            {
                return null;
            }

            DirectoryInfo dirInfoToSearch = new DirectoryInfo(dirPath);
            FileInfo fileInfo = dirInfoToSearch.GetFiles()
                .Where(f => string.IsNullOrEmpty(pattern) || Regex.Match(f.Name, pattern).Success)
                .OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

            if (fileInfo == null)
            {
                return null;
            }

            return fileInfo.FullName;
        }

        static Type _source = typeof(IOHelper);
    }
}
