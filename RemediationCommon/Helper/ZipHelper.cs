/*
 * Reads a single archive entry as text and returns null when the entry is absent, so optional
 * entries can be probed; the encoding defaults to UTF-8.
 */
using EPNetUtils.Helper;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RemediationCommon.Helper
{
    public class ZipHelper
    {
        public static string GetEntryString(string sourceZipFile, string entryName, Encoding encoding = null)
        {
            if (encoding == null)
                encoding = Encoding.UTF8;

            string result = null;
            using (ZipArchive archive = ZipFile.OpenRead(sourceZipFile))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                var entry = archive.GetEntry(entryName);
                if (entry != null) //In case the entry is optional
                {
                    using (Stream unzippedStream = entry.Open())
                    {
                        // The whole entry is read into one byte array before decoding, so a large
                        // entry is held in memory all at once.
                        result = encoding.GetString(StreamHelper.GetBytes(unzippedStream));
                    }
                }
            }
            return result;
        }
    }
}
