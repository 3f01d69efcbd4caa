/*
 * Stores rotMat (nine floats, 3×3) and trlVec (three floats) inline as fixed buffers, so the
 * struct has a fixed size and no pointers to follow.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the TofiLensExtrinsics structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  unsafe struct ExtrinsicDataC {
    internal UInt16 xRes;
    internal UInt16 yRes;
    internal fixed float rotMat[3 * 3];
    internal fixed float trlVec[3 * 1];
    internal UInt16 lensIndex;
    internal UInt16 lensId;
  }
}
