/*
 * Sets the base enum converter's propVal0 to FrameMode.CurrentConfig and its guiVal0 to an empty
 * string.
 */
using JalveTia.C;

namespace JalveTia.Classes
{
    [System.Windows.Data.ValueConversion(typeof(FrameMode), typeof(string))]
    public class FrameModeToStringConverter : Lorvedor.Settings.EnumToStringConverter<FrameMode>
    {
        public FrameModeToStringConverter()
        {
            propVal0 = FrameMode.CurrentConfig;
            guiVal0 = $@"";
        }
    }
}
