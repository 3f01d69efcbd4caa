using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalveTia.Classes
{
    /// <summary>
    /// Configures parameter fields 0000 to 1000
    /// </summary>
    public static class LibParams
    {
        /// <summary>
        /// Parameter field. Use this constant to address all parameters in the parameter field.
        /// </summary>
        const string pf = "LibParam";

        // parameter values
        /// <summary>
        /// Parameter field address for param KeepAliveMsgInterval
        /// </summary>
        public const int KeepAliveMsgIntervalAddr = 0;

        /// <summary>
        /// Specifies the minimum interval in seconds within the API sends Keepalive messages to the TOF device. These messages are used to keep  
        /// the connection established for a possible longer period without an active connection. The resulting Keepalive messages may overlay 
        /// with other messages  such that the effective Keepalive message interval is larger than this setting or no Keepalive message is sent 
        /// at all. 
        /// 
        /// A setting of zero disables the sending of Keepalive messages.
        /// </summary>
        public const string KeepAliveMsgInterval = "KeepAliveMsgInterval";

        /// <summary>
        /// Parameter field address for param CrcControlEnabled
        /// </summary>
        public const int CrcControlEnabledAddr = 1;

        /// <summary> 
        /// Activates/deactivates CRC (cyclic redundancy check) control in the TOF LORVEDOR camera. Enabling CRC control enables checking of all API 
        /// communication between a client and a LORVEDOR device for missing or wrong bytes. Switching off this feature might be useful while using  
        /// recorded LORVEDOR streams. 
        /// 
        /// Since the CRC control reduces performance it shall be switched off in productive mode.
        /// 
        /// Default is on (1).
        /// </summary>
        public const string CrcControlEnabled = "CrcControlEnabled";

        /// <summary>
        /// Parameter field address for param LorvedorStreamTotalFrameCount
        /// </summary>
        public const int LorvedorStreamTotalFrameCountAddr = 2;

        /// <summary>
        /// Indicates the total number of frames that are stored in a .lorvedor stream. (Share Mode: Offline, Data 
        /// streaming direction: Stream to C#, Streamer file specified)
        /// </summary>
        public const string LorvedorStreamTotalFrameCount = "LorvedorStreamTotalFrameCount";

        /// <summary>
        /// Parameter field address for param LorvedorStreamAutoPlaybackSpeed
        /// </summary>
        public const int LorvedorStreamAutoPlaybackSpeedAddr = 3;

        /// <summary>
        /// Sets the speed at which recorded LORVEDOR data streams (.lorvedor) are played. Values above 1.0 increase playback speed, values below 1.0 reduce 
        /// playback speed. A value of 1.0 corresponds to the original playback speed. Note that due to lack of performance of the application PC  
        /// the effective playback speed might not reach the specified value.
        /// 
        /// A value of zero stops the LORVEDOR stream
        /// </summary>
        public const string LorvedorStreamAutoPlaybackSpeed = "LorvedorStreamAutoPlaybackSpeed";

        /// <summary>
        /// Parameter field address for param LorvedorStreamPos
        /// </summary>
        public const int LorvedorStreamPosAddr = 4;

        /// <summary>
        /// Indicates the frame index within the currently streamed recording. Reads the frame index of the frame captured with the last call of  
        /// ReadAllData(). A value of zero indicates either, that no frame has been read yet, or that the playback has reached the end of the file. 
        /// (Share Mode: Offline, Data streaming direction: Stream to C#, Streamer file specified)
        /// 
        /// If parameter LorvedorStreamAutoPlaybackSpeed has been set to a value larger than 0.0:
        ///     Setting this param, a new LORVEDOR stream will be created, in case it was not already open.
        ///     Reading this param, the index of the frame which last has been read is returned (UI Sample: shows progress bar of the playback). Special:
        ///     - Zero may indicate the an error while opening, seek error, frames counter gap or end of file
        ///     - Parameter LorvedorStreamTotalFrameCount indicates the total number of frames stored in the recording
        ///     - If LorvedorOpt has been set r-only, this value behaves as LorvedorStreamPosIncrement (i.e Setting has no effect)
        /// If parameter LorvedorStreamAutoPlaybackSpeed has been set to 0.0:
        ///     Setting LorvedorStreamPos will trigger a seek to the given frame and reading will be done of this frame
        ///     Reading this param, the index of the frame which last has been read is returned (UI Sample: shows at which frame we are while stepping)
        /// The playback initially streams with 1 x the configured frame rate. Above described params can be used to readjust the playback.
        /// </summary>
        public const string LorvedorStreamPos = "LorvedorStreamPos";

        /// <summary>
        /// Parameter field address for param LorvedorStreamPosIncrement
        /// </summary>
        public const int LorvedorStreamPosIncrementAddr = 5;

        /// <summary>
        ///  Write access supported, read access supported
        ///  Controls the play back behavior while reading LORVEDOR streams from file. Streams a user selected frame within the currently streamed recording.
        ///  In case the new position is within the range of [first frame index, last frame index], the stream increments by the given amount of frames. 
        ///  If the new position exceeds the last frame index, a gap will occur in the frame counter sequence. Upon seeking an Info message is returned 
        ///  to the user. If the new position undershoots the first frame index, the stream start at the very first frame stored in the stream file.
        /// 
        /// If parameter LorvedorStreamAutoPlaybackSpeed has been set to 0.0:
        ///     Setting this parameter will trigger a seek to the given frame and reading will be done of this frame
        ///     Which increment is being used is defined via this parameter (i.e. seeks forward and backward with just 1 position, or long distance seek)
        ///     The parameter LorvedorStreamPos holds the last sought frame value after this operation (to continue stepping from this frame position). 
        /// </summary>
        public const string LorvedorStreamPosIncrement = "LorvedorStreamPosIncrement";

        /// <summary>
        /// Parameter field address for param TestPatternEnabled
        /// </summary>
        public const int TestPatternEnabledAddr = 6;

        /// <summary> 
        /// If enabled, causes all received data to be overwritten with a constant pattern that verifies that the data was correctly received.
        /// </summary>
        public const string TestPatternEnabled = "TestPatternEnabled";

        /// <summary>
        /// Parameter field address for param PauseCaptureThread
        /// </summary>
        public const int PauseCaptureThreadAddr = 7;

        /// <summary>
        /// Allow to pause the collection of data frames by the capture thread. Note that the continuos frame collection process makes it 
        /// impossible to read the setting of parameter LorvedorStreamPos. Pausing when working with a real camera causes latencies in the  
        /// collection of frames afterwards.
        /// </summary>
        public const string PauseCaptureThread = "PauseCaptureThread";

        /// <summary>
        /// Parameter field address for param DisableDataScaling
        /// </summary>
        public const int DisableDataScalingAddr = 8;

        /// <summary>
        /// If enabled, causes the library *not* to scale the depth and confidence channel data by the factor given in the API Programmer's  
        /// Guide. The setting of this parameter shall not be changed while streaming.
        /// </summary>
        public const string DisableDataScaling = "DisableDataScaling";

        /// <summary>
        /// Parameter field address for param UndistortRgb
        /// </summary>
        public const int UndistortRgbAddr = 9;

        /// <summary>
        /// If enable, parameter causes the library to compensate for lens distortion in the RGB channel data. 
        /// </summary>
        public const string UndistortRgb = "UndistortRgb";

        /// <summary>
        /// Parameter field address for param InfoEventVerbosity
        /// </summary>
        public const int InfoEventVerbosityAddr = 10;

        /// <summary>
        /// Controls which info events are to be notified. Values are coded as per BLTAPI_Events.h:
        ///     LORVEDOR_INFO_VERBOSITY_DEFAULT = 0,              /* Default setting, only device sensing errors are shown */
        ///     LORVEDOR_INFO_VERBOSITY_INTRINSIC_CHANGES = 0x01, /* Indicates intrinsic channel data changes between frames */
        ///     LORVEDOR_INFO_VERBOSITY_EXTRINSIC_CHANGES = 0x02, /* Indicates extrinsic channel data changes between frames */
        ///     LORVEDOR_INFO_VERBOSITY_ALL = 0xFF                /* Speaks a lot.*/
        /// </summary>
        public const string InfoEventVerbosity = "InfoEventVerbosity";

        /// <summary>
        /// Parameter field address for param EnableJpgDecoding
        /// </summary>
        public const int EnableJpgDecodingAddr = 11;

        /// <summary>
        /// Allows decoding JPG encoded Lorvedor data streams. Since this operation costs performance, it can be switched off in case the data is not required.
        /// </summary>
        public const string EnableJpgDecoding = "EnableJpgDecoding";

        /// <summary>
        /// Parameter field address for param DataStreamReadFailedCount
        /// </summary>
        public const int DataStreamReadFailedCountAddr = 12;

        /// <summary>
        /// Number of failed read operations from the data socket since establishing connection to the TOF device. Whenever a read operation times out or
        /// the is closed at the remote end, the counter increments by 1. 
        /// </summary>
        public const string DataStreamReadFailedCount = "DataStreamReadFailedCount";

        /// <summary>
        /// Parameter field address for param DataStreamBytesReceivedCount
        /// </summary>
        public const int DataStreamBytesReceivedCountAddr = 13;

        /// <summary>
        /// The total number of payload bytes that were received from the socket since the library started operation. 
        /// </summary>
        public const string DataStreamBytesReceivedCount = "DataStreamBytesReceivedCount";

        /// <summary>
        /// Parameter field address for param DataStreamPacketsReceivedCount
        /// </summary>
        public const int DataStreamPacketsReceivedCountAddr = 14;

        /// <summary>
        /// Number of packets (UDP payload only) that were received from the socket since the library started operation. 
        /// </summary>
        public const string DataStreamPacketsReceivedCount = "DataStreamPacketsReceivedCount";

        /// <summary> 
        /// Parameter field address for param DataStreamPacketsMissedCount
        /// </summary>
        public const int DataStreamPacketsMissedCountAddr = 15;

        /// <summary>
        /// Number of packets that were lost during transmission
        /// </summary>
        public const string DataStreamPacketsMissedCount = "DataStreamPacketsMissedCount";

        /// <summary>
        /// Parameter field address for param DataStreamPacketsToParse
        /// </summary>
        public const int DataStreamPacketsToParseAddr = 16;

        /// <summary>
        /// Number of packets that were received but are not yet processed, because the processing is slower 
        /// </summary>
        public const string DataStreamPacketsToParse = "DataStreamPacketsToParse";

        /// <summary>
        /// Parameter field address for param DataStreamParseFrameDuration
        /// </summary>
        public const int DataStreamParseFrameDurationAddr = 17;

        /// <summary>
        /// Duration in microseconds for the latest parsed frame (decoding, making CxyzImage, getting center depth values, getting image data, generating histrogram) 
        /// </summary>
        public const string DataStreamParseFrameDuration = "DataStreamParseFrameDuration";

        /// <summary>
        /// Parameter field address for param DataStreamFrameCounterGapsCount
        /// </summary>
        public const int DataStreamFrameCounterGapsCountAddr = 18;

        /// <summary>
        /// Number of missed frames due to missing packets of at least one frame
        /// </summary>
        public const string DataStreamFrameCounterGapsCount = "DataStreamFrameCounterGapsCount";

        /// <summary>
        /// Parameter field address for param DataStreamFramesParsedCount
        /// </summary>
        public const int DataStreamFramesParsedCountAddr = 19;

        /// <summary>
        /// Number of processed frames
        /// </summary>
        public const string DataStreamFramesParsedCount = "DataStreamFramesParsedCount";

        /// <summary>
        /// Parameter field address for param DataStreamFramesParsedPerSec
        /// </summary>
        public const int DataStreamFramesParsedPerSecAddr = 20;

        /// <summary>
        /// Frames per second
        /// </summary>
        public const string DataStreamFramesParsedPerSec = "DataStreamFramesParsedPerSec";

        /// <summary>
        /// Parameter field address for param DataStreamRetReqMode
        /// </summary>
        public const int DataStreamRetReqModeAddr = 21;

        /// <summary>
        /// Set to !=0 to enable retransmission mechanisms
        /// </summary>
        public const string DataStreamRetReqMode = "DataStreamRetReqMode";

        /// <summary>
        /// Parameter field address for param DataStreamPacketWaitTimeout
        /// </summary>
        public const int DataStreamPacketWaitTimeoutAddr = 22;

        /// <summary>
        /// Timeout in milliseconds waiting for a packet is to elapse until this packet is declared missing
        /// </summary>
        public const string DataStreamPacketWaitTimeout = "DataStreamPacketWaitTimeout";

        /// <summary>
        /// Parameter field address for param DataStreamRetrReqIntervalMin
        /// </summary>
        public const int DataStreamRetrReqIntervalMinAddr = 23;

        /// <summary>
        /// Minimum duration in millisecs between two consecutive transmissions of retransmission requests for the same packet
        /// </summary>
        public const string DataStreamRetrReqIntervalMin = "DataStreamRetrReqIntervalMin";

        /// <summary>
        /// Parameter field address for param DataStreamRetrReqMaxAttempts
        /// </summary>
        public const int DataStreamRetrReqMaxAttemptsAddr = 24;

        /// <summary>
        /// Maximum number of transmitted retransmission requests for the same packet
        /// </summary>
        public const string DataStreamRetrReqMaxAttempts = "DataStreamRetrReqMaxAttempts";

        /// <summary>
        /// Parameter field address for param DataStreamRetrReqsCount
        /// </summary>
        public const int DataStreamRetrReqsCountAddr = 25;

        /// <summary>
        /// Number of sent retransmission requests
        /// </summary>
        public const string DataStreamRetrReqsCount = "DataStreamRetrReqsCount";

        /// <summary>
        /// Parameter field address for param DataStreamRetransPacketCount
        /// </summary>
        public const int DataStreamRetransPacketCountAddr = 26;

        /// <summary>
        /// Number of received retransmitted packets acknowledged
        /// </summary>
        public const string DataStreamRetransPacketCount = "DataStreamRetransPacketCount";

        /// <summary>
        /// Parameter field address for param DataStreamNdasReceived
        /// </summary>
        public const int DataStreamNdasReceivedAddr = 27;

        /// <summary>
        /// Number of received NACKs (failed retransmission requests) acknowledged
        /// </summary>
        public const string DataStreamNdasReceived = "DataStreamNdasReceived";

        /// <summary>
        /// Parameter field address for param DataStreamRedundantPacketCount
        /// </summary>
        public const int DataStreamRedundantPacketCountAddr = 28;

        /// <summary>
        /// Number of packets received but already received a retransmitted packet
        /// </summary>
        public const string DataStreamRedundantPacketCount = "DataStreamRedundantPacketCount";

        /// <summary>
        /// Parameter field address for param DataSockOptRcvtimeo
        /// </summary>
        public const int DataSockOptRcvtimeoAddr = 29;

        /// <summary>
        /// Socket receive timeout in milliseconds
        /// </summary>
        public const string DataSockOptRcvtimeo = "DataSockOptRcvtimeo";

        /// <summary>
        /// Parameter field address for param DataSockOptRcvbuf
        /// </summary>
        public const int DataSockOptRcvbufAddr = 30;

        /// <summary>
        /// Socket receive buffer size in bytes
        /// </summary>
        public const string DataSockOptRcvbuf = "DataSockOptRcvbuf";

        // Reserved area
        // parameter values addr 31 to 49 reserved

        // debug trace
        /// <summary>
        /// Parameter field address for param DataStreamFrameCounterGap
        /// </summary>
        public const int DataStreamFrameCounterGapAddr = 50;

        /// <summary>
        /// Indicates the offset of the missing frame counters in the current LORVEDOR stream. Multiple gaps tripple the parameter.
        /// </summary>
        public const string DataStreamFrameCounterGap = "DataStreamFrameCounterGap";

        // Reserved area
        // parameter values addr 51 to 99 reserved

        // Calc XYZ
        /// <summary>
        /// Parameter field address for param CalcXYZ
        /// </summary>
        public const int CalcXYZAddr = 100;

        /// <summary>
        /// Defines whether X, Y and Z channels will be calculated based on the Intrinsic and Extrinsic camera parameters. This feature requires that 
        /// the afore mentioned parameters are available, otherwise this setting is ignored. If disabled, the library will not send out any X, Y or Z 
        /// data coordinates.
        /// </summary>
        public const string CalcXYZ = "CalcXYZ";

        /// <summary>
        /// Parameter field address for param OffsetForCalcXYZ
        /// </summary>
        public const int OffsetForCalcXYZAddr = 101;

        /// <summary>
        /// Correction of the value range of depth data to be used for calculation of XYZ values with respect to the distance from the camera module
        /// to the front lens by the given value in int16.
        /// </summary>
        public const string OffsetForCalcXYZ = "OffsetForCalcXYZ";

        /// <summary>
        /// Parameter field address for param BilateralFilterWindow
        /// </summary>
        public const int BilateralFilterWindowAddr = 102;

        /// <summary>
        /// The window used to execute bilateral filtering in case LORVEDOR_PROCFUNC_BILATERAL_DEPTH or LORVEDOR_PROCFUNC_BILATERAL_XYZ is used in LORVEDOR_StreamIntrinsicData().
        /// Please not that a high value (about >= 15) may cause heavy load on the CPU might causing data loss. Be aware that each filter index according to its
        /// configuration defines its own window.
        /// </summary>
        public const string BilateralFilterWindow = "BilateralFilterWindow";

        // Reserved area, reserved area
        // parameter values addr 103 to 199 reserved


        /// <summary>
        /// Parameter field address for param DataStreamAllowIncompleteFrames
        /// </summary>
        public const int DataStreamAllowIncompleteFramesAddr = 200;

        /// <summary>
        /// Defines whether frames with missing packets are to be dropped (0) or are to be parsed (1).
        /// </summary>
        public const string DataStreamAllowIncompleteFrames = "DataStreamAllowIncompleteFrames";

        // Reserved area
        // parameter values addr 201 to 4999 reserved

        // debug trace
        /// <summary>
        /// Parameter field address for param DebugFlags01
        /// </summary>
        public const int DebugFlags01Addr = 5000;

        /// <summary>
        /// Parameter debug flags
        /// </summary>
        public const string DebugFlags01 = "DebugFlags01";
        
        /// <summary>
        /// Parameter field address for param DebugValue01
        /// </summary>
        public const int DebugValue01Addr = 5001;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue01 = "DebugValue01";

        /// <summary>
        /// Parameter field address for param DebugValue02
        /// </summary>
        public const int DebugValue02Addr = 5002;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue02 = "DebugValue02";

        /// <summary>
        /// Parameter field address for param DebugValue03
        /// </summary>
        public const int DebugValue03Addr = 5003;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue03 = "DebugValue03";

        /// <summary>
        /// Parameter field address for param DebugValue04
        /// </summary>
        public const int DebugValue04Addr = 5004;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue04 = "DebugValue04";

        /// <summary>
        /// Parameter field address for param DebugValue05
        /// </summary>
        public const int DebugValue05Addr = 5005;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue05 = "DebugValue05";

        /// <summary>
        /// Parameter field address for param DebugValue06
        /// </summary>
        public const int DebugValue06Addr = 5006;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue06 = "DebugValue06";

        /// <summary>
        /// Parameter field address for param DebugValue07
        /// </summary>
        public const int DebugValue07Addr = 5007;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue07 = "DebugValue07";

        /// <summary>
        /// Parameter field address for param DebugValue08
        /// </summary>
        public const int DebugValue08Addr = 5008;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue08 = "DebugValue08";

        /// <summary>
        /// Parameter field address for param DebugValue09
        /// </summary>
        public const int DebugValue09Addr = 5009;
        
        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue09 = "DebugValue09";

        /// <summary>
        /// Parameter field address for param DebugValue10
        /// </summary>
        public const int DebugValue10Addr = 5010;

        /// <summary>
        /// Parameter debug usage 
        /// </summary>
        public const string DebugValue10 = "DebugValue10";


        #region internal

        /// <summary>
        /// Configuration containing all parameter descriptors. RegisterConfigs are added to the library ParamClass when opening a device.
        /// </summary>
        internal static ReadOnlyCollection<RegisterConfig> registerConfigs { get; private set; }


        /// <summary>
        /// Must run before registerConfigs or getRregisterConfig is used. Until then
        /// registerConfigs is null. Each call builds a new list and replaces the previous
        /// collection.
        /// </summary>
        internal static void loadRegisterConfigs(RegisterConfig.ReadRegisterDelegate getLibParam, RegisterConfig.WriteRegisterDelegate setLibParam)
        {
            // Each entry gets four parallel arrays with one element per field of its register:
            // field names, a flag per field, a mask per field and a factor per field. All four
            // arrays must have the same length.
            List<RegisterConfig> configs = new List<RegisterConfig>();
            // paramters
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.KeepAliveMsgIntervalAddr, LibParams.KeepAliveMsgInterval, new[]{ LibParams.KeepAliveMsgInterval },
                                           new []{ false }, new []{ (ulong)0xFFFF }, new []{ 0.001 }, getLibParam, setLibParam));
            // The mask of 1 limits this register to 0 and 1. The same mask is used for every
            // on/off parameter below.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.CrcControlEnabledAddr, LibParams.CrcControlEnabled, new[]{ LibParams.CrcControlEnabled },
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            // The mask UInt32.MaxValue limits the value to 32 bits. The factor 1.0 keeps the raw
            // value unchanged.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.LorvedorStreamTotalFrameCountAddr, LibParams.LorvedorStreamTotalFrameCount, new[]{ LibParams.LorvedorStreamTotalFrameCount },
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            // Unlike the entries above, this one sets its per-field flag to true. The factor 0.001
            // gives a step of one thousandth, so 1.0 corresponds to a raw value of 1000.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.LorvedorStreamAutoPlaybackSpeedAddr, LibParams.LorvedorStreamAutoPlaybackSpeed, new[]{ LibParams.LorvedorStreamAutoPlaybackSpeed },
                                           new [] { true }, new[] { (ulong)UInt32.MaxValue }, new[] { 0.001 } , getLibParam, setLibParam));
            // Flag set to true with a 32-bit mask and no scaling.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.LorvedorStreamPosAddr, LibParams.LorvedorStreamPos, new[]{ LibParams.LorvedorStreamPos }, 
                                           new [] { true }, new[] { (ulong)UInt32.MaxValue }, new[] { 1.0 }, getLibParam, setLibParam));
            // Same layout as LorvedorStreamPos: flag true, 32-bit mask, factor 1.0.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.LorvedorStreamPosIncrementAddr, LibParams.LorvedorStreamPosIncrement, new[]{ LibParams.LorvedorStreamPosIncrement },
                                           new [] { true }, new[] { (ulong)UInt32.MaxValue }, new[] { 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.TestPatternEnabledAddr, LibParams.TestPatternEnabled, new[]{ LibParams.TestPatternEnabled },
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.PauseCaptureThreadAddr, LibParams.PauseCaptureThread, new[]{ LibParams.PauseCaptureThread },
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DisableDataScalingAddr, LibParams.DisableDataScaling, new[]{ LibParams.DisableDataScaling },
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.UndistortRgbAddr, LibParams.UndistortRgb, new[]{ LibParams.UndistortRgb },
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            // Mask 0xFF allows any combination of the eight low bits, up to the value 0xFF.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.InfoEventVerbosityAddr, LibParams.InfoEventVerbosity, new[]{ LibParams.InfoEventVerbosity }, 
                                           new []{ false }, new []{ (ulong)0xFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.EnableJpgDecodingAddr, LibParams.EnableJpgDecoding, new[]{ LibParams.EnableJpgDecoding }, 
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            // Counter registers from here on use the mask 0xFFFFFFFFFFFFFF, which covers seven
            // bytes (56 bits) rather than a full 64 bits.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamReadFailedCountAddr, LibParams.DataStreamReadFailedCount, new []{ LibParams.DataStreamReadFailedCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamBytesReceivedCountAddr, LibParams.DataStreamBytesReceivedCount, new[]{ LibParams.DataStreamBytesReceivedCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamPacketsReceivedCountAddr, LibParams.DataStreamPacketsReceivedCount, new[]{ LibParams.DataStreamPacketsReceivedCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamPacketsMissedCountAddr, LibParams.DataStreamPacketsMissedCount, new[]{ LibParams.DataStreamPacketsMissedCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamPacketsToParseAddr, LibParams.DataStreamPacketsToParse, new[]{ LibParams.DataStreamPacketsToParse }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamParseFrameDurationAddr, LibParams.DataStreamParseFrameDuration, new[]{ LibParams.DataStreamParseFrameDuration }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamFrameCounterGapsCountAddr, LibParams.DataStreamFrameCounterGapsCount, new[]{ LibParams.DataStreamFrameCounterGapsCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamFramesParsedCountAddr, LibParams.DataStreamFramesParsedCount, new[]{ LibParams.DataStreamFramesParsedCount }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            // A factor of 0.001 with a 32-bit mask. A raw 25000 corresponds to 25.0 at this
            // factor.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamFramesParsedPerSecAddr, LibParams.DataStreamFramesParsedPerSec, new[]{ LibParams.DataStreamFramesParsedPerSec }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 0.001 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRetReqModeAddr, LibParams.DataStreamRetReqMode, new[]{ LibParams.DataStreamRetReqMode }, 
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            // The wait timeout is kept unscaled, while the retransmission interval below uses the
            // 0.001 factor.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamPacketWaitTimeoutAddr, LibParams.DataStreamPacketWaitTimeout, new[]{ LibParams.DataStreamPacketWaitTimeout }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRetrReqIntervalMinAddr, LibParams.DataStreamRetrReqIntervalMin, new[]{ LibParams.DataStreamRetrReqIntervalMin }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 0.001 }, getLibParam, setLibParam));
            // This count also carries the 0.001 factor, so a raw 3000 corresponds to 3.0.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRetrReqMaxAttemptsAddr, LibParams.DataStreamRetrReqMaxAttempts, new[]{ LibParams.DataStreamRetrReqMaxAttempts }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new [] { 0.001 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRetrReqsCountAddr, LibParams.DataStreamRetrReqsCount, new[]{ LibParams.DataStreamRetrReqsCount }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRetransPacketCountAddr, LibParams.DataStreamRetransPacketCount, new[]{ LibParams.DataStreamRetransPacketCount }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamNdasReceivedAddr, LibParams.DataStreamNdasReceived, new[]{ LibParams.DataStreamNdasReceived }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamRedundantPacketCountAddr, LibParams.DataStreamRedundantPacketCount, new[]{ LibParams.DataStreamRedundantPacketCount }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            // The receive timeout uses the 0.001 factor, and the receive buffer size below stays
            // unscaled.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataSockOptRcvtimeoAddr, LibParams.DataSockOptRcvtimeo, new[]{ LibParams.DataSockOptRcvtimeo }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 0.001 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataSockOptRcvbufAddr, LibParams.DataSockOptRcvbuf, new[]{ LibParams.DataSockOptRcvbuf }, 
                                           new []{ false }, new []{ (ulong)UInt32.MaxValue }, new []{ 1.0 }, getLibParam, setLibParam));
            // Lives at address 50, apart from the block 0 to 30. The address constants are used as
            // given, and nothing here keeps them contiguous.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamFrameCounterGapAddr, LibParams.DataStreamFrameCounterGap, new[]{ LibParams.DataStreamFrameCounterGap }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.CalcXYZAddr, LibParams.CalcXYZ, new[]{ LibParams.CalcXYZ }, 
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));
            // Flag true with the 56-bit mask. This is the only signed-flagged entry among the XYZ
            // parameters.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.OffsetForCalcXYZAddr, LibParams.OffsetForCalcXYZ, new[]{ LibParams.OffsetForCalcXYZ }, 
                                           new [] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.BilateralFilterWindowAddr, LibParams.BilateralFilterWindow, new[]{ LibParams.BilateralFilterWindow }, 
                                           new []{ false }, new []{ (ulong)0xFFFFFFFFFFFFFF }, new []{ 1.0 }, getLibParam, setLibParam));
            // Address 200. Lookup by address does not depend on the order in which entries are
            // added.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DataStreamAllowIncompleteFramesAddr, LibParams.DataStreamAllowIncompleteFrames, new[]{ LibParams.DataStreamAllowIncompleteFrames }, 
                                           new []{ false }, new []{ (ulong)1 }, new []{ 1.0 }, getLibParam, setLibParam));


            // debug
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugFlags01Addr, LibParams.DebugFlags01,
                new[] { "PrintPacketNumbers", "PrintMissingPackets", "SkipPacketParsing", "x", "PacketCounterMax", "x" },
                new bool[6],
                new[] { (ulong)0x0001, (ulong)0x0002, (ulong)0x0004, (ulong)0x00f8, (ulong)0x00fff00, (ulong)0xfffffff00000 },
                new[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 },
                getLibParam, setLibParam));
            // The factor 1.0/10000.0 gives a step of 0.0001, so a raw 12345 corresponds to 1.2345.
            // All ten debug values share this layout.
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue01Addr, LibParams.DebugValue01, new[]{ LibParams.DebugValue01 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue02Addr, LibParams.DebugValue02, new[]{ LibParams.DebugValue02 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue03Addr, LibParams.DebugValue03, new[]{ LibParams.DebugValue03 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue04Addr, LibParams.DebugValue04, new[]{ LibParams.DebugValue04 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue05Addr, LibParams.DebugValue05, new[]{ LibParams.DebugValue05 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue06Addr, LibParams.DebugValue06, new[]{ LibParams.DebugValue06 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue07Addr, LibParams.DebugValue07, new[]{ LibParams.DebugValue07 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue08Addr, LibParams.DebugValue08, new[]{ LibParams.DebugValue08 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue09Addr, LibParams.DebugValue09, new[]{ LibParams.DebugValue09 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));
            configs.Add(new RegisterConfig(LibParams.pf, LibParams.DebugValue10Addr, LibParams.DebugValue10, new[]{ LibParams.DebugValue10 }, 
                                           new[] { true }, new[] { (ulong)0xFFFFFFFFFFFFFF }, new[] { 1.0 / 10000.0 }, getLibParam, setLibParam));

            // The list is wrapped read-only, so callers cannot add or remove entries after
            // loading.
            registerConfigs = new ReadOnlyCollection<RegisterConfig>(configs);
        }

        /// <summary>
        /// Returns the register config with the given address, or null if there is none
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        internal static RegisterConfig getRregisterConfig(int address)
        {
            // Linear search over all entries. The first entry with a matching address wins, so a
            // duplicated address would hide any later entry. If the configs have not been loaded,
            // registerConfigs is null and the loop throws.
            foreach (RegisterConfig rc in registerConfigs)
            {
                if (rc.address == address)
                    return rc;
            }

            // An address with no entry, including the reserved ranges between the blocks, returns
            // null.
            return null;
        }

        #endregion
    }
}
