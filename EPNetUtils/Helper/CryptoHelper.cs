using System.Security.Cryptography;
using System.Text;

namespace EPNetUtils.Helper
{
    public static class CryptoHelper
    {
        public static string CalculateHMACMD5(string key, string data)
        {
            using (var hmac = new HMACMD5(Encoding.UTF8.GetBytes(key)))
            {
                return StringHelper.ByteArrayToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(data ?? string.Empty)));
            }
        }
    }
}
