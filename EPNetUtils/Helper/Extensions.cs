using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace EPNetUtils.Helper
{
    public static class Extensions
    {
        /// <summary>
        /// The names of the members a (flags) value holds; a null value gives an empty list.
        /// </summary>
        public static IEnumerable<string> ToIEnumerableString<T>(this T? value) where T : struct
        {
            if (value == null)
                return Enumerable.Empty<string>();
            var actual = (Enum)(object)value.Value;
            var numeric = Convert.ToUInt64(actual);
            if (numeric == 0 || !typeof(T).IsDefined(typeof(FlagsAttribute), false))
                return new[] { actual.ToString() };
            return Enum.GetValues(typeof(T)).Cast<Enum>()
                .Where(f => Convert.ToUInt64(f) != 0 && (numeric & Convert.ToUInt64(f)) == Convert.ToUInt64(f))
                .Select(f => Enum.GetName(typeof(T), f))
                .Distinct()
                .ToList();
        }
    
        /// <summary>
        /// The object's text, "" for null.
        /// </summary>
        public static string ToSafeString(this object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        public static T DataContractDeserializeObject<T>(this string xml)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
