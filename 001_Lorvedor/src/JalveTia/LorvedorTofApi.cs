/*
 * Provides the base for talking to a time-of-flight device: grabbing frames, reading and writing
 * registers, running discovery and measuring frame rates. Most device operations here are virtual
 * and either report Status.NotSupported or throw, so a device-specific subclass supplies the real
 * behaviour. The constructor loads the settings and scans the program's DLLs, creating
 * RegisterExtension subclasses and binding the static cv* and createVectors* delegates from types
 * found by name. Frames come in through feed, which stores the latest one in frame_, updates the
 * two frame-rate measurements and raises frameArrived, while getNextFrame and getNextFrames poll
 * frame_ for a newer frame. The static discovery methods keep each native discovery and its info
 * callback in discoveries_ from startDiscovery until stopDiscovery.
 */
using Lorvedor.Settings;
using ZalneDex;
using JalveTia.C;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.Interfaces;
using JalveTia.Structs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Vector3D = System.Windows.Media.Media3D.Vector3D;

namespace JalveTia {
   /// <summary>
   /// Allows you to grab frames from a device.
   /// </summary>

   public class LorvedorTofApi : IRegisterExtesionHolder {
      public delegate void FrameArrivedEvent(Frame frame);
      public delegate void InfoEventEvent(Status status, string msg);
      public delegate void DeviceFound(DeviceInfo deviceInfo);
      public delegate void ProgressReport(Status status, byte percentage);

      public event DeviceFound deviceFound;
      public event FrameArrivedEvent frameArrived;
      public event InfoEventEvent infoEvent;

      /// <summary>
      /// Stays null until a scanned DLL holds a type named IntrinsicDataCv. It is then bound to
      /// that type's static createVectors method. Being static, it is shared by all instances, and
      /// each constructor that finds such a type binds it again.
      /// </summary>
      public static Func<IntrinsicData, List<Vector3D>> createVectors {
         get;
         private set;
      }

      public static Func<IntrinsicData, List<Vector3D>> createVectorsPixelCorners {
         get;
         private set;
      }

      /// <summary>
      /// Set the same way as createVectors, from a type named ExtrinsicDataCv; the other cv*
      /// delegates below come from types named Cv and ExtensionMethodsCv.
      /// </summary>
      public static Func<float[], float[]> cvInvert {
         get;
         private set;
      }
      public static Func<float[], float[]> cvRodrigues {
         get;
         private set;
      }
      public static Func<Channel, int, int, bool, List<List<System.Drawing.PointF>>> cvFindChessBoardCorners4 {
         get;
         private set;
      }
      public static Func<Channel, int, int, List<System.Drawing.PointF>, double, Channel> cvCropChessboard {
         get;
         private set;
      }
      public static Func<Channel, MinMaxRange, Channel> cvLaplaceUshort {
         get;
         private set;
      }
      public static Func<Channel, MinMaxRange, System.Drawing.Size, double, Channel> cvGaussianBlurUshort {
         get;
         private set;
      }

      public bool is64bit {
         get;
         protected set;
      }

      public LorvedorTofApiSettings lorvedorTofApiSettings;
      /// <summary>
      /// Latest frame handed to feed; getCurrentFrame returns it and getNextFrame compares against
      /// it. Null until the first frame arrives.
      /// </summary>
      protected Frame frame_;
      protected object lockConnect_ = new object();

      private readonly List<RegisterExtension> registerExtensions_ = new List<RegisterExtension>();
      /// <summary>
      /// Produced rate is fed from the device's frame counter and timestamp, received rate from the
      /// local arrival times; both are filled only in feedStatistics.
      /// </summary>
      private readonly FpsMeasurment fpsMeasurmentProduced_ = new FpsMeasurment(2.0);
      private readonly FpsMeasurment fpsMeasurmentReceived_ = new FpsMeasurment(2.0);
      private uint timeStampLast_;
      private DateTime timeStampLocalLast_ = DateTime.Now;
      /// <summary>
      /// True until the first frame has been seen, so that frame only seeds the last-counter and
      /// last-timestamp baselines and feeds no measurement.
      /// </summary>
      private bool initFpsStatistics_ = true;
      private uint frameCounterLast_;
      protected ConnectionState connectionState_;

      protected LorvedorTofApi(Dictionary<string, object> dicParent) {
         // GetType() gives the concrete subclass, so each subclass gets its own settings name.
         lorvedorTofApiSettings = new LorvedorTofApiSettings(this, GetType().Name);
         lorvedorTofApiSettings.init(dicParent);

         var assemblyName = typeof(RegisterExtension).FullName;
         var assemblyLocation = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString();
         var dllsInParentDir = new List<string>(Directory.GetFiles(assemblyLocation, "*.dll"));
         // The program's own folder is scanned first, then its plugins subfolder if that exists.
         assemblyLocation = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), "plugins");
         if (Directory.Exists(assemblyLocation)) {
            dllsInParentDir.AddRange(Directory.GetFiles(assemblyLocation, "*.dll"));
         }

         for (int j = 0; j < dllsInParentDir.Count; ++j) {
            try {
               // This file is skipped by name; the match needs a backslash before the name.
               if (dllsInParentDir[j].EndsWith(@"\CP210xRuntime.dll")) continue;

               // A DLL that is not a .NET assembly makes GetAssemblyName throw; the outer catch
               // shows a warning for that file and the loop moves on to the next file.
               var assembly = Assembly.Load(AssemblyName.GetAssemblyName(dllsInParentDir[j]));
               if(assembly != null) {
                  foreach(Type type in assembly.GetTypes()) {
                        // Only types whose direct base class is RegisterExtension are created,
                        // with this instance passed as the constructor argument. A failure there
                        // is reported per type, and the remaining types are still checked.
                        if(type.BaseType != null && type.BaseType.FullName == assemblyName) {
                           try {
                              var registerExtension = (RegisterExtension)Activator.CreateInstance(type, this);
                              registerExtensions_.Add(registerExtension);
                           } catch(Exception e) {
                              MessageBox.Show(e.Message + Utils.nlnl + e.StackTrace, "Error opening register extension: " + type.FullName, MessageBoxButton.OK, MessageBoxImage.Error);
                           }                        
                        } else if(type.Name == "IntrinsicDataCv") {
                           createVectors = (Func<IntrinsicData, List<Vector3D>>)Delegate.CreateDelegate(typeof(Func<IntrinsicData, List<Vector3D>>), type.GetMethod("createVectors"));
                           createVectorsPixelCorners = (Func<IntrinsicData, List<Vector3D>>)Delegate.CreateDelegate(typeof(Func<IntrinsicData, List<Vector3D>>), type.GetMethod("createVectorsPixelCorners"));
                        } else if(type.Name == "ExtrinsicDataCv") {
                           cvInvert = (Func<float[], float[]>)Delegate.CreateDelegate(typeof(Func<float[], float[]>), type.GetMethod("cvInvert"));
                           cvRodrigues = (Func<float[], float[]>)Delegate.CreateDelegate(typeof(Func<float[], float[]>), type.GetMethod("cvRodrigues"));
                        } else if(type.Name == "ExtensionMethodsCv") {
                           cvLaplaceUshort = (Func<Channel, MinMaxRange, Channel>)Delegate.CreateDelegate(typeof(Func<Channel, MinMaxRange, Channel>), type.GetMethod("cvLaplaceUshort"));
                           cvGaussianBlurUshort = (Func<Channel, MinMaxRange, System.Drawing.Size, double, Channel>)Delegate.CreateDelegate(typeof(Func<Channel, MinMaxRange, System.Drawing.Size, double, Channel>), type.GetMethod("cvGaussianBlurUshort"));
                        } else if(type.Name == "Cv") {
                           cvFindChessBoardCorners4 = (Func<Channel, int, int, bool, List<List<System.Drawing.PointF>>>)Delegate.CreateDelegate(typeof(Func<Channel, int, int, bool, List<List<System.Drawing.PointF>>>), type.GetMethod("cvFindChessBoardCorners4"));
                           cvCropChessboard = (Func<Channel, int, int, List<System.Drawing.PointF>, double, Channel>)Delegate.CreateDelegate(typeof(Func<Channel, int, int, List<System.Drawing.PointF>, double, Channel>), type.GetMethod("cvCropChessboard"));
                        }
                  }
               }
            } catch(Exception e) {
               MessageBox.Show("Init of register extension failed: " + Utils.nlnl + dllsInParentDir[j] + Utils.nlnl + e.Message + Utils.nlnl,
                  "Register extension error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
         }
      }

      /// <summary>
      /// Starts from an empty settings dictionary and then fixes the device type, which subclasses
      /// read when they build registers.
      /// </summary>
      public LorvedorTofApi(int deviceType) : this(new Dictionary<string, object>()) {
         lorvedorTofApiSettings.DeviceInfo = new DeviceInfo(deviceType);
         lorvedorTofApiSettings.DeviceType = deviceType;
      }

      public void hookSettingChanged(SettingChangedDelegate settingChangedHandler) {
         lorvedorTofApiSettings.hookSettingChanged(settingChangedHandler);
      }

      public void unhookSettingChanged(SettingChangedDelegate settingChangedHandler) {
         lorvedorTofApiSettings.unhookSettingChanged(settingChangedHandler);
      }

      public void raiseInfoEvent(Status status, string msg) {
         // Does nothing without subscribers; a handler's exception reaches the caller.
         infoEvent?.Invoke(status, msg);
      }

      public virtual Status getDeviceTypesSupported(out List<int> supportedDeviceTypes) {
         supportedDeviceTypes = null;
         return Status.NotSupported;
      }

      /// <summary>
      /// The base reports itself as connected and never as disconnected.
      /// </summary>
      public virtual bool isConnected {
         get {
            return true;
         }
      }
      public virtual bool isDisconnected {
         get {
            return false;
         }
      }

      public virtual void connect() {
         throw new NotSupportedException();
      }
      public virtual void disconnect() {
         throw new NotSupportedException();
      }
      public virtual DeviceInfo getDeviceInfo() {
         return null;
      }
      public virtual void toggleChannelSelection(ChannelSelection channelSelection) {
      }
      public virtual Status setFrameMode(FrameMode frameMode) {
         return Status.NotSupported;
      }
      public virtual Status getFrameMode(out FrameMode frameMode) {
         frameMode = FrameMode.CurrentConfig;
         return Status.NotSupported;
      }

      public virtual uint getIntegrationTime() {
         throw new Exception("This window does not support register operations");
      }
      public virtual void setIntegrationTime(uint integrationTime) {
         throw new Exception("This window does not support register operations");
      }
      public virtual float getFrameRate() {
         throw new Exception("This window does not support register operations");
      }
      public virtual void setFrameRate(float frameRate) {
         throw new Exception("This window does not support register operations");
      }
      public virtual List<uint> getValidModulationFrequencies() {
         throw new Exception("This window does not support register operations");
      }
      public virtual uint getModulationFrequency() {
         throw new Exception("This window does not support register operations");
      }
      public virtual void setModulationFrequency(uint modulationFrequency) {
         throw new Exception("This window does not support register operations");
      }
      public virtual float getGlobalOffset() {
         throw new Exception("This window does not support register operations");
      }
      public virtual void setGlobalOffset(float offset) {
         throw new Exception("This window does not support register operations");
      }

      /// <summary>
      /// Returns null when the denotation is accepted, otherwise a message to show. It relies on
      /// tryNewRegister, which returns null in the base, so without an override every denotation is
      /// rejected.
      /// </summary>
      public string isValid(string denotation) {
         if(tryNewRegister(denotation) == null) {
            return "Enter a valid register name/address, please.";
         }
         return null;
      }
      public string isValid(string denotation, string value) {
         var register = tryNewRegister(denotation);
         if(register == null) {
            return "Enter a valid register name/address, please.";
         }
         // The register is only built and parsed here, never read or written.
         if(!register.tryParse(value)) {
            return "Enter a valid register value, please.";
         }
         return null;
      }

      public Register readRegister(int address) {
         // newRegister throws in the base, so the read works only when a subclass overrides
         // newRegister.
         return newRegister(address).read();
      }

      public Register readRegister(string denotation) {
         return newRegister(denotation).read();
      }

      public void writeRegister(string name, double[] values) {
         var register = newRegister(name);
         // The values are parsed into the register before write sends it, so write always uses the
         // new contents.
         register.parse(values);
         register.write();
      }

      public void writeRegister(string name, ulong rawValue) {
         var register = newRegister(name);
         register.rawValue = rawValue;
         register.write();
      }

      /// <summary>
      /// Writes the value of a register that has a single field, in the field's unit (its factor
      /// and sign applied), like the values of writeRegister(string, double[]).
      /// </summary>
      public void writeRegister(string name, double value) {
         var register = newRegister(name);
         register.firstAndOnlyField = value;
         register.write();
      }

      public void writeRegister(int address, ulong rawValue) {
         var register = newRegister(address);
         register.rawValue = rawValue;
         register.write();
      }

      /// <summary>
      /// Throws for an unknown denotation, while tryNewRegister returns null instead; isValid uses
      /// the non-throwing form.
      /// </summary>
      public virtual Register newRegister(string denotation) {
         throw new Exception("This window does not support register operations");
      }

      public virtual Register tryNewRegister(string denotation) {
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

      public virtual Status getFrame(uint millisecondsTimeout) {
         return Status.NotSupported;
      }

      public virtual Status sendReset() {
         return Status.NotSupported;
      }

      public virtual Status startGrabbing(GrabbingConfig config) {
         return Status.NotSupported;
      }
      public virtual Status stopGrabbing() {
         return Status.NotSupported;
      }

      public virtual Status flashUpdate(FlashConfig flashUpdateConfig, ProgressReport progressReport) {
         return Status.NotSupported;
      }
      public virtual Status getLensParameters(out List<IntrinsicData> intData, out List<ExtrinsicData> extData) {
         intData = null;
         extData = null;
         return Status.NotSupported;
      }
      public virtual Status flashRead(ref FlashConfig flashUpdateConfig, ProgressReport progressReport) {
         return Status.NotSupported;
      }
      public virtual Status writeRegMapToNvm() {
         return Status.NotSupported;
      }
      public virtual Status restoreDefaultRegMap() {
         return Status.NotSupported;
      }
      public virtual Status fpnUpdate(string filename) {
         return Status.NotSupported;
      }
      public virtual Status fppnUpdate(string filename) {
         return Status.NotSupported;
      }
      public virtual Status wigglingUpdate(string filename) {
         return Status.NotSupported;
      }

      public virtual int enableDiscovery() {
         throw new NotSupportedException();
      }
      public virtual void disableDiscovery() {
         throw new NotSupportedException();
      }
      public void raiseDeviceFound(DeviceInfo deviceInfo) {
         deviceFound?.Invoke(deviceInfo);
      }

      /// <summary>
      /// Like DeviceFound, but it also carries the handle of the discovery that found the device,
      /// so one handler can serve several discoveries.
      /// </summary>
      public delegate void DiscoveryDeviceFound(IntPtr handle, DeviceInfo deviceInfo);

      /// <summary>
      /// Each running discovery keeps its native callbacks here, under its handle, until
      /// stopDiscovery, so they stay alive while the library may call them.
      /// </summary>
      private static readonly Dictionary<IntPtr, (DiscoveryInst inst, LorvedorTofApiC.InfoEventEx2FunctionPointer infoEvent)> discoveries_ =
         new Dictionary<IntPtr, (DiscoveryInst, LorvedorTofApiC.InfoEventEx2FunctionPointer)>();

      /// <summary>
      /// Starts one discovery per config (Ethernet and USB) and returns the handles of those that
      /// started. A config that fails is listed in errors while the others still go ahead.
      /// </summary>
      public static List<IntPtr> startDiscovery(InfoEventEvent infoEvent, IEnumerable<DiscoveryConfig> configs, DiscoveryDeviceFound deviceFound, out List<string> errors) {
         errors = new List<string>();
         var discoveryHandles = new List<IntPtr>();
         foreach(DiscoveryConfig config in configs) {
            // Each config gets its own info callback, stored with its discovery so it is kept
            // until stopDiscovery.
            var infoEventReceiver = toInfoEventEx2(infoEvent);
            DiscoveryInst inst = null;
            // inst is assigned only through the out parameter when the native start returns, so a
            // device reported before that gets IntPtr.Zero as its handle.
            DeviceFound deviceFoundReceiver = deviceInfo => deviceFound?.Invoke(inst == null ? IntPtr.Zero : inst.discoveryHandle, deviceInfo);
            Status status;
            switch(config.deviceType) {
               case InterfaceType.Ethernet:
                  status = LorvedorTofApiC.startDiscoveryEth(deviceFoundReceiver, config.broadcastIpAddr, config.callbackIpAddr, config.callbackPort, infoEventReceiver, out inst);
                  break;
               case InterfaceType.Usb:
                  status = LorvedorTofApiC.startDiscoveryUsb(deviceFoundReceiver, infoEventReceiver, out inst);
                  break;
               // Any interface other than Ethernet and USB fails with NotSupported, for example
               // producing the error entry "Uart: NotSupported" if that enum member exists.
               default:
                  status = Status.NotSupported;
                  break;
            }
            // A failed start adds nothing to discoveries_ or the returned handles, and the loop
            // goes on with the next config.
            if(status != Status.Ok) {
               errors.Add(config.deviceType + ": " + status);
               continue;
            }
            // discoveries_ is static and shared, so every access takes its lock.
            lock(discoveries_) {
               discoveries_[inst.discoveryHandle] = (inst, infoEventReceiver);
            }
            discoveryHandles.Add(inst.discoveryHandle);
         }
         return discoveryHandles;
      }

      /// <summary>
      /// The caller's list is emptied as each handle is stopped.
      /// </summary>
      public static List<string> stopDiscovery(List<IntPtr> discoveryHandles) {
         var errors = new List<string>();
         // Always takes the first handle and then removes it, so on return the list is empty
         // whatever happened. A handle that is not registered, including one listed twice, yields
         // an error such as "Unknown discovery handle 0x1a2b" and stops nothing.
         while(discoveryHandles.Count > 0) {
            lock(discoveries_) {
               if(discoveries_.TryGetValue(discoveryHandles[0], out var discovery)) {
                  // The native stop runs while the lock is held, and the entry is removed only
                  // after it.
                  LorvedorTofApiC.stopDiscovery(discovery.inst);
                  discoveries_.Remove(discoveryHandles[0]);
               } else {
                  errors.Add("Unknown discovery handle 0x" + discoveryHandles[0].ToString("x"));
               }
            }
            discoveryHandles.RemoveAt(0);
         }
         return errors;
      }

      /// <summary>
      /// One config for each interface that can be searched without further parameters (Ethernet
      /// and USB). Addresses are left null, so the library's defaults are used.
      /// </summary>
      public static List<DiscoveryConfig> generateGenericDiscoveryConfigs(List<InterfaceType> interfaceTypes, ushort callbackPort) {
         var configs = new List<DiscoveryConfig>();
         // Duplicates are dropped and configs keep the order of first appearance; for example
         // [Usb, Ethernet, Usb] gives one USB config and then one Ethernet config. Any other
         // interface type is skipped.
         foreach(InterfaceType interfaceType in interfaceTypes.Distinct()) {
            if(interfaceType == InterfaceType.Ethernet || interfaceType == InterfaceType.Usb) {
               configs.Add(new DiscoveryConfig { deviceType = interfaceType, callbackPort = callbackPort });
            }
         }
         return configs;
      }

      /// <summary>
      /// The native info event, passed on as status and text. An exception must not travel back
      /// into the library, so one thrown by a handler is dropped.
      /// </summary>
      internal static unsafe LorvedorTofApiC.InfoEventEx2FunctionPointer toInfoEventEx2(InfoEventEvent infoEvent) {
         // The handle and user argument are ignored, the event id is cast straight to Status, and
         // msg is read as an ANSI C string from native memory.
         return (handle, eventId, msg, userArg) => {
            try {
               infoEvent?.Invoke((Status)eventId, System.Runtime.InteropServices.Marshal.PtrToStringAnsi((IntPtr)msg));
            } catch { }
         };
      }

      public static bool isEthDevice(ushort deviceType) {
         // The native call returns a number; any value above zero counts as true.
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
         // Works on a sorted copy, so the caller's sequence is left in its order, then revalidates
         // the RegisterConfigs setting.
         RegisterConfig[] configs = registerConfigs.ToArray();
         Array.Sort(configs, RegisterConfig.registerConfigComparison);
         lorvedorTofApiSettings.addRegisterConfigs(configs);
         lorvedorTofApiSettings.revalidate("RegisterConfigs");
      }

      public void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs) {
         lorvedorTofApiSettings.removeRegisterConfigs(registerConfigs);
         lorvedorTofApiSettings.revalidate("RegisterConfigs");
      }

      public RegisterConfig getRegisterConfig(string denotation) {
         // Scans a snapshot array, skips null entries and returns the first config that matches,
         // so order in RegisterConfigs decides between overlapping matches.
         foreach(RegisterConfig registerConfig in lorvedorTofApiSettings.RegisterConfigs.ToArray()) {
            if(registerConfig?.matches(denotation) == true)
               return registerConfig;
         }
         return null;
      }

      public virtual IEnumerable<string> getRegisterConfigGroups() {
         return null;
      }
      public virtual List<string> getRegisterConfigGroups(int deviceType) {
         return null;
      }
      public virtual IEnumerable<int> getRegisterConfigDeviceTypes() {
         return null;
      }
      public virtual RegisterConfig getRegisterConfig(int deviceType, int address) {
         return null;
      }
      public virtual RegisterConfig getRegisterConfig(int deviceType, string denotation) {
         return null;
      }

      public ConnectionState connectionState {
         get {
            return connectionState_;
         }
         // Every change revalidates the ConnectionState setting.
         protected set {
            connectionState_ = value;
            lorvedorTofApiSettings.revalidate("ConnectionState");
         }
      }

      /// <summary>
      /// Reads lines of the form "address value", with "#" starting a comment. For example "16   5
      /// # note" becomes "16   5", then "16 5", giving address 16 and raw value 5. The registers
      /// are only built and returned, not written to the device.
      /// </summary>
      public List<Register> parseBltregFile(String filename) {
         var lines = new string[0];
         try {
            lines = File.ReadAllLines(filename);
         } catch {
            throw;
         }
         var registers = new List<Register>();
         int cnt = 0;
         for(; cnt < lines.Length; ++cnt) {
            var line = lines[cnt].Trim();
            if(line.Contains("#")) {
               line = line.Substring(0, line.IndexOf("#"));
               line = line.Trim();
            }
            switch(line) {
               // Blank lines and comment-only lines are skipped.
               case "": continue;
            }
            // Only runs of spaces are collapsed; a tab is not treated as a separator.
            while(line.Contains("  ")) {
               line = line.Replace("  ", " ");
            }
            if(!line.Contains(" ")) {
               // Line numbers in messages count from 1.
               throw new Exception("Parse error: no whitespace to separate tag and value, line " + (cnt + 1));
            }
            var tagStr = line.Substring(0, line.IndexOf(" "));
            var tag = Utils.parseNumber<int>(tagStr);
            // Everything after the first space is the value, so "16 5 7" passes "5 7" to
            // parseNumber.
            var valueStr = line.Substring(line.IndexOf(" ") + 1);
            var value = Utils.parseNumber<uint>(valueStr);
            // Uses newRegister(int), which throws in the base class.
            var register = newRegister(tag);
            register.rawValue = value;
            registers.Add(register);
         }

         return registers;
      }

      public double producedFrameRate {
         get {
            return fpsMeasurmentProduced_.getFps();
         }
      }
      public string producedFrameRateString {
         get {
            return fpsMeasurmentProduced_.getFpsString();
         }
      }
      public double receivedFrameRate {
         get {
            return fpsMeasurmentReceived_.getFps();
         }
      }
      public string receivedFrameRateString {
         get {
            return fpsMeasurmentReceived_.getFpsString();
         }
      }

      /// <summary>
      /// The base throws; a subclass supplies the trigger.
      /// </summary>
      public virtual void triggerFrame() {
         throw new NotImplementedException();
      }

      public Frame getCurrentFrame() {
         return frame_;
      }

      /// <summary>
      /// Polls frame_ about every millisecond until it holds a frame that is not Equals to
      /// previousFrame, or until the timeout passes, and then returns null. Without a previousFrame
      /// it compares against the frame current at call time, so it waits for the next feed.
      /// </summary>
      public Frame getNextFrame(TimeSpan timeout, Frame previousFrame = null, Action trigger = null) {
         previousFrame = previousFrame ?? frame_;
         var stopWatch = DateTime.Now + timeout; ;
         try {
            // The trigger runs once before polling, and its exceptions are dropped so the wait
            // still happens.
            trigger?.Invoke();
         } catch { }
         while(DateTime.Now <= stopWatch) {
            var frame = frame_;
            // If previousFrame is still null, because no frame had arrived yet, any non-null frame
            // is returned.
            if(frame != null && ((frame != null && previousFrame == null) || (frame != null && previousFrame != null && !frame.Equals(previousFrame)))) {
               return frame;
            }
            System.Threading.Thread.Sleep(1);
         }
         return null;
      }

      public List<Frame> getNextFrames(int count, Action trigger = null, FrameRef frameRef = null) {
         var lastFrame = frame_;
         float frameRate;
         try {
            // An InvalidOperationException gives null at once. Any other exception, such as the
            // base class's "does not support register operations", falls back to 1 fps. For
            // example count 3 then gives 15000 + 3 * 1100 = 18300 ms.
            frameRate = getFrameRate();
         } catch(InvalidOperationException) {
            return null;
         } catch {
            frameRate = 1;
         }
         // Deadline in ms = 15000 + count * (100 + 1000/frameRate). For example, count 10 at 25 fps
         // gives 15000 + 10 * 140 = 16400 ms.
         var stopTime = DateTime.Now.Add(TimeSpan.FromMilliseconds(15000.0 + count * (100.0 + 1000.0 / frameRate)));
         var result = new List<Frame>();
         // Each wait gets only the time left until the shared deadline, and the trigger is called
         // once per wanted frame. A count of zero or below returns an empty list at once.
         while(result.Count < count) {
            var timeout = stopTime - DateTime.Now;
            var nextFrame = getNextFrame(timeout, lastFrame, trigger);
            if(nextFrame != null) {
               result.Add(nextFrame);
               lastFrame = nextFrame;
            }
            // Once the deadline passes, the frames collected so far are dropped and an empty list
            // is returned, so the caller gets either all count frames or none.
            if(DateTime.Now > stopTime) {
               return new List<Frame>();
            }
         }
         return result;
      }

      public virtual void feed(Frame frame) {
         if(frame == null)
            return;
         // Channel settings change only when the set of channel ids differs; the same ids in
         // another order leave them untouched.
         if(!lorvedorTofApiSettings.ChannelIds.areEqualIgnoreOrder(frame.channelIds)) {
            lorvedorTofApiSettings.ChannelIds = frame.channelIds.ToArray();
            lorvedorTofApiSettings.ChannelsOfCurrentFrame = frame.channelStrings;
         }
         // frame_ is set before the event, so frameArrived handlers see this frame through
         // getCurrentFrame.
         frame_ = frame;
         feedStatistics(frame);

         try {
            frameArrived?.Invoke(frame);
         } catch(Exception e) {
            infoEvent?.Invoke(Status.RuntimeError, "in frameArrived:" + Utils.nl + e.Message);
         }
      }

      private void feedStatistics(Frame frame) {
         if(frame == null) return;
         if(!initFpsStatistics_) {
            // The counter step is uint arithmetic, so a repeated counter gives 0 and a counter
            // that goes backwards gives a huge value; both miss the 1 to 49 range and clear the
            // produced measurement.
            var framesDropped = frame.frameCounter - frameCounterLast_;
            if(framesDropped > 0 && framesDropped < 50) {
               // The timestamp gap is divided by 1,000,000 and spread evenly over the step. For
               // example counters 100 to 103 with timestamps 1000000 to 1120000 give 0.12 / 3 =
               // 0.04, which is fed three times.
               var secondsPerFrame = (frame.timeStamp - timeStampLast_) / 1000000.0 / framesDropped;
               for(int i = 0; i < framesDropped; i++)
                  fpsMeasurmentProduced_.feed(secondsPerFrame);
            } else {
               fpsMeasurmentProduced_.clear();
            }
            // The received rate always uses local arrival times, whatever the counter step was.
            fpsMeasurmentReceived_.feed(frame.timeStampLocal.Subtract(timeStampLocalLast_).TotalSeconds);
         }
         frameCounterLast_ = frame.frameCounter;
         timeStampLast_ = frame.timeStamp;
         timeStampLocalLast_ = frame.timeStampLocal;
         initFpsStatistics_ = false;
      }
   }
}
