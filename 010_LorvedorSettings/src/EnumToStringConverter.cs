using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// Shows an enum value by its name, except propVal0, which is shown as guiVal0; parses the text back.
	/// </summary>
	public class EnumToStringConverter<T> : IValueConverter where T : struct {
		public T propVal0 { get; set; }
		public string guiVal0 { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			if (value is T t && EqualityComparer<T>.Default.Equals(t, propVal0))
				return guiVal0;
			return value?.ToString();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			var str = (value as string)?.Trim();
			if (str == guiVal0)
				return propVal0;
			if (Enum.TryParse(str, out T result))
				return result;
			return Binding.DoNothing;
		}
	}
}
