using System;
using System.Collections.Generic;
using System.Linq;

namespace EPNetUtils.Helper
{
    public static class EnumHelper
    {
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
