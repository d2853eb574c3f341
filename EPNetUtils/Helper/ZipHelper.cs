using System.IO;
using System.IO.Compression;

namespace EPNetUtils.Helper
{
    public static class ZipHelper
    {
        /// <summary>
        /// Extracts the archive into the folder, replacing files of the same name.
        /// </summary>
        public static void ExtractArchive(string zipFile, string directory)
        {
            using (var archive = ZipFile.OpenRead(zipFile))
            {
                foreach (var entry in archive.Entries)
                {
                    var target = Path.Combine(directory, entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
