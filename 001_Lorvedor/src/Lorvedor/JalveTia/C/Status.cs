/*
 * Zero means success, 1 to 3 are message levels, and negative values mark failures or an
 * uninitialized state.
 */
namespace Lorvedor.JalveTia.C
{
    public enum Status
    {
        Ok = 0,
        /// <summary>
        /// This error block starts at short.MinValue and counts upward.
        /// </summary>
        InvalidParameter = -32768,
        IllegalOperation = -32767,
        Timeout = -32766,
        DeviceUnreachable = -32765,
        NotConnected = -32764,
        InvalidVersion = -32763,
        RuntimeError = -32762,
        OutOfMemory = -32761,
        NotSupported = -32760,
        CrcError = -32759,
        Unknown = -32758,
        Information = 1,
        Warning = 2,
        Debug = 3,
        /// <summary>
        /// A second, separate error group begins at -16000.
        /// </summary>
        NotConfigured = -16000,
        RegisterLocalError = -15999,
        UnknownRegister = -15998,
        Aborted = -15997,
        Uninitialized = -1
    }
}
