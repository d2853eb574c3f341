using System.Security.Cryptography;
using System.Text;

namespace EPNetUtils.Helper
{
    public static class StringHelper
    {
        public static System.Security.SecureString ToSecureString(string value)
        {
            var secure = new System.Security.SecureString();
            foreach (var c in value ?? string.Empty)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Hex MD5 of the UTF-8 text.
        /// </summary>
        public static string StringToMD5(string value, bool upper = false)
        {
            using (var md5 = MD5.Create())
            {
                var hex = ByteArrayToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
                return upper ? hex.ToUpperInvariant() : hex;
            }
        }

        /// <summary>
        /// Inserts ins after every step characters, times times: ("AABBCCDDEEFF", "-", 5, 2) gives
        /// "AA-BB-CC-DD-EE-FF".
        /// </summary>
        public static string StringInsertString(string value, string ins, int times, int step)
        {
            var builder = new StringBuilder(value);
            for (int i = 1, at = step; i <= times && at < builder.Length; i++, at += step + ins.Length)
                builder.Insert(at, ins);
            return builder.ToString();
        }

        public static int ToSafeInt(string value, int defaultValue)
        {
            int result;
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        public static byte[] HexStringToByteArray(this string hex)
        {
            if (hex == null)
                return null;
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }

        public static string ByteArrayToHexString(byte[] bytes)
        {
            var builder = new StringBuilder(bytes.Length * 2);
            foreach (var b in bytes)
                builder.Append(b.ToString("x2"));
            return builder.ToString();
        }
    }
}
