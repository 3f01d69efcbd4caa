using JalveTia.C;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.Structs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace JalveTia {
   /// <summary>
   /// The camera API the program creates: every device job of LorvedorTofApi joined to the native
   /// library through LorvedorTofApiC.
   /// </summary>
   public class JalveTia : LorvedorTofApi {
      private IntPtr handle_ = IntPtr.Zero;

      /// <summary>
      /// The library only holds function pointers to these delegates, so they are kept here for
      /// as long as the device is open.
      /// </summary>
      private LorvedorTofApiC.InfoEventEx2FunctionPointer infoEventEx2Receiver_;
      private LorvedorTofApiC.FrameArrivedEx2FunctionPointer frameArrivedEx2Receiver_;

      /// <summary>
      /// LibParams builds a new list on each load, so the one added at connect is kept to be
      /// removed at disconnect.
      /// </summary>
      private ReadOnlyCollection<RegisterConfig> libParamConfigs_;

      private readonly List<IntPtr> discoveryHandles_ = new List<IntPtr>();

      private Thread getFrameLoop_;
      private volatile bool getFrameLoopRunning_;

      /// <summary>
      /// Reads the library's version first. A missing native library throws here.
      /// </summary>
      public JalveTia(Dictionary<string, object> dicParent) : base(dicParent) {
         is64bit = LorvedorTofApiC.is64_;
         if(getVersion(out string version, out string buildDateTime, out List<int> deviceTypes) == Status.Ok) {
            lorvedorTofApiSettings.Version = version;
            if(DateTime.TryParse(buildDateTime, out DateTime dateTimeBuilt)) {
               lorvedorTofApiSettings.DateTimeBuilt = dateTimeBuilt;
            }
            lorvedorTofApiSettings.SupportedInterfaceTypes = toInterfaceTypes(deviceTypes);
            // The interface type was validated against the empty list while the settings were
            // loaded.
            lorvedorTofApiSettings.revalidate(nameof(LorvedorTofApiSettings.ConfigInterfaceType));
         }
      }

      private static Status getVersion(out string version, out string buildDateTime, out List<int> supportedDeviceTypes) {
         uint verMaj = 0, verMin = 0, verNonFun = 0;
         var deviceTypes = new ushort[1024];
         uint deviceTypesLen = (uint)deviceTypes.Length;
         const int buildDateTimeLen = 128;
         IntPtr buildDateTimePtr = Marshal.AllocHGlobal(buildDateTimeLen);
         try {
            Marshal.WriteByte(buildDateTimePtr, 0);
            Status status = LorvedorTofApiC.getVersion(ref verMaj, ref verMin, ref verNonFun, buildDateTimePtr, buildDateTimeLen, deviceTypes, ref deviceTypesLen);
            version = verMaj + "." + verMin + "." + verNonFun;
            buildDateTime = Marshal.PtrToStringAnsi(buildDateTimePtr);
            supportedDeviceTypes = deviceTypes.Take((int)Math.Min(deviceTypesLen, (uint)deviceTypes.Length)).Select(x => (int)x).ToList();
            return status;
         } finally {
            Marshal.FreeHGlobal(buildDateTimePtr);
         }
      }

      /// <summary>
      /// The interfaces through which the supported device types connect. Recorded streams are
      /// read by the library itself, so bltstream is always among them.
      /// </summary>
      private static List<InterfaceType> toInterfaceTypes(List<int> deviceTypes) {
         var interfaceTypes = new List<InterfaceType>();
         foreach(ushort deviceType in deviceTypes) {
            if(isEthDevice(deviceType)) interfaceTypes.Add(InterfaceType.Ethernet);
            if(isUsbDevice(deviceType) || isP100Device(deviceType)) interfaceTypes.Add(InterfaceType.Usb);
            if(isUartDevice(deviceType)) interfaceTypes.Add(InterfaceType.Uart);
         }
         interfaceTypes.Add(InterfaceType.Bltstream);
         return interfaceTypes.Distinct().ToList();
      }

      public override Status getDeviceTypesSupported(out List<int> supportedDeviceTypes) {
         return getVersion(out _, out _, out supportedDeviceTypes);
      }

      /// <summary>
      /// Throws with the status name as message; an invalid parameter (e.g. an address beyond the
      /// register space) as ArgumentException.
      /// </summary>
      private static void check(Status status) {
         if(status == Status.InvalidParameter) throw new ArgumentException(status.ToString());
         if(status != Status.Ok) throw new Exception(status.ToString());
      }

      #region connection

      public override bool isConnected {
         get {
            return handle_ != IntPtr.Zero && LorvedorTofApiC.isConnected(handle_) != 0;
         }
      }

      public override bool isDisconnected {
         get {
            return handle_ == IntPtr.Zero;
         }
      }

      /// <summary>
      /// Opens the device the settings describe; an open device is closed first. A failure is
      /// reported as info event and thrown.
      /// </summary>
      public override unsafe void connect() {
         lock(lockConnect_) {
            if(handle_ != IntPtr.Zero) {
               disconnect();
            }
            connectionState = ConnectionState.Connecting;
            infoEventEx2Receiver_ = toInfoEventEx2(raiseInfoEvent);
            frameArrivedEx2Receiver_ = frameArrivedEx2Receiver;
            try {
               Status status = LorvedorTofApiC.open(lorvedorTofApiSettings, infoEventEx2Receiver_, frameArrivedEx2Receiver_, out handle_);
               if(status != Status.Ok) {
                  throw new Exception("Connecting failed: " + status);
               }
            } catch(Exception e) {
               handle_ = IntPtr.Zero;
               infoEventEx2Receiver_ = null;
               frameArrivedEx2Receiver_ = null;
               connectionState = ConnectionState.Disconnected;
               raiseInfoEvent(Status.RuntimeError, e.Message);
               throw;
            }

            LibParams.loadRegisterConfigs(getLibParam, setLibParam);
            libParamConfigs_ = LibParams.registerConfigs;
            addRegisterConfigs(libParamConfigs_);
            if(lorvedorTofApiSettings.configInterfaceType.sourceVal == InterfaceType.Bltstream) {
               // The stream controls start from the stream's length and playback speed.
               try {
                  readRegister(LibParams.LorvedorStreamTotalFrameCount);
                  readRegister(LibParams.LorvedorStreamAutoPlaybackSpeed);
               } catch(Exception e) {
                  raiseInfoEvent(Status.Warning, "Reading the stream parameters: " + e.Message);
               }
            }

            DeviceInfo deviceInfo = getDeviceInfo();
            if(deviceInfo != null) {
               lorvedorTofApiSettings.DeviceInfo = deviceInfo;
               lorvedorTofApiSettings.Pon = deviceInfo.pon;
               lorvedorTofApiSettings.SequentialNr = deviceInfo.sequentialNr;
               lorvedorTofApiSettings.DeviceType = deviceInfo.deviceType;
            }
            connectionState = ConnectionState.Connected;

            if(lorvedorTofApiSettings.PollViaGetFrame) {
               getFrameLoopRunning_ = true;
               getFrameLoop_ = new Thread(getFrameLoop) { Name = "getFrameLoop", IsBackground = true };
               getFrameLoop_.Start();
            }
         }
      }

      /// <summary>
      /// Does nothing when no device is open.
      /// </summary>
      public override void disconnect() {
         lock(lockConnect_) {
            if(handle_ == IntPtr.Zero) {
               return;
            }
            connectionState = ConnectionState.Disconnecting;
            getFrameLoopRunning_ = false;
            getFrameLoop_?.Join();
            getFrameLoop_ = null;

            Status status = LorvedorTofApiC.close(ref handle_);
            handle_ = IntPtr.Zero;
            removeRegisterConfigs(libParamConfigs_);
            libParamConfigs_ = null;
            infoEventEx2Receiver_ = null;
            frameArrivedEx2Receiver_ = null;
            connectionState = ConnectionState.Disconnected;
            check(status);
         }
      }

      public override DeviceInfo getDeviceInfo() {
         return LorvedorTofApiC.getDeviceInfo(handle_, out DeviceInfo deviceInfo) == Status.Ok ? deviceInfo : null;
      }

      #endregion

      #region frames

      /// <summary>
      /// toLorvedorFrame frees the native frame, which the return options tell the library. An
      /// exception must not travel back into the library, so it is reported as info event.
      /// </summary>
      private unsafe void frameArrivedEx2Receiver(IntPtr handle, FrameC* frameC, void* userArg, FrameArrivedReturnOptions* frameArrivedReturnOptions) {
         if(frameArrivedReturnOptions != null) {
            frameArrivedReturnOptions->userFreesFrame = 1;
         }
         try {
            readStreamPos(handle);
            feed(applyFrameSettings(LorvedorTofApiC.toLorvedorFrame(frameC, (DeviceType)lorvedorTofApiSettings.DeviceType)));
         } catch(Exception e) {
            raiseInfoEvent(Status.RuntimeError, "in frameArrived: " + e.Message);
         }
      }

      /// <summary>
      /// With ConfigUseFrameArrived the driver keeps no queue and its callback feeds every frame,
      /// so this waits for the next one to arrive and does not feed it again.
      /// </summary>
      public override Status getFrame(uint millisecondsTimeout) {
         if(lorvedorTofApiSettings.configUseFrameArrived.sourceVal)
            return getNextFrame(TimeSpan.FromMilliseconds(millisecondsTimeout)) != null ? Status.Ok : Status.Timeout;
         Status status = LorvedorTofApiC.getFrame(handle_, (DeviceType)lorvedorTofApiSettings.DeviceType, millisecondsTimeout, out Frame frame);
         if(status == Status.Ok) {
            readStreamPos(handle_);
            feed(applyFrameSettings(frame));
         }
         return status;
      }

      /// <summary>
      /// A playing stream moves on with each frame; its position goes to the settings the stream
      /// controls show.
      /// </summary>
      private void readStreamPos(IntPtr handle) {
         if(lorvedorTofApiSettings.configInterfaceType.sourceVal == InterfaceType.Bltstream
            && LorvedorTofApiC.getLibParam(handle, (IntPtr)LibParams.LorvedorStreamPosAddr, out float pos) == Status.Ok) {
            mirrorLibParam(LibParams.LorvedorStreamPosAddr, pos);
         }
      }

      /// <summary>
      /// Runs while connected with PollViaGetFrame set; with TriggerGetFrameLoop each frame is
      /// triggered first.
      /// </summary>
      private void getFrameLoop() {
         while(getFrameLoopRunning_) {
            if(lorvedorTofApiSettings.TriggerGetFrameLoop) {
               try {
                  triggerFrame();
               } catch(Exception e) {
                  raiseInfoEvent(Status.Warning, "triggerFrame: " + e.Message);
               }
            }
            getFrame(1000);
         }
      }

      /// <summary>
      /// The post-processing the settings ask for: phase and amplitude from raw phases, the
      /// distance offset and undistortion on the sensor image, then mirroring and rotating.
      /// </summary>
      private Frame applyFrameSettings(Frame frame) {
         if(frame == null) return null;
         if(lorvedorTofApiSettings.CalcPhaseAmplitude) frame = frame.calcPhaseAmplitude();
         frame = frame.addOffsetDistance(lorvedorTofApiSettings.OffsetDistance);
         if(lorvedorTofApiSettings.Undistort) frame = frame.undistort(lorvedorTofApiSettings.IntrinsicDatas);
         if(lorvedorTofApiSettings.MirrorData) frame = frame.mirrorAtYZPlane();
         if(lorvedorTofApiSettings.Rotate180Data) frame = frame.rotate180AroundZ();
         return frame;
      }

      public override void triggerFrame() {
         writeRegister(RegName.SoftwareTrigger, 1UL);
      }

      public override Status startGrabbing(GrabbingConfig config) {
         return LorvedorTofApiC.startGrabbing(handle_, config);
      }

      public override Status stopGrabbing() {
         return LorvedorTofApiC.stopGrabbing(handle_);
      }

      #endregion

      #region configuration

      public override Status setFrameMode(FrameMode frameMode) {
         return LorvedorTofApiC.setFrameMode(handle_, frameMode);
      }

      /// <summary>
      /// A selected channel is taken out of the selection, any other one added.
      /// </summary>
      public override void toggleChannelSelection(ChannelSelection channelSelection) {
         check(LorvedorTofApiC.getChannelSelection(handle_, out ChannelSelection[] selection));
         var list = selection.ToList();
         if(!list.Remove(channelSelection)) {
            list.Add(channelSelection);
         }
         check(LorvedorTofApiC.setChannelSelection(handle_, list.ToArray()));
      }

      public override uint getIntegrationTime() {
         uint integrationTime = 0;
         check(LorvedorTofApiC.getIntegrationTime(handle_, ref integrationTime));
         return integrationTime;
      }
      public override void setIntegrationTime(uint integrationTime) {
         check(LorvedorTofApiC.setIntegrationTime(handle_, integrationTime));
      }
      public override float getFrameRate() {
         float frameRate = 0;
         check(LorvedorTofApiC.getFrameRate(handle_, ref frameRate));
         return frameRate;
      }
      public override void setFrameRate(float frameRate) {
         check(LorvedorTofApiC.setFrameRate(handle_, frameRate));
      }
      public override List<uint> getValidModulationFrequencies() {
         check(LorvedorTofApiC.getValidModulationFrequencies(handle_, out List<uint> modulationFrequencies));
         return modulationFrequencies;
      }
      public override uint getModulationFrequency() {
         uint modulationFrequency = 0;
         check(LorvedorTofApiC.getModulationFrequency(handle_, ref modulationFrequency));
         return modulationFrequency;
      }
      public override void setModulationFrequency(uint modulationFrequency) {
         check(LorvedorTofApiC.setModulationFrequency(handle_, modulationFrequency));
      }
      public override float getGlobalOffset() {
         float offset = 0;
         check(LorvedorTofApiC.getGlobalOffset(handle_, ref offset));
         return offset;
      }
      public override void setGlobalOffset(float offset) {
         check(LorvedorTofApiC.setGlobalOffset(handle_, offset));
      }

      public override Status sendReset() {
         return LorvedorTofApiC.sendReset(handle_);
      }
      public override Status writeRegMapToNvm() {
         return LorvedorTofApiC.writeCurrentConfigToNvm(handle_);
      }
      public override Status restoreDefaultRegMap() {
         return LorvedorTofApiC.restoreDefaultConfig(handle_);
      }

      #endregion

      #region registers

      /// <summary>
      /// A plain number (e.g. "0x00CD") addresses a device register; a name, or a prefixed
      /// denotation, resolves through the register configs of the extensions, LibParams and
      /// LocalRegisters. Null if neither.
      /// </summary>
      public override Register tryNewRegister(string denotation) {
         if(String.IsNullOrWhiteSpace(denotation)) return null;
         int address = Register.denotationToAddress(denotation);
         if(address >= 0 && !denotation.Contains(":")) {
            return newRegister(address);
         }
         RegisterConfig registerConfig = getRegisterConfig(denotation);
         return registerConfig == null ? null : new Register(registerConfig);
      }

      public override Register newRegister(string denotation) {
         return tryNewRegister(denotation) ?? throw new Exception("Unknown register: " + denotation);
      }

      /// <summary>
      /// A device register by address: one 32-bit field.
      /// </summary>
      public override Register newRegister(int registerAddress) {
         return new Register(new RegisterConfig(null, registerAddress, String.Empty, new[] { "Value" }, new[] { false }, new[] { (ulong)uint.MaxValue }, new[] { 1.0 },
            readDeviceRegister, writeDeviceRegister));
      }

      private double readDeviceRegister(int address) {
         var data = new uint[1];
         uint length = 1;
         check(LorvedorTofApiC.readRegister(handle_, (uint)address, data, ref length));
         return data[0];
      }

      private void writeDeviceRegister(int address, double value) {
         uint length = 1;
         check(LorvedorTofApiC.writeRegister(handle_, (uint)address, new[] { (uint)value }, ref length));
      }

      /// <summary>
      /// The library takes and gives a parameter's value in its unit; the register holds it raw,
      /// with the factor and sign of its single field.
      /// </summary>
      private double getLibParam(int address) {
         check(LorvedorTofApiC.getLibParam(handle_, (IntPtr)address, out float value));
         mirrorLibParam(address, value);
         RegisterConfig registerConfig = LibParams.getRregisterConfig(address);
         if(registerConfig == null || registerConfig.nofFieldsInReg != 1) return value;
         var register = new Register(registerConfig);
         register.firstAndOnlyField = value;
         return register.rawValue;
      }

      private void setLibParam(int address, double rawValue) {
         RegisterConfig registerConfig = LibParams.getRregisterConfig(address);
         float value = (float)rawValue;
         if(registerConfig != null && registerConfig.nofFieldsInReg == 1) {
            value = (float)new Register(registerConfig, (ulong)rawValue).firstAndOnlyField;
         }
         check(LorvedorTofApiC.setLibParam(handle_, (IntPtr)address, value));
         mirrorLibParam(address, value);
      }

      /// <summary>
      /// The stream parameters the stream controls read from the settings.
      /// </summary>
      private void mirrorLibParam(int address, float value) {
         switch(address) {
            case LibParams.LorvedorStreamTotalFrameCountAddr: lorvedorTofApiSettings.LorvedorStreamTotalFrameCount = (uint)value; break;
            case LibParams.LorvedorStreamAutoPlaybackSpeedAddr: lorvedorTofApiSettings.LorvedorStreamAutoPlaybackSpeed = value; break;
            case LibParams.LorvedorStreamPosAddr: lorvedorTofApiSettings.LorvedorStreamPos = (int)value; break;
         }
      }

      #endregion

      #region discovery

      /// <summary>
      /// Searches every supported interface that needs no parameters; returns the number of
      /// searches started.
      /// </summary>
      public override int enableDiscovery() {
         disableDiscovery();
         var configs = generateGenericDiscoveryConfigs(lorvedorTofApiSettings.SupportedInterfaceTypes, 0);
         lock(discoveryHandles_) {
            discoveryHandles_.AddRange(startDiscovery(raiseInfoEvent, configs, (handle, deviceInfo) => raiseDeviceFound(deviceInfo), out List<string> errors));
            foreach(string error in errors) {
               raiseInfoEvent(Status.Warning, "Discovery: " + error);
            }
            return discoveryHandles_.Count;
         }
      }

      public override void disableDiscovery() {
         lock(discoveryHandles_) {
            foreach(string error in stopDiscovery(discoveryHandles_)) {
               raiseInfoEvent(Status.Warning, "Discovery: " + error);
            }
         }
      }

      #endregion

      #region flash and calibration

      /// <summary>
      /// The library calls the progress delegate during the call only, so it is kept alive until
      /// the call returns.
      /// </summary>
      public override Status flashUpdate(FlashConfig flashUpdateConfig, ProgressReport progressReport) {
         LorvedorTofApiC.ProgressReportFunctionPointer progressReportReceiver = (status, percentage) => progressReport?.Invoke(status, percentage);
         Status result = LorvedorTofApiC.flashUpdate(handle_, flashUpdateConfig, progressReportReceiver);
         GC.KeepAlive(progressReportReceiver);
         return result;
      }

      public override Status flashRead(ref FlashConfig flashUpdateConfig, ProgressReport progressReport) {
         LorvedorTofApiC.ProgressReportFunctionPointer progressReportReceiver = (status, percentage) => progressReport?.Invoke(status, percentage);
         Status result = LorvedorTofApiC.flashRead(handle_, ref flashUpdateConfig, progressReportReceiver);
         GC.KeepAlive(progressReportReceiver);
         return result;
      }

      /// <summary>
      /// The library fills arrays of native lens records (room for maxLenses each) and reports
      /// how many. A record that gives no valid model is listed as null. The lists also become
      /// the settings' intrinsic and extrinsic data (used to undistort).
      /// </summary>
      public override unsafe Status getLensParameters(out List<IntrinsicData> intData, out List<ExtrinsicData> extData) {
         const int maxLenses = 16;
         intData = null;
         extData = null;
         uint intDataLen = maxLenses, extDataLen = maxLenses;
         IntPtr intDataPtr = Marshal.AllocHGlobal(sizeof(IntrinsicDataC) * maxLenses);
         IntPtr extDataPtr = Marshal.AllocHGlobal(sizeof(ExtrinsicDataC) * maxLenses);
         try {
            Status status = LorvedorTofApiC.getLensParameters(handle_, intDataPtr, ref intDataLen, extDataPtr, ref extDataLen);
            if(status != Status.Ok) return status;
            intData = new List<IntrinsicData>();
            for(int i = 0; i < Math.Min(intDataLen, maxLenses); i++) {
               IntrinsicDataC* k = (IntrinsicDataC*)intDataPtr + i;
               try {
                  intData.Add(new IntrinsicData(k->xRes, k->yRes, k->fx, k->fy, k->cx, k->cy, k->k1, k->k2, k->k3, k->k4, k->k5, k->k6, k->p1, k->p2, k->lensIndex, k->lensId, 0));
               } catch(Exception) {
                  intData.Add(null);
               }
            }
            extData = new List<ExtrinsicData>();
            for(int i = 0; i < Math.Min(extDataLen, maxLenses); i++) {
               ExtrinsicDataC* x = (ExtrinsicDataC*)extDataPtr + i;
               var rotMat = new float[9];
               var trlVec = new float[3];
               for(int j = 0; j < 9; j++) rotMat[j] = x->rotMat.rotMat[j];
               for(int j = 0; j < 3; j++) trlVec[j] = x->trlVec.trlVec[j];
               try {
                  extData.Add(ExtrinsicData.fromRotMatTrlVec(rotMat, trlVec, x->lensIndex, x->lensId, cvRodrigues, cvInvert));
               } catch(Exception) {
                  extData.Add(null);
               }
            }
            lorvedorTofApiSettings.IntrinsicDatas = intData.Where(x => x != null).ToList();
            lorvedorTofApiSettings.ExtrinsicDatas = extData.Where(x => x != null).ToList();
            return status;
         } finally {
            Marshal.FreeHGlobal(intDataPtr);
            Marshal.FreeHGlobal(extDataPtr);
         }
      }

      #endregion
   }
}
