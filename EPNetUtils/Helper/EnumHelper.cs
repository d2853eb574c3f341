using System;
using System.Collections.Generic;
using System.Linq;

namespace EPNetUtils.Helper
{
    public static class EnumHelper
    {
        /// <summary>
        /// Parses a member name, a number, or a member's [String] text.
        /// </summary>
        public static bool TryParse<T>(object value, out T result) where T : struct
        {
            result = default(T);
            if (value == null)
                return false;
            var text = Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Trim();
            if (text.Length == 0)
                return false;
            long number;
            if (long.TryParse(text, out number))
            {
                result = (T)Enum.ToObject(typeof(T), number);
                return Enum.IsDefined(typeof(T), result);
            }
            if (Enum.TryParse(text, true, out result))
                return true;
            foreach (T member in Enum.GetValues(typeof(T)))
            {
                if (string.Equals(((Enum)(object)member).GetEnumStringAttribute(), text, StringComparison.OrdinalIgnoreCase))
                {
                    result = member;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The member's [Description] text, else its name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = field == null ? null : (System.ComponentModel.DescriptionAttribute)System.Attribute.GetCustomAttribute(field, typeof(System.ComponentModel.DescriptionAttribute));
            return description == null ? value.ToString() : description.Description;
        }

        /// <summary>
        /// The members named by the keys; a key that names no member is skipped.
        /// </summary>
        public static IEnumerable<T> GetEnumFromKey<T>(IEnumerable<string> keys) where T : struct
        {
            var result = new List<T>();
            foreach (var key in keys ?? Enumerable.Empty<string>())
            {
                T value;
                if (key != null && Enum.TryParse(key.Trim(), true, out value))
                    result.Add(value);
            }
            return result;
        }
    }
}
