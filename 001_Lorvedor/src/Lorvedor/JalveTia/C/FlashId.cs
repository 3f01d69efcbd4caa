namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// Identifies the storage on which to operate.
  /// ref enum TofiFlashID
  /// </summary>
  public enum FlashId {
    /// <summary>
    /// Use this extended storage.
    /// </summary>
    Spi = 0,

    /// <summary>
    /// This storage is used to store the firmware.
    /// </summary>
    Parallel = 1,

    /// <summary>
    /// This id is used to select external storage in combination
    /// with the Tofi_FactoryReset, Tofi_OtpRead, Tofi_OtpWrite routines
    /// </summary>
    Emmc = 2,

    /// <summary>
    /// This id is used to select external storage in combination
    /// with the Tofi_FactoryReset, Tofi_OtpRead, Tofi_OtpWrite routines
    /// </summary>
    Sd = 3,

    /// <summary>
    /// This storage is used to store the firmware.
    /// </summary>
    Tim = 4,
    /// <summary>
    /// This storage is used to store the firmware.
    /// </summary>
    Lim = 5
  }
}
