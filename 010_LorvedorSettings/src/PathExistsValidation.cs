using System.IO;
using System.Windows.Controls;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Validation rule to make sure that the referenced filepath actually exists
    /// </summary>
    public class PathExistsValidation : ValidationRule
    {
        public PathExistsValidation()
        {
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // There is no allowEmpty switch here. A blank path fails, because Directory.Exists is
            // false for it.
            if (Directory.Exists((string)value)) return ValidationResult.ValidResult;
            return new ValidationResult(false, "Directory doesn't exist");
        }
    }
}
