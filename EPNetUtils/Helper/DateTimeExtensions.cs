using System;

namespace EPNetUtils.Helper
{
    public static class DateTimeExtensions
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC.
        /// </summary>
        public static long ToUnixTimeUTC(this DateTime value)
        {
            return ToUnixTime(value);
        }

        public static long ToUnixTime(this DateTime value)
        {
            return (long)(value.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
