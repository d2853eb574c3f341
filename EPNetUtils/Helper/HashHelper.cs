using System;
using System.IO;
using System.Security.Cryptography;

namespace EPNetUtils.Helper
{
    public static class HashHelper
    {
        /// <summary>
        /// Hex SHA1 of the file's content.
        /// </summary>
        public static string ComputeSHA1(string file)
        {
            using (var sha1 = SHA1.Create())
            using (var stream = File.OpenRead(file))
                return StringHelper.ByteArrayToHexString(sha1.ComputeHash(stream));
        }

        /// <summary>
        /// True when the file exists and its SHA1 is the given one, whatever the case.
        /// </summary>
        public static bool IsFileExistBySHA1(string file, string sha1)
        {
            return File.Exists(file) && string.Equals(ComputeSHA1(file), sha1, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when both files exist with the same content.
        /// </summary>
        public static bool SameFileBySHA1(string first, string second)
        {
            return File.Exists(first) && File.Exists(second) && IsFileExistBySHA1(first, ComputeSHA1(second));
        }
    }
}
