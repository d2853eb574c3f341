/*
 * Shows an element only when a date has been set; null and DateTime.MinValue both collapse it. The
 * value must be a DateTime or null, because other types make the cast throw.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class LogUploadVisibility : IValueConverter
    {
        public object Convert(object date, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime? d = (DateTime?)date;

            if (d == null || d == DateTime.MinValue)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
