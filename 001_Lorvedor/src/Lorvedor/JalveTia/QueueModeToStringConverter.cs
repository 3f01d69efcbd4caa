/*
 * Presets the base enum-to-string converter so that QueueMode.DoNotQueue pairs with an empty
 * display string; EnumToStringConverter does the conversion.
 */
using Lorvedor.JalveTia.C;
using Lorvedor.Settings;
using System.Windows.Data;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(QueueMode), typeof(string))]
    public class QueueModeToStringConverter : EnumToStringConverter<QueueMode>
    {
        public QueueModeToStringConverter()
        {
            base.propVal0 = QueueMode.DoNotQueue;
            base.guiVal0 = "";
        }
    }
}
