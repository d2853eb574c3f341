/*
 * Turns a repair-result flag into localized text: false gives the "failed" string and true the
 * "repaired" string from the shared ConverterHelper resources. The bound value is cast straight to
 * bool, so null or non-bool input throws.
 */
using ZENLAVO.Backup;
using ZACSCommon;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class BoolStatusText : IValueConverter
    {
        public object Convert(object status, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool state = (bool)status;

            if (!state)
            {
                return ConverterHelper.ConverterResources.ConvertFailed;
            }
            return ConverterHelper.ConverterResources.ConvertRepaired;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
