/*
 * Bool-to-visibility WPF converter: true shows the element, and false collapses it so that it
 * takes no layout space.
 */
using System.Windows;
using System.Windows.Data;

namespace Lorvedor.Settings {
	/// <summary>
	/// trueでVisible, falseでCollapsedへ
	/// </summary>
	[ValueConversion(typeof(bool), typeof(Visibility))]
	public class TrueToVisibleConverter : BoolToTConverter<Visibility> {

		public TrueToVisibleConverter() {
			TrueValue = Visibility.Visible;
			FalseValue = Visibility.Collapsed;
		}
	}
}
