// Stand-in register description for the driver stand-in (stubs/LorvedorTofApi), not the one that
// comes with a camera: the device registers that the program's own code names, at addresses of the
// stand-in's register space. Fields are those that code names (a register with none has one, named
// like it), and "x" for the bits left over. The stand-in gives Mode0's VideoMode, SoftwareTrigger and
// the Eth0 registers their meaning at these addresses (api.c REG_*); the others are plain memory there.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using JalveTia;
using JalveTia.Classes;
using JalveTia.Interfaces;

namespace Lorvedor.Stubs;
/// <summary>
/// Device registers by name, read and written through the camera's register access by address.
/// </summary>
public class CameraRegisters : RegisterExtension {
  public CameraRegisters(IRegisterExtesionHolder registerConfigHolder): base(registerConfigHolder) {
    registerConfigHolder_.addRegisterConfigs(registerConfigs_);
  }

  protected override void loadRegisterConfigs() {
    registerConfigs_=new ReadOnlyCollection<RegisterConfig>(new List<RegisterConfig> {
      config(0x0001, "Mode0",                      ["VideoMode", "RunBootloader", "x"], [0x1, 0x2, 0xFFFFFFFC]),
      config(0x0002, "TriggerMode",                ["TriggerMode"],                     [0xFFFFFFFF]),
      config(0x0003, "SoftwareTrigger",            ["SoftwareTrigger"],                 [0xFFFFFFFF]),
      config(0x0004, "IllPower",                   ["IllPower"],                        [0xFFFFFFFF]),
      config(0x0005, "CmdEnablePassword",          ["CmdEnablePassword"],               [0xFFFFFFFF]),
      config(0x0010, "Status2",                    ["Status2"],                         [0xFFFFFFFF]),
      config(0x0011, "CalibStatus",                ["CalibStatus"],                     [0xFFFFFFFF]),
      config(0x0012, "CalibStatus2",               ["NoGeomModelTof", "NoGeomModelRgb", "x"], [0x1, 0x2, 0xFFFFFFFC]),
      config(0x0013, "Lim1Status",                 ["Lim1Status"],                      [0xFFFFFFFF]),
      config(0x0014, "Lim2Status",                 ["Lim2Status"],                      [0xFFFFFFFF]),
      config(0x0015, "PoeStatus",                  ["PoeStatus"],                       [0xFFFFFFFF]),
      config(0x0016, "ProcessorStatus",            ["ProcessorStatus"],                 [0xFFFFFFFF]),
      config(0x0020, "DeviceRevisionMajor",        ["DeviceRevisionMajor"],             [0xFFFFFFFF]),
      config(0x0021, "DeviceRevisionMinorNonFunc", ["DeviceRevisionNonFunc", "DeviceRevisionMinor"], [0xFF, 0xFF00]),
      config(0x0022, "CpldVersion",                ["NonFunctional", "Minor", "Major"], [0xFF, 0xFF00, 0xFF0000]),
      config(0x0023, "BuildYearMonth",             ["Month", "Year"],                   [0xFF, 0xFFFF00]),
      config(0x0024, "BuildDayHour",               ["Hour", "Day"],                     [0xFF, 0xFF00]),
      config(0x0025, "BuildMinuteSecond",          ["Second", "Minute"],                [0xFF, 0xFF00]),
      config(0x0026, "FactoryYear",                ["Year"],                            [0xFFFF]),
      config(0x0027, "FactoryMonthDay",            ["Day", "Month"],                    [0xFF, 0xFF00]),
      config(0x0028, "FactoryHourMinute",          ["Minute", "Hour"],                  [0xFF, 0xFF00]),
      config(0x0029, "FactoryTimezone",            ["Timezone"],                        [0xFFFF]),
      config(0x002A, "FactoryMacAddr_1_0",         ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x002B, "FactoryMacAddr_3_2",         ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x002C, "FactoryMacAddr_5_4",         ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      // An IPv4 address a.b.c.d is two registers: ...1 holds a.b, ...0 holds c.d, the first byte in
      // the high field (the Ethernet window writes {a, b} and {c, d}, values from the highest field
      // down).
      config(0x0030, "Eth0Ip0",                    ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0031, "Eth0Ip1",                    ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0032, "Eth0Snm0",                   ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0033, "Eth0Snm1",                   ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0034, "Eth0Gateway0",               ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0035, "Eth0Gateway1",               ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0036, "Eth0UdpStreamIp0",           ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0037, "Eth0UdpStreamIp1",           ["LowByte", "HighByte"],             [0xFF, 0xFF00]),
      config(0x0038, "Eth0UdpStreamPort",          ["Eth0UdpStreamPort"],               [0xFFFF]),
    });
  }

  /// <summary>
  /// Unsigned fields in raw units. The empty prefix makes the address part of the denotation
  /// ("0x0001: Mode0").
  /// </summary>
  private RegisterConfig config(int address, string name, string[] fieldnames, ulong[] masks) {
    return new RegisterConfig(prefix:String.Empty, address:address, name:name, fieldnames:fieldnames, signedflags:new bool[masks.Length], masks:masks, factors:Enumerable.Repeat(1.0, masks.Length).ToArray(), readRegister:readRegister, writeRegister:writeRegister);
  }

  private double readRegister(int address) {
    return ((LorvedorTofApi)registerConfigHolder_).readRegister(address).rawValue;
  }

  private void writeRegister(int address, double value) {
    ((LorvedorTofApi)registerConfigHolder_).writeRegister(address, (ulong)value);
  }
}
