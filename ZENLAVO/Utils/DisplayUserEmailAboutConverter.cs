/*
 * Strips a leading device identifier and its underscore from a user email string for the about
 * screen; values matching neither prefix pattern are returned unchanged, and null or empty input
 * returns "".
 */
using System;
using System.Windows.Data;
using ZENLAVO.Backup;
using ZACSCommon;
using System.Globalization;

namespace ZENLAVO.Utils
{
    /// <summary>
    ///   This class converts the first part of the UserEmail for the about screen.
    /// </summary>
    public class DisplayUserEmailAboutConverter : IValueConverter
    {
        public object Convert(object raw, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string bindingMessage = raw as string;
            
            if (string.IsNullOrEmpty(bindingMessage))
            {
                return "";
            }

            int index = bindingMessage.IndexOf("_");

            // if the tested end point starts with UPN guid_name@mail.example
            if(index == 36 && (bindingMessage.Substring(0,36).Split('-').Length == 5))
            {
                return bindingMessage.Substring(37);
            }

            index = bindingMessage.IndexOf("-");
            // Otherwise a 32-character prefix before the underscore is dropped only if it holds no
            // hyphen, i.e. the first hyphen is absent or after index 32.
            if (bindingMessage.IndexOf("_") == 32)
            {
                if (index == -1 || index > 32)
                {
                    return bindingMessage.Substring(33);
                }
            }
            return bindingMessage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }



    }
}
