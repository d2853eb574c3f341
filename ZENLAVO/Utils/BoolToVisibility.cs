/*
 * Maps a bool to Visible or Collapsed, with the converter parameter choosing a direct or an
 * inverted mapping.
 */
using ZACSCommon;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class BoolToVisibility : IValueConverter
    {
        // parameter True and 'null' are same thing
        public object Convert(object boo, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool value = (bool)boo;
            // Only a null parameter or the exact string "True" keeps the direct mapping; any other
            // string, such as "False" or "true", inverts it, so false becomes Visible. A
            // non-string parameter makes the cast throw.
            if (parameter == null || "True".Equals((string)parameter))
            {
                return value ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return !value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
