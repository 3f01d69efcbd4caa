namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// The upper nibble groups the family and the low nibble is built from the shifted terms. Float32
  /// = 0x30 | 0x04 = 0x34, and UInt16Mlx12S = 0x40 | 0x20 | 0x12 = 0x72.
  /// </summary>
  public enum DataFormat {
    UInt8       = (1<<4)|(1<<0)|(0<<1), // 0x11
    UInt16      = (1<<4)|(0<<0)|(1<<1), // 0x12
    UInt16Mlx1C11S = (6<<4)|(0<<0)|(1<<1), // 0x62
    UInt16Mlx12S   = (1<<6)|(1<<5)|UInt16, // 0x72
    UInt16Mlx1C11U = (8<<4)|(0<<0)|(1<<1), // 0x82
    UInt16Mlx12U   = (1<<7)|(1<<4)|UInt16, // 0x92
    UInt32      = (1<<4)|(0<<0)|(2<<1), // 0x14
    SInt16      = (2<<4)|(0<<0)|(1<<1), // 0x22
    SInt32      = (2<<4)|(0<<0)|(2<<1), // 0x24
    Float32     = (3<<4)|(0<<0)|(2<<1), // 0x34
    Float64     = (3<<4)|(0<<0)|(4<<1), // 0x38
    Rgb565    = (4<<4)|(0<<0)|(1<<1), // 0x42
    Rgb24     = (4<<4)|(1<<0)|(1<<1), // 0x43
    Jpeg        = (5<<4)|(0<<0)|(0<<1), // 0x50
    Yuv422    = (5<<4)|(0<<0)|(1<<1), // 0x52
    Yuv444    = (5<<4)|(1<<0)|(1<<1)  // 0x53
  }
}
