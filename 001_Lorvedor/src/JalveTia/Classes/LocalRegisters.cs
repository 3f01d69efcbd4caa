/*
 * Provides seven software-only registers under the prefix "Local": five scratch values, a clock
 * and a buzzer. Each config carries readRegister and writeRegister as delegates, and these
 * dispatch on the register address. The constructor passes registerConfigs_ to the holder, so
 * loadRegisterConfigs must have filled that list before then.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using JalveTia.C;
using JalveTia.Interfaces;

namespace JalveTia.Classes;
public class LocalRegisters : RegisterExtension {
  double dummy1Value_=0, dummy2Value_=0, dummy3Value_=0, dummy4Value_=0, dummy5Value_=0;

  const string Dummy1="Local:Dummy1", Dummy2="Local:Dummy2", Dummy3="Local:Dummy3", Dummy4="Local:Dummy4", Dummy5="Local:Dummy5", Time="Local:Time", Buzzer="Local:Buzzer";
  /// <summary>
  /// These addresses double as indices into registerConfigs_, because the configs are added in
  /// address order. writeRegister relies on this when it fetches the buzzer config by index, so a
  /// reorder or insertion must keep the two in step.
  /// </summary>
  const int Dummy1Addr=0, Dummy2Addr=1, Dummy3Addr=2, Dummy4Addr=3, Dummy5Addr=4, TimeAddr=5, BuzzerAddr=6;


  public LocalRegisters(IRegisterExtesionHolder registerConfigHolder): base(registerConfigHolder) {
    registerConfigHolder_.addRegisterConfigs(registerConfigs_);
  }

  public System.IO.Stream Properties { get; private set; }

  protected override void loadRegisterConfigs() {
    List<RegisterConfig> configs=new List<RegisterConfig>();
    // Splitting each name at ':' gives prefix "Local" and register name "Dummy1". The mask
    // 4294967295 covers the low 32 bits.
    configs.Add(new RegisterConfig(prefix:Dummy1.Split(':')[0], address:Dummy1Addr, name:Dummy1.Split(':')[1], fieldnames:["Dummy"], signedflags:[false], masks:[4294967295], factors:[1], readRegister:readRegister, writeRegister:writeRegister));
    configs.Add(new RegisterConfig(prefix:Dummy2.Split(':')[0], address:Dummy2Addr, name:Dummy2.Split(':')[1], fieldnames:["Dummy"], signedflags:[false], masks:[4294967295], factors:[1], readRegister:readRegister, writeRegister:writeRegister));
    configs.Add(new RegisterConfig(prefix:Dummy3.Split(':')[0], address:Dummy3Addr, name:Dummy3.Split(':')[1], fieldnames:["Dummy"], signedflags:[false], masks:[4294967295], factors:[1], readRegister:readRegister, writeRegister:writeRegister));
    configs.Add(new RegisterConfig(prefix:Dummy4.Split(':')[0], address:Dummy4Addr, name:Dummy4.Split(':')[1], fieldnames:["Dummy"], signedflags:[false], masks:[4294967295], factors:[1], readRegister:readRegister, writeRegister:writeRegister));
    configs.Add(new RegisterConfig(prefix:Dummy5.Split(':')[0], address:Dummy5Addr, name:Dummy5.Split(':')[1], fieldnames:["Dummy"], signedflags:[false], masks:[4294967295], factors:[1], readRegister:readRegister, writeRegister:writeRegister));
    // The value read is milliseconds since 1/1/0001, because a tick is 100 ns and readRegister
    // divides by 10000. The 0.001 factor matches the field name, which is in seconds.
    configs.Add(new RegisterConfig(prefix:Time.Split(':')[0],     address:TimeAddr,    name:Time.Split(':')[1],     fieldnames:["SecondsSince1/1/0001,12:00am"], signedflags:[false], masks:[UInt64.MaxValue], factors:[0.001], readRegister:readRegister, writeRegister:writeRegister));
    // The buzzer word packs Frequency in the low 16 bits (mask 0xFFFF) and Duration in the next 16
    // bits (mask 0xFFFF0000).
    configs.Add(new RegisterConfig(prefix:Buzzer.Split(':')[0],   address:BuzzerAddr,  name:Buzzer.Split(':')[1],  fieldnames:["Frequency", "Duration"], signedflags:[false, false], masks:[65535, 4294901760], factors:[1, 1], readRegister:readRegister, writeRegister:writeRegister));


    registerConfigs_=new ReadOnlyCollection<RegisterConfig>(configs);
  }


  private double readRegister(int address) {
    switch (address) {
      case Dummy1Addr: return dummy1Value_;
      case Dummy2Addr: return dummy2Value_;
      case Dummy3Addr: return dummy3Value_;
      case Dummy4Addr: return dummy4Value_;
      case Dummy5Addr: return dummy5Value_;
      case TimeAddr: return(DateTime.Now.Ticks/10000.0);
      // Reading the buzzer throws, as does any unknown address.
      case BuzzerAddr: throw new Exception("Write-only");
      default: throw new ArgumentException("Invalid address: "+address);
    }
  }

  private void writeRegister(int address, double value) {
    switch (address) {
      case Dummy1Addr: dummy1Value_=value; break;
      case Dummy2Addr: dummy2Value_=value; break;
      case Dummy3Addr: dummy3Value_=value; break;
      case Dummy4Addr: dummy4Value_=value; break;
      case Dummy5Addr: dummy5Value_=value; break;
      // The clock only reads the system time, so a write to it throws.
      case TimeAddr: throw new Exception("Read-only");
      // The cast to ulong drops any fraction, and the Register splits the word through the buzzer
      // masks. For example, a raw value whose low 16 bits hold 440 beeps at frequency 440.
      case BuzzerAddr: var reg=new Register(registerConfig:registerConfigs_[BuzzerAddr], rawValue:(ulong?)value);
                       ZalneDex.Utils.beep((int)reg["Frequency"], (int)reg["Duration"]);
        break;

      default: throw new ArgumentException("Invalid address: "+address);
    }
  }
}
