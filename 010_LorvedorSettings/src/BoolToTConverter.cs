using System;
using System.Globalization;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// Shows a bool as one of two values of T; the derived converters set them in their constructors.
	/// </summary>
	public class BoolToTConverter<T> : IValueConverter {
		public T TrueValue { get; set; }
		public T FalseValue { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return value is bool b && b ? TrueValue : FalseValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return Equals(value, TrueValue);
		}
	}
}
