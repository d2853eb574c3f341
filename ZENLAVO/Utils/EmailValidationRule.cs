/*
 * WPF validation rule that accepts a value only when its string form is non-blank and MailAddress
 * can parse it; otherwise the parser's FormatException message becomes the error content.
 */
using System;
using System.Globalization;
using System.Net.Mail;
using System.Windows.Controls;

namespace ZENLAVO.Utils
{
  public class EmailValidationRule : ValidationRule
  {
    public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
    {
      string email = Convert.ToString(value);

      // Blank input is rejected before MailAddress, which throws ArgumentException rather than
      // FormatException on an empty string.
      if (String.IsNullOrWhiteSpace(email))
        return new ValidationResult(false, null);

      try
      {
        // check if the string is an email
        new MailAddress(email); 
        return new ValidationResult(true, null);
      }
      catch (FormatException e)
      {
        return new ValidationResult(false, e.Message);
      }
    }
  }
}
