/*
 * Ushort-to-string WPF converter: TToStringConverter closed over ushort, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(ushort), typeof(string))]
	public class Uint16ToStringConverter : TToStringConverter<ushort> { }
}
