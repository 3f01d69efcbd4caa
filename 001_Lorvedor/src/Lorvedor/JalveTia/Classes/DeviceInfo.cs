/*
 * Holds device identity and network settings in managed types and decodes the raw mode0 and status
 * words into Register objects on demand. Each decoding property looks up a RegisterConfig for this
 * device type by name through JalveTia.getRegisterConfig, builds a new Register from it and loads
 * the stored raw word. Every read therefore gives a fresh object that reflects the current field
 * value.
 */
using Lorvedor.JalveTia.C;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Lorvedor.JalveTia.Classes {
  /// <summary>
  /// Grouping class to store static device information.
  /// </summary>
  public class DeviceInfo {
    /// <summary>
    /// Stored as int rather than DeviceType, so codes missing from that enum can still be kept and
    /// passed to the register lookup.
    /// </summary>
    public int deviceType;
    public string pon;
    public uint sequentialNr;
    public uint firmwareVersionMajor;
    public uint firmwareVersionMinor;
    public uint firmwareVersionNonFunc;
    public uint mode0;
    public uint status;
    public TimeSpan uptime;
    public PhysicalAddress deviceMacAddr;
    public IPAddress deviceIpAddr;
    public IPAddress subnetMask;
    public IPAddress gatewayIpAddr;
    public ushort tcpControlPort;
    public ushort tcpDataPort;
    public IPAddress udpDataIpAddr;
    public ushort udpDataPort;
    public ushort udpControlPort;

    /// <summary>
    /// Get the current Mode0 Register definition value
    /// </summary>
    public Register regMode0 {
      get {
        // If no Mode0 definition exists for this device type, the property returns null, and
        // callers must check for that.
        RegisterConfig registerConfig = JalveTia.getRegisterConfig(deviceType, "Mode0");
        Register reg = null;
        if (registerConfig != null) {
          reg = new Register(registerConfig);
          if (reg != null) {
            reg.rawValue = mode0;
          }
        }
        return reg;
      }
    }

    /// <summary>
    /// Get the current Status Register definition value
    /// </summary>
    public Register regStatus {
      get {
        // Status is looked up as "3:Status" while Mode0 uses a bare name; the string has to match
        // the definition exactly, and if the lookup finds nothing, regStatus is null.
        RegisterConfig registerConfig = JalveTia.getRegisterConfig(deviceType, "3:Status");
        Register reg = null;
        if (registerConfig != null) {
          reg = new Register(registerConfig);
          if (reg != null) {
            reg.rawValue = status;
          }
        }
        return reg;
      }
    }

    /// <summary>
    /// Only the device type is required; all other fields start at zero or null until filled in, so
    /// the register properties work at once but decode a zero word.
    /// </summary>
    public DeviceInfo(int deviceType) {
      this.deviceType = deviceType;
      this.pon = null;
      this.sequentialNr = 0;
      this.firmwareVersionMajor = 0;
      this.firmwareVersionMinor = 0;
      this.firmwareVersionNonFunc = 0;
      this.mode0 = 0;
      this.status = 0;
      this.uptime = new TimeSpan();
      this.deviceMacAddr = null;
      this.deviceIpAddr = null;
      this.subnetMask = null;
      this.gatewayIpAddr = null;
      this.tcpControlPort = 0;
      this.tcpDataPort = 0;
      this.udpDataIpAddr = null;
      this.udpDataPort = 0;
      this.udpControlPort = 0;
    }
  }
}
