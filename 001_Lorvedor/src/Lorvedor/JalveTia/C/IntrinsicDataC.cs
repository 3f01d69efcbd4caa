/*
 * Mirrors a packed native record of two 16-bit fields, twelve floats and two more 16-bit fields;
 * field order fixes the binary layout.
 */
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C
{
    /// <summary>
    /// Pack = 1 removes padding, so the record spans 4 + 12 * 4 + 4 = 56 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct IntrinsicDataC
    {
        internal ushort xRes;
        internal ushort yRes;
        internal float fx;
        internal float fy;
        internal float cx;
        internal float cy;
        internal float k1;
        internal float k2;
        internal float k3;
        internal float k4;
        internal float k5;
        internal float k6;
        internal float p1;
        internal float p2;
        internal ushort lensIndex;
        internal ushort lensId;
    }
}
