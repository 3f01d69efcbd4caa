/*
 * Generic WPF range rule that trims the input, converts it to T with the given culture, then
 * requires min <= value <= max; the int, float and double rules close it.
 */
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    /// <summary>
    /// A template for scalar validation
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ValidationT<T> : ValidationRule where T : IComparable
    {
        public T min { get; set; }
        public T max { get; set; }
        public bool allowEmpty { get; set; } = true;

        public ValidationT()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var str = (value as string)?.Trim();
            if (string.IsNullOrEmpty(str))
                return allowEmpty ? ValidationResult.ValidResult : new ValidationResult(false, "A value is required");
            T val;
            try
            {
                // Parsing follows cultureInfo, so "1,5" gives 1.5 under de-DE; an overflowing
                // number also fails here.
                val = (T)Convert.ChangeType(str, typeof(T), cultureInfo);
            }
            catch
            {
                return new ValidationResult(false, "Not a valid " + typeof(T).Name);
            }
            // Unset min and max default to zero for the numeric types, so only 0 passes until both
            // are assigned.
            if (val.CompareTo(min) < 0 || val.CompareTo(max) > 0)
                return new ValidationResult(false, $"Out of range {min} .. {max}");
            return ValidationResult.ValidResult;
        }
    }
}
