using System;

namespace EPNetUtils.Helper
{
    public static class SizeHelper
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// The size in the largest unit under which it is at least 1, e.g. 1536 → "1.5 KB".
        /// </summary>
        public static string ToPrettySize(long bytes, int decimals)
        {
            double value = bytes;
            var unit = 0;
            while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return Math.Round(value, decimals) + " " + Units[unit];
        }
    }
}
