/*
 * Lists the transports a device can be reached through; each Description attribute gives display
 * text.
 */
using System.ComponentModel;

namespace Lorvedor.JalveTia.C
{
    public enum InterfaceType
    {
        [Description("None")] None = 0,
        [Description("Ethernet")] Ethernet = 1,
        [Description("USB")] Usb = 2,
        [Description("UART")] Uart = 3,
        /// <summary>
        /// Bltstream is 15, so 4 through 14 stay unassigned.
        /// </summary>
        [Description("Bltstream file")] Bltstream = 15
    }
}
