/*
 * Byte-to-string WPF converter: TToStringConverter closed over byte, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(byte), typeof(string))]
	public class ByteToStringConverter : TToStringConverter<byte> { }
}
