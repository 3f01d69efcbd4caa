/*
 * Groups a flash target, flash identifier, address and raw byte data.
 */
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia.Structs
{
    public struct FlashConfig
    {
        public FlashTarget target;
        public FlashId flashId;
        public uint address;

        public byte[] data;
    }
}
