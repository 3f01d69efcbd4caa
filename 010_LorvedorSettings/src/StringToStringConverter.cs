/*
 * String-to-string WPF converter: TToStringConverter closed over string, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(string), typeof(string))]
	public class StringToStringConverter : TToStringConverter<string> { }
}
