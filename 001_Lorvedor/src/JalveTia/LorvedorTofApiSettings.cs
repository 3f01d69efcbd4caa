/*
 * Holds the configuration and runtime state of one Lorvedor ToF device connection as a Settings
 * subclass. Persistent values are typed setting objects: each is exposed through a property that
 * reads targetVal and writes via setTarget, so the base class stores them by property name and the
 * field keeps its own name, default and validation. Runtime facts about the connected device, the
 * frame stream and calibration live in plain backing fields written through setNotPersistent and
 * are never saved. The register configuration list changes only through the add and remove
 * methods, which revalidate and then raise matching events. ConnectionState is not stored here but
 * read live from the API object passed to the constructor.
 */
namespace JalveTia
{
	using System;
	using System.Collections.Generic;
	using System.IO.Ports;
	using System.Linq;
	using System.Net;
	using ZalneDex;
	using Lorvedor.Settings;
	using global::JalveTia.C;
	using global::JalveTia.Classes;
	using global::JalveTia.Enums;

	public class LorvedorTofApiSettings: Settings
	{
		/// <summary>
		/// API object whose connectionState backs the ConnectionState property; it is set once in
		/// the constructor.
		/// </summary>
		private LorvedorTofApi lorvedorTofApi_;

		public LorvedorTofApiSettings(LorvedorTofApi lorvedorTofApi, string typeName) : base(typeName)
		{
			this.lorvedorTofApi_ = lorvedorTofApi;
			// An interface name is accepted only if it equals the string form of one of the
			// SupportedInterfaceTypes entries; otherwise the lambda returns an error text, and
			// null means valid. The lambda reads the list each time it runs, so replacing
			// SupportedInterfaceTypes later changes what passes. While the list is empty, as it is
			// after construction, every name is rejected.
			this.configInterfaceType.setValidation(x => this.SupportedInterfaceTypes.Select(ZalneDex.Utils.enumToString).Contains(x) ? null : $"Interface {x} not supported");
		}

		/// <summary>
		/// Static and shared by all instances: the per-user roaming application data folder with a
		/// fixed subfolder appended, built once when the type is first used.
		/// </summary>
		public static string appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro");

		// note: names have to be unique
		[Persistent] public string ConfigInterfaceType { get => this.configInterfaceType.targetVal; set => this.configInterfaceType.setTarget(value); }
		/// <summary>
		/// Network, serial and filename settings are exposed as strings even when the underlying
		/// setting is numeric or an IPAddress. Callers read and write the text form, and conversion
		/// and range checks happen inside the setting object.
		/// </summary>
		[Persistent] public string ConfigUdpDataIpAddr { get => this.configUdpDataIpAddr.targetVal; set => this.configUdpDataIpAddr.setTarget(value); }
		[Persistent] public string ConfigUdpDataPort { get => this.configUdpDataPort.targetVal; set => this.configUdpDataPort.setTarget(value); }
		[Persistent] public string ConfigUdpControlOutPort { get => this.configUdpControlOutPort.targetVal; set => this.configUdpControlOutPort.setTarget(value); }
		[Persistent] public string ConfigUdpControlInIpAddr { get => this.configUdpControlInIpAddr.targetVal; set => this.configUdpControlInIpAddr.setTarget(value); }
		[Persistent] public string ConfigUdpControlInPort { get => this.configUdpControlInPort.targetVal; set => this.configUdpControlInPort.setTarget(value); }
		[Persistent] public string ConfigDeviceIpAddr { get => this.configDeviceIpAddr.targetVal; set => this.configDeviceIpAddr.setTarget(value); }
		[Persistent] public string ConfigTcpControlPort { get => this.configTcpControlPort.targetVal; set => this.configTcpControlPort.setTarget(value); }
		[Persistent] public string ConfigSerialNr { get => this.configSerialNr.targetVal; set => this.configSerialNr.setTarget(value); }
		[Persistent] public string ConfigUartPortName { get => this.configUartPortName.targetVal; set => this.configUartPortName.setTarget(value); }
		[Persistent] public string ConfigUartBaudRate { get => this.configUartBaudRate.targetVal; set => this.configUartBaudRate.setTarget(value); }
		[Persistent] public string ConfigUartDataBits { get => this.configUartDataBits.targetVal; set => this.configUartDataBits.setTarget(value); }
		[Persistent] public string ConfigUartStopBits { get => this.configUartStopBits.targetVal; set => this.configUartStopBits.setTarget(value); }
		[Persistent] public string ConfigUartParity { get => this.configUartParity.targetVal; set => this.configUartParity.setTarget(value); }
		[Persistent] public string ConfigUartTransmitterAddress { get => this.configUartTransmitterAddress.targetVal; set => this.configUartTransmitterAddress.setTarget(value); }
		[Persistent] public string ConfigUartReceiverAddress { get => this.configUartReceiverAddress.targetVal; set => this.configUartReceiverAddress.setTarget(value); }
		[Persistent] public string ConfigBltstreamFilename { get => this.configBltstreamFilename.targetVal; set => this.configBltstreamFilename.setTarget(value); }
		[Persistent] public string ConfigFrameMode { get => this.configFrameMode.targetVal; set => this.configFrameMode.setTarget(value); }
		[Persistent] public string ConfigFrameQueueLength { get => this.configFrameQueueLength.targetVal; set => this.configFrameQueueLength.setTarget(value); }
		[Persistent] public string ConfigFrameQueueMode { get => this.configFrameQueueMode.targetVal; set => this.configFrameQueueMode.setTarget(value); }
		[Persistent] public string ConfigAverageWindowLength { get => this.configAverageWindowLength.targetVal; set => this.configAverageWindowLength.setTarget(value); }
		[Persistent] public string ConfigLensCalibrationFilename { get => this.configLensCalibrationFilename.targetVal; set => this.configLensCalibrationFilename.setTarget(value); }
		[Persistent] public string ConfigZFactorsFilename { get => this.configZFactorsFilename.targetVal; set => this.configZFactorsFilename.setTarget(value); }
		[Persistent] public string ConfigVerbosity { get => this.configVerbosity.targetVal; set => this.configVerbosity.setTarget(value); }
		[Persistent] public string ConfigInfoEventFilename { get => this.configInfoEventFilename.targetVal; set => this.configInfoEventFilename.setTarget(value); }
		/// <summary>
		/// Flags and the playback speed use SettingPlain, so these properties carry the typed value
		/// directly rather than a string.
		/// </summary>
		[Persistent] public bool ConfigUseFrameArrived { get => this.configUseFrameArrived.targetVal; set => this.configUseFrameArrived.setTarget(value); }
		[Persistent] public bool ConfigUdpDataAutoConfig { get => this.configUdpDataAutoConfig.targetVal; set => this.configUdpDataAutoConfig.setTarget(value); }
		[Persistent] public bool PollViaGetFrame { get => this.pollViaGetFrame.targetVal; set => this.pollViaGetFrame.setTarget(value); }
		[Persistent] public bool TriggerGetFrameLoop { get => this.triggerGetFrameLoop.targetVal; set => this.triggerGetFrameLoop.setTarget(value); }
		[Persistent] public bool MirrorData { get => this.mirrorData.targetVal; set => this.mirrorData.setTarget(value); }
		[Persistent] public bool Rotate180Data { get => this.rotate180Data.targetVal; set => this.rotate180Data.setTarget(value); }
		[Persistent] public float LorvedorStreamAutoPlaybackSpeedBeforePause { get => this.lorvedorStreamAutoPlaybackSpeedBeforePause.targetVal; set => this.lorvedorStreamAutoPlaybackSpeedBeforePause.setTarget(value); }
		[Persistent] public string ExtDataRotX { get => this.extDataRotX.targetVal; set => this.extDataRotX.setTarget(value); }
		[Persistent] public string ExtDataRotY { get => this.extDataRotY.targetVal; set => this.extDataRotY.setTarget(value); }
		[Persistent] public string ExtDataRotZ { get => this.extDataRotZ.targetVal; set => this.extDataRotZ.setTarget(value); }
		[Persistent] public string ExtDataTrlX { get => this.extDataTrlX.targetVal; set => this.extDataTrlX.setTarget(value); }
		[Persistent] public string ExtDataTrlY { get => this.extDataTrlY.targetVal; set => this.extDataTrlY.setTarget(value); }
		[Persistent] public string ExtDataTrlZ { get => this.extDataTrlZ.targetVal; set => this.extDataTrlZ.setTarget(value); }

		// note: names must not conflict with persistent name
		public readonly SettingEnumString<InterfaceType> configInterfaceType = new SettingEnumString<InterfaceType>(InterfaceType.Ethernet, InterfaceType.None, name: nameof(configInterfaceType));
		public readonly SettingObjectString<IPAddress> configUdpDataIpAddr = new SettingObjectString<IPAddress>(new IPAddress(new [] { (byte)224, (byte)0, (byte)0, (byte)1 }), name: nameof(configUdpDataIpAddr));
		public readonly SettingNumberString<ushort> configUdpDataPort = new SettingNumberString<ushort>(10002, 0, 1, ushort.MaxValue, name: nameof(configUdpDataPort));
		public readonly SettingNumberString<ushort> configUdpControlOutPort = new SettingNumberString<ushort>(10003, 0, 1, ushort.MaxValue, name: nameof(configUdpControlOutPort));
		/// <summary>
		/// No default value is given here, unlike the other address settings, so the initial value
		/// is whatever SettingObjectString uses when none is passed.
		/// </summary>
		public readonly SettingObjectString<IPAddress> configUdpControlInIpAddr = new SettingObjectString<IPAddress>(name: nameof(configUdpControlInIpAddr));
		public readonly SettingNumberString<ushort> configUdpControlInPort = new SettingNumberString<ushort>(0, 0, 1, ushort.MaxValue, name: nameof(configUdpControlInPort));
		public readonly SettingObjectString<IPAddress> configDeviceIpAddr = new SettingObjectString<IPAddress>(new IPAddress(new [] { (byte)192, (byte)168, (byte)0, (byte)10 }), name: nameof(configDeviceIpAddr));
		public readonly SettingNumberString<ushort> configTcpControlPort = new SettingNumberString<ushort>(10001, 0, 1, ushort.MaxValue, name: nameof(configTcpControlPort));
		/// <summary>
		/// Accepts three digits, four digits, one digit and one to six digits joined by hyphens,
		/// with optional whitespace around them. For example, " 123-4567-8-90 " passes, while
		/// "123-4567-89-0" fails because the third group has two digits. The error text is returned
		/// for any non-matching value.
		/// </summary>
		public readonly SettingStringString configSerialNr = new SettingStringString(null, nr => System.Text.RegularExpressions.Regex.IsMatch(nr, @"^\s*\d{3}-\d{4}-\d-\d{1,6}\s*$") ? null : "Not a valid serial number (###-####-#-######)", name: nameof(configSerialNr));
		public readonly SettingStringString configUartPortName = new SettingStringString(name: nameof(configUartPortName));
		/// <summary>
		/// Baud rate defaults to 115200, and 256000 is the largest value passed to the setting.
		/// </summary>
		public readonly SettingNumberString<uint> configUartBaudRate = new SettingNumberString<uint>(115200, 0, 1, 256000, name: nameof(configUartBaudRate));
		/// <summary>
		/// Data bits default to 8, which is also the largest value passed.
		/// </summary>
		public readonly SettingNumberString<byte> configUartDataBits = new SettingNumberString<byte>(8, 0, 1, 8, name: nameof(configUartDataBits));
		/// <summary>
		/// Stop bits and parity use the System.IO.Ports enums, so their string forms are the enum
		/// member names.
		/// </summary>
		public readonly SettingEnumString<StopBits> configUartStopBits = new SettingEnumString<StopBits>(StopBits.One, StopBits.One, name: nameof(configUartStopBits));
		public readonly SettingEnumString<Parity> configUartParity = new SettingEnumString<Parity>(Parity.None, Parity.None, name: nameof(configUartParity));
		/// <summary>
		/// Transmitter and receiver addresses share the bounds 0 and 254; the transmitter defaults
		/// to 254 and the receiver to 0.
		/// </summary>
		public readonly SettingNumberString<byte> configUartTransmitterAddress = new SettingNumberString<byte>(254, 0, 0, 254, name: nameof(configUartTransmitterAddress));
		public readonly SettingNumberString<byte> configUartReceiverAddress = new SettingNumberString<byte>(0, 0, 0, 254, name: nameof(configUartReceiverAddress));
		/// <summary>
		/// The stream, lens calibration and z-factor files are checked with fileExistsValidation.
		/// </summary>
		public readonly SettingStringString configBltstreamFilename = new SettingStringString(null, Lorvedor.Settings.Validation.fileExistsValidation, name: nameof(configBltstreamFilename));
		public readonly SettingEnumString<FrameMode> configFrameMode = new SettingEnumString<FrameMode>(FrameMode.CurrentConfig, FrameMode.CurrentConfig, name: nameof(configFrameMode));
		public readonly SettingNumberString<ushort> configFrameQueueLength = new SettingNumberString<ushort>(0, 0, 1, ushort.MaxValue, name: nameof(configFrameQueueLength));
		public readonly SettingEnumString<QueueMode> configFrameQueueMode = new SettingEnumString<QueueMode>(QueueMode.DoNotQueue, QueueMode.DoNotQueue, name: nameof(configFrameQueueMode));
		public readonly SettingNumberString<ushort> configAverageWindowLength = new SettingNumberString<ushort>(0, 0, 0, ushort.MaxValue, name: nameof(configAverageWindowLength));
		public readonly SettingStringString configLensCalibrationFilename = new SettingStringString(null, Lorvedor.Settings.Validation.fileExistsValidation, name: nameof(configLensCalibrationFilename));
		public readonly SettingStringString configZFactorsFilename = new SettingStringString(null, Lorvedor.Settings.Validation.fileExistsValidation, name: nameof(configZFactorsFilename));
		public readonly SettingNumberString<byte> configVerbosity = new SettingNumberString<byte>(5, 0, 0, byte.MaxValue, name: nameof(configVerbosity));
		/// <summary>
		/// The info event file is checked with filenameValidation rather than fileExistsValidation,
		/// unlike the other filename settings.
		/// </summary>
		public readonly SettingStringString configInfoEventFilename = new SettingStringString(null, Lorvedor.Settings.Validation.filenameValidation, name: nameof(configInfoEventFilename));
		public readonly SettingPlain<bool> configUseFrameArrived = new SettingPlain<bool>(true, name: nameof(configUseFrameArrived));
		public readonly SettingPlain<bool> configUdpDataAutoConfig = new SettingPlain<bool>(true, name: nameof(configUdpDataAutoConfig));
		public readonly SettingPlain<bool> pollViaGetFrame = new SettingPlain<bool>(false, name: nameof(pollViaGetFrame));
		public readonly SettingPlain<bool> triggerGetFrameLoop = new SettingPlain<bool>(false, name: nameof(triggerGetFrameLoop));
		public readonly SettingPlain<bool> mirrorData = new SettingPlain<bool>(false, name: nameof(mirrorData));
		public readonly SettingPlain<bool> rotate180Data = new SettingPlain<bool>(false, name: nameof(rotate180Data));
		/// <summary>
		/// Float speed kept across sessions, separate from the runtime
		/// LorvedorStreamAutoPlaybackSpeed further down.
		/// </summary>
		public readonly SettingPlain<float> lorvedorStreamAutoPlaybackSpeedBeforePause = new SettingPlain<float>(1, name: nameof(lorvedorStreamAutoPlaybackSpeedBeforePause));
		/// <summary>
		/// Rotation values are bounded to -360 and 360, and the translations below to -99999 and
		/// 99999; all default to 0.
		/// </summary>
		public readonly SettingNumberString<float> extDataRotX = new SettingNumberString<float>(0, 0, -360, 360, name: nameof(extDataRotX));
		public readonly SettingNumberString<float> extDataRotY = new SettingNumberString<float>(0, 0, -360, 360, name: nameof(extDataRotY));
		public readonly SettingNumberString<float> extDataRotZ = new SettingNumberString<float>(0, 0, -360, 360, name: nameof(extDataRotZ));
		public readonly SettingNumberString<float> extDataTrlX = new SettingNumberString<float>(0, 0, -99999, 99999, name: nameof(extDataTrlX));
		public readonly SettingNumberString<float> extDataTrlY = new SettingNumberString<float>(0, 0, -99999, 99999, name: nameof(extDataTrlY));
		public readonly SettingNumberString<float> extDataTrlZ = new SettingNumberString<float>(0, 0, -99999, 99999, name: nameof(extDataTrlZ));

		/// <summary>
		/// Starts empty, which makes the interface type validation in the constructor reject every
		/// value until a list is assigned.
		/// </summary>
		private List<InterfaceType> supportedInterfaceTypes_ = new List<InterfaceType>();
		[NotPersistent] public List<InterfaceType> SupportedInterfaceTypes { get => this.supportedInterfaceTypes_; set => this.setNotPersistent(ref this.supportedInterfaceTypes_, value); }

		/// <summary>
		/// Get-only list; add and remove items only through the two methods below so that
		/// revalidation and the events follow every change.
		/// </summary>
		[NotPersistent] public List<RegisterConfig> RegisterConfigs { get; } = new List<RegisterConfig>();
		/// <summary>
		/// Handlers receive exactly the sequence passed to the add or remove call, not the
		/// resulting list.
		/// </summary>
		public delegate void RegisterConfigsChangedEvent(IEnumerable<RegisterConfig> registerConfigs);
		public event RegisterConfigsChangedEvent addRegisterConfigsEvent;
		public event RegisterConfigsChangedEvent removeRegisterConfigsEvent;
		
		/// <summary>
		/// Appends in order, keeping duplicates, then revalidates the RegisterConfigs entry, then
		/// raises the add event. Because the argument is enumerated by AddRange and again by any
		/// handler, a lazily built sequence is evaluated more than once. Pass a materialized
		/// collection.
		/// </summary>
		public void addRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs)
		{
			this.RegisterConfigs.AddRange(registerConfigs);
			this.revalidate(nameof(this.RegisterConfigs));
			this.addRegisterConfigsEvent?.Invoke(registerConfigs);
		}

		
		/// <summary>
		/// Each item is removed by List.Remove, which removes only the first equal element, so an
		/// item listed twice removes two copies and an absent item is skipped without error. The
		/// remove event still receives the full input, including items that were not present.
		/// Passing RegisterConfigs itself throws, because List&lt;T&gt; does not allow changes
		/// while it is being enumerated.
		/// </summary>
		public void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs)
		{
			foreach (var config in registerConfigs)
			{
				this.RegisterConfigs.Remove(config);
			}
			this.revalidate(nameof(this.RegisterConfigs));
			this.removeRegisterConfigsEvent?.Invoke(registerConfigs);
		}
		
		/// <summary>
		/// Runtime device facts are filled in by other code and never saved; the -1 and
		/// DateTime.MinValue initial values mark them as not yet known.
		/// </summary>
		private string version_;
		[NotPersistent] public string Version { get => this.version_; set => this.setNotPersistent(ref this.version_, value); }
		private DateTime dateTimeBuilt_ = DateTime.MinValue;
		[NotPersistent] public DateTime DateTimeBuilt { get => this.dateTimeBuilt_; set => this.setNotPersistent(ref this.dateTimeBuilt_, value); }
		private InterfaceType interfaceTypeConnected_;
		[NotPersistent] public InterfaceType InterfaceTypeConnected { get => this.interfaceTypeConnected_; set => this.setNotPersistent(ref this.interfaceTypeConnected_, value); }
		private DeviceInfo deviceInfo_;
		[NotPersistent] public DeviceInfo DeviceInfo { get => this.deviceInfo_; set => this.setNotPersistent(ref this.deviceInfo_, value); }
		/// <summary>
		/// -1 stands for no device type reported yet.
		/// </summary>
		private int deviceType_ = -1;
		[NotPersistent] public int DeviceType { get => this.deviceType_; set => this.setNotPersistent(ref this.deviceType_, value); }
		private string pon_;
		[NotPersistent] public string Pon { get => this.pon_; set => this.setNotPersistent(ref this.pon_, value); }
		private string cameraName_;
		[NotPersistent] public string CameraName { get => this.cameraName_; set => this.setNotPersistent(ref this.cameraName_, value); }
		private int sequentialNr_;
		[NotPersistent] public int SequentialNr { get => this.sequentialNr_; set => this.setNotPersistent(ref this.sequentialNr_, value); }
		/// <summary>
		/// Starts at 80 until a device value is assigned.
		/// </summary>
		private double maxLedTemp_ = 80;
		[NotPersistent] public double MaxLedTemp { get => this.maxLedTemp_; set => this.setNotPersistent(ref this.maxLedTemp_, value); }
		private uint lorvedorStreamTotalFrameCount_;
		[NotPersistent] public uint LorvedorStreamTotalFrameCount { get => this.lorvedorStreamTotalFrameCount_; set => this.setNotPersistent(ref this.lorvedorStreamTotalFrameCount_, value); }
		/// <summary>
		/// -1 means no position in the stream yet, while the frame count starts at 0.
		/// </summary>
		private int lorvedorStreamPos_ = -1;
		[NotPersistent] public int LorvedorStreamPos { get => this.lorvedorStreamPos_; set => this.setNotPersistent(ref this.lorvedorStreamPos_, value); }
		private float lorvedorStreamAutoPlaybackSpeed_;
		[NotPersistent] public float LorvedorStreamAutoPlaybackSpeed { get => this.lorvedorStreamAutoPlaybackSpeed_; set => this.setNotPersistent(ref this.lorvedorStreamAutoPlaybackSpeed_, value); }
		private FrameMode frameMode_;
		[NotPersistent] public FrameMode FrameMode { get => this.frameMode_; set => this.setNotPersistent(ref this.frameMode_, value); }
		/// <summary>
		/// Channel arrays start as empty arrays, not null, so readers can take Length or iterate
		/// before any device data arrives.
		/// </summary>
		private ChannelId[] channelIds_ = new ChannelId[0];
		[NotPersistent] public ChannelId[] ChannelIds { get => this.channelIds_; set => this.setNotPersistent(ref this.channelIds_, value); }
		private int[] channelSelection_ = new int[0];
		[NotPersistent] public int[] ChannelSelection { get => this.channelSelection_; set => this.setNotPersistent(ref this.channelSelection_, value); }
		private int[] channelSelectionSupported_ = new int[0];
		[NotPersistent] public int[] ChannelSelectionSupported { get => this.channelSelectionSupported_; set => this.setNotPersistent(ref this.channelSelectionSupported_, value); }
		private List<string> channelsOfCurrentFrame_ = new List<string>();
		[NotPersistent] public List<string> ChannelsOfCurrentFrame { get => this.channelsOfCurrentFrame_; set => this.setNotPersistent(ref this.channelsOfCurrentFrame_, value); }
		/// <summary>
		/// -1 marks a frame rate not yet measured or reported.
		/// </summary>
		private float frameRate_ = -1;
		[NotPersistent] public float FrameRate { get => this.frameRate_; set => this.setNotPersistent(ref this.frameRate_, value); }
		private bool calcPhaseAmplitude_;
		[NotPersistent] public bool CalcPhaseAmplitude { get => this.calcPhaseAmplitude_; set => this.setNotPersistent(ref this.calcPhaseAmplitude_, value); }
		private double offsetDistance_;
		[NotPersistent] public double OffsetDistance { get => this.offsetDistance_; set => this.setNotPersistent(ref this.offsetDistance_, value); }

		/// <summary>
		/// Calibration lists start empty, while the single ExtrinsicData starts as its type's
		/// default value until assigned.
		/// </summary>
		private List<IntrinsicData> intrinsicDatas_ = new List<IntrinsicData>();
		[NotPersistent] public List<IntrinsicData> IntrinsicDatas { get => this.intrinsicDatas_; set => this.setNotPersistent(ref this.intrinsicDatas_, value); }

		private List<ExtrinsicData> extrinsicDatas_ = new List<ExtrinsicData>();
		[NotPersistent] public List<ExtrinsicData> ExtrinsicDatas { get => this.extrinsicDatas_; set => this.setNotPersistent(ref this.extrinsicDatas_, value); }

		private ExtrinsicData extrinsicData_;
		[NotPersistent] public ExtrinsicData ExtrinsicData { get => this.extrinsicData_; set => this.setNotPersistent(ref this.extrinsicData_, value); }
		
		private bool alignWhiteWall_;
		[NotPersistent] public bool AlignWhiteWall { get => this.alignWhiteWall_; set => this.setNotPersistent(ref this.alignWhiteWall_, value); }

		private bool undistort_;
		[NotPersistent] public bool Undistort { get => this.undistort_; set => this.setNotPersistent(ref this.undistort_, value); }

		/// <summary>
		/// Text shown before any connection; other code replaces it through the setter.
		/// </summary>
		private string connectionText_ = "Not connected";
		[NotPersistent] public string ConnectionText { get => this.connectionText_; set => this.setNotPersistent(ref this.connectionText_, value); }
		
		/// <summary>
		/// Has no setter and no backing field here, so each read returns the API object's current
		/// connectionState and setNotPersistent is never involved.
		/// </summary>
		[NotPersistent] public ConnectionState ConnectionState { get => this.lorvedorTofApi_.connectionState; }
		
		protected ConnectionState connectionState_;

		[Obsolete]
		private readonly int registerConfigs_;
	}
}
