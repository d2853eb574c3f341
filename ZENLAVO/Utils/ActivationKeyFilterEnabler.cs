using System;
using System.Globalization;
using System.Windows.Data;

#nullable disable
namespace ZENLAVO.Utils;

public class ActivationKeyFilterEnabler : IValueConverter
{
    public object Convert(object key, Type targetType, object parameter, CultureInfo culture)
    {
        string str = (string)key;
        if (string.IsNullOrWhiteSpace(str) || str.Length != 6)
            return (object)false;

        return (object)true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (object)null;
    }
}
