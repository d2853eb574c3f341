/*
 * Derives lowercase hex SHA-256 strings for use as database passwords. An instance hashes a brand
 * and device pair once into Password. The static methods hash values read from App. The
 * parameterless GetAppPw caches its result in a static field until RefreshPw clears it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ZENLAVO.Utils
{
    class KeyManager : ZACSCommon.IDatastoreKey
    {
        /// <summary>
        /// The key of the database of this device and brand: hex SHA-256 of brand and device.
        /// </summary>
        public KeyManager(string deviceGUID, string brandID)
        {
            // Brand comes before device in the concatenation, so swapping the arguments gives a
            // different key.
            byte[] hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(brandID + deviceGUID));
            // Each byte becomes two lowercase hex digits (0x0A gives "0a"), so Password is always
            // 64 characters.
            Password = string.Concat(Array.ConvertAll(hash, b => b.ToString("x2")));
        }

        public string Password { get; private set; }

        private static string appPw;

        public static String GetAppPw()
        {
            // Both null and empty mean no cached value, so either one triggers a fresh
            // computation.
            if (!String.IsNullOrEmpty(appPw))
            {
                return appPw;
            }

            try
            {
                string p1 = App.PartnerId;
                string p2 = App.SI;

                string ppw = p1 + p2;
                byte[] hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(ppw));

                // Resets to empty before appending, so digits from an earlier value are never
                // mixed in.
                appPw = "";
                foreach (byte b in hash)
                {
                    appPw += String.Format("{0:x2}", b);
                }
            }
            catch (Exception e)
            {
                Logger.Fatal("Could not generate pw");
                Logger.Error("Caught exception while generating password", e);
                // Clears any half-built string so that the next call retries instead of returning
                // a partial cached value.
                appPw = null;
                throw new PasswordGenerationFailedException();
            }

            return appPw;
        }

        public static void RefreshPw()
        {
            // The next GetAppPw call recomputes the value from the current App values.
            appPw = null;
        }

        public class PasswordGenerationFailedException : Exception
        {
            public override string Message
            {
                get
                {
                    return base.Message + ". Failed to generate zenlavo db pw.";
                }
            }
        }

        /// <summary>
        /// Uses the caller's salt in place of PartnerId. The result is not cached, and on failure
        /// it returns null instead of throwing.
        /// </summary>
        public static string GetAppPw(String salt)
        {
            string pw = string.Empty;
            try
            {
                string p2 = App.SI;

                string ppw = salt + p2;
                byte[] hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(ppw));
                foreach (byte b in hash)
                {
                    pw += String.Format("{0:x2}", b);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error generating specific password", e);
                pw = null;
            }

            return pw;
        }
    }
}
