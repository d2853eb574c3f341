/*
 * Maps a status code string from a result list to localized text through the shared
 * ConverterHelper resources.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using ZACSCommon;

namespace ZENLAVO.Utils
{
    public class StatusTextConverter : IValueConverter
    {
        public object Convert(object cellCodeString, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string cellCode = cellCodeString as string;

            // Codes match exactly and case-sensitively: "_restored" gives the restored text, while
            // "_Restored" does not.
            if ("_deleted".Equals(cellCode))
            {
                return ConverterHelper.ConverterResources.ConvertDeleted;
            }
            else if ("_quarantined".Equals(cellCode))
            {
                return ConverterHelper.ConverterResources.ConvertQuarantined;
            }
            else if ("_restored".Equals(cellCode))
            {
                return ConverterHelper.ConverterResources.ConvertRestored;
            }
            else if ("_restoreFailed".Equals(cellCode))
            {
                return ConverterHelper.ConverterResources.ConvertRestoreFailed;
            }
            else
            {
                // Any other code, including null or a non-string value, falls back to the
                // "changed" text, so no input throws.
                return ConverterHelper.ConverterResources.ConvertChanged;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
