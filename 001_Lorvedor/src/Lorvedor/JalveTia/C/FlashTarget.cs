namespace Lorvedor.JalveTia.C {
	/// <summary>
	/// Numeric values are passed to native code and must not be renumbered.
	/// </summary>
	public enum FlashTarget {
    /// <summary>
    /// Used for read operation only when device is not connected
    /// </summary>
    Bootloader = 0,
    /// <summary>
    /// Used for write operation. Firmware image.
    /// </summary>
    Application = 1,
    /// <summary>
    /// Used for read operation only when device is not connected
    /// </summary>
    Generic = 2,
    /// <summary>
    /// Used for read operation to retrieve bad pixel list
    /// </summary>
		PixelList = 3,
    /// <summary>
    /// Used for read operation to retrieve lens calibration
    /// </summary>
		LensCalibration = 4,
    /// <summary>
    /// Used for read operation only when device is not connected.
    /// One-Time-Programmable memory area.
    /// </summary>
    Otp = 5,
    /// <summary>
    /// Used for read operation only when device is NOT connected.
    /// </summary>
		FactoryConfig = 6,
    /// <summary>
    /// Used for read operation only when device is not connected
    /// </summary>
		Wiggling = 7,
    /// <summary>
    /// Used for read operation. Intrinsic calibration data for a ToF LIM
    /// </summary>
		IntrinsicTof = 8,
    /// <summary>
    /// Used for read operation Intrinsic calibration data for an RGB LIM
    /// </summary>
		IntrinsicColor = 9,
    /// <summary>
    /// Used for read operation. Extrinsic calibration data
    /// </summary>
		Extrinsic = 10,
    /// <summary>
    /// Used for read operation only when device is not connected
    /// </summary>
    AmpBasedDistCompensation = 11,
    /// <summary>
    /// Used for read operation
    /// </summary>
		Fpn = 12,
    /// <summary>
    /// Used for read operation
    /// </summary>
		Fppn = 13,
    /// <summary>
    /// Used for read operation
    /// </summary>
		GeometricModelParameters = 14,
    /// <summary>
    /// Used for read operation.
    /// Currently for internal use only
    /// </summary>
		OverlayCalibration = 15,

		/// <summary>
		/// Predefined configuration .
		/// Used to store and retrieve predefined sensor commands and sensor parameters.
		/// Used to switch between predefined camera configurations.
		/// </summary>
		PredefinedConfig = 16
	}
}
