/*
 * Maps native device type codes to members whose Description attribute holds the display name,
 * readable through System.ComponentModel's DescriptionAttribute. Member values are native codes
 * written partly in hex and partly in decimal, so a new member must carry the exact numeric code,
 * and reordering members does not change any value. The enum has no access modifier, so it is
 * internal to the assembly.
 */
using System.ComponentModel;

namespace Lorvedor.JalveTia.C {
  /// <summary>
  /// Identifies the type of device. The camera can give an identifier as specific as
  /// the camera module variant and board revision and mode number.
  /// ref enum TofiDeviceType
  /// </summary>
	enum DeviceType {
    /// <summary>
    /// NotConnected is -1 and Unknown is 0, below every device code listed here.
    /// </summary>
    [Description("NotConnected")]
		NotConnected = -1,
    [Description("Unknown")]
		Unknown = 0x0000,
    [Description("Argos3D - P33x")]
		Argos3dP33x = 0x03fc,
    [Description("TIM-UP-19k-S3 Usb")]
    TimUp19kS3Usb = 5035,
    [Description("IF-Melexis + TIM-U-MLX75123")]
		Mlx75123ValidationPlatform = 0x1E3C,
    [Description("Melexis Evaluation Kit QVGA")]
    Evk7512x = 12782,
    [Description("Melexis Evaluation Kit VGA")]
    Evk75027 = 12799,
    /// <summary>
    /// Has the same Description text as Evk7512x, so display text cannot tell the two apart;
    /// compare the enum value instead.
    /// </summary>
    [Description("Melexis Evaluation Kit QVGA")]
    Evk7512xTofCcBa = 13038,
    [Description("P320S")]
		P320S = 0x3de4,
    [Description("Grabber board")]
		GrabberBoard = 0x4762,
    [Description("Sentis3D - M521")]
		Sentis3dP509 = 0x4859,
    [Description("LIM-Tester V2")]
		LimTesterV2 = 0x4c54,
    [Description("Sentis3D - M520")]
		Sentis3dP510 = 0x5032,
    [Description("Sentis3D - M530")]
		Sentis3dM530 = 0x5110,
    [Description("TIM-UP-IRS1125")]
    TimUpIrs1125 = 23161,
    [Description("MLX75023 ToF eval")]
    Mlx75023TofEval = 29954,
    [Description("TIM-UP-19k-S3 Eth")]
    TimUp19kS3Eth = 31068,
    [Description("EPC610 ToF module")]
    EPC610TofModule = 31293,
    [Description("Argos3D - P310")]
    Argos3dP310 = 39846,
    [Description("Argos3D - P100")]
		Argos3dP100 = 0xa3c4,
    [Description("Sentis3D - M100")]
		Sentis3dM100 = 0xa9c1,
    [Description("Argos3D - P32x")]
		Argos3dP32x = 0xB320,
    [Description("Argos3D - P321")]
		Argos3dP321 = 0xB321,
    [Description("Sentis3D - P509 + IRS1020")]
		Sentis3dP509Irs1020 = 0xB509,
    [Description("Argos3D - P510 SKT")]
		Argos3dP510SKT = 0xB510,
    [Description("TIM-UP-19K-S3 Eth P")]
		TimUp19kS3EthP = 0xB620,
    [Description("multi-ToF platform")]
		MultiTofPlatformMlx = 0xBE41,
    [Description("MHS Camera")]
    MhsCamera = 0x22D3
  }
}
