/*
 * WPF validation rule that trims the input and accepts it when IPAddress.TryParse can read it as
 * an IPv4 or IPv6 address.
 */
using System;
using System.Net;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    public class IpAddressValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string valueStr = ((string)value)?.Trim();
            // Null or blank input counts as valid, so the field is optional.
            if (string.IsNullOrWhiteSpace(valueStr)) return ValidationResult.ValidResult;
            
            if (IPAddress.TryParse(valueStr, out IPAddress ip)) return ValidationResult.ValidResult;

            return new ValidationResult(false, "Not a valid IP address");
        }
    }
}
