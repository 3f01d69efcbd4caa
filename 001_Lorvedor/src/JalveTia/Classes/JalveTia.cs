/*
 * Holds register-name string constants and two display enumerations: ChannelSelection, whose
 * Description attributes give the text shown for each data channel, and ColorMapAdaptionMode. Each
 * RegName string is spelled exactly like its own identifier. If a value is edited without renaming
 * its identifier, or the other way round, the two no longer match.
 */
using JalveTia.C;
using System.ComponentModel;

namespace JalveTia.Classes
{
  /// <summary>
  /// These are compile-time constants, so any assembly that references them copies the string into
  /// itself at build time; after a value changes, those assemblies must be rebuilt to pick it up.
  /// </summary>
  public static class RegName
  {
    public const string BuildDayHour = "BuildDayHour";
    public const string BuildMinuteSecond = "BuildMinuteSecond";
    public const string BuildYearMonth = "BuildYearMonth";
    public const string CpldVersion = "CpldVersion";
    public const string CalibCommand = "CalibCommand";
    public const string CalibStatus = "CalibStatus";
    public const string CalibStatus2 = "CalibStatus2";
    public const string CmdEnablePassword = "CmdEnablePassword";
    public const string CmdExec = "CmdExec";
    public const string CmdExecResult = "CmdExecResult";
    public const string ConfidenceThresLow = "ConfidenceThresLow";
    public const string ColorStreamParams = "ColorStreamParams";
    public const string DeviceInfo = "DeviceInfo";
    public const string Eth0Ip0 = "Eth0Ip0";
    public const string Eth0Ip1 = "Eth0Ip1";
    public const string Eth0Mac0 = "Eth0Mac0";
    public const string Eth0Mac1 = "Eth0Mac1";
    public const string Eth0Mac2 = "Eth0Mac2";
    public const string Eth0Snm0 = "Eth0Snm0";
    public const string Eth0Snm1 = "Eth0Snm1";
    public const string FactoryHourMinute = "FactoryHourMinute";
    /// <summary>
    /// The MAC address is split over three names, FactoryMacAddr_1_0, FactoryMacAddr_3_2 and
    /// FactoryMacAddr_5_4, with no other FactoryMacAddr entries.
    /// </summary>
    public const string FactoryMacAddr_1_0 = "FactoryMacAddr_1_0";
    public const string FactoryMacAddr_3_2 = "FactoryMacAddr_3_2";
    public const string FactoryMacAddr_5_4 = "FactoryMacAddr_5_4";
    public const string FactoryMonthDay = "FactoryMonthDay";
    public const string FactoryTimezone = "FactoryTimezone";
    public const string FactoryYear = "FactoryYear";
    public const string HorizontalFov = "HorizontalFov";
    public const string ImgProcConfig = "ImgProcConfig";
    public const string Mode0 = "Mode0";
    public const string RealWorldXcoordinate = "RealWorldXcoordinate";
    public const string Status = "Status";
    public const string VerticalFov = "VerticalFov";
    public const string ModLedEnable = "ModLedEnable";
    public const string TriggerMode = "TriggerMode";
    public const string IllPower = "IllPower";
    public const string SoftwareTrigger = "SoftwareTrigger";
    public const string MaxLedTemp = "MaxLedTemp";
    public const string FrameRate = "FrameRate";
    public const string Status2 = "Status2";
    public const string Lim1Status = "Lim1Status";
    public const string Lim2Status = "Lim2Status";
    public const string PoeStatus = "PoeStatus";
    public const string ProcessorStatus = "ProcessorStatus";
    public const string DeviceRevisionMajor = "DeviceRevisionMajor";
    public const string DeviceRevisionMinorNonFunc = "DeviceRevisionMinorNonFunc";
    public const string Eth0UdpStreamIp0 = "Eth0UdpStreamIp0";
    public const string Eth0UdpStreamIp1 = "Eth0UdpStreamIp1";
    public const string Eth0UdpStreamPort = "Eth0UdpStreamPort";
    public const string Eth0Gateway0 = "Eth0Gateway0";
    public const string Eth0Gateway1 = "Eth0Gateway1";
  }

  /// <summary>
  /// Only Inactive has an explicit value (0). Each later member counts up by one, so Distance is 1
  /// and Amplitude8bit is 13. Inserting a member in the middle shifts the value of every member
  /// after it.
  /// </summary>
  public enum ChannelSelection
  {
    [Description("Inactive")]
    Inactive = 0,
    [Description("Distance")]
    Distance,
    [Description("Amplitude")]
    Amplitude,
    [Description("X")]
    X,
    [Description("Y")]
    Y,
    [Description("Z")]
    Z,
    [Description("Confidence")]
    Confidence,
    [Description("Height map")]
    HeightMap,
    [Description("Standard deviation")]
    Stdev,
    /// <summary>
    /// The display text numbers lenses from 2 while the member names count from 0. Color0 and
    /// Overlay0 show as lens 2, and Color1 and Overlay1 show as lens 3.
    /// </summary>
    [Description("Color lens 2")]
    Color0,
    [Description("Overlay lens 2")]
    Overlay0,
    [Description("Color lens 3")]
    Color1,
    [Description("Overlay lens 3")]
    Overlay1,
    [Description("Amplitude 8bit")]
    Amplitude8bit,
  }

  /// <summary>
  /// No values are given explicitly: Smooth is 0, Auto 1, Manual 2, Once 3 and OnceRoi 4. That
  /// makes default(ColorMapAdaptionMode) Smooth.
  /// </summary>
  public enum ColorMapAdaptionMode
  {
    Smooth,
    Auto,
    Manual,
    Once,
    OnceRoi
  }
}
