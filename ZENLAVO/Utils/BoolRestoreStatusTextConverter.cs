/*
 * Turns a restore-result flag into localized text: false gives the "deleted" string and true the
 * "restored" string, both read through the shared ConverterHelper resources. The value must be a
 * boxed bool, and ConvertBack returns null.
 */
using ZENLAVO.Backup;
using ZACSCommon;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class BoolRestoreStatusTextConverter : IValueConverter
    {
        public object Convert(object status, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool state = (bool)status;

            if (!state)
            {
                return ConverterHelper.ConverterResources.ConvertDeleted;
            }
            return ConverterHelper.ConverterResources.ConvertRestored;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
