/*
 * Sets the base enum converter's propVal0 to QueueMode.DoNotQueue and its guiVal0 to an empty
 * string; nothing else is configured.
 */
using System.Windows;
using System.Windows.Data;
using JalveTia.C;

namespace JalveTia.Classes
{
    [System.Windows.Data.ValueConversion(typeof(QueueMode), typeof(string))]
    public class QueueModeToStringConverter : Lorvedor.Settings.EnumToStringConverter<QueueMode>
    {
        public QueueModeToStringConverter()
        {
            propVal0 = QueueMode.DoNotQueue;
            guiVal0 = $@"";
        }
    }
}
