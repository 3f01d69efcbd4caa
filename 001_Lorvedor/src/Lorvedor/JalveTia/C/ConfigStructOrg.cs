using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the SetConfigStructOrg structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  struct ConfigStructOrg {
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr variableName;
    internal byte pointer;
  }
}
