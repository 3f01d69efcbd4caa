/*
 * Bool-to-string WPF converter: BoolToTConverter closed over string, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(bool), typeof(string))]
	public class BoolToStringConverter : BoolToTConverter<string> { }
}
