/*
 * Shows one of two trial countdown elements, chosen by the parameter "many" or "one". Both stay
 * hidden once the client is activated.
 */
using ZENLAVO.Backup;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class TrialDaysLeftVisibility : IValueConverter
    {
        public object Convert(object days, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (StateManager.Instance.Settings.IsClientActivated)
            {
                return Visibility.Collapsed;
            }

            int day = (int)days;

            // With 5 days left only "many" shows, with 1 only "one", and with 0 or fewer neither;
            // activation is checked first, so the int cast never runs for activated clients.
            if ("many".Equals(parameter) && day > 1)
            {
                return Visibility.Visible;
            }
            if ("one".Equals(parameter) && day == 1)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;

        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
