/*
 * Native frame header in sequential layout; channels points to an array of channelsLen pointers to
 * ChannelC, and because channelsLen is a byte, one frame can list at most 255 channels.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the TofiFrame structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  unsafe struct FrameC {
    internal Byte firmwareVersionMajor;
    internal Byte firmwareVersionMinor;
    internal Byte firmwareVersionNonFunc;
    internal float mainTemp;
    internal float ledTemp;
    internal float genericTemp;
    internal UInt32 frameCounter;
    internal UInt32 timeStamp;
    internal ChannelC** channels;
    internal Byte channelsLen;
    internal byte sequenceCounter;
  }
}
