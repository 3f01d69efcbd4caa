/*
 * Mirrors one native data channel field for field in sequential layout, so order and types here
 * must match the native struct; data and metadata stay raw native pointers, sized by dataLen and
 * metadataLen.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// P/Invoke interface for the TofiDataChannel structure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  unsafe struct ChannelC {
    internal ChannelId id;
    internal UInt16 xRes;
    internal UInt16 yRes;
    internal DataFormat dataFormat;
    internal Unit unit;
    internal UInt32 integrationTime;
    internal UInt32 modulationFrequency;
    internal byte* data;
    internal UInt32 dataLen;
    internal MetadataC** metadata;
    internal UInt32 metadataLen;
    internal byte lensIndex;
    internal UInt32 flags;
    internal byte sequenceCounter;
    internal UInt32 gain;
  }
}
