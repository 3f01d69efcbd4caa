using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// Shows the value propVal0 of T as guiVal0 and every other value as guiValOther.
	/// </summary>
	public class TToVConverter<T, V> : IValueConverter {
		public T propVal0 { get; set; }
		public V guiVal0 { get; set; }
		public V guiValOther { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
			return value is T t && EqualityComparer<T>.Default.Equals(t, propVal0) ? guiVal0 : guiValOther;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
			return value is V v && EqualityComparer<V>.Default.Equals(v, guiVal0) ? propVal0 : Binding.DoNothing;
		}
	}
}
