namespace JalveTia.C
{
    /// <summary>
    /// Mirrors a native channel record, read through pointers. Field order and field types set the
    /// memory layout, so reordering, adding or retyping fields breaks interop.
    /// </summary>
    internal unsafe struct ChannelC
    {
        internal ChannelId id;
        internal ushort xRes;
        internal ushort yRes;
        internal DataFormat dataFormat;
        internal Unit unit;
        internal uint integrationTime;
        internal uint modulationFrequency;
        /// <summary>
        /// Points to native memory of dataLen bytes. The struct does not own this memory.
        /// </summary>
        internal byte* data;
        internal uint dataLen;
        /// <summary>
        /// An array of metadataLen pointers to MetadataC records.
        /// </summary>
        internal MetadataC** metadata;
        internal uint metadataLen;
        internal byte lensIndex;
        internal uint flags;
        internal byte sequenceCounter;
        internal uint gain;
    }
    /// <summary>
    /// Available Channel identifiers defined in communication protocol
    /// Custom IDs have to be defined by the user and preceded by a cDataType_CustomBase
    /// to avoid conflicts with official channel IDs. This mechansim is not defined in
    /// the communication protocol but registered in the API for convenience.
    /// Users can simply apply cDataType_CustomBase + 1 upwards in their code.
    /// </summary>
    public enum ChannelId
    {
        /// <summary>The channel invalid</summary>
        Invalid = -1,

        /// <summary>The channel unkown</summary>
        Unknown = 0x00,

        /// <summary>
        /// Distance
        /// distance maximum has to be calculatable with cSetting_MaxDistanceMapping, except for VD1090 module types
        /// the corresponding three-channel XYZ contains X/Y/Z
        /// </summary>
        Distance = 0x01,

        /// <summary>Amplitude</summary>
        Amplitude = 0x02,

        /// <summary>The x</summary>
        X = 0x04,

        /// <summary>The y</summary>
        Y = 0x08,

        /// <summary>the corresponding three-channel XYZ contains X/Y/Z</summary>
        Z = 0x10,

        /// <summary>
        /// Height Map
        /// individual distance values raised to the power of four
        /// </summary>
        HeightMap = 0x11,

        /// <summary>
        /// Confidence flags
        /// </summary>
        Confidence = 0x20,

        /// <summary>
        /// status flags of measurement
        /// </summary>
        Flags = 0x40,

        /// <summary>phase of pixel for illumination phase zero</summary>
        Phase0 = 0x80,

        /// <summary>phase of pixel for illumination phase ninety</summary>
        Phase90 = 0x100,

        /// <summary>phase of pixel for illumination phase hundred eighty</summary>
        Phase180 = 0x200,

        /// <summary>phase of pixel for illumination phase two hundred seventy</summary>
        Phase270 = 0x400,

        /// <summary>
        /// Raw Phase
        /// </summary>
        RawPhase = 0x81,

        /// <summary>Raw Q</summary>
        RawQ = 0x82,

        /// <summary>Raw I Values</summary>
        RawI = 0x83,

        /// <summary>RGB channel</summary>
        Test = 0x800,

        /// <summary>Color Channel</summary>
        Color = 0x1000,

        /// <summary>Ambient Values</summary>
        Ambient = 0x2000,

        /// <summary>Stage angle of represented channel values</summary>
        Phase = 0x4000,

        /// <summary>Gray Scale Channel</summary>
        GrayScale = 0x8000,

        /// <summary>Balance Values</summary>
        Balance = 0x10000,

        /// <summary>Standard Deviation</summary>
        StdDev = 0x20000,

        /// <summary>Extended error values</summary>
        ExtendedError = 0x40000,

        /// <summary>Custom Channel 1</summary>
        Custom01 = 0x1000000,

        /// <summary>Custom Channel 2</summary>
        Custom02 = 0x2000000,

        /// <summary>Custom Channel 3</summary>
        Custom03 = 0x3000000,

        /// <summary>Custom Channel 4</summary>
        Custom04 = 0x4000000,

        /// <summary>Sharpness Channel</summary>
        Sharpness = 0x5000000,

        /// <summary>Custom Channel 6</summary>
        Custom06 = 0x6000000,

        /// <summary>Custom Channel 7</summary>
        Custom07 = 0x7000000,

        /// <summary>Custom Channel 8</summary>
        Custom08 = 0x8000000,

        /// <summary>Custom Channel 9</summary>
        Custom09 = 0x9000000,

        /// <summary>Custom Channel 10</summary>
        Custom10 = 0xA000000,

        /// <summary>Non Data Channel</summary>
        None = 0x7FFFFFFF,
    }
}
