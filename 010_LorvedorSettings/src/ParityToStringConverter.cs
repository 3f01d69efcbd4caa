/*
 * Parity-to-string WPF converter: EnumToStringConverter closed over the serial-port Parity enum,
 * nothing added.
 */
using System.IO.Ports;
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(Parity), typeof(string))]
	public class ParityToStringConverter : EnumToStringConverter<Parity> { }
}
