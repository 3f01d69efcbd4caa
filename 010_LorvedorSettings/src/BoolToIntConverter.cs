/*
 * Bool-to-int WPF converter: BoolToTConverter closed over int, with no added members.
 */
using System.Windows.Data;

namespace Lorvedor.Settings {
	[ValueConversion(typeof(bool), typeof(int))]
	public class BoolToIntConverter : BoolToTConverter<int> { }
}
