/*
 * Closes EnumValidation over System.IO.Ports.Parity as a non-generic rule class.
 */
using System.IO.Ports;

namespace Lorvedor.Settings
{
    public class ParityValidation : EnumValidation<Parity>
    {
        public ParityValidation()
        { }
    }
}
