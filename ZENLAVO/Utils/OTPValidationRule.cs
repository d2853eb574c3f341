/*
 * WPF validation rule that accepts exactly six ASCII letters or digits; blank input fails with no
 * error content.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ZENLAVO.Utils
{
  public class OTPValidationRule : ValidationRule
  {
    public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
    {
      string otp = Convert.ToString(value);

      if (String.IsNullOrWhiteSpace(otp))
        return new ValidationResult(false, null);

      // The ^ and $ anchors reject longer strings, so "abc1234" fails while "A1b2C3" passes.
      Regex regex = new Regex("^[a-zA-Z0-9]{6}$");
      return new ValidationResult(regex.IsMatch(otp), null);
    }
  }
}
