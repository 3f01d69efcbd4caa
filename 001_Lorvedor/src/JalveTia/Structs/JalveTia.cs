using JalveTia.C;
using System;

namespace JalveTia.Structs
{
  /// <summary>
  /// Managed counterpart of GrabbingConfigC, using a string in place of a raw byte pointer.
  /// </summary>
  public struct GrabbingConfig
  {
    /// <summary>
    /// Char-string holding the file path.
    /// </summary>
    public string filename;
  }

  /// <summary>
  /// Managed counterpart of FlashUpdateConfigC. The length of data replaces the separate dataLen
  /// field of the native struct.
  /// </summary>
  public struct FlashConfig
  {
    /// <summary>
    /// Target to be flashed.
    /// </summary>
    public FlashTarget target;

    /// <summary>
    /// Flash to write.
    /// </summary>
    public FlashId flashId;

    /// <summary>
    /// Address on which the data will be stored.
    /// </summary>
    public UInt32 address;

    /// <summary>
    /// Pointer to binary data shall be written to address in flashId.
    /// </summary>
    public byte[] data;
  }
}
