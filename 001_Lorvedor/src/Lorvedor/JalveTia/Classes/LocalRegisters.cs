/*
 * Adds two registers that the runtime handles itself, Dummy and Buzzer, to a holder so they can be
 * used like other registers. loadRegisterConfigs builds their definitions with readRegister and
 * writeRegister as handlers, and the constructor passes the resulting collection to the holder.
 * Both handlers dispatch on the address: 0 for Dummy and 1 for Buzzer.
 */
using ZalneDex;
using Lorvedor.JalveTia.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorvedor.JalveTia.Classes {
  /// <summary>
  /// Local frame register processors. These frame registers are processed in the API runtime, without
  /// support of the device. These register definitions are not defined on the device.
  /// </summary>
  public class LocalRegisters : RegisterExtension {
    /// <summary>
    /// Backing value for Dummy, kept per instance and starting at 0; reads return the last value
    /// written.
    /// </summary>
    double dummyValue_ = 0;
    private const string Dummy = "Local:Dummy";
    private const string Buzzer = "Local:Buzzer";
    private const int DummyAddr = 0;
    private const int BuzzerAddr = 1;

    public LocalRegisters(IRegisterExtesionHolder registerConfigHolder) : base(registerConfigHolder) {
      registerConfigHolder_.addRegisterConfigs(registerConfigs_);
    }

    protected override void loadRegisterConfigs() {
      List<RegisterConfig> frameExtConfigs_ = new List<RegisterConfig>();

      // Splitting "Local:Dummy" on ':' gives the prefix "Local" and the name "Dummy"; Buzzer is
      // split the same way.
      frameExtConfigs_.Add(new RegisterConfig(Dummy.Split(':')[0], DummyAddr, Dummy.Split(':')[1], new string[] { "Dummy" }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 },
        new RegisterConfig.ReadRegisterDelegate(readRegister), new RegisterConfig.WriteRegisterDelegate(writeRegister)));

      // Two fields share one word: Frequency in bits 0 to 15 (0xffff) and Duration in bits 16 to
      // 31 (0xffff0000).
      frameExtConfigs_.Add(new RegisterConfig(Buzzer.Split(':')[0], BuzzerAddr, Buzzer.Split(':')[1], new string[] { "Frequency", "Duration" },
        new bool[] { false, false }, new ulong[] { 0xffff, 0xffff0000 }, new double[] { 1, 1 },
        new RegisterConfig.ReadRegisterDelegate(readRegister), new RegisterConfig.WriteRegisterDelegate(writeRegister)));

      registerConfigs_ = new ReadOnlyCollection<RegisterConfig>(frameExtConfigs_);
    }

    private double readRegister(int address) {
      switch (address) {
        case DummyAddr:
          return dummyValue_;
        case BuzzerAddr:
          // Buzzer can only be written, so any read of it throws.
          throw new Exception("Write-only");
        default: throw new ArgumentException("Invalid address: " + address);
      }
    }

    private void writeRegister(int address, double value) {
      switch (address) {
        case DummyAddr:
          dummyValue_ = value;
          break;
        case BuzzerAddr:
          // registerConfigs_[1] is the Buzzer definition only because it was added second, so
          // reordering the list breaks this line. The double is truncated to ulong and split into
          // its two fields, which are cast to int for Utils.beep.
          Register reg = new Register(registerConfigs_[1], (ulong)value);
          Utils.beep((int)reg["Frequency"], (int)reg["Duration"]);
          break;
        default: throw new ArgumentException("Invalid address: " + address);
      }
    }

  }
}
