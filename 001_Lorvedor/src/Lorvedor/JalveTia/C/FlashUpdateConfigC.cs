/*
 * Describes one flash operation for the native library: target area, storage, start address, and a
 * native data pointer whose length travels in dataLen.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the FlashUpdateConfig structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	struct FlashUpdateConfigC {
    internal FlashTarget target;
    internal FlashId flashId;
    internal UInt32 address;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr data;
    internal UInt32 dataLen;
  }
}
