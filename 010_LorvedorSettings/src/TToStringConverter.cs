using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// Shows a value of T as text and parses the text back; text that doesn't parse leaves the source as it is.
	/// </summary>
	public class TToStringConverter<T> : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return value == null ? "" : System.Convert.ToString(value, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			try {
				return System.Convert.ChangeType(((string)value).Trim(), typeof(T), culture);
			} catch {
				return Binding.DoNothing;
			}
		}
	}
}
