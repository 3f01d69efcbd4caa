namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// Identifies the type of value contained in the DataChannel
  /// ref enum TofiChannelID
  /// </summary>
  public enum ChannelId {
    /// <summary>
    /// Negative, so it stays outside every flag bit used below.
    /// </summary>
    Invalid = -1,

    /// <summary>
    /// Distance through Balance each use a single bit and can be combined as flags.
    /// </summary>
    Unknown = 0x00000000,
    Distance = 0x00000001,
    Amplitude = 0x00000002,
    X = 0x00000004,
    Y = 0x00000008,
    Z = 0x00000010,
    Confidence = 0x00000020,
    Flags = 0x00000040,

    Phase0 = 0x00000080,
    Phase90 = 0x00000100,
    Phase180 = 0x00000200,
    Phase270 = 0x00000400,

    /// <summary>
    /// These are not single bits: RawI = 0x80 | 0x3 = 0x83, which also overlaps the Distance and
    /// Amplitude bits.
    /// </summary>
    RawPhase = (Phase0 | 0x1),
    RawQ = (Phase0 | 0x2),
    RawI = (Phase0 | 0x3),

    /// <summary>
    /// Use this id to retrieve custom or debug data
    /// </summary>
    Test = 0x00000800,

    Color = 0x00001000,
    Ambient = 0x00002000,

    Phase = 0x00004000,

    GrayScale = 0x00008000, // Gray scale image
    Balance = 0x00010000,

    /// <summary>
    /// First of a range that can be used for custom streams reading
    /// </summary>
    Custom01 = 0x01000000,

    /// <summary>
    /// Second of a range that can be used for custom streams reading
    /// </summary>
    Custom02 = 0x02000000,

    /// <summary>
    /// Third of a range that can be used for custom streams reading
    /// </summary>

    Custom03 = 0x03000000,

    /// <summary>
    /// Fourth of a range that can be used for custom streams reading
    /// </summary>
    Custom04 = 0x04000000,

    /// <summary>
    /// Fifth of a range that can be used for custom streams reading
    /// </summary>
    Custom05 = 0x05000000,

    /// <summary>
    /// Sixth of a range that can be used for custom streams reading
    /// </summary>
    Custom06 = 0x06000000,

    /// <summary>
    /// Seventh of a range that can be used for custom streams reading
    /// </summary>
    Custom07 = 0x07000000,

    /// <summary>
    /// Eighth of a range that can be used for custom streams reading
    /// </summary>
    Custom08 = 0x08000000,

    /// <summary>
    /// Ninth of a range that can be used for custom streams reading
    /// </summary>
    Custom09 = 0x09000000,

    /// <summary>
    /// 10th of a range that can be used for custom streams reading
    /// </summary>
    Custom10 = 0x0A000000,

    /// <summary>
    /// Largest positive int value, kept clear of every other id.
    /// </summary>
    None = 0x7fffffff
  }
}
