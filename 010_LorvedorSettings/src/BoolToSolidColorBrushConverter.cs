/*
 * Bool-to-brush WPF converter that fixes its own results for true and false in the constructor.
 */
using System.Windows.Data;
using System.Windows.Media;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(bool), typeof(SolidColorBrush))]
	public class BoolToSolidColorBrushConverter : BoolToTConverter<SolidColorBrush> {
		public BoolToSolidColorBrushConverter() {
			// A true source yields a null brush, and a false one yields orange.
			TrueValue = null;
			FalseValue = Brushes.Orange;
		}
	}
}
