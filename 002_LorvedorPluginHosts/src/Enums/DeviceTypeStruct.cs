namespace Lorvedor.PluginHosts.Enums
{
    /// <summary>
    /// Discrete identifier for all hardware combinations supported by CyveTro
    /// </summary>
    internal struct DeviceTypeStruct
    {
        /// <summary>
        /// Negative value marks no attached hardware, kept apart from Unknown so callers can tell a
        /// missing device from an unrecognised one.
        /// </summary>
        public const int NotConnected = -1;
        public const int Unknown = 0;
        /// <summary>
        /// Identifiers are fixed constants, so existing values must not be changed.
        /// </summary>
        public const int Evk7512x = 12782;
        public const int Evk75027 = 12799;
        public const int Evk7512xTofCcBa = 13038;
        public const int Argos3dP310 = 39846;
        public const int Sentis3dM100 = 43457;
        public const int TimUp19kS3Eth = 31068;
        public const int TimUp19kS3EthP = 46624;

    }   // endclass

}   // endnamespace
