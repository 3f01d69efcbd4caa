using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JalveTia.C
{
  #region types for "bltcommon_types.h"

  /// <summary>
  /// Struct containing basic information about the system.
  /// </summary>
  /// <remarks> match struct DeviceInfo in bltcommon_types.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct DeviceInfoC
  {
    /// <summary>Device type identifier.</summary>
    internal DeviceType deviceType;
    /// <summary>Product's order number.</summary>
    internal unsafe Byte* productOrderNumber;
    /// <summary>Device's serial number.</summary>
    internal UInt32 serialNumber;
    /// <summary>Firmware version major.</summary>
    internal UInt32 firmwareVersionMajor;
    /// <summary>Firmware version minor.</summary>
    internal UInt32 firmwareVersionMinor;
    /// <summary>Firmware version non functional.</summary>
    internal UInt32 firmwareVersionNonFunc;
    /// <summary>Device's mode.</summary>
    internal UInt32 mode0;
    /// <summary>Status.</summary>
    internal UInt32 status;
    /// <summary>Up-time in s.</summary>
    internal UInt32 upTime;
    /// <summary>ETH0 MAC address (6 bytes).</summary>
    internal unsafe Byte* deviceMacAddr;
    /// <summary>Number of valid data bytes stored in array @ref DeviceInfo::deviceMac.</summary>
    internal UInt32 deviceMacAddrLen;
    /// <summary>ETH0 IP address (depending on the device either 4 or 16 byte). If only 4 bytes are valid, the rest of the array shall be set to 0.</summary>
    internal unsafe Byte* deviceIpAddr;
    /// <summary>Number of valid data bytes stored in array @ref DeviceInfo::deviceIp.</summary>
    internal UInt32 deviceIpAddrLen;
    /// <summary>ETH0 subnet mask (depending on the device either 4 or 16 byte). If only 4 bytes are valid, the rest of the array shall be set to 0.</summary>
    internal unsafe Byte* subnetMask;
    /// <summary>Number of valid data bytes stored in array @ref DeviceInfo::subnetMask.</summary>
    internal UInt32 subnetMaskLen;
    /// <summary>ETH0 gateway IP address (depending on the device either 4 or 16 byte). If only 4 bytes are valid, the rest of the array shall be set to 0.</summary>
    internal unsafe Byte* gatewayIpAddr;
    /// <summary>Number of valid data bytes stored in array @ref DeviceInfo::gatewayIp.</summary>
    internal UInt32 gatewayIpAddrLen;
    /// <summary>Port configured for TCP control channel.</summary>
    internal UInt16 tcpControlPort;
    /// <summary>Port configured for TCP data channel.</summary>
    internal UInt16 tcpDataPort;
    /// <summary>IP address of the UDP data streaming target (depending on the device either 4 or 16 byte). If only 4 bytes are valid, the rest of the array shall be set to 0.</summary>
    internal unsafe Byte* udpDataIpAddr;
    /// <summary>Number of valid data bytes stored in array @ref DeviceInfo::udpDataIp.</summary>
    internal UInt32 udpDataIpAddrLen;
    /// <summary>Port configured for UDP data channel.</summary>
    internal UInt16 udpDataPort;
    /// <summary>Port configured for UDP control channel.</summary>
    internal UInt16 udpControlPort;
    /// <summary>Filename of the bltstream file if this device is a file-device otherwise NULL.</summary>
    internal unsafe Byte* bltstreamFilename;
  }

  /// <summary>
  /// Metadata types.
  /// </summary>
  /// <remarks> match enum MetadataId in bltcommon_types.h </remarks>
  public enum MetadataId : uint
  {
    /// <summary>Blob containing chessboard corner coordinates.</summary>
    ChessboardCorners = 0xAB8471F9U,
    /// <summary>Blob containing 4 values (x0, y0, x1, y1).</summary>
    Rectangle = 0x64FE96A1U,
    /// <summary>Blob containing x0, y0.</summary>
    CrossHair = 0xC0234AF8U,
    /// <summary>Blob containing x0, y0, .., xn, yn. </summary>
    Points = 0x3421ACE8U,
    /// <summary>Blob containing x0, y0, r0.</summary>
    Circle = 0x5367921DU,
    /// <summary>Blob containing x0, y0.</summary>
    XMark = 0xAFDE2145U,
    /// <summary>Blob containing Torradex MLX metadata. Struct: meta_blob2_t</summary>
    MlxMeta1 = 0xA720B906U,
    /// <summary>Blob containing ER1C_166 register values record (all Torradex specific registers). Struct: reg_values_record_t</summary>
    MlxMeta2 = 0xA720B907U,
    /// <summary>Blob containing the repetition numbers (one per phase measurement). Struct: test_data_t</summary>
    MlxTest = 0xA720B908U,
    /// <summary>Blob containing the raw ADC values.</summary>
    MlxAdcData = 0xA720B909U,
    /// <summary>Blob containing the real world distance.</summary>
    RealWorldDistance = 0x72FA1169U,
  }


  /// <summary>
  /// Struct containing metadata of a Frame.
  /// </summary>
  /// <remarks> match struct Metadata in bltcommon_types.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct MetadataC
  {
    /// <summary>Numerical ID identifying the type of meta-data this struct is holding.</summary>
    internal MetadataId id;
    /// <summary>Pointer to raw binary data.</summary>
    internal unsafe Byte* data;
    /// <summary>Number of byte stored in array @ref Metadata::data.</summary>
    internal UInt32 dataLen;
  }


  /// <summary>
  /// Return options to determine behaviour of the FrameArrived event.
  /// </summary>
  /// <remarks> match struct FrameArrivedReturnOptions in bltcommon_types.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct FrameArrivedReturnOptions
  {
    /// <summary>Set to !=0 if the user frees the passed Frame before returning from the FrameArrived event. Set to 0 (default) if the Frame is made free by the Api calling lorvedor_api_release_fa_return_opt.</summary>
    internal Byte userFreesFrame;
  }

  /// <summary>
  /// Sequential layout mirrors the native extrinsic calibration record, so field order and sizes
  /// must not change, or every field after the first moved one is read at the wrong offset.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct ExtrinsicDataC
  {
    /// <summary>
    /// Size is pinned to nine floats (36 bytes) so the wrapper struct occupies exactly the 3x3
    /// matrix and nothing more in the parent layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = sizeof(Single) * 3 * 3)]
    [UnsafeValueType]
    public struct RotMatBuffer
    {
      /// <summary>
      /// Fixed buffer keeps the nine floats inline instead of as a managed array reference, which a
      /// sequential interop struct could not lay out in place.
      /// </summary>
      public unsafe fixed Single rotMat[3 * 3];
    }
    /// <summary>
    /// Size is pinned to three floats (12 bytes), the inline 3x1 translation vector.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = sizeof(Single) * 3)]
    [UnsafeValueType]
    public struct TrlVecBuffer
    {
      /// <summary>
      /// Inline fixed buffer of three floats; reading it needs an unsafe context.
      /// </summary>
      public unsafe fixed Single trlVec[3];
    }

    /// <summary>Rotation matrix describing the orientation of the standalone (as if single) lens sensor relating to the lens sensor in assembled position (3x3 matrix)</summary>
    internal RotMatBuffer rotMat;
    /// <summary>Translation vector describing the position of the focal points from origin. With respect to a right-handed coordinate system, the x-axis points to the right, the y-axis up (down-to-up), and the z-axis back (out-of-picture) (3x1 vector)</summary>
    internal TrlVecBuffer trlVec;
    /// <summary>Index of the lens (min=1, max=250)</summary>
    internal UInt16 lensIndex;
    /// <summary>Identifier of lens model (e.g. 0x238 corresponds to variant 0x23 ("0010 0011") and model 8)</summary>
    internal UInt16 lensId;
  }

  /// <summary>
  /// Sequential layout must match the native intrinsic calibration record field by field. Two
  /// UInt16 values come first, so the first Single starts at offset 4 under default packing.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  internal struct IntrinsicDataC
  {
    /// <summary>
    /// Image resolution
    /// </summary>
    internal UInt16 xRes;

    /// <summary>
    /// Image resolution
    /// </summary>
    internal UInt16 yRes;

    /// <summary>
    /// Focal length in units of pixel size
    /// </summary>
    internal Single fx;

    /// <summary>
    /// Focal length in units of pixel size
    /// </summary>
    internal Single fy;

    /// <summary>
    /// Optical center in with respect to pixel coordinates
    /// </summary>
    internal Single cx;

    /// <summary>
    /// Optical center in with respect to pixel coordinates
    /// </summary>
    internal Single cy;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k1;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k2;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k3;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k4;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k5;

    /// <summary>
    /// Radial distortion coefficients
    /// </summary>
    internal Single k6;

    /// <summary>
    /// Tangential distortion coefficients
    /// </summary>
    internal Single p1;

    /// <summary>
    /// Tangential distortion coefficients
    /// </summary>
    internal Single p2;

    /// <summary>
    /// Index of the lens (min=1, max=250)
    /// </summary>
    internal UInt16 lensIndex;

    /// <summary>
    /// Identifier of lens model (e.g. 0x238 corresponds to variant 0x23 ("0010 0011") and model 8)
    /// </summary>
    internal UInt16 lensId;
  }

  #endregion


  #region types for "lorvedor_ext.h"

  /// <summary>
  /// Lists identifiers for different pixel formats.
  /// </summary>
  /// <remarks> match enum DataFormat in lorvedor_ext.h </remarks>
  public enum DataFormat
  {
    /// <summary>
    /// Unknown data fixed point Q format
    /// </summary>
    Unknown = (0x00 << 4) | 0,
    /// <summary>
    /// UInt8 data fixed point Q0.8
    /// </summary>
    UInt8 = (0x01 << 4) | 1,
    /// <summary>
    /// UInt16 data fixed point Q0.16
    /// </summary>
    UInt16 = (0x01 << 4) | 2,
    /// <summary>
    /// UInt16 MLX 1C11S, Sign magnitude 11 bits unsigned
    /// </summary>
    UInt16Mlx1C11S = (0x06 << 4) | 2,
    /// <summary>
    /// UInt16 MLX 12S, Sign magnitude 12 bits unsigned
    /// </summary>
    UInt16Mlx12S = (0x07 << 4) | 2,
    /// <summary>
    /// UInt16 MLX 1C11U, Sign in bit 15
    /// </summary>
    UInt16Mlx1C11U = (0x08 << 4) | 2,
    /// <summary>
    /// UInt16 MLX 12U, 12bit unsigned fixed point in a 16bit unsigned space
    /// </summary>
    UInt16Mlx12U = (0x09 << 4) | 2,
    /// <summary>
    /// UInt32 data fixed point Q0.32
    /// </summary>
    UInt32 = (0x01 << 4) | 4,
    /// <summary>
    /// SInt16 data fixed point Q1.15
    /// </summary>
    SInt16 = (0x02 << 4) | 2,
    /// <summary>
    /// SInt32 data fixed point Q1.16
    /// </summary>
    SInt32 = (0x02 << 4) | 4,
    /// <summary>
    /// Float32 data fixed point F32
    /// </summary>
    Float32 = (0x03 << 4) | 4,
    /// <summary>
    /// Float64 data fixed point F64
    /// </summary>
    Float64 = (0x03 << 4) | 8,
    /// <summary>
    /// Low nibble is the byte count per pixel as in the entries above, so Rgb565 is 2 bytes and
    /// Rgb24 is 3 bytes.
    /// </summary>
    Rgb565 = (0x04 << 4) | 2,
    Rgb24 = (0x04 << 4) | 3,
    /// <summary>
    /// Low nibble 0 marks a format with no fixed per-pixel size, as with Unknown.
    /// </summary>
    Jpeg = (0x05 << 4) | 0,
    /// <summary>
    /// Yuv422 shares high nibble 0x05 with Jpeg and is told apart only by the low size nibble,
    /// giving 0x52.
    /// </summary>
    Yuv422 = (0x05 << 4) | 2,
    Yuv444 = (0x05 << 4) | 3,
    /// <summary>
    /// This entry reuses high nibble 0x06 from UInt16Mlx1C11S and differs only in the size nibble,
    /// so it is 0x63 against 0x62. Code that reads the format from the high nibble alone cannot
    /// tell these two apart.
    /// </summary>
    Yuv444UYV = (0x06 << 4) | 3,
  }
  /// <summary>
  /// Struct containing configuration parameters for P3.x ATP devices.
  /// </summary>
  /// <remarks> match struct ConfigStructOrg in lorvedor_ext.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct ConfigStructOrg
  {
    /// <summary>
    /// Char-string holding the parameter name.
    /// </summary>
    [MarshalAs(UnmanagedType.SysUInt)]
    internal IntPtr variableName;

    /// <summary>
    /// Byte holding the parameter value.
    /// </summary>
    internal Byte pointer;
  }

  /// <summary>
  /// Struct containing a reduced set of configuration parameters.
  /// </summary>
  /// <remarks> match struct DiscoveryConfig in lorvedor_ext.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct DiscoveryConfigC
  {
    /// <summary>Device type to limit devices during search. (0 = do not limit search)</summary>
    internal UInt32 deviceType;
    /// <summary>
    /// Broadcast address used for discovery. Setting NULL turns off broadcasting.
    /// </summary>
    internal unsafe Byte* broadcastIpAddr;
    /// <summary>Number of valid data bytes stored in array @ref DiscoveryConfig::broadcastIp.</summary>
    internal Byte broadcastIpAddrLen;
    /// <summary>
    /// Broadcast port used for discovery. Must be equal to device's ETH0Port.
    /// </summary>
    internal UInt16 broadcastPort;
    /// <summary>
    /// Callback IP address.
    /// Setting broadcastIp, broadcastPort, callbackIp and callbackPort to NULL turns off the discovery process.
    /// </summary>
    internal unsafe Byte* callbackIpAddr;
    /// <summary>Number of valid data bytes stored in array @ref DiscoveryConfig::callbackIp.</summary>
    internal Byte callbackIpAddrLen;
    /// <summary>
    /// Callback port. Must be equal to device's @ref RGCSERVERPORT or 0 when setting callbackIp to LOCALHOST and using @ref lorvedor_api_get_device. Ignored when using @ref lorvedor_api_get_device_list .
    /// </summary>
    internal UInt16 callbackPort;
    /// <summary>Serial port name used for UART protocol</summary>
    internal unsafe Byte* uartPortName;
    /// <summary>Baud rate used for UART protocol</summary>
    internal Int32 uartBaudRate;
    /// <summary>Data bits used for UART protocol</summary>
    internal Byte uartDataBits;
    /// <summary>Stop bits used for UART protocol</summary>
    internal Byte uartStopBits;
    /// <summary>Parity bits used for UART protocol</summary>
    internal Byte uartParity;
    /// <summary>Address of the UART transmitter node</summary>
    internal Byte uartTransmitterAddress;
    /// <summary>
    /// Function pointer referencing function to be called by API besides the callbackIp. DO NOT FILL IN!
    /// </summary>
    internal IntPtr deviceFound;
    /// <summary>
    /// Function pointer referencing function to be called by API besides the callbackIp. DO NOT FILL IN!
    /// </summary>
    internal IntPtr deviceFoundEx;
    /// <summary>
    /// Function pointer referencing function to be called by API besides the callbackIp. DO NOT FILL IN!
    /// </summary>
    internal IntPtr infoEventEx2;
    /// <summary>
    /// Arbitrary, read-only data that gets passed through to all API calls.  DO NOT FILL IN!
    /// </summary>
    internal unsafe void* userArg;
  }

  /// <summary>
  /// Struct containing the configuration parameters for grabbing rgcf files.
  /// </summary>
  /// <remarks> match struct GrabbingConfig in lorvedor_ext.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct GrabbingConfigC
  {
    /// <summary>
    /// Char-string holding the file path.
    /// </summary>
    internal unsafe Byte* filename;
  }

  /// <summary>
  /// Struct containing frame data of a camera device.
  /// </summary>
  /// <remarks> match struct Frame in lorvedor_ext.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct FrameC
  {
    /// <summary>
    /// Firmware version major.
    /// </summary>
    internal byte firmwareVersionMajor;

    /// <summary>
    /// Firmware version minor.
    /// </summary>
    internal byte firmwareVersionMinor;

    /// <summary>
    /// Firmware version non functional.
    /// </summary>
    internal byte firmwareVersionNonFunc;

    /// <summary>
    /// Overall IC temperature in C.
    /// </summary>
    internal Single mainTemp;

    /// <summary>
    /// Max IC temperature in C.
    /// </summary>
    internal Single ledTemp;

    /// <summary>
    /// Generic temperature measured in C.
    /// </summary>
    internal Single genericTemp;

    /// <summary>
    /// This is a monotonically increasing frame counter with wrap-around.
    /// </summary>
    internal UInt32 frameCounter;

    /// <summary>
    /// Time stamp of the current frame.
    /// </summary>
    internal UInt32 timeStamp;

    /// <summary>
    /// Reference to array holding configuration parameters for the data channels.
    /// </summary>
    internal unsafe ChannelC** channels;

    /// <summary>
    /// Length of the array pDataChannels and its underlying arrays.
    /// </summary>
    internal Byte channelsLen;

    /// <summary>
    /// The field order from here to the end must match the native frame struct, because the layout
    /// is sequential.
    /// </summary>
    internal Byte sequenceCounter;

    /// <summary>
    /// Array of metadataLen pointers to metadata entries. With a count of 0 there is nothing to
    /// dereference.
    /// </summary>
    internal unsafe MetadataC** metadata;
    /// <summary>
    /// Number of entries behind metadata. It is UInt32 while channelsLen is a single byte, so the
    /// width must stay as declared to keep the native offsets.
    /// </summary>
    internal UInt32 metadataLen;
  }

  /// <summary>
  /// Enumeration of Frame modes.
  /// Used in @ref lorvedor_set_mode_ex to set a frame mode.
  /// To set a channel selection see @ref lorvedor_set_channel_selection.
  /// </summary>
  /// <remarks> match enum FrameMode in lorvedor_ext.h </remarks>
  public enum FrameMode
  {
    /// <summary>
    /// Use current configuration for frame mode.
    /// Additional configuration parameters (AcqFramePeriodMin, NumCoPhases,
    /// MaxLedTemp, NumFrequencies) shall be set accordingly.
    /// </summary>
    CurrentConfig = 0,

    /// <summary>
    /// Reconstructed distance and recorded amplitude
    /// </summary>
    DistAmp = 1,

    /// <summary>
    /// Distance projected onto the z-axis and recorded amplitude
    /// </summary>
    ZAmp = 2,

    /// <summary>
    /// Reconstructed distance, recorded amplitude and calculated flags
    /// </summary>
    DistAmpFlags = 3,

    /// <summary>
    /// 3-dimensional cartesian coordinates
    /// </summary>
    XYZ = 4,

    /// <summary>
    /// 3-dimensional cartesian coordinates and recorded amplitude
    /// </summary>
    XYZAmp = 5,

    /// <summary>
    /// Reconstructed distance, recorded amplitude and registered color image
    /// </summary>
    DistAmpColor = 6,

    /// <summary>
    /// 3-dimensional cartesian coordinates, recorded amplitude and calculated
    /// flags
    /// </summary>
    XYZAmpFlags = 7,

    /// <summary>
    /// Raw phase channel data
    /// </summary>
    RawPhases = 8,

    /// <summary>
    /// Raw image intensities
    /// </summary>
    Intensities = 9,

    /// <summary>
    /// Reconstructed distance and registered color image
    /// </summary>
    DistColor = 10,

    /// <summary>
    /// Reconstructed distance, recorded amplitude and balance channel
    /// </summary>
    DistAmpBalance = 11,

    /// <summary>
    /// 3-dimensional cartesian coordinates and registered color image
    /// </summary>
    XYZColor = 12,

    /// <summary>
    /// Reconstructed distance measured along the z-axis
    /// </summary>
    Dist = 13,

    /// <summary>
    /// Reconstructed distance, distance confidence and recorded amplitude.
    /// <para>Some pixels may have invalid data and are marked by:</para>
    /// <para>Unknown format: all bits '1' (0xFFFF)</para>
    /// <para>UInt16 fixed point Q12.4: distance set to 0xFFFE (4095.9375) and
    /// confidence 0 (0.0)</para>
    /// <para>QInt16 fixed point Q13.3: distance set to 0xFFFE (4095.875) and
    /// confidence 0 (0.0)</para>
    /// </summary>
    DistConfExt = 14,

    /// <summary>
    /// Recorded amplitude
    /// </summary>
    Amp = 15,

    /// <summary>
    /// Raw distance and recorded amplitude
    /// </summary>
    RawdistAmp = 16,

    /// <summary>
    /// Raw phases, raw distances and recorded amplitude.
    /// Format is UInt16 fixed point Q16.0
    /// </summary>
    RawPhasesExt = 17,

    /// <summary>
    /// Raw IQ data containing raw phase measurement and modulation intensity.
    /// Same as raw IQ but UInt16 fixed point Q12.4
    /// </summary>
    RawQI = 18,

    /// <summary>
    /// 3-dimensional cartesian coordinates, confidence and registered color
    /// image
    /// </summary>
    XYZConfColor = 19,

    /// <summary>
    /// 3-dimensional cartesian coordinates, recorded amplitude and registered overlay image
    /// </summary>
    XYZAmpColorOverlay = 20,

    /// <summary>
    /// Distance, amplitude and confidence in two text channels for easy text transformation (only 15bpp supported).
    /// </summary>
    DistAmpConf = 21,

    /// <summary>
    /// One arbitrary channel listed in Channel to read out post image processing.
    /// Each channel has on particular format and is stored in an array in the data field of the FrameC channel.
    /// </summary>
    ChannelSelection = 255,
  }

  #region Device Info Callback

  #endregion

  #endregion


  #region types for "LorvedorTofApi/Structs/ccommandresult.h"

  /// <summary>
  /// Lists possible status/error identifiers.
  /// </summary>
  /// <remarks> match enum LorvedorErrorCode in ccommandresult.h </remarks>
  public enum Status
  {
    /// <summary>
    /// No error.
    /// </summary>
    Ok = 0x0000,

    /// <summary>
    /// Returned if an invalid parameter has been passed to the function.
    /// </summary>
    InvalidParameter = unchecked((int)0xFFFF8000),

    /// <summary>
    ///  Returned if an illegal operation has been requested.
    /// </summary>
    IllegalOperation = unchecked((int)0xFFFF8001),

    /// <summary>
    ///  Returned if a timeout occurs during operation.
    /// </summary>
    Timeout = unchecked((int)0xFFFF8002),

    /// <summary>
    /// Returned if the device is not reachable.
    /// </summary>
    DeviceUnreachable = unchecked((int)0xFFFF8003),

    /// <summary>
    /// Returned if some operations are requested, but no connection to a device has been established yet.
    /// </summary>
    NotConnected = unchecked((int)0xFFFF8004),

    /// <summary>
    /// Returned if the version of the connected device and the version of the API seems incompatible.
    /// </summary>
    InvalidVersion = unchecked((int)0xFFFF8005),

    /// <summary>
    /// Returned if a runtime error occurred which is not explicit.
    /// </summary>
    RuntimeError = unchecked((int)0xFFFF8006),

    /// <summary>
    /// Returned when the device runs out of memory.
    /// </summary>
    OutOfMemory = unchecked((int)0xFFFF8007),

    /// <summary>
    /// Returned if the requested operation was not supported / is not implemented.
    /// </summary>
    NotSupported = unchecked((int)0xFFFF8008),

    /// <summary>
    /// Returned if a checksum error or read error occurred.
    /// </summary>
    CrcError = unchecked((int)0xFFFF8009),

    /// <summary>
    /// Unknown error code.
    /// </summary>
    Unknown = unchecked((int)0xFFFF800A),

    /// <summary>
    /// Returned if invalid parameters or parameter combinations are used.
    /// </summary>
    InvalidData = unchecked((int)0xFFFF800B),

    /// <summary>
    /// Returned from lorvedor_decode_bltstream if frame information is received from the device.
    /// Not an error, this code is just to distinguish between all frames and device info frames
    /// </summary>
    Information = 1,

    /// <summary>
    /// This function is not an official error, but used internally ONLY to act as a warning.
    /// </summary>
    Warning = 2,

    /// <summary>
    /// This function is not an official error, but used to signal that a device is still there (e.g. "pong" for ping)
    /// </summary>
    Alive = 3,

    /// <summary>
    /// This function is not an official error, but used internally ONLY to act as a warning.
    /// </summary>
    ConfigParamError = 5,

    /// <summary>
    /// Returnend if a requested operation could not be successfully finished since the device is not configured correctly.
    /// </summary>
    NotConfigured = unchecked((int)0xFFFFC180),

    /// <summary>
    /// Hardware specific: Defines an internal error of the register handling code.
    /// </summary>
    RegisterLocalError = unchecked((int)0xFFFFC181),

    /// <summary>
    /// The extension register ist not known to the frameworks registry (setter) or not configured in the device's XML (getter)
    /// </summary>
    UnknownRegister = unchecked((int)0xFFFFC182),

    /// <summary>
    /// Operation abort, for example restart
    /// </summary>
    Aborted = unchecked((int)0xFFFFC183),

    /// <summary>
    /// The frame was uninitialized and no frame was returned.
    /// </summary>
    Uninitialized = unchecked((int)0xFFFFFFFF),
  }

  /// <summary>
  /// Id of an info event from the native library. The ids are status codes, so an event id is
  /// cast to <see cref="Status"/>.
  /// </summary>
  public enum EventId : int
  {
  }

  #endregion


  #region types for "LorvedorTofApi/Classes/cCAPI_functions.h"

  /// <summary>
  /// Lists the interface type of the device. Must be equal to DeviceInfo::deviceType
  /// </summary>
  /// <remarks> match enum DeviceType in cCAPI_functions.h </remarks>
  internal enum DeviceType : int
  {
    /// <summary>
    /// Not Connected Device Selection
    /// </summary>
    [Description("NotConnected")]
    NotConnected = -1,

    /// <summary>
    /// Unknown/Not supported device (0xFF..FF).
    /// </summary>
    [Description("Unknown")]
    Unknown = 0x0000,

    /// <summary>
    /// ToreoP310
    /// </summary>
    [Description("Argos3D - P33x")]
    Argos3dP33x = 0x3FC,

    /// <summary>
    /// TIM-UP-19k-S3 IUB Input Output Board
    /// </summary>
    [Description("TIM-UP-19k-S3 Usb")]
    TimUp19kS3Usb = 0x13AB,

    /// <summary>
    /// Evk75123
    /// </summary>
    [Description("Torradex Evaluation Kit QVGA")]
    Evk7512x = 0x31EE,

    /// <summary>
    /// Evk75027
    /// </summary>
    [Description("Torradex Evaluation Kit VGA")]
    Evk75027 = 0x31FF,

    /// <summary>
    /// Evkit75123 with TofCamCube V3
    /// </summary>
    [Description("Torradex Evaluation Kit QVGA")]
    Evk7512xTofCcBa = 0x32EE,

    /// <summary>
    /// M520
    /// </summary>
    [Description("Sentis3D - M521")]
    Sentis3dP509 = 0x4859,

    /// <summary>
    /// Stand Alone Adapter Cube Lim Tester 
    /// </summary>
    [Description("LIM-Tester V2")]
    LimTesterV2 = 0x4C54,

    /// <summary>
    /// M520
    /// </summary>
    [Description("Sentis3D - M520")]
    Sentis3dP510 = 0x5032,

    /// <summary>
    /// M530
    /// </summary>
    [Description("Sentis3D - M530")]
    Sentis3dM530 = 0x5110,

    /// <summary>
    /// MLX1125 TIM
    ///  Frame rate
    /// </summary>
    [Description("TIM-UP-IRS1125")]
    TimUpIrs1125 = 0x5A79,

    /// <summary>
    /// MLX1125 TIM, L FFC
    ///  Frame rate
    /// </summary>
    [Description("TIM-UP-IRS1125 L FFC")]
    TimUpIrs1125LFfc = 0x524D,

    /// <summary>
    /// TIM-UP-19k-S3
    /// </summary>
    [Description("TIM-UP-19k-S3 Eth")]
    TimUp19kS3Eth = 0x795C,

    /// <summary> Argos3D - P33x </summary>
    [Obsolete]
    [Description("Argos3D - P310")]
    Argos3dP310 = 0x9BA6,

    /// <summary>
    /// Argos3D - P100
    /// </summary>
    [Description("Argos3D - P100")]
    Argos3dP100 = 0xA3C4,

    /// <summary>
    /// Sentis3D M100 
    /// </summary>
    [Description("Sentis3D - M100")]
    Sentis3dM100 = 0xA9C1,

    /// <summary>
    /// Argos3D - P32x
    /// </summary>
    [Description("Argos3D - P32x")]
    Argos3dP32x = 0xB320,

    /// <summary>
    /// M520 with IRS1020
    /// </summary>
    [Description("Sentis3D - P509 + IRS1020")]
    Sentis3dP509Irs1020 = 0xB509,

    /// <summary>
    /// multi-ToF platform
    /// </summary>
    [Description("multi-ToF platform")]
    MultiTofPlatformMlx = 0xBE41,

    /// <summary>
    /// Additional device based on MP7915, TC956X-Enterprise
    /// </summary>
    [Description("MHS Camera")]
    MhsCamera = 0x22D3,

    /// <summary>
    /// Additional device based on MP7915 for P+F companion camera module
    /// </summary>
    [Description("P+F Camera")]
    PuFCamera = 0x5046,

    /// <summary>
    /// O3D Company device.
    /// </summary>
    [Description("Argos3D - Pulse")]
    Argos3dPulse = 0xB250,

    /// <summary>
    /// O3D Company device.
    /// </summary>
    [Description("Toreo - P65x")]
    ToreoP65x = 0xB650,

    /// <summary>
    /// IF-Torradex + TIM-U-MLX75123 Mlx75123 Validation Platform
    /// </summary>
    [Obsolete()]
    [Description("IF-Torradex + TIM-U-MLX75123")]
    Mlx75123ValidationPlatform = 0x1E3C,

    /// <summary>
    /// P320S Batch
    /// </summary>
    [Obsolete()]
    [Description("P320S")]
    P320S = 0x3DE4,

    /// <summary>
    /// DMA grabber board
    /// </summary>
    [Obsolete()]
    [Description("Grabber board")]
    GrabberBoard = 0x4762,

    /// <summary>
    /// Evk7502x MLX75023
    /// </summary>
    [Obsolete()]
    [Description("MLX75023 ToF eval")]
    Mlx75023TofEval = 0x7502,

    /// <summary>
    /// Chop&amp;Scrape modul EPC610
    /// </summary>
    [Obsolete()]
    [Description("EPC610 ToF module")]
    EPC610TofModule = 0x7A3D,

    /// <summary>
    /// Obsolete entries keep their numeric values so that identifiers reported by older devices
    /// still map to a member.
    /// </summary>
    [Obsolete()]
    [Description("Argos3D - P321")]
    Argos3dP321 = 0xB321,

    /// <summary>
    /// The value 0xB510 is close to Sentis3dP509Irs1020 (0xB509) but is a separate identifier.
    /// </summary>
    [Obsolete()]
    [Description("Argos3D - P510 SKT")]
    Argos3dP510SKT = 0xB510,

    /// <summary>
    /// Kept only so this identifier can still be mapped when a device reports it.
    /// </summary>
    [Obsolete()]
    [Description("TIM-UP-19K-S3 Eth P")]
    TimUp19kS3EthP = 0xB620,
  }

  /// <summary>
  /// Lists the physical interface a device is connected through.
  /// </summary>
  public enum InterfaceType : int
  {
    /// <summary>
    /// No interface.
    /// </summary>
    [Description("None")]
    None = 0,

    /// <summary>
    /// Ethernet.
    /// </summary>
    [Description("Ethernet")]
    Ethernet = 1,

    /// <summary>
    /// USB.
    /// </summary>
    [Description("USB")]
    Usb = 2,

    /// <summary>
    /// UART.
    /// </summary>
    [Description("UART")]
    Uart = 3,

    /// <summary>
    /// Recorded bltstream file.
    /// </summary>
    [Description("bltstream")]
    Bltstream = 15,
  }

  /// <summary>
  /// Struct defining an update-config that is used to update
  /// different flash targets e.g. calibration or FW update.
  /// </summary>
  /// <remarks> match struct FlashUpdateConfig in ccapi_flash.h </remarks>
  [StructLayout(LayoutKind.Sequential)]
  internal struct FlashUpdateConfigC
  {
    /// <summary>
    /// Target to be flashed.
    /// </summary>
    internal FlashTarget target;

    /// <summary>
    /// Flash to write.
    /// </summary>
    internal FlashId flashId;

    /// <summary>
    /// Address on which the data will be stored.
    /// </summary>
    internal UInt32 address;

    /// <summary>
    /// Pointer to binary data shall be written to address in flashId.
    /// </summary>
    internal unsafe Byte* data;

    /// <summary>
    /// Length of the underlying data buffer in byte.
    /// </summary>
    internal UInt32 dataLen;
  }

  /// <summary>
  /// Lists all implemented functionality to read from and program
  /// flash memory of ToF modules.
  /// </summary>
  /// <remarks> match enum FlashTarget in ccapi_flash.h </remarks>
  public enum FlashTarget
  {
    /// <summary>
    /// Bootloader.
    /// </summary>
    [Description("Bootloader")]
    Bootloader = 0x00,

    /// <summary>
    /// Application.
    /// </summary>
    [Description("Application")]
    Application = 0x01,

    /// <summary>
    /// Used for unique ID's and political maps (generic Flash Location, no special Interpretation)
    /// </summary>
    [Description("Generic")]
    Generic = 0x02,

    /// <summary>
    /// Pixel list / defective pixel map
    /// </summary>
    [Obsolete()]
    [Description("PixelList")]
    PixelList = 0x03,

    /// <summary>
    /// Lens calibration
    /// </summary>
    [Description("Lens calibration")]
    LensCalibration = 0x04,

    /// <summary>
    /// One time programmable
    /// </summary>
    [Description("OTP")]
    Otp = 0x05,

    /// <summary>
    /// Factory config
    /// </summary>
    [Description("Factory config")]
    FactoryConfig = 0x06,

    /// <summary>
    /// Wiggling in distance unit for distances read from FlashCallibrationRaw area
    /// </summary>
    [Description("Wiggling")]
    Wiggling = 0x07,

    /// <summary>
    /// Intrinsic TOF data
    /// </summary>
    [Obsolete()]
    [Description("IntrinsicTof")]
    IntrinsicTof = 0x08,

    /// <summary>
    /// Intrinsic color data
    /// </summary>
    [Obsolete()]
    [Description("IntrinsicColor")]
    IntrinsicColor = 0x09,

    /// <summary>
    /// Extrinsic data
    /// </summary>
    [Obsolete()]
    [Description("Extrinsic")]
    Extrinsic = 0x0A,

    /// <summary>
    /// Amplitude based distance compensation
    /// </summary>
    [Obsolete()]
    [Description("AmpBasedDistCompensation")]
    AmpBasedDistCompensation = 0x0B,

    /// <summary>
    /// Fixed pattern noise
    /// </summary>
    [Description("FPN")]
    Fpn = 0x0C,

    /// <summary>
    /// fixed pattern phase noise
    /// </summary>
    [Description("FPPN")]
    Fppn = 0x0D,

    /// <summary>
    /// Geometric model's parameters for streaming point cloud
    /// </summary>
    [Description("Geometric model parameters")]
    GeometricModelParameters = 0x0E,

    /// <summary>
    /// Color overlay calibration
    /// </summary>
    [Description("Overlay calibration")]
    OverlayCalibration = 0x0F,

    /// <summary>
    /// Predefined configuration for sensor in app FLASH[0x1000-0x10000]
    /// </summary>
    [Description("Predefined config")]
    PredefinedConfig = 0x10,

    /// <summary>
    /// Dead pixel list
    /// </summary>
    [Description("Dead pixel list")]
    DeadPixelList = 0x11,

    /// <summary>
    /// XML
    /// </summary>
    [Description("XML")]
    Xml = 0x12,

    /// <summary>
    /// Log files
    /// </summary>
    [Description("Log files")]
    LogFiles = 0x13,

    /// <summary> Backup firmware </summary>
    [Description("Backup firmware")]
    BackupFirmware = 0x14,

    /// <summary> Flash writer </summary>
    [Description("Flash writer")]
    FlashWriter = 0x15,

    /// <summary> FPGA </summary>
    [Description("FPGA")]
    Fpga = 0x16,

    /// <summary> MIG trim </summary>
    [Description("MIG trim")]
    MigTrim = 0x17,

    /// <summary> Signal correction </summary>
    [Description("Signal correction")]
    SignalCorrection = 0x18,

    /// <summary> RBT 1 </summary>
    [Description("RBT 1")]
    Rbt1 = 0x19,

    /// <summary> RBT 2 </summary>
    [Description("RBT 2")]
    Rbt2 = 0x1A,

    /// <summary> RBT 3 </summary>
    [Description("RBT 3")]
    Rbt3 = 0x1B,

    /// <summary> RBT 4 </summary>
    [Description("RBT 4")]
    Rbt4 = 0x1C,
  }

  /// <summary>
  /// Lists all non-volatile flash devices.
  /// </summary>
  /// <remarks> match enum FlashId in lorvedor_common.h </remarks>
  public enum FlashId
  {
    /// <summary>
    /// SPI flash.
    /// </summary>
    Spi,
    /// <summary>
    /// Parallel flash.
    /// </summary>
    Parallel,
    /// <summary>
    /// EMMC flash.
    /// </summary>
    Emmc,
    /// <summary>
    /// SD flash.
    /// </summary>
    Sd,
    /// <summary>
    /// OTP memory of the TIM.
    /// </summary>
    Tim,
    /// <summary>
    /// SPI Flash in LIM.
    /// </summary>
    Lim,
    /// <summary> EEPROM. </summary>
    Eeprom
  }

  /// <summary>
  /// Struct containing configuration parameters for data queuing, if
  /// two modes are active at the same time.
  /// It is recommended to first try @ref QueueMode.DoNotQueue. If no free working buffers are available,
  /// some frame number discontinuities can be seen in FrameArrived. Switch to @ref QueueMode.DropOldest in this case.
  /// </summary>
  public enum QueueMode : int
  {
    /// <summary>
    /// Queuing disabled. This is the safest (not evil) mode with the least resource requirements.
    /// Frames received by @ref DataReceived are directly returned to the Api to be freed internally.
    /// As long as the FrameArrive callback runs, no new DataReceivedEvent is called.
    /// The result is that some frames are just dropped (lost) between inside the Tof system and are not passed to the PC application.
    /// </summary>
    DoNotQueue = 0,

    /// <summary>
    /// This is a 1 frame deep FIFO thread buffer. Each new incoming frame is taken over by the event handler and processed when
    /// FrameArrived returns.
    /// This process repeats until no more unprocessed frame (one) is available.
    /// If the next frame is available, but the FrameArrived event has not yet returned, the new frame is put into the common mailbox that
    /// can be of depth one. Now, if another frame arrives (while the thread is busy) the mailbox content is evicted and the newest frame is passed into the mailbox.
    /// Frame arrived is called again when it returns from FrameArrived. No new frame will arrive in the meantime, because the call is blocking.
    /// As a result, some frames are passed to @ref FrameArrived, because newer frames just replaced too old ones in mailbox.
    /// </summary>
    DropOldest = 1,

    /// <summary>
    /// Here, the newest available frame data is taken.
    /// If the next frame is available, but the FrameArrived event has not yet returned, the new frame is just dropped.
    /// As a result, some frames are pass to @ref FrameArrived, because newer frames just replaced too old ones in mailbox.
    /// </summary>
    DropCurrent = 2,

  }
  #endregion

  #region types from "bltcommon_types.h"

  /// <summary>
  /// Enumeration of possible distance units in the current configuration.
  /// </summary>
  /// <remarks> match enum Unit in bltcommon_types.h </remarks>
  public enum Unit
  {
    /// <summary>
    /// Unit less
    /// </summary>
    UnitLess = 0,

    /// <summary>
    /// Unit meter.
    /// </summary>
    Meter = 1,

    /// <summary>
    /// Unit millimeter.
    /// </summary>
    Millimeter = 3,

    /// <summary>
    /// Unknown unit.
    /// </summary>
    Unknown = -1,
  }
  #endregion
}
