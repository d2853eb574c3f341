/*
 * Mirrors a horizontal alignment string for right-to-left UI cultures, so layouts written for
 * left-to-right text swap sides; the conversion is one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class AdjustAlignmentToFlow : IValueConverter
    {
        public object Convert(object state, Type targetType, object parameter, CultureInfo culture)
        {
            string defaultValue = (string)parameter;

            // The culture supplied by the binding is replaced with the thread's current culture,
            // so the UI language decides the flow direction.
            culture = CultureInfo.CurrentCulture;

            if (culture.TextInfo.IsRightToLeft)
            {
                // Under right-to-left, "left" in any casing becomes "Right" and every other
                // parameter becomes "Left"; a null parameter throws on ToLower.
                if ("left".Equals(defaultValue.ToLower()))
                {
                    return "Right";
                }

                return "Left";
            }

            return defaultValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
