/*
 * Double-to-string WPF converter: TToStringConverter closed over double, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(double), typeof(string))]
	public class DoubleToStringConverter : TToStringConverter<double> { }
}
