using ZENLAVO;
using License;
using ZENLAVO.Backup;
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZENLAVO.Utils
{
    public class ShowOnOffToggleConverter : IValueConverter
    {
        /// <summary>
        /// The parameter carries a feature name passed to the license check.
        /// </summary>
        public object Convert(object state, Type targetType, object featureName, System.Globalization.CultureInfo culture)
        {
            // For Bundle SKU, the whole UI must stay Off and Disabled since it's a Trial scenario only
            if (ConverterHelper.ProductData.IsBundle)
            {
                return Visibility.Collapsed;
            }

            smApplicationState curState = (smApplicationState)state;
            // we hide LED (not button itself) for weird states like error states, server not found, and on/off states for now
            if (curState == smApplicationState.eAS_Off_ServerNotFound ||
                curState == smApplicationState.eAS_On ||
                curState == smApplicationState.eAS_Off)
            {
                return Visibility.Collapsed;
            }

            string type = (string)featureName;

            // This branch is never reached because the Off state already returned Collapsed above.
            if (curState == smApplicationState.eAS_Off)
            {
                return type.Equals("off") ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                return ConverterHelper.FeatureVisibilityCheck((string)featureName);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

    }
}
