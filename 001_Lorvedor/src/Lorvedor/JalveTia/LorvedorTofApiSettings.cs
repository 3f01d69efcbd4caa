/*
 * Keeps one device's configuration together with values reported while it runs, on top of the
 * shared Settings base class. Each persisted option is a pair of public properties over one
 * backing setting object. The capitalised property exposes the stored form through targetVal and
 * setTarget. The lower-case property exposes the typed value through sourceVal and setSource.
 * Runtime values are plain fields whose setters go through setNotPersistent. The constructor calls
 * collectProperties only after every field initializer has run, so all setting objects already
 * exist when that call happens.
 */
using Lorvedor.Settings;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;

using Lorvedor.JalveTia.Enums;
using Lorvedor.JalveTia.Structs;
using Lorvedor.JalveTia.StaticClasses;
using static Lorvedor.JalveTia.StaticClasses.StaticValueConverters;
using static Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia
{
    /// <summary>
    /// Settings.Settings names the class inside the imported Lorvedor.Settings namespace. Inside
    /// namespace Lorvedor.JalveTia, a bare Settings would resolve to that namespace rather than to
    /// the class, so the qualified form is needed.
    /// </summary>
    public class LorvedorTofApiSettings: Settings.Settings
    {
        /// <summary>
        /// Backing fields for runtime properties in the NotPersistent region further down. Their
        /// setters hand them by reference to setNotPersistent instead of assigning them directly,
        /// so any storing happens inside that base method.
        /// </summary>
        private string pon_ = null;
        private UInt32 sequentialNr_ = 0;
        private PhysicalAddress macAddr_ = null;
        private UInt32 firmwareVersionMajor_ = 0;
        private UInt32 firmwareVersionMinor_ = 0;
        private UInt32 firmwareVersionNonFunc_ = 0;
        private UInt32 lorvedorStreamTotalFrameCount_ = 0;
        private float lorvedorStreamAutoPlaybackSpeed_ = 0.0f;
        /// <summary>
        /// This runtime frame mode is separate from the persisted configFrameMode pair. Both start
        /// at CurrentConfig, but nothing in this class copies one into the other.
        /// </summary>
        private FrameMode frameMode_ = FrameMode.CurrentConfig;
        private bool calcPhaseAmplitude_ = false;
        private bool alignWhiteWall_ = false;
        private bool undistort_ = false;
        private ConnectionState connectionState_ = ConnectionState.NoConfiguration;


        #region Persistent properties
        /// <summary>
        /// Stored form of the interface type. The setter passes its own name through nameof, so the
        /// name handed to setTarget still matches the property after a rename. Every capitalised
        /// persistent property below follows the same pattern with its own name.
        /// </summary>
        [Persistent]
        public string ConfigInterfaceType
        {
            get => configInterfaceType_.targetVal;
            set => configInterfaceType_.setTarget(value, nameof(ConfigInterfaceType));
        }

        /// <summary>
        /// Typed view over the same configInterfaceType_ object. Reads use sourceVal and writes use
        /// setSource, so the two properties of a pair never hold separate fields of their own.
        /// </summary>
        [Validated]
        public InterfaceType configInterfaceType
        {
            get => configInterfaceType_.sourceVal;
            set => configInterfaceType_.setSource(value);
        }

        /// <summary>
        /// The address is exposed here as text, while configUdpDataIpAddr below reads and writes it
        /// as an IPAddress from the same backing object.
        /// </summary>
        [Persistent]
        public string ConfigUdpDataIpAddr
        {
            get => configUdpDataIpAddr_.targetVal;
            set => configUdpDataIpAddr_.setTarget(value, nameof(ConfigUdpDataIpAddr));
        }

        public IPAddress configUdpDataIpAddr
        {
            get => configUdpDataIpAddr_.sourceVal;
            set => configUdpDataIpAddr_.setSource(value);
        }

        /// <summary>
        /// Ports are kept as text on this side and as UInt16 on the typed side, so a typed value
        /// cannot go beyond 65535.
        /// </summary>
        [Persistent]
        public string ConfigUdpDataPort
        {
            get => configUdpDataPort_.targetVal;
            set => configUdpDataPort_.setTarget(value, nameof(ConfigUdpDataPort));
        }

        [Validated]
        public UInt16 configUdpDataPort
        {
            get => configUdpDataPort_.sourceVal;
            set => configUdpDataPort_.setSource(value);
        }

        [Persistent]
        public string ConfigUdpControlOutPort
        {
            get => configUdpControlOutPort_.targetVal;
            set => configUdpControlOutPort_.setTarget(value, nameof(ConfigUdpControlOutPort));
        }

        [Validated]
        public UInt16 configUdpControlOutPort
        {
            get => configUdpControlOutPort_.sourceVal;
            set => configUdpControlOutPort_.setSource(value);
        }

        [Persistent]
        public string ConfigUdpControlInIpAddr
        {
            get => configUdpControlInIpAddr_.targetVal;
            set => configUdpControlInIpAddr_.setTarget(value, nameof(ConfigUdpControlInIpAddr));
        }

        [Validated]
        public IPAddress configUdpControlInIpAddr
        {
            get => configUdpControlInIpAddr_.sourceVal;
            set => configUdpControlInIpAddr_.setSource(value);
        }

        [Persistent]
        public string ConfigUdpControlInPort
        {
            get => configUdpControlInPort_.targetVal;
            set => configUdpControlInPort_.setTarget(value, nameof(ConfigUdpControlInPort));
        }

        [Validated]
        public UInt16 configUdpControlInPort
        {
            get => configUdpControlInPort_.sourceVal;
            set => configUdpControlInPort_.setSource(value);
        }

        [Persistent]
        public string ConfigDeviceIpAddr
        {
            get => configDeviceIpAddr_.targetVal;
            set => configDeviceIpAddr_.setTarget(value, nameof(ConfigDeviceIpAddr));
        }

        [Validated]
        public IPAddress configDeviceIpAddr
        {
            get => configDeviceIpAddr_.sourceVal;
            set => configDeviceIpAddr_.setSource(value);
        }

        [Persistent]
        public string ConfigTcpControlPort
        {
            get => configTcpControlPort_.targetVal;
            set => configTcpControlPort_.setTarget(value, nameof(ConfigTcpControlPort));
        }

        [Validated]
        public UInt16 configTcpControlPort
        {
            get => configTcpControlPort_.sourceVal;
            set => configTcpControlPort_.setSource(value);
        }

        /// <summary>
        /// The serial number is a string on both sides. Its backing object still carries the regex
        /// validation defined with configSerialNr_ below.
        /// </summary>
        [Persistent]
        public string ConfigSerialNr
        {
            get => configSerialNr_.targetVal;
            set => configSerialNr_.setTarget(value, nameof(ConfigSerialNr));
        }

        [Validated]
        public string configSerialNr
        {
            get => configSerialNr_.sourceVal;
            set => configSerialNr_.setSource(value);
        }

        [Persistent]
        public string ConfigUartPortName
        {
            get => configUartPortName_.targetVal;
            set => configUartPortName_.setTarget(value, nameof(ConfigUartPortName));
        }

        [Validated]
        public string configUartPortName
        {
            get => configUartPortName_.sourceVal;
            set => configUartPortName_.setSource(value);
        }

        [Persistent]
        public string ConfigUartBaudRate
        {
            get => configUartBaudRate_.targetVal;
            set => configUartBaudRate_.setTarget(value, nameof(ConfigUartBaudRate));
        }

        [Validated]
        public UInt32 configUartBaudRate
        {
            get => configUartBaudRate_.sourceVal;
            set => configUartBaudRate_.setSource(value);
        }

        [Persistent]
        public string ConfigUartDataBits
        {
            get => configUartDataBits_.targetVal;
            set => configUartDataBits_.setTarget(value, nameof(ConfigUartDataBits));
        }

        [Validated]
        public byte configUartDataBits
        {
            get => configUartDataBits_.sourceVal;
            set => configUartDataBits_.setSource(value);
        }

        [Persistent]
        public string ConfigUartStopBits
        {
            get => configUartStopBits_.targetVal;
            set => configUartStopBits_.setTarget(value, nameof(ConfigUartStopBits));
        }

        /// <summary>
        /// StopBits and Parity are the System.IO.Ports enums, so the typed values can be passed
        /// directly to a serial port object.
        /// </summary>
        [Validated]
        public StopBits configUartStopBits
        {
            get => configUartStopBits_.sourceVal;
            set => configUartStopBits_.setSource(value);
        }

        [Persistent]
        public string ConfigUartParity
        {
            get => configUartParity_.targetVal;
            set => configUartParity_.setTarget(value, nameof(ConfigUartParity));
        }

        [Validated]
        public Parity configUartParity
        {
            get => configUartParity_.sourceVal;
            set => configUartParity_.setSource(value);
        }

        [Persistent]
        public string ConfigUartTransmitterAddress
        {
            get => configUartTransmitterAddress_.targetVal;
            set => configUartTransmitterAddress_.setTarget(value, nameof(ConfigUartTransmitterAddress));
        }

        [Validated]
        public byte configUartTransmitterAddress
        {
            get => configUartTransmitterAddress_.sourceVal;
            set => configUartTransmitterAddress_.setSource(value);
        }

        [Persistent]
        public string ConfigUartReceiverAddress
        {
            get => configUartReceiverAddress_.targetVal;
            set => configUartReceiverAddress_.setTarget(value, nameof(ConfigUartReceiverAddress));
        }

        [Validated]
        public byte configUartReceiverAddress
        {
            get => configUartReceiverAddress_.sourceVal;
            set => configUartReceiverAddress_.setSource(value);
        }

        [Persistent]
        public string ConfigBltstreamFilename
        {
            get => configBltstreamFilename_.targetVal;
            set => configBltstreamFilename_.setTarget(value, nameof(ConfigBltstreamFilename));
        }

        [Validated]
        public string configBltstreamFilename
        {
            get => configBltstreamFilename_.sourceVal;
            set => configBltstreamFilename_.setSource(value);
        }

        /// <summary>
        /// This pair holds the configured frame mode. The FrameMode runtime property further down
        /// holds a separate value.
        /// </summary>
        [Persistent]
        public string ConfigFrameMode
        {
            get => configFrameMode_.targetVal;
            set => configFrameMode_.setTarget(value, nameof(ConfigFrameMode));
        }

        [Validated]
        public FrameMode configFrameMode
        {
            get => configFrameMode_.sourceVal;
            set => configFrameMode_.setSource(value);
        }

        [Persistent]
        public string ConfigFrameQueueLength
        {
            get => configFrameQueueLength_.targetVal;
            set => configFrameQueueLength_.setTarget(value, nameof(ConfigFrameQueueLength));
        }

        [Validated]
        public UInt16 configFrameQueueLength
        {
            get => configFrameQueueLength_.sourceVal;
            set => configFrameQueueLength_.setSource(value);
        }

        [Persistent]
        public string ConfigFrameQueueMode
        {
            get => configFrameQueueMode_.targetVal;
            set => configFrameQueueMode_.setTarget(value, nameof(ConfigFrameQueueMode));
        }

        [Validated]
        public QueueMode configFrameQueueMode
        {
            get => configFrameQueueMode_.sourceVal;
            set => configFrameQueueMode_.setSource(value);
        }

        [Persistent]
        public string ConfigAverageWindowLength
        {
            get => configAverageWindowLength_.targetVal;
            set => configAverageWindowLength_.setTarget(value, nameof(ConfigAverageWindowLength));
        }
 
        [Validated]
        public UInt16 configAverageWindowLength
        {
            get => configAverageWindowLength_.sourceVal;
            set => configAverageWindowLength_.setSource(value);
        }

        [Persistent]
        public string ConfigLensCalibrationFilename
        {
            get => configLensCalibrationFilename_.targetVal;
            set => configLensCalibrationFilename_.setTarget(value, nameof(ConfigLensCalibrationFilename));
        }

        [Validated]
        public string configLensCalibrationFilename
        {
            get => configLensCalibrationFilename_.sourceVal;
            set => configLensCalibrationFilename_.setSource(value);
        }

        [Persistent]
        public string ConfigZFactorsFilename
        {
            get => configZFactorsFilename_.targetVal;
            set => configZFactorsFilename_.setTarget(value, nameof(ConfigZFactorsFilename));
        }

        [Validated]
        public string configZFactorsFilename
        {
            get => configZFactorsFilename_.sourceVal;
            set => configZFactorsFilename_.setSource(value);
        }

        [Persistent]
        public string ConfigVerbosity
        {
            get => configVerbosity_.targetVal;
            set => configVerbosity_.setTarget(value, nameof(ConfigVerbosity));
        }

        [Validated]
        public byte configVerbosity
        {
            get => configVerbosity_.sourceVal;
            set => configVerbosity_.setSource(value);
        }

        [Persistent]
        public string ConfigInfoEventFilename
        {
            get => configInfoEventFilename_.targetVal;
            set => configInfoEventFilename_.setTarget(value, nameof(ConfigInfoEventFilename));
        }

        [Validated]
        public string configInfoEventFilename
        {
            get => configInfoEventFilename_.sourceVal;
            set => configInfoEventFilename_.setSource(value);
        }

        /// <summary>
        /// Unlike the string-backed pairs above, this property and the five after it are typed bool
        /// or float on both sides, because their backing objects are SettingPlain rather than a
        /// string-converting setting.
        /// </summary>
        [Persistent]
        public bool ConfigUseFrameArrived
        {
            get => configUseFrameArrived_.targetVal;
            set => configUseFrameArrived_.setTarget(value, nameof(ConfigUseFrameArrived));
        }

        [Validated]
        public bool configUseFrameArrived
        {
            get => configUseFrameArrived_.sourceVal;
            set => configUseFrameArrived_.setSource(value);
        }

        [Persistent]
        public bool ConfigPollViaGetFrame
        {
            get => configPollViaGetFrame_.targetVal;
            set => configPollViaGetFrame_.setTarget(value, nameof(ConfigPollViaGetFrame));
        }

        [Validated]
        public bool configPollViaGetFrame
        {
            get => configPollViaGetFrame_.sourceVal;
            set => configPollViaGetFrame_.setSource(value);
        }

        [Persistent]
        public bool ConfigTriggerGetFrameLoop
        {
            get => configTriggerGetFrameLoop_.targetVal;
            set => configTriggerGetFrameLoop_.setTarget(value, nameof(ConfigTriggerGetFrameLoop));
        }

        [Validated]
        public bool configTriggerGetFrameLoop
        {
            get => configTriggerGetFrameLoop_.sourceVal;
            set => configTriggerGetFrameLoop_.setSource(value);
        }

        [Persistent]
        public bool MirrorData
        {
            get => mirrorData_.targetVal;
            set => mirrorData_.setTarget(value, nameof(MirrorData));
        }

        [Validated]
        public bool mirrorData
        {
            get => mirrorData_.sourceVal;
            set => mirrorData_.setSource(value);
        }

        [Persistent]
        public bool Rotate180Data
        {
            get => rotate180Data_.targetVal;
            set => rotate180Data_.setTarget(value, nameof(Rotate180Data));
        }

        [Validated]
        public bool rotate180Data
        {
            get => rotate180Data_.sourceVal;
            set => rotate180Data_.setSource(value);
        }

        /// <summary>
        /// Persisted speed, kept apart from the runtime LorvedorStreamAutoPlaybackSpeed. This one
        /// defaults to 1.0 while the runtime field starts at 0.0, and this class never copies
        /// between them.
        /// </summary>
        [Persistent]
        public float LorvedorStreamAutoPlaybackSpeedBeforePause
        {
            get => lorvedorStreamAutoPlaybackSpeedBeforePause_.targetVal;
            set => lorvedorStreamAutoPlaybackSpeedBeforePause_.setTarget(value, nameof(LorvedorStreamAutoPlaybackSpeedBeforePause));
        }

        [Validated]
        public float lorvedorStreamAutoPlaybackSpeedBeforePause
        {
            get => lorvedorStreamAutoPlaybackSpeedBeforePause_.sourceVal;
            set => lorvedorStreamAutoPlaybackSpeedBeforePause_.setSource(value);
        }


        /// <summary>
        /// Only this enum setting is given explicit converters: toString and toInterfaceType, which
        /// come from the static imports at the top of the file. The other enum settings use the
        /// two-argument constructor.
        /// </summary>
        SettingEnumString<InterfaceType> configInterfaceType_ =
            new SettingEnumString<InterfaceType>(
                InterfaceType.Ethernet, InterfaceType.None,
                toString, toInterfaceType);

        /// <summary>
        /// Defaults to the shared static address defaultConfigUdpDataIpAddr, declared at the end of
        /// this region.
        /// </summary>
        [Validated]
        SettingObjectString<IPAddress> configUdpDataIpAddr_ =
            new SettingObjectString<IPAddress>(
                defaultConfigUdpDataIpAddr);

        /// <summary>
        /// Built with 10002, 0, 1 and 65535. The last two values span every UInt16 except 0. The
        /// other UInt16 port settings use the same last three arguments and differ only in the
        /// first.
        /// </summary>
        SettingNumberString<UInt16> configUdpDataPort_ =
            new SettingNumberString<UInt16>(
                10002, 0, 1, 65535);

        SettingNumberString<UInt16> configUdpControlOutPort_ =
            new SettingNumberString<UInt16>(
                10003, 0, 1, 65535);

        /// <summary>
        /// The only IP setting created with null instead of a default address.
        /// </summary>
        SettingObjectString<IPAddress> configUdpControlInIpAddr_ =
            new SettingObjectString<IPAddress>(null);

        SettingNumberString<UInt16> configUdpControlInPort_ =
            new SettingNumberString<UInt16>(
                0, 0, 1, 65535);

        /// <summary>
        /// Protected, unlike most backing objects here, so derived classes can reach the device
        /// address setting directly instead of only through its properties.
        /// </summary>
        protected SettingObjectString<IPAddress> configDeviceIpAddr_ =
            new SettingObjectString<IPAddress>(defaultConfigDeviceIpAddr);

        SettingNumberString<UInt16> configTcpControlPort_ =
            new SettingNumberString<UInt16>(
                10001, 0, 1, 65535);

        /// <summary>
        /// The validation delegate returns an error message for a bad value and null for an
        /// accepted one.
        /// </summary>
        SettingStringString configSerialNr_ =
            new SettingStringString(
                validation: nr =>
                {
                    // Requires groups of 3, 4, 1 and 1 to 6 digits joined by hyphens, with
                    // surrounding whitespace allowed. For example, " 123-4567-8-90 " passes.
                    // "123-4567-8-1234567" fails because its last group has seven digits, and
                    // "123-45678-9-1" fails because its second group has five.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(
                            nr, @"^\s*\d{3}-\d{4}-\d-\d{1,6}\s*$"))
                        return "Not a valid serial number (###-####-#-######)";
                    else return null;
                });

        /// <summary>
        /// Constructed with no arguments and no validation, unlike the other string settings in
        /// this class.
        /// </summary>
        SettingStringString configUartPortName_ =
            new SettingStringString();

        /// <summary>
        /// Built with 115200, 0, 1 and 256000. Here the last argument is 256000 rather than the
        /// type's maximum.
        /// </summary>
        SettingNumberString<UInt32> configUartBaudRate_ =
            new SettingNumberString<UInt32>(
                115200, 0, 1, 256000);

        /// <summary>
        /// Built with 8, 0, 1 and 8, so the final two arguments fall between 1 and 8.
        /// </summary>
        SettingNumberString<byte> configUartDataBits_ =
            new SettingNumberString<byte>(
                8, 0, 1, 8);

        /// <summary>
        /// The same enum member is passed for both constructor arguments here, as it is for Parity,
        /// FrameMode and QueueMode. InterfaceType is the only enum setting whose two values differ.
        /// </summary>
        SettingEnumString<StopBits> configUartStopBits_ =
            new SettingEnumString<StopBits>(
                StopBits.One, StopBits.One);

        SettingEnumString<Parity> configUartParity_ =
            new SettingEnumString<Parity>(
                Parity.None, Parity.None);

        /// <summary>
        /// Built with 254, 0, 0 and 254. The receiver address below uses the same 0 and 254 but
        /// starts at 0, so byte value 255 is outside both.
        /// </summary>
        SettingNumberString<byte> configUartTransmitterAddress_ =
            new SettingNumberString<byte>(
                254, 0, 0, 254);

        SettingNumberString<byte> configUartReceiverAddress_ =
            new SettingNumberString<byte>(
                0, 0, 0, 254);

        /// <summary>
        /// Protected like configDeviceIpAddr_. It shares Validation.fileExistsValidation with the
        /// lens calibration, z-factors and info event filename settings, making these four the only
        /// settings checked that way.
        /// </summary>
        protected SettingStringString configBltstreamFilename_ =
            new SettingStringString(
                validation: Validation.fileExistsValidation);

        SettingEnumString<FrameMode> configFrameMode_ =
            new SettingEnumString<FrameMode>(
                FrameMode.CurrentConfig, FrameMode.CurrentConfig);

        /// <summary>
        /// The frame queue length and the averaging window are both UInt16 and start at 0. The
        /// third constructor argument is 1 for the queue length and 0 for the window.
        /// </summary>
        SettingNumberString<UInt16> configFrameQueueLength_ =
            new SettingNumberString<UInt16>(
                0, 0, 1, 65535);

        SettingEnumString<QueueMode> configFrameQueueMode_ =
            new SettingEnumString<QueueMode>(
                QueueMode.DoNotQueue, QueueMode.DoNotQueue);

        SettingNumberString<UInt16> configAverageWindowLength_ =
            new SettingNumberString<UInt16>(
                0, 0, 0, 65535);

        SettingStringString configLensCalibrationFilename_ =
            new SettingStringString(
                    validation: Validation.fileExistsValidation);

        SettingStringString configZFactorsFilename_ =
            new SettingStringString(
                    validation: Validation.fileExistsValidation);

        /// <summary>
        /// Built with 5, 0, 0 and 255, so the final two arguments cover every byte value.
        /// </summary>
        SettingNumberString<byte> configVerbosity_ =
            new SettingNumberString<byte>(
                5, 0, 0, 255);

        SettingStringString configInfoEventFilename_ =
            new SettingStringString(
                validation: Validation.fileExistsValidation);

        /// <summary>
        /// Of the five bool settings, only this one starts true. Polling, the trigger loop,
        /// mirroring and 180-degree rotation all start false.
        /// </summary>
        SettingPlain<bool> configUseFrameArrived_ =
            new SettingPlain<bool>(true);

        SettingPlain<bool> configPollViaGetFrame_ =
            new SettingPlain<bool>(false);

        SettingPlain<bool> configTriggerGetFrameLoop_ =
            new SettingPlain<bool>(false);

        SettingPlain<bool> mirrorData_ =
            new SettingPlain<bool>(false);

        SettingPlain<bool> rotate180Data_ =
            new SettingPlain<bool>(false);

        SettingPlain<float> lorvedorStreamAutoPlaybackSpeedBeforePause_ =
            new SettingPlain<float>(1.0f);

        static readonly IPAddress defaultConfigUdpDataIpAddr =
            new IPAddress(new byte[] { 224, 0, 0, 1 });

        static readonly IPAddress defaultConfigDeviceIpAddr =
            new IPAddress(new byte[] { 192, 168, 0, 10 });

        #endregion

        #region Runtime properties
        /// <summary>
        /// Runtime values start here. Each one is a plain field wrapped by a property marked
        /// NotPersistent whose setter routes through setNotPersistent.
        /// </summary>
        [NotPersistent]
        public int DeviceType
        {
            get => deviceType_;
            set => setNotPersistent(ref deviceType_, value);
        }

        /// <summary>
        /// Starts at -1, as do lorvedorStreamPos_ and frameRate_. These are the runtime fields
        /// whose signed types allow a start value below zero, unlike the UInt32 fields, which start
        /// at 0.
        /// </summary>
        private int deviceType_ = -1;

        /// <summary>
        /// pon_ starts null, so readers see null until a setter runs.
        /// </summary>
        [NotPersistent]
        public string Pon
        {
            get => pon_;
            set => setNotPersistent(ref pon_, value);
        }

        [NotPersistent]
        public UInt32 SequentialNr
        {
            get => sequentialNr_;
            set => setNotPersistent(ref sequentialNr_, value);
        }

        /// <summary>
        /// PhysicalAddress comes from System.Net.NetworkInformation. The backing field starts null
        /// rather than holding an empty address.
        /// </summary>
        [NotPersistent]
        public PhysicalAddress MacAddr
        {
            get => macAddr_;
            set => setNotPersistent(ref macAddr_, value);
        }

        /// <summary>
        /// Firmware version is kept as three separate UInt32 values: major, minor and the one below
        /// it. Each is set independently through setNotPersistent.
        /// </summary>
        [NotPersistent]
        public UInt32 FirmwareVersionMajor
        {
            get => firmwareVersionMajor_;
            set => setNotPersistent(
                ref firmwareVersionMajor_, value);
        }

        [NotPersistent]
        public UInt32 FirmwareVersionMinor
        {
            get => firmwareVersionMinor_;
            set => setNotPersistent(
                ref firmwareVersionMinor_, value);
        }

        [NotPersistent]
        public UInt32 FirmwareVersionNonFunc
        {
            get => firmwareVersionNonFunc_;
            set => setNotPersistent(
                ref firmwareVersionNonFunc_, value);
        }

        /// <summary>
        /// The total count is UInt32 and starts at 0, while the stream position below is an int
        /// that starts at -1. Comparisons between them mix signed and unsigned types.
        /// </summary>
        [NotPersistent]
        public UInt32 LorvedorStreamTotalFrameCount
        {
            get => lorvedorStreamTotalFrameCount_;
            set => setNotPersistent(
                ref lorvedorStreamTotalFrameCount_, value);
        }

        [NotPersistent]
        public int LorvedorStreamPos
        {
            get => lorvedorStreamPos_;
            set => setNotPersistent(ref lorvedorStreamPos_, value);
        }

        int lorvedorStreamPos_ = -1;

        /// <summary>
        /// Runtime speed, starting at 0.0, separate from the persisted
        /// LorvedorStreamAutoPlaybackSpeedBeforePause pair.
        /// </summary>
        [NotPersistent]
        public float LorvedorStreamAutoPlaybackSpeed
        {
            get => lorvedorStreamAutoPlaybackSpeed_;
            set => setNotPersistent(
                ref lorvedorStreamAutoPlaybackSpeed_, value);
        }

        /// <summary>
        /// The setter replaces the whole dictionary through setNotPersistent. Editing entries of
        /// the returned dictionary does not pass through the setter.
        /// </summary>
        [NotPersistent]
        public Dictionary<ChannelId, double[]> ValuesToIgnore
        {
            get => valuesToIgnore_;
            set => setNotPersistent(
                ref valuesToIgnore_, value);
        }

        /// <summary>
        /// Takes Item1 of the tuple from Helper.getValuesToIgnore. The initializer for
        /// valuesToIgnoreColors_ below makes a second, separate call and keeps Item2, so the two
        /// fields come from different calls.
        /// </summary>
        Dictionary<ChannelId, double[]> valuesToIgnore_ =
            Helper.getValuesToIgnore().Item1;

        [NotPersistent]
        public Dictionary<string, Dictionary<ChannelId, ColorValuePair[]>> ValuesToIgnoreColors
        {
            get => valuesToIgnoreColors_;
            set => setNotPersistent(
                ref valuesToIgnoreColors_, value);
        }

        /// <summary>
        /// Starts with a single entry whose key is the empty string. Its value is the Item2
        /// dictionary from that second getValuesToIgnore call.
        /// </summary>
        Dictionary<string, Dictionary<ChannelId, ColorValuePair[]>> valuesToIgnoreColors_ =
            new Dictionary<string, Dictionary<ChannelId, ColorValuePair[]>>
            {
                {"", Helper.getValuesToIgnore().Item2}
            };

        [NotPersistent]
        public FrameMode FrameMode
        {
            get => frameMode_;
            set => setNotPersistent(ref frameMode_, value);
        }

        /// <summary>
        /// The field is declared after this property. That is allowed, because field initializers
        /// run in text order regardless of where the properties that use them are declared.
        /// </summary>
        [NotPersistent]
        public float FrameRate
        {
            get => frameRate_;
            set => setNotPersistent(ref frameRate_, value);
        }

        float frameRate_ = -1.0f;

        [NotPersistent]
        public bool CalcPhaseAmplitude
        {
            get => calcPhaseAmplitude_;
            set => setNotPersistent(
                ref calcPhaseAmplitude_, value);
        }

        [NotPersistent]
        public bool AlignWhiteWall
        {
            get => alignWhiteWall_;
            set => setNotPersistent(
                ref alignWhiteWall_, value);
        }

        /// <summary>
        /// The intrinsic and extrinsic lists start empty rather than null, so readers can iterate
        /// them before any setter has run.
        /// </summary>
        [NotPersistent]
        public List<IntrinsicData> IntrinsicData
        {
            get => intrinsicData_;
            set => setNotPersistent(
                ref intrinsicData_, value);
        }

        List<IntrinsicData> intrinsicData_ =
            new List<IntrinsicData>();

        [NotPersistent]
        public List<ExtrinsicData> ExtrinsicData
        {
            get => extrinsicData_;
            set => setNotPersistent(
                ref extrinsicData_, value);
        }

        List<ExtrinsicData> extrinsicData_ =
            new List<ExtrinsicData>();

        [NotPersistent]
        public bool Undistort
        {
            get => undistort_;
            set => setNotPersistent(ref undistort_, value);
        }

        /// <summary>
        /// Starts as "Connect" and changes only through this setter, alongside ConnectionState.
        /// </summary>
        [NotPersistent]
        public string ConnectionText
        {
            get => connectionText_;
            set => setNotPersistent(ref connectionText_, value);
        }

        string connectionText_ = "Connect";

        /// <summary>
        /// The backing field starts at NoConfiguration, declared with the other runtime fields at
        /// the top of the class.
        /// </summary>
        [NotPersistent]
        public ConnectionState ConnectionState
        {
            get => connectionState_;
            set => setNotPersistent(ref connectionState_, value);
        }

        /// <summary>
        /// Get-only, with a private backing field that no code in this class reassigns. The same
        /// list instance lasts for the object's lifetime, and callers can only change its contents.
        /// </summary>
        [NotPersistent]
        public List<RegisterConfig> RegisterConfigs
        {
            get => registerConfigs_;
        }

        List<RegisterConfig> registerConfigs_ =
            new List<RegisterConfig>();
        #endregion

        /// <summary>
        /// C# runs every instance field initializer, creating all setting objects and runtime
        /// defaults, before base() and then this body. So collectProperties sees fully built
        /// fields.
        /// </summary>
        public LorvedorTofApiSettings()
            : base()
        {
            collectProperties();
        }
    }
}
