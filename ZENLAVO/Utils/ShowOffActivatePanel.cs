using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ZENLAVO;

#nullable disable
namespace ZENLAVO.Utils;

public class ShowOffActivatePanel : IValueConverter
{
    public object Convert(object state, Type targetType, object oemUpper, CultureInfo culture)
    {
        _ = ((StateManager)App.mainWindow.DataContext).IsClientActivated;
        smApplicationState smApplicationState = (smApplicationState)state;
        string strA = (string)oemUpper;
        if (smApplicationState == smApplicationState.eAS_Off_ServerNotFound)
            return (object)Visibility.Collapsed;
        if (smApplicationState == smApplicationState.eAS_Off)
            return strA.Equals("off") ? (object)Visibility.Visible : (object)Visibility.Collapsed;
        if (strA.Equals(App.PartnerId))
            return (object)Visibility.Visible;
        return strA.Length > 3 && strA.StartsWith("not") && !strA.Equals("not" + App.PartnerId) ? (object)Visibility.Visible : (object)Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (object)null;
    }
}
