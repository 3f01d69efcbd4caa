/*
 * StopBits-to-string WPF converter: EnumToStringConverter closed over StopBits, with no added
 * members.
 */
using System.IO.Ports;
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(StopBits), typeof(string))]
	public class StopBitsToStringConverter : EnumToStringConverter<StopBits> { }
}
