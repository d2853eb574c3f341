using System;
using System.Globalization;
using Newtonsoft.Json;

namespace ZACSCommon
{
    /// <summary>
    /// How the stores keep a typed value as text: invariant numbers, round-trip dates, enum names,
    /// versions as "a.b.c.d", other classes as JSON.
    /// </summary>
    internal static class ValueText
    {
        public static string ToText(object value)
        {
            if (value == null)
                return null;
            if (value is string s)
                return s;
            if (value is DateTime d)
                return d.ToString("o", CultureInfo.InvariantCulture);
            if (value is Enum || value is Version)
                return value.ToString();
            if (value is IConvertible c)
                return c.ToString(CultureInfo.InvariantCulture);
            return JsonConvert.SerializeObject(value);
        }

        public static object FromText(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return text;
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Version))
                return Version.Parse(text);
            if (type == typeof(bool) && (text == "0" || text == "1"))
                return text == "1";
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return JsonConvert.DeserializeObject(text, type);
        }

        /// <summary>
        /// The stored text as T, or the default when there is none or it does not read as T.
        /// </summary>
        public static T Read<T>(string text, T defaultValue)
        {
            if (text == null)
                return defaultValue;
            try
            {
                return (T)FromText(text, typeof(T));
            }
            catch (Exception e)
            {
                Logger.Error("Stored value '{0}' is no {1}: {2}", text, typeof(T).Name, e.Message);
                return defaultValue;
            }
        }
    }
}
