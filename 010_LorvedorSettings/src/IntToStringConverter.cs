/*
 * Int-to-string WPF converter: TToStringConverter closed over int, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(int), typeof(string))]
	public class IntToStringConverter : TToStringConverter<int> { }
}
