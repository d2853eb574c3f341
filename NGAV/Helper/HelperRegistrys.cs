/*
 * Reads a named value below a key path from the registry key returned by
 * OpenKey_Software_x86(false) and casts it to string, so a missing value yields null and a
 * non-string value throws InvalidCastException.
 */
using System;

namespace NGAV.Helper
{
    public class HelperRegistrys
    {
        static Type _source = typeof(HelperRegistrys);
        public static string ReadSoftwareRegistryKeyValue(string keyPath,string valueName)
        {
            return (string)EPNetUtils.Helper.RegistryHelper.GetValueByPath(EPNetUtils.Helper.RegistryHelper.OpenKey_Software_x86(false), keyPath, valueName);

        }
    }
}
