/*
 * Reads and writes values under the program's key in the software registry view that
 * RegistryHelper opens. SetUserGuid creates a random identifier only when none exists, so it stays
 * stable across runs.
 */
using EPNetUtils.Helper;
using System;

namespace DataCollection.Helper
{
    public class RegistrysHelper
    {
        public static string ReadSoftwareRegistryKeyValue(string keyPath, string valueName)
        {
            return (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), keyPath, valueName);
        }

        public static void SetUserGuid()
        {
            string userGuid = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), "WeldeVel\\Endpoint Security\\TPCommon\\DataCollection", "UserGuid");
            if (userGuid == null)
            {
                // A new GUID is written only when the value is absent, so an existing one is never
                // replaced.
                RegistryHelper.SetValueByPath(RegistryHelper.OpenKey_Software_x86(false), "WeldeVel\\Endpoint Security\\TPCommon\\DataCollection", "UserGuid", Guid.NewGuid().ToString());
            }
        }

        public static bool IsDebugMdoe()
        {
            string value = (string)RegistryHelper.GetValueByPath(RegistryHelper.OpenKey_Software_x86(false), "WeldeVel\\Endpoint Security\\TPCommon\\DataCollection", "Debug");
            // Only the string "1" turns debug mode on. A missing value, "0" or anything else
            // counts as off.
            if (value == null || value == "0")
            {
                return false;
            }
            else if (value == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        static Type _source = typeof(RegistrysHelper);
    }
}
