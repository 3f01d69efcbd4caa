namespace ZalneDex
{
  /// <summary>
  /// Table driven CRCs. crctablefast computes CRC-32, the one CrcCode there is to choose with
  /// Init; crctable16 computes the 16-bit CRC-CCITT.
  /// </summary>
  public class CrcTool
  {
    public enum CrcCode
    {
      /// <summary>
      /// CRC-32 as in Ethernet, zip and PNG: polynomial 0x04C11DB7, reflected, start value and
      /// final xor 0xFFFFFFFF. "123456789" gives 0xCBF43926.
      /// </summary>
      Crc32
    }

    private static readonly ulong[] table32_ = makeTable(32, 0x04C11DB7, true);

    /// <summary>
    /// CRC-16/CCITT-FALSE: polynomial 0x1021, not reflected, start value 0xFFFF, no final xor.
    /// "123456789" gives 0x29B1.
    /// </summary>
    private static readonly ulong[] tableCcitt_ = makeTable(16, 0x1021, false);

    /// <summary>
    /// Crc32 is the only code, so there is nothing to set up.
    /// </summary>
    public void Init(CrcCode code)
    {
    }

    public ulong crctablefast(byte[] p)
    {
      return crctablefast(p, 0, p.Length);
    }

    /// <summary>
    /// The CRC of length bytes from offset on.
    /// </summary>
    public ulong crctablefast(byte[] p, int offset, int length)
    {
      return compute(table32_, 32, true, 0xFFFFFFFF, 0xFFFFFFFF, p, offset, length);
    }

    public ushort crctable16(byte[] p, int offset, int length)
    {
      return (ushort)compute(tableCcitt_, 16, false, 0xFFFF, 0, p, offset, length);
    }

    private static ulong compute(ulong[] table, int order, bool reflected, ulong init, ulong xorOut, byte[] p, int offset, int length)
    {
      ulong mask = (1UL << order) - 1;
      ulong crc = init;
      for (int i = offset; i < offset + length; i++)
      {
        if (reflected)
          crc = table[(crc ^ p[i]) & 0xff] ^ (crc >> 8);
        else
          crc = ((crc << 8) ^ table[((crc >> (order - 8)) ^ p[i]) & 0xff]) & mask;
      }
      return (crc ^ xorOut) & mask;
    }

    /// <summary>
    /// The CRC of each byte value alone (start value 0). A reflected table uses the reversed
    /// polynomial and shifts to the right.
    /// </summary>
    private static ulong[] makeTable(int order, ulong polynom, bool reflected)
    {
      ulong mask = (1UL << order) - 1;
      ulong highBit = 1UL << (order - 1);
      ulong reversed = 0;
      for (int i = 0; i < order; i++)
      {
        if ((polynom & (1UL << i)) != 0)
          reversed |= 1UL << (order - 1 - i);
      }
      var table = new ulong[256];
      for (ulong i = 0; i < 256; i++)
      {
        ulong crc;
        if (reflected)
        {
          crc = i;
          for (int bit = 0; bit < 8; bit++)
            crc = (crc & 1) != 0 ? (crc >> 1) ^ reversed : crc >> 1;
        }
        else
        {
          crc = i << (order - 8);
          for (int bit = 0; bit < 8; bit++)
            crc = ((crc & highBit) != 0 ? (crc << 1) ^ polynom : crc << 1) & mask;
        }
        table[i] = crc;
      }
      return table;
    }
  }
}
