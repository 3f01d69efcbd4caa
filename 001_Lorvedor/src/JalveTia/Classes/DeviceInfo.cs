/*
 * Holds the identity, firmware and network settings of one device, and derives display strings and
 * register views from them. The register views wrap the raw mode0 and status words in the register
 * config that an optional LorvedorTofApi supplies for this device type. When no config is found, a
 * one-field placeholder covering all 64 bits is used, so the raw value can still be shown. The
 * name, interface and serial number are recomputed on every read from pon, sequentialNr,
 * deviceType, ipAddr and bltstreamFilename, so changing those fields changes the strings at once.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Text.RegularExpressions;


namespace JalveTia.Classes;

public class DeviceInfo {
  public DeviceInfo(int deviceType) {
    this.deviceType=deviceType; 
    pon=null;
    sequentialNr=0;
    firmwareVersionMajor=0;
    firmwareVersionMinor=0;
    firmwareVersionNonFunc=0;
    mode0=0;
    status=0;
    uptime=new TimeSpan(0);
    macAddr=default(PhysicalAddress);
    ipAddr=default(IPAddress);
    subnetMask=default(IPAddress);
    gatewayIpAddr=default(IPAddress);
    tcpControlPort=0;
    tcpDataPort=0;
    udpDataIpAddr=default(IPAddress);
    udpDataPort=0;
    udpControlPort=0;
    bltstreamFilename=null;
  }


    public int deviceType;
    public string pon;
    public int sequentialNr;
    public UInt32 firmwareVersionMajor;
    public UInt32 firmwareVersionMinor;
    public UInt32 firmwareVersionNonFunc;
    public UInt32 mode0;

    public Register regMode0(LorvedorTofApi lorvedorTofApi) {
    var config=lorvedorTofApi?.getRegisterConfig(deviceType, "Mode0");
    var value=mode0;
    // The placeholder has address -1 and no read or write delegates, so the returned Register only
    // wraps the stored value; its field name marks the missing device type.
    if(config==null) config=new RegisterConfig(prefix:String.Empty, address:-1, name:"Mode0"    , fieldnames:new[] { " (device type missing)"}, signedflags:new[] { false }, masks:new[] { UInt64.MaxValue }, factors:new[] {1.0}, readRegister:null, writeRegister:null);
    return new Register(registerConfig: config, rawValue: value);
  }
  public UInt32 status;
  public Register regStatus(LorvedorTofApi lorvedorTofApi) {
    // The lookup key here is "3:Status", while regMode0 uses the plain "Mode0".
    var config=lorvedorTofApi?.getRegisterConfig(deviceType, "3:Status");
    var value=status;
    if(config==null) config=new RegisterConfig(prefix:String.Empty, address:-1, name:"Status"   , fieldnames:new[] { " (device type missing)"}, signedflags:new[] { false }, masks:new[] { UInt64.MaxValue }, factors:new[] {1.0}, readRegister:null, writeRegister:null);
    return new Register(registerConfig: config, rawValue: value);
  }
  public TimeSpan uptime;
  public PhysicalAddress macAddr;
  public IPAddress ipAddr;
  public IPAddress subnetMask;
  public IPAddress gatewayIpAddr;
  public UInt16 tcpControlPort;
  public UInt16 tcpDataPort;
  public IPAddress udpDataIpAddr;
  public UInt16 udpDataPort;
  public UInt16 udpControlPort;
  public string bltstreamFilename;


  public string deviceName {
    get {
      if(pon!=null) {
        string ponSplit=pon;
        if(ponSplit.Contains("/")) {
          // For a pon such as "123-4567-8 / x", only the text before the first slash is kept,
          // trimmed.
          ponSplit=ponSplit.Split(new char[] {'/'})[0].Trim();
        }
        if(Regex.IsMatch(ponSplit, @"\d{3}-\d{4}-\d")) {
          // strip trailing variant number
          ponSplit=ponSplit.Substring(0, 8);
        }
        if(Regex.IsMatch(ponSplit, @"\d{3}-\d{4}")) {
          if(global::JalveTia.StaticClasses.Helper.ponToProductNameDeviceType.ContainsKey(ponSplit)) {
            // Item2 of the table entry is the product name; a pon that is not in the table falls
            // through to the deviceType naming below.
            return global::JalveTia.StaticClasses.Helper.ponToProductNameDeviceType[ponSplit].Item2;
          }
        }
      }
      if(deviceType!=0) {
        var s=ZalneDex.Utils.enumToString((global::JalveTia.C.DeviceType)deviceType);
        // A result equal to the plain decimal number means the type has no enum name, so it is
        // shown in hex instead, e.g. 300 gives "Device <0x12C>".
        if(s==deviceType.ToString()) {
          return "Device <0x"+deviceType.ToString("X")+">";
        } else {
          return s;
        }
      }
      return "<no name>";
    }
  }

  public string interfaceType {
    get {
      // The order of checks sets the priority: an IP address wins over a bltstream file, which
      // wins over the UART and USB type checks.
      if(ipAddr!=null) { return "Ethernet"; }
      if(!String.IsNullOrEmpty(bltstreamFilename)) { return "bltstream"; }
      if(LorvedorTofApi.isUartDevice((UInt16)deviceType)) { return "UART"; }
      if(LorvedorTofApi.isUsbDevice((UInt16)deviceType)) { return "USB"; }
      return "<unknown interface>";
    }
  }

  public string serialNr { get {
    if(!String.IsNullOrWhiteSpace(pon)) {
      if(Regex.IsMatch(pon, @"\d{3}-\d{4}-\d")) {
        // The pon carries a variant digit, so only the six-digit zero-padded number is appended,
        // e.g. pon "123-4567-8" and 42 give "123-4567-8-000042".
        return pon+"-"+sequentialNr.ToString("D6");
      }
      if(Regex.IsMatch(pon, @"\d{3}-\d{4}")) {
        // The pon has no variant digit, so "-?-" stands in for it.
        return pon+"-?-"+sequentialNr.ToString("D6");
      }
    }
    return "<unknown pon>";
  } }
}
