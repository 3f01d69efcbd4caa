/*
 * WPF validation rule for PON text: three digits, a hyphen, four digits, then an optional hyphen
 * and one digit.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Lorvedor.Settings {
	public class PonValidation : ValidationRule {
		private readonly bool allowEmpty_;

		public PonValidation(bool allowEmpty) {
			allowEmpty_ = allowEmpty;
		}

		public override ValidationResult Validate(object value,
												  CultureInfo cultureInfo) {
			var str = ((string)value).Trim();


			// When allowEmpty is set, blank or whitespace-only input passes without being checked
			// against the pattern.
			if (allowEmpty_ && string.IsNullOrWhiteSpace(str))
				return ValidationResult.ValidResult;

			// For example, "123-4567" and "123-4567-8" pass, while "1234567" and "123-45678" fail.
			if (Regex.IsMatch(str, @"^\s*\d{3}-\d{4}(-\d)?\s*$"))
				return ValidationResult.ValidResult;
			return new ValidationResult(false, "Not a valid PON");
		}
	}
}
