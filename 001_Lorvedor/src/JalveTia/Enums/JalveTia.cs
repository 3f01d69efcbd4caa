namespace JalveTia.Enums
{
  /// <summary>
  /// Members take implicit values from 0, so their order fixes the stored value of each palette.
  /// </summary>
  public enum ColorPalette
  {
    Default,
    Monochrome,
    RedYellowGreenCyanBlue,
    MagentaRedYellowGreenCyanBlue,
    Heatmap,
    RedOrangeGreen,
    GreenOrangeRed,
    Isoluminant,
    Cyclic,
    Tritanopic,
    ProtanopicDeuteranopic,
    RedYellowGreenCyanBlueLegacy
  }


  /// <summary>
  /// Implicit values from 0. Disconnected is the default value of a field of this type.
  /// </summary>
  public enum ConnectionState
  {
    Disconnected,
    Connected,
    Connecting,
    Reconnecting,
    Disconnecting,
    /// <summary>
    /// No state: an unset slot of a converter, matched by no real state.
    /// </summary>
    None
  }
}
