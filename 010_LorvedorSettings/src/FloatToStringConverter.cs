/*
 * Float-to-string WPF converter: TToStringConverter closed over float, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(float), typeof(string))]
	public class FloatToStringConverter : TToStringConverter<float> { }
}
