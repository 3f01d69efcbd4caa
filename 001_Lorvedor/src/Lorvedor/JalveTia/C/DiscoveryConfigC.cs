/*
 * Native discovery settings in sequential layout: broadcast and callback addresses as pointers
 * with byte-sized lengths, their ports, and serial settings for port name, baud rate, data and
 * stop bits, parity and transmitter address.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the DiscoveryConfig structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
  struct DiscoveryConfigC {
    internal InterfaceType deviceType;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr broadcastIpAddr;
    /// <summary>
    /// A byte length caps each address buffer at 255.
    /// </summary>
    internal byte broadcastIpAddrLen;
    internal UInt16 broadcastPort;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr callbackIpAddr;
    internal byte callbackIpAddrLen;
    internal UInt16 callbackPort;
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr uartPortName;
    internal UInt32 uartBaudRate;
    internal byte uartDataBits;
    internal byte uartStopBits;
    internal byte uartParity;
    internal byte uartTransmitterAddress;
  }
}
