/*
 * Abstract base for a device API. Its constructor loads settings and creates register extensions
 * from nearby DLLs. Subclasses provide the device operations and, if they choose, the register
 * accessors, whose default versions throw. Incoming frames reach the object through feed. feed
 * stores the frame in frame_, and getNextFrame and getNextFrames poll that field for a new
 * timestamp. feedStatistics updates the produced and received frame-rate meters. Discovery is
 * static: startDiscovery keeps its callbacks in static fields, and a second start is refused until
 * stopDiscovery clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

using Lorvedor.JalveTia.C;
using Lorvedor.JalveTia.Classes;
using Lorvedor.JalveTia.Structs;
using Lorvedor.JalveTia.Interfaces;
using Lorvedor.Settings;

using ZalneDex;

namespace Lorvedor.JalveTia {

  public abstract class LorvedorTofApi : IRegisterExtesionHolder {

    public LorvedorTofApiSettings settings;

    protected Frame frame_;

    /// <summary>
    /// Every RegisterExtension subclass found in a DLL beside this assembly or in its plugins
    /// folder is created with this API as its argument. A missing plugins folder is skipped.
    /// </summary>
    protected LorvedorTofApi(Dictionary<string, object> dicParent) {
      // The second dictionary passed to init starts out empty.
      settings = new LorvedorTofApiSettings();
      settings.init(dicParent, new Dictionary<string, object>());

      // load register extensions from the application directory and its plugins folder
      string registerExtensionTypeName = typeof(RegisterExtension).FullName;
      string directory = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString();
      var dllFiles = new List<string>(Directory.GetFiles(directory, "*.dll"));
      // The plugins folder is searched only if it exists; DLLs there are scanned after the ones in
      // the application folder.
      directory = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), "plugins");
      if (Directory.Exists(directory))
        dllFiles.AddRange(Directory.GetFiles(directory, "*.dll"));
      for (int k = 0; k < dllFiles.Count; k++) {
        try {
          // Any failure to load or inspect a DLL is shown in a message box, and the scan goes on
          // with the next file.
          var assembly = Assembly.Load(AssemblyName.GetAssemblyName(dllFiles[k]));
          if (assembly != null) {
            foreach (var type in assembly.GetTypes()) {
              // The match is on the immediate base type's full name, so only direct subclasses of
              // RegisterExtension are picked up.
              if (type.BaseType != null && type.BaseType.FullName == registerExtensionTypeName) {
                try {
                  // Each extension's constructor receives this object. The registerExtensions list
                  // already exists here because field initializers run before the constructor
                  // body.
                  var registerExtension = (RegisterExtension)Activator.CreateInstance(type, new object[] { this });
                  registerExtensions.Add(registerExtension);
                }
                catch (Exception e) {
                  MessageBox.Show(e.Message + Utils.nlnl + e.StackTrace, "Error opening register extension: " + type.FullName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
              }
            }
          }
        }
        catch (Exception e) {
          MessageBox.Show("Init of register extension failed: " + Utils.nlnl + dllFiles[k] + Utils.nlnl + e.Message + Utils.nlnl, "Register extension error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
    }

    #region interfaces

    public abstract Status getDeviceTypesSupported(out List<int> supportedDeviceTypes);

    public abstract Status getVersion(out string version, out string buildDateTime, out List<int> supportedDeviceTypes);

    public abstract bool isRunning { get; }

    public abstract bool isConnected { get; }

    protected object lockConnect_ = new object();

    public abstract void connect();

    public abstract Status disconnect();

    public abstract DeviceInfo getDeviceInfo();

    public abstract Status setFrameMode(FrameMode frameMode);

    public abstract Status getFrameMode(out FrameMode frameMode);

    public abstract Status getFrame(uint millisecondsTimeout);

    public abstract Status sendReset();

    public abstract Status startGrabbing(GrabbingConfig config);

    public abstract Status stopGrabbing();

    public abstract Status flashUpdate(FlashConfig flashUpdateConfig, ProgressReport progressReport);

    public abstract Status getLensParameters(out List<IntrinsicData> intData, out List<ExtrinsicData> extData);

    public abstract Status flashRead(ref FlashConfig flashUpdateConfig, ProgressReport progressReport);

    public abstract Status writeRegMapToNvm();

    public abstract Status restoreDefaultRegMap();

    public abstract Status fpnUpdate(string filename);

    public abstract Status fppnUpdate(string filename);

    public abstract Status wigglingUpdate(string filename);

    /// <summary>
    /// Handlers are passed straight through to the settings object, so they fire when settings
    /// change.
    /// </summary>
    public void hookSettingChanged(SettingChangedDelegate settingChangedHandler) {
      settings.hookSettingChanged(settingChangedHandler);
    }

    public void unhookSettingChanged(SettingChangedDelegate settingChangedHandler) {
      settings.unhookSettingChanged(settingChangedHandler);
    }

    public delegate void FrameArrivedEvent(Frame frame);

    public event FrameArrivedEvent frameArrived;

    public delegate void InfoEventEvent(Status status, string msg);

    public event InfoEventEvent infoEvent;

    #endregion

    /// <summary>
    /// Lets subclasses and the static discovery callback raise infoEvent, since the event can only
    /// be invoked from inside this class.
    /// </summary>
    protected void raiseInfoEvent(Status status, string msg) {
      infoEvent?.Invoke(status, msg);
    }

    #region register operations

    // register extensions
    private List<RegisterExtension> registerExtensions = new List<RegisterExtension>();

    // IntegrationTime
    public virtual uint getIntegrationTime() {
      // Default for APIs without register access. Every register accessor in this region that
      // throws behaves this way until a subclass overrides it.
      throw new Exception("This window does not support register operations");
    }

    public virtual void setIntegrationTime(uint integrationTime) {
      throw new Exception("This window does not support register operations");
    }

    // FrameRate
    public virtual float getFrameRate() {
      throw new Exception("This window does not support register operations");
    }

    public virtual void setFrameRate(float frameRate) {
      throw new Exception("This window does not support register operations");
    }

    // ModulationFrequency
    public virtual uint getModulationFrequency() {
      throw new Exception("This window does not support register operations");
    }

    public virtual void setModulationFrequency(uint modulationFrequency) {
      throw new Exception("This window does not support register operations");
    }

    // GlobalOffset
    public virtual float getGlobalOffset() {
      throw new Exception("This window does not support register operations");
    }

    public virtual void setGlobalOffset(float offset) {
      throw new Exception("This window does not support register operations");
    }

    /// <summary>
    /// Returns null when the denotation is valid, and a user-facing message otherwise. With the
    /// base tryNewRegister, which returns null, this always returns the message.
    /// </summary>
    public string isValid(string denotation) {
      var validRegister = tryNewRegister(denotation);
      if (validRegister == null)
        return "Enter a valid register name/address, please.";
      return null;
    }

    public string isValid(string denotation, string value) {
      var validRegister = tryNewRegister(denotation);
      if (validRegister == null)
        return "Enter a valid register name/address, please.";
      // The value is only test-parsed; nothing is written to the device.
      if (!validRegister.tryParse(value))
        return "Enter a valid register value, please.";
      return null;
    }

    public Register readRegister(string denotation) {
      var register = newRegister(denotation);
      return register.read();
    }

    public void writeRegister(string name, double[] values) {
      // The register is created from the name, given the parsed values, and then written to the
      // device.
      var register = newRegister(name);
      register.parse(values);
      register.write();
    }

    public void writeRegister(string name, ulong rawValue) {
      var register = newRegister(name);
      register.rawValue = rawValue;
      register.write();
    }

    public void writeRegister(int address, ulong rawValue) {
      var register = newRegister(address);
      register.rawValue = rawValue;
      register.write();
    }

    public virtual Register newRegister(string denotation) {
      throw new Exception("This window does not support register operations");
    }

    /// <summary>Returnes null if the argument doesn't describe any valid register.</summary>
    public virtual Register tryNewRegister(string denotation) {
      // Returns null for every input unless a subclass overrides it.
      return null;
    }

    public virtual Register newRegister(int registerAddress) {
      throw new Exception("This window does not support register operations");
    }

    public virtual Register[] readRegisters(int address, int count) {
      throw new Exception("This window does not support register operations");
    }

    public virtual void writeRegisters(Register[] registers) {
      throw new Exception("This window does not support register operations");
    }

    public static bool isEthDevice(ushort deviceType) {
      // Each of these checks treats any positive result from the LorvedorTofApiC check as true.
      return LorvedorTofApiC.isEthDevice(deviceType) > 0;
    }

    public static bool isUsbDevice(ushort deviceType) {
      return LorvedorTofApiC.isUsbDevice(deviceType) > 0;
    }

    public static bool isP100Device(ushort deviceType) {
      return LorvedorTofApiC.isP100Device(deviceType) > 0;
    }

    public static bool isUartDevice(ushort deviceType) {
      return LorvedorTofApiC.isUartDevice(deviceType) > 0;
    }

    public void addRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs) {
      // Both the property-change and setting-change notifications are raised, so bound views and
      // hooked handlers all see the new list.
      settings.RegisterConfigs.AddRange(registerConfigs);
      settings.raisePropertyChanged("RegisterConfigs");
      settings.raiseSettingChanged("RegisterConfigs", settings.RegisterConfigs);
    }

    public void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs) {
      foreach (var registerConfig in registerConfigs)
        settings.RegisterConfigs.Remove(registerConfig);
      settings.raisePropertyChanged("RegisterConfigs");
      settings.raiseSettingChanged("RegisterConfigs", settings.RegisterConfigs);
    }

    public RegisterConfig getRegisterConfig(string denotation) {
      // Iterates over a copied array, so changes to the list during the loop do not affect it.
      // Null entries are skipped, and the first match wins.
      var registerConfigs = settings.RegisterConfigs.ToArray();
      foreach (var c in registerConfigs)
        if (c?.matches(denotation) == true)
          return c;
      return null;
    }

    #endregion

    #region static bltreg parsing

    public ColorValuePair[] getColorMap(C.ChannelId channelId, string colorMapOfInvalids) {
      int curDeviceType = settings.DeviceType;
      var dic = settings.ValuesToIgnoreColors;
      // Maps are cached per colorMapOfInvalids name in settings. Helper.getValuesToIgnore runs
      // only for the first request of a name, using the device type current at that time.
      if (!dic.ContainsKey(colorMapOfInvalids)) {
        dic[colorMapOfInvalids] = Helper.getValuesToIgnore(curDeviceType, colorMapOfInvalids).Item2;
      }
      return dic[colorMapOfInvalids][channelId];
    }

    /// <summary>
    /// Each line holds an address and a value separated by spaces. The address is hex with a "0x"
    /// prefix or decimal, and the value is hex. Example: "0x10  00FF # note" gives address 16 and
    /// raw value 255. The method needs a subclass that overrides newRegister(int).
    /// </summary>
    public List<Register> parseBltregFile(string filename) {
      string[] lines;
      try {
        lines = System.IO.File.ReadAllLines(filename);
      }
      catch {
        throw;
      }
      var registers = new List<Register>();
      for (int k = 0; k < lines.Length; k++) {
        // Remove comments and extra whitespace
        string line = lines[k].Trim();
        // Everything from the first '#' onward is dropped. Lines that end up empty are skipped.
        if (line.Contains("#"))
          line = line.Substring(0, line.IndexOf("#"));
        line = line.Trim();
        if (line == "")
          continue;
        while (true) {
          // Repeats until no double spaces remain, so any run of spaces becomes one. Tabs are not
          // treated as separators.
          line = line.Replace("  ", " ");
          if (!line.Contains("  "))
            break;
        }
        if (!line.Contains(" "))
          throw new Exception("Parse error: no whitespace to separate tag and value, line " + (k + 1));

        // Parse each line into address and value
        string s;
        int a;

        s = line.Substring(0, line.IndexOf(" "));
        if (s.StartsWith("0x")) {
          try {
            a = Convert.ToInt32(s, 16);
          }
          catch {
            throw new Exception("Parse error: not a hexadecimal literal (address), line " + (k + 1));
          }
        }
        else if (!int.TryParse(s, out a))
          throw new Exception("Parse error: not a decimal literal (address), line " + (k + 1));

        uint d;

        try {
          // The value is everything after the first space. Base 16 accepts an optional "0x"
          // prefix.
          d = Convert.ToUInt32(line.Substring(line.IndexOf(" ") + 1), 16);
        }
        catch {
          throw new Exception("Parse error: not a hexadecimal literal (value), line " + (k + 1));
        }
        var register = newRegister(a);
        register.rawValue = d;
        registers.Add(register);
      }
      return registers;
    }

    #endregion

    public delegate void ProgressReport(Status status, byte percentage);

    #region frames

    public double producedFrameRate { get { return fpsMeasurmentProduced_.getFps(); } }
    public string producedFrameRateString { get { return fpsMeasurmentProduced_.getFpsString(); } }
    public double receivedFrameRate { get { return fpsMeasurmentReceived_.getFps(); } }
    public string receivedFrameRateString { get { return fpsMeasurmentReceived_.getFpsString(); } }
    private readonly FpsMeasurment fpsMeasurmentProduced_ = new FpsMeasurment();
    private readonly FpsMeasurment fpsMeasurmentReceived_ = new FpsMeasurment();
    private DateTime timeStampLocalLast_ = DateTime.Now;
    /// <summary>
    /// When true, the next frame seen by feedStatistics seeds the last-frame values instead of
    /// being measured against nothing.
    /// </summary>
    private bool initFpsStatistics_ = true;

    /// <summary>
    /// Returns the latest frame given to feed; this is null until the first one arrives.
    /// </summary>
    public Frame getCurrentFrame() {
      return frame_;
    }

    public Frame getNextFrame(int millisecondsTimeout, Frame previousFrame = null, Action trigger = null) {
      Frame frameLocal0 = frame_;
      // If the current frame is not previousFrame, it is returned at once, with no trigger and no
      // wait.
      if (frameLocal0 != null && previousFrame != null && frameLocal0 != previousFrame)
        return frameLocal0;
      DateTime dtEnd = DateTime.Now + TimeSpan.FromMilliseconds(millisecondsTimeout);
      if (trigger != null) trigger();
      while (true) {
        Frame frameLocal = frame_;
        if (frameLocal != null) {
          if (frameLocal0 == null)
            return frameLocal;           // cached incoming frame was consumed, and new was arrived
          // New frames are detected by a change in timeStampLocal, not by object identity.
          if (frameLocal0 != null && frameLocal0.timeStampLocal != frameLocal.timeStampLocal)
            return frameLocal;          // cached incoming frame is consumed, and new was arrived
        }
        if (DateTime.Now > dtEnd)
          return null;                  // time out
        Thread.Sleep(20);               // next check for new incoming frame in 20ms
      }
    }

    /// <summary>
    /// Collects count new frames and calls trigger again after each one. A timeout returns null and
    /// drops any frames already gathered. A count of 0 returns an empty list at once.
    /// </summary>
    public List<Frame> getNextFrames(int count, int millisecondsTimeout, Action trigger = null) {
      Frame frameLocal0 = frame_;
      List<Frame> frames = new List<Frame>();
      DateTime dtEnd = DateTime.Now + TimeSpan.FromMilliseconds(millisecondsTimeout);
      if (trigger != null) trigger();
      while (true) {
        if (frames.Count == count)
          return frames;                // captured the requested amount of new frames
        Frame frameLocal = frame_;
        if (frameLocal0 == null && frameLocal != null) {
          // cached incoming frame was consumed, and new was arrived
          frames.Add(frameLocal);
          frameLocal0 = frameLocal;
          if (trigger != null) trigger();
        }
        else if (frameLocal0 != null && frameLocal != null && frameLocal0.timeStampLocal != frameLocal.timeStampLocal) {
          // cached incoming frame is consumed, and new was arrived
          frames.Add(frameLocal);
          frameLocal0 = frameLocal;
          if (trigger != null) trigger();
        }
        else {
          // The deadline is checked only when no new frame was found, so a steady stream of frames
          // is never cut short by it.
          if (DateTime.Now > dtEnd)
            return null;                // time out
          Thread.Sleep(2);              // next check for new incoming frame in 2ms
        }
      }
    }

    public virtual void feed(Frame frame) {
      if (frame != null) {
        // The frame is stored before handlers run, so getCurrentFrame inside a handler already
        // returns it.
        frame_ = frame;
        try {
          frameArrived?.Invoke(frame);
        }
        catch (Exception e) {
          // A handler exception is reported as a RuntimeError info event instead of reaching the
          // caller. settings.FrameMode is still updated afterwards.
          infoEvent?.Invoke(Status.RuntimeError, "in frameArrived:" + Utils.nl + e.Message);
        }
        settings.FrameMode = frame_.frameMode;
      }
    }

    protected void feedStatistics(Frame frame) {
      if (frame != null) {
        // init with smals valid informations to avoid initial peak
        if (initFpsStatistics_) {
          initFpsStatistics_ = false;
          // The seed sits one frame and one second before this frame, so the first measurement is
          // a modest interval rather than a spike.
          frameCounterLast_ = frame.frameCounter - 1;
          timeStampLast_ = frame.timeStamp - 1000000;
          timeStampLocalLast_ = frame.timeStampLocal - TimeSpan.FromSeconds(1);
        }

        // produced (over all/average)
        int npics = (int)(frame.frameCounter - frameCounterLast_);
        // Only gaps of 1 to 4 frames are measured. A zero, negative or larger gap clears the
        // produced meter.
        if (npics > 0 && npics < 5) {
          // The timestamp gap is divided by 1,000,000 and spread over the skipped frames. Example:
          // a counter jump of 2 with a timestamp gap of 40,000,000 feeds 20 twice.
          var tDiffMs = (double)(frame.timeStamp - timeStampLast_) / 1000000.0 / npics;
          for (int d = 0; d < npics; ++d) {
            fpsMeasurmentProduced_.feed(tDiffMs);
          }
        }
        else {
          fpsMeasurmentProduced_.clear();
        }

        // received (instant value)
        var tLocal = frame.timeStampLocal - timeStampLocalLast_;
        // Feeds the wall-clock gap since the previous frame, in seconds.
        fpsMeasurmentReceived_.feed(tLocal.TotalSeconds);

        // next
        frameCounterLast_ = frame.frameCounter;
        timeStampLast_ = frame.timeStamp;
        timeStampLocalLast_ = frame.timeStampLocal;
      }
    }

    uint timeStampLast_;
    uint frameCounterLast_;

    #endregion

    #region discovery

    // discovery
    public delegate void DeviceFound(IntPtr handle, DeviceInfo deviceInfo);

    /// <summary>
    /// While set, these fields mark a discovery as running and keep its callbacks referenced.
    /// </summary>
    private static LorvedorTofApiC.DeviceFoundFunctionPointer discoveryDeviceFoundReceiver_;
    private static LorvedorTofApiC.InfoEventFunctionPointer discoveryInfoEventReceiver_;

    public static List<IntPtr> startDiscovery(
      LorvedorTofApi lorvedorTofApi,
      IEnumerable<DiscoveryConfig> configs,
      DeviceFound deviceFound,
      out List<string> errors) {
      errors = new List<string>();
      // Only one discovery run at a time is allowed across all instances.
      if (discoveryDeviceFoundReceiver_ != null || discoveryInfoEventReceiver_ != null) {
        errors.Add("Stop the previous discovery first");
        return new List<IntPtr>();
      }
      var discoveryHandles = new List<IntPtr>();
      discoveryDeviceFoundReceiver_ = delegate (IntPtr handle, ref DeviceInfoC deviceInfoC) {
        var deviceInfo = LorvedorTofApiC.toJalveTiaDeviceInfo(deviceInfoC);
        deviceFound?.Invoke(handle, deviceInfo);
      };
      // Discovery info events are passed on through the given API instance's infoEvent, with each
      // event id cast to Status.
      discoveryInfoEventReceiver_ = delegate (EventId eventId, string msg) {
        lorvedorTofApi.raiseInfoEvent((Status)eventId, msg);
      };
      for (int k = 0; k < configs.Count(); k++) {
        var handle = IntPtr.Zero;
        // Configs are read by index. A config that fails adds its status text to errors and gives
        // no handle.
        var tempStatus = LorvedorTofApiC.startDiscovery(configs.ElementAt(k), discoveryDeviceFoundReceiver_, discoveryInfoEventReceiver_, ref handle);
        if (tempStatus == Status.STATUS_OK) {
          discoveryHandles.Add(handle);
        }
        else {
          errors.Add(tempStatus.ToString());
        }
      }
      return discoveryHandles;
    }

    public static List<string> stopDiscovery(List<IntPtr> discoveryHandles) {
      var errors = new List<string>();
      // Empties the caller's list as it goes, and collects the status text of each failed stop.
      while (discoveryHandles.Count > 0) {
        var discoveryHandle = discoveryHandles[0];
        var temp_stat = LorvedorTofApiC.stopDiscovery(ref discoveryHandle);
        if (temp_stat != Status.STATUS_OK) {
          errors.Add(temp_stat.ToString());
        }
        discoveryHandles.RemoveAt(0);
      }
      // The receivers are cleared even if some stops failed, which allows a new discovery to
      // start.
      discoveryDeviceFoundReceiver_ = null;
      discoveryInfoEventReceiver_ = null;
      return errors;
    }

    #endregion
  }
}
