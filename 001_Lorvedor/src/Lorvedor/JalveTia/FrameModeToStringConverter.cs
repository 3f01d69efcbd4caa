/*
 * Presets the base enum-to-string converter so that FrameMode.CurrentConfig pairs with an empty
 * display string; EnumToStringConverter does the conversion.
 */
using Lorvedor.JalveTia.C;
using Lorvedor.Settings;
using System.Windows.Data;

namespace Lorvedor.JalveTia
{
    [ValueConversion(typeof(FrameMode), typeof(string))]
    public class FrameModeToStringConverter : EnumToStringConverter<FrameMode>
    {
        public FrameModeToStringConverter()
        {
            base.propVal0 = FrameMode.CurrentConfig;
            base.guiVal0 = "";
        }
    }
}
