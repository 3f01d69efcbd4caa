/*
 * Holds device discovery settings: broadcast and callback addresses and ports for network search,
 * plus serial port parameters for UART.
 */
using System;
using System.IO.Ports;
using System.Net;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia.Structs
{
    public struct DiscoveryConfig
    {
        public InterfaceType deviceType;
        /// <summary>
        /// IPAddress and string fields are references, so they are null in a default struct.
        /// </summary>
        public IPAddress broadcastIpAddr;
        public ushort broadcastPort;
        public IPAddress callbackIpAddr;
        public ushort callbackPort;
        public string uartPortName;
        public UInt32 uartBaudRate;
        public byte uartDataBits;
        public StopBits uartStopBits;
        public Parity uartParity;
        public byte uartTransmitterAddress;
    }
}
