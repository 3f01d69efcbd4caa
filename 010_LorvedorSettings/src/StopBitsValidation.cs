/*
 * Closes EnumValidation over System.IO.Ports.StopBits as a non-generic rule class.
 */
using System.IO.Ports;

namespace Lorvedor.Settings
{
    public class StopBitsValidation : EnumValidation<StopBits>
    {
        public StopBitsValidation()
        { }
    }
}
