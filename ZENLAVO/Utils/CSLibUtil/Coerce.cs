/*
 * Converts between booleans and their text spellings, parsing case-insensitively and rejecting
 * anything unrecognised.
 */
using System;
using RegistryUtils;

namespace Utils.CSLibUtil
{
    public class Coerce
    {
        public static bool string_as_bool(string Value)
        {
            // Accepts "+", "1", "true", "t", "yes" and "y" in any case, so "YES" gives true; a
            // value in neither list, including null or empty, reaches the throw.
            if (string.Compare(Value, "+", true) == 0 || string.Compare(Value, "1", true) == 0 || string.Compare(Value, "true", true) == 0 || string.Compare(Value, "t", true) == 0 || string.Compare(Value, "yes", true) == 0 || string.Compare(Value, "y", true) == 0)
            {
                return true;
            }
            if (string.Compare(Value, "-", true) == 0 || string.Compare(Value, "0", true) == 0 || string.Compare(Value, "false", true) == 0 || string.Compare(Value, "f", true) == 0 || string.Compare(Value, "no", true) == 0 || string.Compare(Value, "n", true) == 0)
            {
                return false;
            }
            throw new ApplicationException($"Coerce::string_as_bool:  invalid parameter {Value}");
        }

        public static string bool_as_string(bool Value)
        {
            // Always emits the lowercase words, which string_as_bool reads back.
            if (!Value)
            {
                return "false";
            }
            return "true";
        }
    }
}
