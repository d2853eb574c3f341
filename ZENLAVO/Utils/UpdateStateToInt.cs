using System;
using System.Globalization;
using System.Windows.Data;
using ZENLAVO;

#nullable disable
namespace ZENLAVO.Utils;

public class UpdateStateToInt : IValueConverter
{
    public object Convert(object state, Type targetType, object parameter, CultureInfo culture)
    {
        return (object)(int)(smUpdateState)state;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (object)null;
    }
}
