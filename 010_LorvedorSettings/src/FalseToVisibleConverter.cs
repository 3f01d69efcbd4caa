/*
 * Inverted bool-to-visibility WPF converter: true collapses the element, and false shows it.
 */
using System.Windows;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// 逆
	/// </summary>
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class FalseToVisibleConverter : BoolToTConverter<Visibility> {
		public FalseToVisibleConverter() {
			TrueValue = Visibility.Collapsed;
			FalseValue = Visibility.Visible;
		}
	}
}
