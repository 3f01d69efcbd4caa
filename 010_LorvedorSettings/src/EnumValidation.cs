/*
 * WPF validation rule that accepts text Enum.TryParse can read as T once surrounding whitespace is
 * trimmed.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Lorvedor.Settings {
	public class EnumValidation<T> : ValidationRule where T:struct {

		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo) {
			var str = ((string)value).Trim();
			T dummy;
			// Enum.TryParse also accepts numeric text, so "5" passes even when no member has that
			// value.
			if (System.Enum.TryParse<T>(str, out dummy))
				return ValidationResult.ValidResult;
			return new ValidationResult(false, "Not a valid stop bit");
		}
	}
}
