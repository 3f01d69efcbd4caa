/*
 * Collects register names as string constants, so callers share one spelling checked at compile
 * time; each constant's value matches its identifier. Being const, the values are copied into
 * calling assemblies when those assemblies are compiled, so changing a value needs those callers
 * rebuilt.
 */
namespace Lorvedor.JalveTia.Classes
{
    public static class RegName
    {
        /// <summary>
        /// The build time is spread over three registers, pairing day with hour, minute with
        /// second, and year with month.
        /// </summary>
        public const string BuildDayHour = "BuildDayHour";
        public const string BuildMinuteSecond = "BuildMinuteSecond";
        public const string BuildYearMonth = "BuildYearMonth";
        public const string CpldVersion = "CpldVersion";
        public const string CalibCommand = "CalibCommand";
        public const string CalibStatus = "CalibStatus";
        public const string CmdEnablePassword = "CmdEnablePassword";
        public const string CmdExec = "CmdExec";
        public const string CmdExecResult = "CmdExecResult";
        public const string ConfidenceThresLow = "ConfidenceThresLow";
        public const string ColorStreamParams = "ColorStreamParams";
        public const string DeviceInfo = "DeviceInfo";
        /// <summary>
        /// The Ethernet addresses span several registers: two for the IP and three for the MAC.
        /// </summary>
        public const string Eth0Ip0 = "Eth0Ip0";
        public const string Eth0Ip1 = "Eth0Ip1";
        public const string Eth0Mac0 = "Eth0Mac0";
        public const string Eth0Mac1 = "Eth0Mac1";
        public const string Eth0Mac2 = "Eth0Mac2";
        /// <summary>
        /// The factory date and time are split in the same way, with year and timezone kept in
        /// their own registers.
        /// </summary>
        public const string FactoryHourMinute = "FactoryHourMinute";
        /// <summary>
        /// The factory MAC address is spread over three registers, suffixed 1_0, 3_2 and 5_4.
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
        /// <summary>
        /// This string constant shares its name with the Status enum in JalveTia.C, so qualify it
        /// wherever both namespaces are imported.
        /// </summary>
        public const string Status = "Status";
        public const string VerticalFov = "VerticalFov";
        public const string ModLedEnable = "ModLedEnable";
    }
}
