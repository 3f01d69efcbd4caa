namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// Frame acquisition modes. The frame acquisition mode specifies what channels of data will be generated for a single frame:
  /// which kind of IDataChunks to include.
  /// ref enum TofiFrameMode
  /// </summary>
  public enum FrameMode
  {
    /// <summary>
    /// Uses the frame mode settings as defined in the camera config.
    /// </summary>
    CurrentConfig = 0x00,
    /// <summary>
    /// Modes 0x01 to 0x14 are consecutive. Each name lists the channels that mode produces.
    /// </summary>
    DistAmp = 0x01,
    ZAmp = 0x02,
    DistAmpFlags = 0x03,
    XYZ = 0x04,
    XYZAmp = 0x05,
    DistAmpColor = 0x06,
    XYZAmpFlags = 0x07,
    RawPhases = 0x08,
    Intensities = 0x09,
    DistColor = 0x0a,
    DistAmpBalance = 0x0b,
    XYZColor = 0x0c,
    /// <summary>
    /// Distance channel only.
    /// </summary>
    Dist = 0x0d,
    DistConfExt = 0x0e,
    /// <summary>
    /// Amplitude channel only.
    /// </summary>
    Amp = 0x0f,
    /// <summary>
    /// The raw modes return unprocessed phase or I/Q data instead of computed distance.
    /// </summary>
    RawdistAmp = 0x10,
    RawPhasesExt = 0x11,
    RawQI = 0x12,
    /// <summary>
    /// Cartesian coordinates (X,Y,Z), confidence and color channels.
    /// </summary>
    XYZConfColor = 0x13,
    /// <summary>
    /// Highest mode defined here.
    /// </summary>
    XYZAmpColorOverlay = 0x14
	}
}
