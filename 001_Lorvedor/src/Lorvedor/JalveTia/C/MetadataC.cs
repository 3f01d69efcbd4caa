/*
 * Describes one native metadata block as an identifier plus a raw byte pointer and length.
 */
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MetadataC
    {
        internal MetadataId id;
        unsafe internal byte* data;
        internal uint dataLen;
    }
}
