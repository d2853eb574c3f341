using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ZENLAVO;

#nullable disable
namespace ZENLAVO.Utils;

public class ShowActivatePanel : IValueConverter
{
    public object Convert(
      object appState,
      Type targetType,
      object oemUpper,
      CultureInfo culture)
    {
        smApplicationState applicationState = (smApplicationState)appState;
        string strA = (string)oemUpper;
        if (applicationState == smApplicationState.eAS_On)
            return (object)Visibility.Collapsed;
        if (strA.Equals(App.PartnerId))
            return (object)Visibility.Visible;
        return strA.Length > 3 && strA.StartsWith("not") && !strA.Equals("not" + App.PartnerId) ? (object)Visibility.Visible : (object)Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (object)null;
    }
}
