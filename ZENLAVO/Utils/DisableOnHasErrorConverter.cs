/*
 * Turns a validation error flag into an enabled flag. Only a boxed false returns true; true, null
 * or a non-bool returns false.
 */
using System;
using System.Windows.Data;

namespace ZENLAVO.Utils
{
    public class DisableOnHasErrorConverter : IValueConverter
    {
        public object Convert(object HasError, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? b = HasError as bool?;
            if (b == false)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
