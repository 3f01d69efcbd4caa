using System.IO;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Validation rule to make sure that the referenced filepath actually exists
    /// </summary>
    public class FileExistsValidation : ValidationRule
    {
        public bool allowEmpty { get; set; } = true;

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The blank check runs first, so an empty field passes while allowEmpty is set. With
            // it false, blank input falls through and fails File.Exists.
            if (allowEmpty && string.IsNullOrWhiteSpace((string)value)) return ValidationResult.ValidResult;

            if (File.Exists((string)value)) return ValidationResult.ValidResult;
            return new ValidationResult(false, "File doesn't exist");
        }
    }
}
