using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using EPNetUtils.Attribute;
using Newtonsoft.Json.Linq;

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
    
        public static string GetEnumDescription(this Enum value)
        {
            return EnumHelper.GetEnumDescription(value);
        }

        /// <summary>
        /// The member's [String] text, else its name.
        /// </summary>
        public static string GetEnumStringAttribute(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (StringAttribute)System.Attribute.GetCustomAttribute(field, typeof(StringAttribute));
            return attribute == null ? value.ToString() : attribute.Value;
        }

        /// <summary>
        /// The member whose [String] text or name is the value; default(T) when none is.
        /// </summary>
        public static T GetEnumFromString<T>(this string value) where T : struct
        {
            T result;
            return EnumHelper.TryParse(value, out result) ? result : default(T);
        }

        public static bool SafeAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        public static int ToSafeInt(this JToken token)
        {
            int value;
            return token != null && int.TryParse(token.ToString(), out value) ? value : 0;
        }

        public static long ToSafeLong(this JToken token)
        {
            long value;
            return token != null && long.TryParse(token.ToString(), out value) ? value : 0;
        }

        public static double ToSafeDouble(this JToken token)
        {
            double value;
            return token != null && double.TryParse(token.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// The rest of the stream read as text.
        /// </summary>
        public static string ToString(this Stream stream, Encoding encoding)
        {
            using (var reader = new StreamReader(stream, encoding))
                return reader.ReadToEnd();
        }
    }
}
