/*
 * Mirrors the native device information block in sequential layout, so field order and types must
 * match it exactly. Each address-like field is a pointer-sized IntPtr into native memory, paired
 * with a length field that follows it. DeviceInfo holds the same items as managed strings,
 * addresses and a TimeSpan.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the TofiConfigStatus structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  unsafe struct DeviceInfoC {
    internal DeviceType deviceType;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr productOrderNumber;
    internal UInt32 serialNumber;
    internal UInt32 firmwareVersionMajor;
    internal UInt32 firmwareVersionMinor;
    internal UInt32 firmwareVersionNonFunc;
    internal UInt32 mode0;
    internal UInt32 status;
    internal UInt32 upTime;
    /// <summary>
    /// Read each address pointer together with its Len field, since the pointer alone does not say
    /// how much data belongs to it.
    /// </summary>
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr deviceMacAddr;
    internal UInt32 deviceMacAddrLen;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr deviceIpAddr;
    internal UInt32 deviceIpAddrLen;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr subnetMask;
    internal UInt32 subnetMaskLen;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr gatewayIpAddr;
    internal UInt32 gatewayIpAddrLen;
    internal UInt16 tcpControlPort;
    internal UInt16 tcpDataPort;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr udpDataIpAddr;
    internal UInt32 udpDataIpAddrLen;
    internal UInt16 udpDataPort;
    internal UInt16 udpControlPort;
  }
}
