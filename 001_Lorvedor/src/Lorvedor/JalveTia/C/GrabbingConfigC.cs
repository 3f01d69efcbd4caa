using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the GrabbingConfig structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  struct GrabbingConfigC {
    /// <summary>
    /// Pointer to a native file name string; the caller keeps the memory valid during the call.
    /// </summary>
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr filename;
  }
}
