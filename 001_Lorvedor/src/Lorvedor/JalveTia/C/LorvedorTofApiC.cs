/*
 * Wraps a native device library that ships as separate 32-bit and 64-bit DLLs. Every entry point
 * is imported twice, and the static constructor records the process bitness once so each wrapper
 * forwards to the matching import. Helpers turn managed settings and config objects into unmanaged
 * blocks in HGlobal memory, and each has a free method the caller must run after the native call.
 * The open config is laid out at run time from a field descriptor table the library returns, so
 * building it and freeing it walk that table in the same order. In the other direction, native
 * device info and frames are copied into managed objects, with every pixel format unpacked to
 * doubles.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Net;
using ZalneDex;
using B = Lorvedor.LorvedorTofApi;
using BE = Lorvedor.JalveTia;
using Ext = ZalneDex.Utils;
using IO = System.IO;
using Net = System.Net.NetworkInformation;


namespace Lorvedor.JalveTia.C
{

    internal static class LorvedorTofApiC {
        /// <summary>
        /// Relative paths, with Windows separators, to the two builds of the library; the same
        /// entry points are bound from both. DllImport resolves a library only when one of its
        /// methods is first called, so a process loads only the build that its bitness selects.
        /// </summary>
        private const String libName64_ = @"LorvedorTofApi\x64\LorvedorTofApi.dll";
        private const String libName32_ = @"LorvedorTofApi\x86\LorvedorTofApi.dll";
        /// <summary>
        /// Set once in the static constructor from Environment.Is64BitProcess and read by every
        /// wrapper to choose the 64-bit or 32-bit import. A 64-bit process cannot load the x86
        /// build, nor the reverse, so calling the wrong import would fail at that call.
        /// </summary>
        private static readonly bool is64_;

        #region dllimports

        /// <summary>
        /// Returns a pointer to the table of config field descriptors. The ref parameters report
        /// how many fields there are and how many bytes each slot of the config block takes;
        /// toLorvedorTofApiConfig and freeLorvedorTofApiConfig both walk the block by these two
        /// numbers.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetConfigStructOrg", CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr BTAgetConfigStructOrg32(ref UInt32 fieldCount, ref byte bytesPerField);

        [DllImport(libName64_, EntryPoint = "BTAgetConfigStructOrg", CallingConvention = CallingConvention.StdCall)]
        internal static extern IntPtr BTAgetConfigStructOrg64(ref UInt32 fieldCount, ref byte bytesPerField);

        /// <summary>
        /// The caller supplies an unmanaged buffer and its length for the build date text, and a
        /// managed array for device types whose count is passed by reference as both input and
        /// output.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetVersion", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetVersion32(ref UInt32 verMaj, ref UInt32 verMin, ref UInt32 verNonFun, [MarshalAs(UnmanagedType.SysUInt)] IntPtr buildDateTime, UInt32 buildDateTimeLen, [MarshalAs(UnmanagedType.LPArray)] UInt16[] supportedDeviceTypes, ref UInt32 supportedDeviceTypesLen);

        [DllImport(libName64_, EntryPoint = "BTAgetVersion", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetVersion64(ref UInt32 verMaj, ref UInt32 verMin, ref UInt32 verNonFun, [MarshalAs(UnmanagedType.SysUInt)] IntPtr buildDateTime, UInt32 buildDateTimeLen, [MarshalAs(UnmanagedType.LPArray)] UInt16[] supportedDeviceTypes, ref UInt32 supportedDeviceTypesLen);

        /// <summary>
        /// Fills a DiscoveryConfigC with the library's starting values; the managed startDiscovery
        /// helper calls this first, so fields it does not set keep those values.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitDiscoveryConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitDiscoveryConfig32(ref DiscoveryConfigC config);

        [DllImport(libName64_, EntryPoint = "BTAinitDiscoveryConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitDiscoveryConfig64(ref DiscoveryConfigC config);

        /// <summary>
        /// The two delegates are turned into native function pointers for this call. The marshaller
        /// keeps them alive only while the call runs, so if the library calls them afterwards the
        /// caller must keep its own references to the delegate objects.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAstartDiscovery", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstartDiscovery32(ref DiscoveryConfigC config, DeviceFoundFunctionPointer deviceFound, InfoEventFunctionPointer infoEvent, ref IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAstartDiscovery", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstartDiscovery64(ref DiscoveryConfigC config, DeviceFoundFunctionPointer deviceFound, InfoEventFunctionPointer infoEvent, ref IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTAstopDiscovery", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstopDiscovery32(ref IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAstopDiscovery", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstopDiscovery64(ref IntPtr handle);

        /// <summary>
        /// Fills a config block at the given raw pointer; the block must already be sized from the
        /// descriptor table that BTAgetConfigStructOrg reports.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitConfig32([MarshalAs(UnmanagedType.SysUInt)] IntPtr config);

        [DllImport(libName64_, EntryPoint = "BTAinitConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitConfig64([MarshalAs(UnmanagedType.SysUInt)] IntPtr config);

        /// <summary>
        /// Takes a config block as a raw pointer and writes a handle back through the ref
        /// parameter; that handle is what the per-device imports below take as their first
        /// argument.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAopen", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAopen32([MarshalAs(UnmanagedType.SysUInt)] IntPtr config, ref IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAopen", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAopen64([MarshalAs(UnmanagedType.SysUInt)] IntPtr config, ref IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTAclose", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAclose32(ref IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAclose", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAclose64(ref IntPtr handle);

        /// <summary>
        /// Writes a pointer to a native device info structure into the ref parameter;
        /// BTAfreeDeviceInfo takes such a pointer as its argument.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetDeviceInfo32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] ref IntPtr deviceInfo);

        [DllImport(libName64_, EntryPoint = "BTAgetDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetDeviceInfo64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] ref IntPtr deviceInfo);

        [DllImport(libName32_, EntryPoint = "BTAfreeDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfreeDeviceInfo32([MarshalAs(UnmanagedType.SysUInt)] IntPtr deviceInfo);

        [DllImport(libName64_, EntryPoint = "BTAfreeDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfreeDeviceInfo64([MarshalAs(UnmanagedType.SysUInt)] IntPtr deviceInfo);

        /// <summary>
        /// These return a byte rather than bool; a plain marshalled bool would default to the
        /// 4-byte Win32 BOOL, so a one-byte flag is read here and callers compare it with zero.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAisRunning", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisRunning32(IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAisRunning", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisRunning64(IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTAisConnected", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisConnected32(IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAisConnected", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisConnected64(IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTAsetFrameMode", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetFrameMode32(IntPtr handle, FrameMode frameMode);

        [DllImport(libName64_, EntryPoint = "BTAsetFrameMode", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetFrameMode64(IntPtr handle, FrameMode frameMode);

        [DllImport(libName32_, EntryPoint = "BTAgetFrameMode", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrameMode32(IntPtr handle, ref FrameMode frameMode);

        [DllImport(libName64_, EntryPoint = "BTAgetFrameMode", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrameMode64(IntPtr handle, ref FrameMode frameMode);

        [DllImport(libName32_, EntryPoint = "BTAgetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetIntegrationTime32(IntPtr handle, ref UInt32 integrationTime);

        [DllImport(libName64_, EntryPoint = "BTAgetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetIntegrationTime64(IntPtr handle, ref UInt32 integrationTime);

        [DllImport(libName32_, EntryPoint = "BTAsetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetIntegrationTime32(IntPtr handle, UInt32 integrationTime);

        [DllImport(libName64_, EntryPoint = "BTAsetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetIntegrationTime64(IntPtr handle, UInt32 integrationTime);

        [DllImport(libName32_, EntryPoint = "BTAgetFrameRate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrameRate32(IntPtr handle, ref float frameRate);

        [DllImport(libName64_, EntryPoint = "BTAgetFrameRate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrameRate64(IntPtr handle, ref float frameRate);

        [DllImport(libName32_, EntryPoint = "BTAsetFrameRate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetFrameRate32(IntPtr handle, float frameRate);

        [DllImport(libName64_, EntryPoint = "BTAsetFrameRate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetFrameRate64(IntPtr handle, float frameRate);

        [DllImport(libName32_, EntryPoint = "BTAgetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetModulationFrequency32(IntPtr handle, ref UInt32 modulationFrequency);

        [DllImport(libName64_, EntryPoint = "BTAgetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetModulationFrequency64(IntPtr handle, ref UInt32 modulationFrequency);

        [DllImport(libName32_, EntryPoint = "BTAsetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetModulationFrequency32(IntPtr handle, UInt32 modulationFrequency);

        [DllImport(libName64_, EntryPoint = "BTAsetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetModulationFrequency64(IntPtr handle, UInt32 modulationFrequency);

        [DllImport(libName32_, EntryPoint = "BTAgetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetGlobalOffset32(IntPtr handle, ref float offset);

        [DllImport(libName64_, EntryPoint = "BTAgetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetGlobalOffset64(IntPtr handle, ref float offset);

        [DllImport(libName32_, EntryPoint = "BTAsetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetGlobalOffset32(IntPtr handle, float offset);

        [DllImport(libName64_, EntryPoint = "BTAsetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetGlobalOffset64(IntPtr handle, float offset);

        /// <summary>
        /// The UInt32 array is passed as a pointer to its first element and the length by
        /// reference, so the array must hold at least as many entries as the length the caller
        /// passes in.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAreadRegister", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAreadRegister32(IntPtr handle, UInt32 address, [MarshalAs(UnmanagedType.LPArray)] UInt32[] data, ref UInt32 length);

        [DllImport(libName64_, EntryPoint = "BTAreadRegister", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAreadRegister64(IntPtr handle, UInt32 address, [MarshalAs(UnmanagedType.LPArray)] UInt32[] data, ref UInt32 length);

        [DllImport(libName32_, EntryPoint = "BTAwriteRegister", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwriteRegister32(IntPtr handle, UInt32 address, [MarshalAs(UnmanagedType.LPArray)] UInt32[] data, ref UInt32 length);

        [DllImport(libName64_, EntryPoint = "BTAwriteRegister", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwriteRegister64(IntPtr handle, UInt32 address, [MarshalAs(UnmanagedType.LPArray)] UInt32[] data, ref UInt32 length);

        [DllImport(libName32_, EntryPoint = "BTAsetLibParam", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetLibParam32(IntPtr handle, IntPtr libParam, float value);

        [DllImport(libName64_, EntryPoint = "BTAsetLibParam", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsetLibParam64(IntPtr handle, IntPtr libParam, float value);

        [DllImport(libName32_, EntryPoint = "BTAgetLibParam", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetLibParam32(IntPtr handle, IntPtr libParam, ref float value);

        [DllImport(libName64_, EntryPoint = "BTAgetLibParam", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetLibParam64(IntPtr handle, IntPtr libParam, ref float value);

        [DllImport(libName32_, EntryPoint = "BTAsendReset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsendReset32(IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAsendReset", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAsendReset64(IntPtr handle);

        /// <summary>
        /// The config struct is passed by reference and its data pointer must stay valid for the
        /// whole call. toLorvedorTofApiFlashConfig builds such a struct and
        /// freeLorvedorTofApiFlashConfig releases it afterwards.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAflashUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAflashUpdate32(IntPtr handle, ref FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport);

        [DllImport(libName64_, EntryPoint = "BTAflashUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAflashUpdate64(IntPtr handle, ref FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport);

        [DllImport(libName32_, EntryPoint = "BTAgetLensParameters", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetLensParameters32(IntPtr handle, IntPtr intData, ref UInt32 intDataLen, IntPtr extData, ref UInt32 extDataLen);

        [DllImport(libName64_, EntryPoint = "BTAgetLensParameters", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetLensParameters64(IntPtr handle, IntPtr intData, ref UInt32 intDataLen, IntPtr extData, ref UInt32 extDataLen);

        [DllImport(libName32_, EntryPoint = "BTAfirmwareUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfirmwareUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename, ProgressReportFunctionPointer progressReport);

        [DllImport(libName64_, EntryPoint = "BTAfirmwareUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfirmwareUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename, ProgressReportFunctionPointer progressReport);

        [DllImport(libName32_, EntryPoint = "BTAflashRead", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAflashRead32(IntPtr handle, ref FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport);

        [DllImport(libName64_, EntryPoint = "BTAflashRead", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAflashRead64(IntPtr handle, ref FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport);

        /// <summary>
        /// Writes a pointer to a native frame into the ref parameter and waits up to the given
        /// number of milliseconds. toLorvedorFrame reads such a pointer, and BTAfreeFrame takes one
        /// by reference.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrame32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] ref IntPtr frame, UInt32 millisecondsTimeout);

        [DllImport(libName64_, EntryPoint = "BTAgetFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAgetFrame64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] ref IntPtr frame, UInt32 millisecondsTimeout);

        [DllImport(libName32_, EntryPoint = "BTAwriteCurrentConfigToNvm", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwriteCurrentConfigToNvm32(IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTAwriteCurrentConfigToNvm", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwriteCurrentConfigToNvm64(IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTArestoreDefaultConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTArestoreDefaultConfig32(IntPtr handle);

        [DllImport(libName64_, EntryPoint = "BTArestoreDefaultConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTArestoreDefaultConfig64(IntPtr handle);

        [DllImport(libName32_, EntryPoint = "BTAfreeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfreeFrame32([MarshalAs(UnmanagedType.SysUInt)] ref IntPtr frame);

        [DllImport(libName64_, EntryPoint = "BTAfreeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfreeFrame64([MarshalAs(UnmanagedType.SysUInt)] ref IntPtr frame);

        /// <summary>
        /// The source frame is passed as a reference to its struct and the copy comes back as a
        /// pointer through frameDst.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAcloneFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAcloneFrame32(ref FrameC frameSrc, ref IntPtr frameDst);

        [DllImport(libName64_, EntryPoint = "BTAcloneFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAcloneFrame64(ref FrameC frameSrc, ref IntPtr frameDst);

        /// <summary>
        /// Raw pointers are used, so the caller must keep both the frame and the length location
        /// fixed in memory for the duration of the call; no pinning happens in this class.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetSerializedLength", CallingConvention = CallingConvention.StdCall)]
        internal static extern unsafe Status BTAgetSerializedLength32(FrameC* frame, UInt32* frameSerializedLen);

        [DllImport(libName64_, EntryPoint = "BTAgetSerializedLength", CallingConvention = CallingConvention.StdCall)]
        internal static extern unsafe Status BTAgetSerializedLength64(FrameC* frame, UInt32* frameSerializedLen);

        [DllImport(libName32_, EntryPoint = "BTAserializeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern unsafe Status BTAserializeFrame32(FrameC* frame, Byte* frameSerialized, UInt32* frameSerializedLen);

        [DllImport(libName64_, EntryPoint = "BTAserializeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern unsafe Status BTAserializeFrame64(FrameC* frame, Byte* frameSerialized, UInt32* frameSerializedLen);

        /// <summary>
        /// The managed byte array is pinned and passed as a pointer for the call. The length goes
        /// by reference and the new frame pointer comes back through the frame parameter.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAdeserializeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAdeserializeFrame32(ref IntPtr frame, Byte[] frameSerialized, ref UInt32 frameSerializedLen);

        [DllImport(libName64_, EntryPoint = "BTAdeserializeFrame", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAdeserializeFrame64(ref IntPtr frame, Byte[] frameSerialized, ref UInt32 frameSerializedLen);

        [DllImport(libName32_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstartGrabbing32(IntPtr handle, ref GrabbingConfigC config);

        [DllImport(libName64_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstartGrabbing64(IntPtr handle, ref GrabbingConfigC config);

        [DllImport(libName32_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstopGrabbing32(IntPtr handle, IntPtr zero);

        [DllImport(libName64_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAstopGrabbing64(IntPtr handle, IntPtr zero);

        /// <summary>
        /// Fills a GrabbingConfigC with the library's starting values;
        /// toLorvedorTofApiGrabbingConfig relies on this before setting the filename.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitGrabbingConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitGrabbingConfig32(ref GrabbingConfigC config);

        [DllImport(libName64_, EntryPoint = "BTAinitGrabbingConfig", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAinitGrabbingConfig64(ref GrabbingConfigC config);

        /// <summary>
        /// These three take the filename as an unmanaged string pointer, the same way
        /// BTAfirmwareUpdate does, so the caller prepares and releases that string.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfppnUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfppnUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        [DllImport(libName64_, EntryPoint = "BTAfppnUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfppnUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        [DllImport(libName32_, EntryPoint = "BTAfpnUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfpnUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        [DllImport(libName64_, EntryPoint = "BTAfpnUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAfpnUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        [DllImport(libName32_, EntryPoint = "BTAwigglingUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwigglingUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        [DllImport(libName64_, EntryPoint = "BTAwigglingUpdate", CallingConvention = CallingConvention.StdCall)]
        internal static extern Status BTAwigglingUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);

        /// <summary>
        /// The device type checks take a 16-bit type code and no handle, so they can be asked
        /// before any device is opened.
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAisEthDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte isEthDevice32(UInt16 deviceType);
        
        [DllImport(libName64_, EntryPoint = "BTAisEthDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte isEthDevice64(UInt16 deviceType);

        [DllImport(libName32_, EntryPoint = "BTAisUsbDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisUsbDevice32(UInt16 deviceType);

        [DllImport(libName64_, EntryPoint = "BTAisUsbDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisUsbDevice64(UInt16 deviceType);

        [DllImport(libName32_, EntryPoint = "BTAisP100Device", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte isP100Device32(UInt16 deviceType);
        
        [DllImport(libName64_, EntryPoint = "BTAisP100Device", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte isP100Device64(UInt16 deviceType);

        [DllImport(libName32_, EntryPoint = "BTAisUartDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisUartDevice32(UInt16 deviceType);

        [DllImport(libName64_, EntryPoint = "BTAisUartDevice", CallingConvention = CallingConvention.StdCall)]
        internal static extern Byte BTAisUartDevice64(UInt16 deviceType);

        #endregion dllimports

        #region Ext functions


        /// <summary>
        /// Converts the managed discovery settings into the native struct, starts discovery and
        /// then frees the address copies it made. The native init call runs first, so any field not
        /// set below keeps the library's starting value. The address buffers are released as soon
        /// as BTAstartDiscovery returns, so the library is expected to have read them during the
        /// call.
        /// </summary>
        internal static Status startDiscovery(BE.Structs.DiscoveryConfig configExt, DeviceFoundFunctionPointer deviceFound, InfoEventFunctionPointer infoEvent, ref IntPtr handle) {
            B.Structs.DiscoveryConfigC config = new B.Structs.DiscoveryConfigC();
            Status retVal = Status.Ok;
            uint ln;

            if (is64_) {
                BTAinitDiscoveryConfig64(ref config);
            } else {
                BTAinitDiscoveryConfig32(ref config);
            }

            if (configExt.broadcastIpAddr != null) {
                ln = (uint)configExt.broadcastIpAddr.GetAddressBytes().Length;
                config.broadcastIpAddrLen = (byte)ln;
                config.broadcastIpAddr = Marshal.AllocHGlobal((int)ln);
                Marshal.Copy(configExt.broadcastIpAddr.GetAddressBytes(), 0, config.broadcastIpAddr, (int)ln);
            }
            config.broadcastPort = configExt.broadcastPort;
            if (configExt.callbackIpAddr != null) {
                ln = (uint)configExt.callbackIpAddr.GetAddressBytes().Length;
                config.callbackIpAddrLen = (byte)ln;
                config.callbackIpAddr = Marshal.AllocHGlobal((int)ln);
                Marshal.Copy(configExt.callbackIpAddr.GetAddressBytes(), 0, config.callbackIpAddr, (int)ln);
            }
            config.callbackPort = configExt.callbackPort;
            config.deviceType = configExt.deviceType;
            // A null or empty port name leaves uartPortName as the init call set it; otherwise the
            // field points to an ANSI HGlobal copy of the name.
            if (!String.IsNullOrEmpty(configExt.uartPortName)) {
                config.uartPortName = Marshal.StringToHGlobalAnsi(configExt.uartPortName);
            }
            config.uartBaudRate = configExt.uartBaudRate;
            config.uartDataBits = configExt.uartDataBits;
            // Stop bits and parity are narrowed to bytes to fit the native fields, so each stores
            // its numeric value.
            config.uartStopBits = (byte)configExt.uartStopBits;
            config.uartParity = (byte)configExt.uartParity;
            config.uartTransmitterAddress = configExt.uartTransmitterAddress;

            if (is64_) {
                retVal = BTAstartDiscovery64(ref config, deviceFound, infoEvent, ref handle);
            } else {
                retVal = BTAstartDiscovery32(ref config, deviceFound, infoEvent, ref handle);
            }
            // The copies are released whatever status the call returned, so they go on failure as
            // well as on success, and the status is returned unchanged.
            Marshal.FreeHGlobal(config.broadcastIpAddr);
            Marshal.FreeHGlobal(config.callbackIpAddr);
            return retVal;
        }

        /// <summary>
        /// Builds the unmanaged config block that open expects. The field layout comes from the
        /// library at run time rather than from a fixed struct, and each named field is filled from
        /// settings. Returns IntPtr.Zero when the layout is unavailable. Throws, after freeing the
        /// partial buffer, when a required setting reports an error. The caller owns the result and
        /// releases it with freeLorvedorTofApiConfig.
        /// </summary>
        internal static IntPtr toLorvedorTofApiConfig(LorvedorTofApiSettings settings, InfoEventExFunctionPointer infoEventExReceiver, FrameArrivedExFunctionPointer frameArrivedExReceiver) {
            // The interface type is checked without a buffer pointer because nothing has been
            // allocated yet that an error would need to free.
            checkSetting(settings, "ConfigInterfaceType");
            InterfaceType configType = settings.configInterfaceType;

            UInt32 length = 0;
            byte bytesPerField = 0;
            IntPtr referenceStructPtr;
            if (is64_) {
                referenceStructPtr = BTAgetConfigStructOrg64(ref length, ref bytesPerField);
            } else {
                referenceStructPtr = BTAgetConfigStructOrg32(ref length, ref bytesPerField);
            }
            // A missing table or a zero field count is reported as IntPtr.Zero rather than as an
            // exception, so callers must test the result before passing it to open.
            if (referenceStructPtr == IntPtr.Zero || length == 0) {
                return IntPtr.Zero;
            }

            // One slot per field: with, say, 40 fields of 8 bytes each, this allocates 320 bytes.
            // AllocHGlobal does not clear memory, so the native init call that follows is what
            // gives every slot a defined starting value.
            IntPtr configPtr = Marshal.AllocHGlobal((Int32)length * bytesPerField);
            if (is64_) {
                BTAinitConfig64(configPtr);
            } else {
                BTAinitConfig32(configPtr);
            }
            // newConfigPtr walks slot by slot, while configPtr stays at the start so that it can
            // be returned or handed to checkSetting for freeing.
            IntPtr newConfigPtr = configPtr;
            // Descriptors and slots advance in step, so the descriptor read at step i always
            // describes the slot at offset i times bytesPerField.
            for (long i = 0; i < length; i++) {
                B.Structs.ConfigStructOrg referenceStruct = (B.Structs.ConfigStructOrg)Marshal.PtrToStructure(referenceStructPtr, typeof(B.Structs.ConfigStructOrg));
                // The descriptor name picks the case; names not listed below fall through the
                // switch and keep the value written by the init call.
                String varName = Marshal.PtrToStringAnsi(referenceStruct.variableName);
                switch (varName) {
                    // The interface type is stored as its integer value. Like every slot here, it
                    // is written with WriteIntPtr, which stores IntPtr.Size bytes, so each slot
                    // must be at least pointer-sized.
                    case "deviceType":
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)(int)configType);
                        break;
                    case "udpDataIpAddr":
                        // Ethernet-only fields are left at their starting values for other
                        // interfaces. A null address is skipped; otherwise the slot receives a
                        // pointer to a fresh HGlobal copy of the address bytes, which the slot
                        // then owns.
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpDataIpAddr", configPtr);
                        IPAddress udpDataAddr = settings.configUdpDataIpAddr;
                        if (udpDataAddr == null) { break; }
                        IntPtr incrementedIp = Marshal.AllocHGlobal(udpDataAddr.GetAddressBytes().Length);
                        Marshal.Copy(udpDataAddr.GetAddressBytes(), 0, incrementedIp, udpDataAddr.GetAddressBytes().Length);
                        Marshal.WriteIntPtr(newConfigPtr, incrementedIp);
                        break;
                    case "udpDataIpAddrLen":
                        // Each length field is paired with the address field above it and uses the
                        // same null check, so address and length are either both written or both
                        // left alone; an IPv4 address stores 4, an IPv6 address 16.
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpDataIpAddr", configPtr);
                        IPAddress udpDataIpAddr = settings.configUdpDataIpAddr;
                        if (udpDataIpAddr == null) { break; }
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udpDataIpAddr.GetAddressBytes().Length);
                        break;
                    case "udpDataPort":
                        // Ports are 16-bit values widened into the pointer-sized slot, so port
                        // 10002 is stored as the integer 10002.
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpDataPort", configPtr);
                        UInt16 udpDataPort = settings.configUdpDataPort;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udpDataPort);
                        break;
                    case "udpControlOutIpAddr":
                        // The outgoing control address and the TCP device address are both taken
                        // from configDeviceIpAddr, so that one setting fills two address slots.
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configPtr);
                        IPAddress udunccIpAddr = settings.configDeviceIpAddr;
                        if (udunccIpAddr == null) { break; }
                        incrementedIp = Marshal.AllocHGlobal(udunccIpAddr.GetAddressBytes().Length);
                        Marshal.Copy(udunccIpAddr.GetAddressBytes(), 0, incrementedIp, udunccIpAddr.GetAddressBytes().Length);
                        Marshal.WriteIntPtr(newConfigPtr, incrementedIp);
                        break;
                    case "udpControlOutIpAddrLen":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpControlOutPort", configPtr);
                        IPAddress udcocIpAddr = settings.configDeviceIpAddr;
                        if (udcocIpAddr == null) { break; }
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udcocIpAddr.GetAddressBytes().Length);
                        break;
                    case "udpControlOutPort":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpControlOutPort", configPtr);
                        UInt16 udpControlOutPort = settings.configUdpControlOutPort;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udpControlOutPort);
                        break;
                    case "udpControlInIpAddr":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpControlInIpAddr", configPtr);
                        IPAddress udicIpAddr = settings.configUdpControlInIpAddr;
                        if (udicIpAddr == null) { break; }
                        incrementedIp = Marshal.AllocHGlobal(udicIpAddr.GetAddressBytes().Length);
                        Marshal.Copy(udicIpAddr.GetAddressBytes(), 0, incrementedIp, udicIpAddr.GetAddressBytes().Length);
                        Marshal.WriteIntPtr(newConfigPtr, incrementedIp);
                        break;
                    case "udpControlInIpAddrLen":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpControlInIpAddr", configPtr);
                        IPAddress udicicIpAddr = settings.configUdpControlInIpAddr;
                        if (udicicIpAddr == null) { break; }
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udicicIpAddr.GetAddressBytes().Length);
                        break;
                    case "udpControlInPort":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigUdpControlInPort", configPtr);
                        UInt16 udpControlInPort = settings.configUdpControlInPort;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)udpControlInPort);
                        break;
                    case "tcpDeviceIpAddr":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configPtr);
                        IPAddress tcpDeviceIpAddr = settings.configDeviceIpAddr;
                        if (tcpDeviceIpAddr == null) { break; }
                        incrementedIp = Marshal.AllocHGlobal(tcpDeviceIpAddr.GetAddressBytes().Length);
                        Marshal.Copy(tcpDeviceIpAddr.GetAddressBytes(), 0, incrementedIp, tcpDeviceIpAddr.GetAddressBytes().Length);
                        Marshal.WriteIntPtr(newConfigPtr, incrementedIp);
                        break;
                    case "tcpDeviceIpAddrLen":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configPtr);
                        IPAddress tcpDeviceIpAddrLen = settings.configDeviceIpAddr;
                        if (tcpDeviceIpAddrLen == null) { break; }
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)tcpDeviceIpAddrLen.GetAddressBytes().Length);
                        break;
                    case "tcpControlPort":
                        if (configType != InterfaceType.Ethernet) { break; }
                        checkSetting(settings, "ConfigTcpControlPort", configPtr);
                        UInt16 tcpControlPort = settings.configTcpControlPort;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)tcpControlPort);
                        break;
                    case "uartPortName":
                        // There is no null check before the copy; StringToHGlobalAnsi returns
                        // IntPtr.Zero for a null string, so the slot then holds a zero pointer.
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartPortName", configPtr);
                        String uartPortName = settings.configUartPortName;
                        // The ANSI copy is owned by the slot and released through
                        // freeLorvedorTofApiConfig.
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.StringToHGlobalAnsi(uartPortName));
                        break;
                    case "uartBaudRate":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartBaudRate", configPtr);
                        // Baud rate, data bits and the two addresses are plain numbers widened
                        // into the slot, for example 115200 stored as that integer.
                        uint uartBaudRate = settings.configUartBaudRate;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)uartBaudRate);
                        break;
                    case "uartDataBits":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartDataBits", configPtr);
                        byte uartDataBits = settings.configUartDataBits;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)uartDataBits);
                        break;
                    case "uartStopBits":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartStopBits", configPtr);
                        // StopBits and Parity are stored as their enum integers, for example
                        // StopBits.Two as 2 and Parity.Even as 2.
                        System.IO.Ports.StopBits uartStopBits = settings.configUartStopBits;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)(int)uartStopBits);
                        break;
                    case "uartParity":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartParity", configPtr);
                        System.IO.Ports.Parity uartParity = settings.configUartParity;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)(int)uartParity);
                        break;
                    case "uartTransmitterAddress":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartTransmitterAddress", configPtr);
                        byte uartTransmitterAddress = settings.configUartTransmitterAddress;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)uartTransmitterAddress);
                        break;
                    case "uartReceiverAddress":
                        if (configType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartReceiverAddress", configPtr);
                        byte uartReceiverAddress = settings.configUartReceiverAddress;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)uartReceiverAddress);
                        break;
                    case "pon":
                        // USB devices are identified from configSerialNr. This slot takes an ANSI
                        // copy of its first 10 characters, so the serial must be at least 10
                        // characters long, or Substring throws ArgumentOutOfRangeException.
                        if (configType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigSerialNr", configPtr);
                        string serialNr = settings.configSerialNr;
                        if (serialNr == null) { break; }
                        IntPtr pon = serialNr == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(serialNr.Substring(0, 10));
                        Marshal.WriteIntPtr(newConfigPtr, pon);
                        break;
                    case "serialNumber":
                        if (configType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigSerialNr", configPtr);
                        string serialNumber = settings.configSerialNr;
                        if (serialNumber == null) { break; }
                        // The number after the last hyphen becomes the slot value. For
                        // 1234567890-42, LastIndexOf returns 10, so the substring starts at 11
                        // with length 13 - 10 - 1 = 2 and parses to 42. Without a hyphen the index
                        // is -1 and the whole string is parsed; non-numeric text makes
                        // UInt32.Parse throw FormatException.
                        int delimeterIdx = serialNumber.LastIndexOf('-');
                        uint sequentialNr = serialNumber == null ? 0U : UInt32.Parse(serialNumber.Substring(delimeterIdx + 1, serialNumber.Length - delimeterIdx - 1));
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)sequentialNr);
                        break;
                    case "calibFileName":
                        // The calibration and z-factor file names are copied to ANSI HGlobal
                        // strings only for USB devices; a null name gives a zero pointer.
                        if (configType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigLensCalibrationFilename", configPtr);
                        string calFilename = settings.configLensCalibrationFilename;
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.StringToHGlobalAnsi(calFilename));
                        break;
                    case "zFactorsFileName":
                        if (configType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigZFactorsFilename", configPtr);
                        string zFacFilename = settings.configZFactorsFilename;
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.StringToHGlobalAnsi(zFacFilename));
                        break;
                    case "frameMode":
                        // The frame mode setting is checked before the Bltstream test, so an error
                        // in it aborts the build even for a Bltstream interface, whose slot is
                        // otherwise left at its starting value.
                        checkSetting(settings, "ConfigFrameMode", configPtr);
                        if (configType == InterfaceType.Bltstream) { break; }
                        FrameMode frameMode = settings.configFrameMode;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)(int)frameMode);
                        break;
                    // The info callback pointer is always written. GetFunctionPointerForDelegate
                    // does not keep the delegate alive, so the caller must hold a reference to
                    // infoEventExReceiver for as long as the opened device may call it.
                    case "infoEventEx":
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.GetFunctionPointerForDelegate(infoEventExReceiver));
                        break;
                    case "verbosity":
                        checkSetting(settings, "ConfigVerbosity", configPtr);
                        byte verbosity = settings.configVerbosity;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)verbosity);
                        break;
                    case "frameArrivedEx":
                        // The frame callback is installed only when configUseFrameArrived is set;
                        // otherwise the slot keeps its starting value and frameArrivedExReceiver
                        // is not used. The same lifetime rule as for the info callback applies.
                        if (!settings.configUseFrameArrived) { break; }
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.GetFunctionPointerForDelegate(frameArrivedExReceiver));
                        break;
                    case "frameQueueLength":
                        // Queue length, queue mode, average window length and verbosity apply to
                        // every interface type, and each is validated when its field appears in
                        // the table.
                        checkSetting(settings, "ConfigFrameQueueLength", configPtr);
                        UInt16 frameQueueLength = settings.configFrameQueueLength;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)frameQueueLength);
                        break;
                    case "frameQueueMode":
                        checkSetting(settings, "ConfigFrameQueueMode", configPtr);
                        QueueMode frameQueueMode = settings.configFrameQueueMode;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)(int)frameQueueMode);
                        break;
                    case "averageWindowLength":
                        checkSetting(settings, "ConfigAverageWindowLength", configPtr);
                        UInt16 averageWindowLength = settings.configAverageWindowLength;
                        Marshal.WriteIntPtr(newConfigPtr, (IntPtr)averageWindowLength);
                        break;
                    case "bltstreamFilename":
                        // The stream file name is written only for the Bltstream interface, while
                        // the info event file name below is written for every type.
                        if (configType != InterfaceType.Bltstream) { break; }
                        checkSetting(settings, "ConfigBltstreamFilename", configPtr);
                        String bltstreamFilename = settings.configBltstreamFilename;
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.StringToHGlobalAnsi(bltstreamFilename));
                        break;
                    case "infoEventFilename":
                        checkSetting(settings, "ConfigInfoEventFilename", configPtr);
                        String infoEventFilename = settings.configInfoEventFilename;
                        Marshal.WriteIntPtr(newConfigPtr, Marshal.StringToHGlobalAnsi(infoEventFilename));
                        break;
                }
                // Moves to the next slot by the library's field width and to the next descriptor
                // by the managed size of ConfigStructOrg, which must equal the native descriptor
                // size for the two walks to stay aligned.
                newConfigPtr = IntPtr.Add(newConfigPtr, bytesPerField);
                referenceStructPtr = IntPtr.Add(referenceStructPtr, Marshal.SizeOf(typeof(B.Structs.ConfigStructOrg)));
            }
            return configPtr;
        }

        /// <summary>
        /// Throws a plain Exception carrying the error text from settings.hasError. When a config
        /// pointer is given, the buffer and every value its slots own are released first, so a
        /// failed build leaves nothing for the caller to free. The default zero pointer skips that
        /// step.
        /// </summary>
        private static void checkSetting(LorvedorTofApiSettings settings, String key, IntPtr config = default(IntPtr)) {
            String err;
            if (settings.hasError(key, out err)) {
                if (config != IntPtr.Zero) {
                    freeLorvedorTofApiConfig(config);
                }
                throw new Exception(err);
            }
        }

        /// <summary>
        /// Frees a config built by toLorvedorTofApiConfig: first every heap value its slots own,
        /// then the buffer. The same layout query is repeated, so this must run against the same
        /// library that built the buffer.
        /// </summary>
        internal static void freeLorvedorTofApiConfig(IntPtr config) {
            // The layout query is repeated because the buffer itself carries no field count or
            // slot width.
            UInt32 length = 0;
            byte bytesPerField = 0;
            IntPtr referenceStructPtr;
            if (is64_) {
                referenceStructPtr = BTAgetConfigStructOrg64(ref length, ref bytesPerField);
            } else {
                referenceStructPtr = BTAgetConfigStructOrg32(ref length, ref bytesPerField);
            }
            // Without a table or with a zero count, the method returns at once and frees nothing,
            // not even the buffer.
            if (referenceStructPtr == IntPtr.Zero || length == 0) {
                return;
            }
            IntPtr newConfigPtr = config;
            for (long i = 0; i < length; i++) {
                B.Structs.ConfigStructOrg referenceStruct = (B.Structs.ConfigStructOrg)Marshal.PtrToStructure(referenceStructPtr, typeof(B.Structs.ConfigStructOrg));
                if (Marshal.PtrToStringAnsi(referenceStruct.variableName) == null) { throw new ArgumentNullException("just 'cause of compiler warning"); };
                // The first byte behind the descriptor's pointer field marks whether the slot
                // holds a pointer that should be released; only those slots are passed to
                // FreeHGlobal.
                if (Marshal.ReadByte(referenceStruct.pointer, 0) > 0) {
                    Marshal.FreeHGlobal(Marshal.ReadIntPtr(newConfigPtr));
                }
                newConfigPtr = IntPtr.Add(newConfigPtr, bytesPerField);
                referenceStructPtr = IntPtr.Add(referenceStructPtr, Marshal.SizeOf(typeof(B.Structs.ConfigStructOrg)));
            }
            // The buffer itself is released last, after every slot in it has been read.
            Marshal.FreeHGlobal(config);
        }

        /// <summary>
        /// The data array is copied into HGlobal memory that the returned struct owns. It must be
        /// released with freeLorvedorTofApiFlashConfig after the native call. A null or empty array
        /// yields a zero pointer and length zero.
        /// </summary>
        internal static B.Structs.FlashUpdateConfigC toLorvedorTofApiFlashConfig(BE.Structs.FlashConfig configExt) {
            B.Structs.FlashUpdateConfigC retVal = new B.Structs.FlashUpdateConfigC();
            if (configExt.data == null || configExt.data.Length == 0) {
                retVal.data = IntPtr.Zero;
                retVal.dataLen = 0;
            } else {
                retVal.data = Marshal.AllocHGlobal(configExt.data.Length);
                Marshal.Copy(configExt.data, 0, retVal.data, configExt.data.Length);
                retVal.dataLen = (uint)configExt.data.Length;
            }
            // target, flashId and address are copied unchanged; only the data array needs
            // unmanaged memory.
            retVal.target = configExt.target;
            retVal.flashId = configExt.flashId;
            retVal.address = configExt.address;
            return retVal;
        }

        /// <summary>
        /// FreeHGlobal does nothing for IntPtr.Zero, so this can also be called for the empty-data
        /// case, where no buffer was allocated.
        /// </summary>
        internal static void freeLorvedorTofApiFlashConfig(B.Structs.FlashUpdateConfigC config) {
            Marshal.FreeHGlobal(config.data);
        }

        /// <summary>
        /// Starts from the library's grabbing defaults and sets only the filename. A null or empty
        /// filename keeps the default pointer. Free the result with
        /// freeLorvedorTofApiGrabbingConfig.
        /// </summary>
        internal static B.Structs.GrabbingConfigC toLorvedorTofApiGrabbingConfig(BE.Structs.GrabbingConfig configExt) {
            B.Structs.GrabbingConfigC retVal = new B.Structs.GrabbingConfigC();
            if (is64_) {
                BTAinitGrabbingConfig64(ref retVal);
            } else {
                BTAinitGrabbingConfig32(ref retVal);
            }
            if (!String.IsNullOrEmpty(configExt.filename)) {
                retVal.filename = Marshal.StringToHGlobalAnsi(configExt.filename);
            }
            return retVal;
        }

        /// <summary>
        /// Releases only the filename pointer; pass the struct returned by
        /// toLorvedorTofApiGrabbingConfig once the native call has finished with it.
        /// </summary>
        internal static void freeLorvedorTofApiGrabbingConfig(B.Structs.GrabbingConfigC config) {
            Marshal.FreeHGlobal(config.filename);
        }

        /// <summary>
        /// Copies a native device info struct into a managed DeviceInfo. Scalar fields are copied
        /// directly, the product order number is read as an ANSI string, and uptime is read as
        /// seconds, so 3600 becomes one hour. Each address is copied only when its pointer is
        /// non-zero; otherwise that managed property keeps its default.
        /// </summary>
        internal static BE.Classes.DeviceInfo toJalveTiaDeviceInfo(B.Structs.DeviceInfoC deviceInfoC) {
            BE.Classes.DeviceInfo retVal = new BE.Classes.DeviceInfo((int)deviceInfoC.deviceType);
            retVal.pon = Marshal.PtrToStringAnsi(deviceInfoC.productOrderNumber);
            retVal.sequentialNr = deviceInfoC.serialNumber;
            retVal.firmwareVersionMajor = deviceInfoC.firmwareVersionMajor;
            retVal.firmwareVersionMinor = deviceInfoC.firmwareVersionMinor;
            retVal.firmwareVersionNonFunc = deviceInfoC.firmwareVersionNonFunc;
            retVal.mode0 = deviceInfoC.mode0;
            retVal.status = deviceInfoC.status;
            retVal.uptime = TimeSpan.FromSeconds(deviceInfoC.upTime);

            // Bytes are read one at a time, as many as the length field reports, so a length of 6
            // gives a 6-byte PhysicalAddress.
            if (deviceInfoC.deviceMacAddr != IntPtr.Zero) {
                byte[] addr = new byte[deviceInfoC.deviceMacAddrLen];
                for (UInt32 i = 0; i < deviceInfoC.deviceMacAddrLen; i++) {
                    addr[i] = Marshal.ReadByte(deviceInfoC.deviceMacAddr, (int)i);
                }
                retVal.deviceMacAddr = new Net.PhysicalAddress(addr);
            }
            // The IPAddress constructor accepts only 4 or 16 bytes and throws ArgumentException
            // for any other length, so the native length fields for IP addresses must hold one of
            // those two sizes.
            if (deviceInfoC.deviceIpAddr != IntPtr.Zero) {
                byte[] addr = new byte[deviceInfoC.deviceIpAddrLen];
                for (UInt32 i = 0; i < deviceInfoC.deviceIpAddrLen; i++) {
                    addr[i] = Marshal.ReadByte(deviceInfoC.deviceIpAddr, (int)i);
                }
                retVal.deviceIpAddr = new IPAddress(addr);
            }
            if (deviceInfoC.subnetMask != IntPtr.Zero) {
                byte[] addr = new byte[deviceInfoC.subnetMaskLen];
                for (UInt32 i = 0; i < deviceInfoC.subnetMaskLen; i++) {
                    addr[i] = Marshal.ReadByte(deviceInfoC.subnetMask, (int)i);
                }
                retVal.subnetMask = new IPAddress(addr);
            }
            if (deviceInfoC.gatewayIpAddr != IntPtr.Zero) {
                byte[] addr = new byte[deviceInfoC.gatewayIpAddrLen];
                for (UInt32 i = 0; i < deviceInfoC.gatewayIpAddrLen; i++) {
                    addr[i] = Marshal.ReadByte(deviceInfoC.gatewayIpAddr, (int)i);
                }
                retVal.gatewayIpAddr = new IPAddress(addr);
            }
            // The three ports are copied as they are; only the UDP data address has a pointer to
            // follow below.
            retVal.tcpControlPort = deviceInfoC.tcpControlPort;
            retVal.tcpDataPort = deviceInfoC.tcpDataPort;
            retVal.udpControlPort = deviceInfoC.udpControlPort;
            if (deviceInfoC.udpDataIpAddr != IntPtr.Zero) {
                byte[] addr = new byte[deviceInfoC.udpDataIpAddrLen];
                for (UInt32 i = 0; i < deviceInfoC.udpDataIpAddrLen; i++) {
                    addr[i] = Marshal.ReadByte(deviceInfoC.udpDataIpAddr, (int)i);
                }
                retVal.udpDataIpAddr = new IPAddress(addr);
            }

            retVal.udpDataPort = deviceInfoC.udpDataPort;
            return retVal;
        }

        /// <summary>
        /// Copies a native frame into a managed Frame: each channel's pixels are unpacked to
        /// doubles by data format, meter values become millimetres, and metadata payloads are
        /// copied into byte arrays. The native frame is only read here, never freed. valuesToIgnore
        /// must hold an entry for every channel id in the frame, or its indexer throws
        /// KeyNotFoundException, which the catch below does not handle.
        /// </summary>
        internal static unsafe BE.Frame toLorvedorFrame(IntPtr framePtr, Dictionary<ChannelId, double[]> valuesToIgnore) {
            try {
                // The arrival time is the local clock when conversion starts; the device's own
                // timestamp is passed to Frame separately.
                DateTime frameArrived = DateTime.Now;
                FrameC* frameC = (FrameC*)(void*)framePtr;
                Channel[] retChannels = new Channel[frameC->channelsLen];
                ChannelC** channelsC = frameC->channels;
                for (int i = 0; i < retChannels.Length; i++) {
                    // channels is an array of pointers, so each element is read as an IntPtr and
                    // then cast to a channel pointer.
                    ChannelC* ptrC = (ChannelC*)(*(IntPtr*)(channelsC + i)); //convert from double pointer to single pointer
                    Unit unit = ptrC->unit;
                    // One double per pixel, xRes times yRes of them; a 320 by 240 channel gives
                    // 76800 values.
                    int singleChanLen = ptrC->xRes * ptrC->yRes;
                    double[] data = new double[singleChanLen];
                    // Pinning the array lets the loops below write through datap, which moves on
                    // one element per value written.
                    fixed (double* dataPtr = data) {
                        double* datap = dataPtr;

                        // check for data format and unpack
                        DataFormat fmt = ptrC->dataFormat;
                        switch (fmt) {
                            // Plain integer and float formats are widened to double element by
                            // element, keeping their numeric values.
                            case B.Structs.DataFormat.UInt8:
                                byte* ptr8 = ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptr8++;
                                }
                                break;
                            case B.Structs.DataFormat.UInt16:
                                ushort* ptr16 = (ushort*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptr16++;
                                }
                                break;
                            // Only the low 12 bits are kept, so a raw 0xF123 becomes 0x0123, which
                            // is 291.
                            case B.Structs.DataFormat.UInt16Mlx12U:
                                ushort* ptr16_12U = (ushort*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = (*ptr16_12U++ & 0x0FFF);
                                }
                                break;
                            // Only the low 11 bits are kept, so 0x0FFF becomes 0x07FF, which is
                            // 2047.
                            case B.Structs.DataFormat.UInt16Mlx1C11U:
                                ushort* ptr16_1C11U = (ushort*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = (*ptr16_1C11U++ & 0x07FF);
                                }
                                break;
                            case B.Structs.DataFormat.SInt16:
                                short* ptr16S = (short*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptr16S++;
                                }
                                break;
                            // Signed 12-bit values: when bit 0x0800 is set the upper bits are
                            // filled with ones, so 0x0FFF becomes 0xFFFF and reads as -1;
                            // otherwise the value is masked with 0x07FF, so 0x07FF stays 2047.
                            case B.Structs.DataFormat.UInt16Mlx12S: {
                                    short* ptr16_12S = (short*)ptrC->data;
                                    for (int val = 0; val < singleChanLen; val++) {
                                        short foo = *ptr16_12S++;
                                        *datap++ = ((foo & 0x0800) > 0) ?
                                            (short)(foo | 0xF800) :
                                            foo & 0x07FF;
                                    }
                                    break;
                                }
                            // The sign bit is 0x0400 here: 0x0400 becomes 0xFC00 and reads as
                            // -1024, while 0x03FF passes the 0x07FF mask unchanged as 1023.
                            case B.Structs.DataFormat.UInt16Mlx1C11S: {
                                    short* ptr16_1C11S = (short*)ptrC->data;
                                    for (int val = 0; val < singleChanLen; val++) {
                                        short foo = *ptr16_1C11S++;
                                        *datap++ = ((foo & 0x0400) > 0) ?
                                            (short)(foo | 0xFC00) :
                                            foo & 0x07FF;
                                    }
                                    break;
                                }
                            case B.Structs.DataFormat.UInt32:
                                uint* ptr32 = (uint*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptr32++;
                                }
                                break;
                            case B.Structs.DataFormat.SInt32:
                                int* ptr32S = (int*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptr32S++;
                                }
                                break;
                            case B.Structs.DataFormat.Float32:
                                float* ptrF32 = (float*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptrF32++;
                                }
                                break;
                            case B.Structs.DataFormat.Float64:
                                double* ptrF64 = (double*)ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = *ptrF64++;
                                }
                                break;
                            // Each 16-bit pixel is split into a low 5-bit field, a middle 6-bit
                            // field and a high 5-bit field. Each field is stretched to 8 bits by
                            // repeating its top bits and then packed into one value: low field in
                            // bits 0 to 7, middle in bits 8 to 15, high in bits 16 to 23.
                            case B.Structs.DataFormat.Rgb565:
                                ushort* ptrRgb565 = (ushort*)ptrC->data;
                                ushort paletteentry;
                                for (int val = 0; val < singleChanLen; val++) {
                                    paletteentry = *ptrRgb565;

                                    // Assume RGB 5:6:5, convert to RGB 8:8:8  
                                    byte r5 = (byte)(paletteentry & 0x1F);
                                    byte g6 = (byte)((paletteentry >> 5) & 0x3F);
                                    byte r5_2 = (byte)((paletteentry >> 11) & 0x1F);

                                    // Stretching repeats the top bits into the freed low bits: a
                                    // 5-bit 31 becomes 248 | 7 = 255, a 5-bit 16 becomes 128 | 4 =
                                    // 132, and a 6-bit 63 becomes 252 | 3 = 255.
                                    byte r8 = (byte)((r5 << 3) | (r5 >> 2));
                                    byte g8 = (byte)((g6 << 2) | (g6 >> 4));
                                    byte r5_ = (byte)((r5_2 << 3) | (r5_2 >> 2));
                                    *datap = 0;
                                    *datap = r8;
                                    *datap += g8 << 8;
                                    *datap += r5_ << 16;
                                    datap++;
                                    ptrRgb565++;
                                }
                                break;
                            // Three bytes per pixel, packed with the first byte highest: the bytes
                            // 0x12, 0x34, 0x56 become 0x123456, which is 1193046 as a double.
                            case B.Structs.DataFormat.Rgb24:
                                byte* ptrRGB24 = ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {// r g b
                                    *datap = 0;
                                    *datap = (*ptrRGB24++ << 16);
                                    *datap += (*ptrRGB24++ << 8);
                                    *datap += (*ptrRGB24++);
                                    datap++;
                                }
                                break;
                            // This data is walked by dataLen in steps of three bytes rather than
                            // by pixel count, packing each triple the same way as Rgb24. Each step
                            // writes one value, so dataLen divided by three must not exceed xRes
                            // times yRes.
                            case B.Structs.DataFormat.Jpeg:
                                byte* ptrJpg = ptrC->data;
                                for (int val = 0; val < ptrC->dataLen; val += 3) {// r g b
                                    *datap = 0;
                                    *datap = (*ptrJpg++ << 16);
                                    *datap += (*ptrJpg++ << 8);
                                    *datap += (*ptrJpg++);
                                    datap++;
                                }
                                break;
                            // Four bytes, ordered U, Y, V, Y, hold two pixels that share U and V,
                            // so each pass writes two values and the counter steps by two. The
                            // integer coefficients 298, 409, 100, 208 and 516, with +128 and >> 8,
                            // are the common fixed-point BT.601 conversion; each colour goes
                            // through Ext.clampByte and is packed as red << 16, green << 8, blue.
                            case B.Structs.DataFormat.Yuv422:
                                byte* ptrYuv = ptrC->data;
                                for (int val = 0; val < singleChanLen; val += 2) {
                                    // Example: with Y = 235 and U = V = 128, y = 219 and u = v =
                                    // 0, so red = (298 × 219 + 128) >> 8 = 65390 >> 8 = 255. Green
                                    // and blue come out the same, giving 0xFFFFFF.
                                    int u = *ptrYuv++ - 128;
                                    int y = *ptrYuv++ - 16;
                                    int v = *ptrYuv++ - 128;
                                    int yb = *ptrYuv++ - 16;
                                    byte rVal = Ext.clampByte((298 * y + 409 * v + 128) >> 8);
                                    byte gVal = Ext.clampByte((298 * y - 100 * u - 208 * v + 128) >> 8);
                                    byte bVal = Ext.clampByte((298 * y + 516 * u + 128) >> 8);
                                    *datap++ = (rVal << 16) + (gVal << 8) + bVal;
                                    rVal = Ext.clampByte((298 * yb + 409 * v + 128) >> 8);
                                    gVal = Ext.clampByte((298 * yb - 100 * u - 208 * v + 128) >> 8);
                                    bVal = Ext.clampByte((298 * yb + 516 * u + 128) >> 8);
                                    *datap++ = (rVal << 16) + (gVal << 8) + bVal;
                                }
                                break;
                            // Three bytes per pixel in the order Y, U, V, one value per pass, with
                            // the same conversion; Y = 16 with U = V = 128 makes every term zero
                            // apart from the rounding 128, which >> 8 drops, so the value is 0.
                            case B.Structs.DataFormat.Yuv444:
                                byte* ptrYuv444 = ptrC->data;
                                for (int val = 0; val < singleChanLen; val++) {
                                    int y = *ptrYuv444++ - 16;
                                    int u = *ptrYuv444++ - 128;
                                    int v = *ptrYuv444++ - 128;
                                    byte rVal = Ext.clampByte((298 * y + 409 * v + 128) >> 8);
                                    byte gVal = Ext.clampByte((298 * y - 100 * u - 208 * v + 128) >> 8);
                                    byte bVal = Ext.clampByte((298 * y + 516 * u + 128) >> 8);
                                    *datap++ = (rVal << 16) + (gVal << 8) + bVal;
                                }
                                break;
                            // Unknown formats give a zero-filled channel of the expected size
                            // instead of an error.
                            default:
                                for (int val = 0; val < singleChanLen; val++) {
                                    *datap++ = 0;
                                }
                                break;
                        }

                        // Meter channels are scaled to millimetres in place and relabelled, so
                        // 1.25 becomes 1250 and the channel reports Unit.Millimeter; other units
                        // are left unchanged.
                        if (unit == Unit.Meter) {
                            datap = dataPtr;
                            for (int idx = 0; idx < singleChanLen; idx++) {
                                *datap = 1000 * (*datap);
                                datap++;
                            }
                            unit = Unit.Millimeter;
                        }
                    }
                    // Metadata entries are another pointer array, read the same way as channels.
                    // Each payload is copied byte by byte into a managed array of dataLen bytes,
                    // so the result does not depend on the native frame staying alive.
                    MetadataC** metadataC = ptrC->metadata;
                    Metadata[] metadata = new Metadata[ptrC->metadataLen];
                    for (int j = 0; j < metadata.Length; j++) {
                        MetadataC* metadataPtr = (MetadataC*)(*(IntPtr*)(metadataC + j));
                        byte[] payload = new byte[metadataPtr->dataLen];
                        fixed (byte* payloadPtr = payload) {
                            byte* payloadp = payloadPtr;
                            byte* metadatap = metadataPtr->data;
                            for (int val = 0; val < metadataPtr->dataLen; val++) {
                                *payloadp++ = *metadatap++;
                            }
                        }
                        metadata[j] = new BE.Classes.Metadata(
                            metadataPtr->id,
                            payload);
                    }
                    // The first constructor argument is null. Integration time and modulation
                    // frequency are cast to int, and the channel's ignore list is looked up in
                    // valuesToIgnore by channel id.
                    retChannels[i] = new BE.Classes.Channel(
                        null,
                        ptrC->id,
                        ptrC->xRes,
                        ptrC->yRes,
                        unit,
                        (int)ptrC->integrationTime,
                        (int)ptrC->modulationFrequency,
                        ptrC->lensIndex,
                        ptrC->flags,
                        ptrC->sequenceCounter,
                        ptrC->gain,
                        data,
                        valuesToIgnore[ptrC->id],
                        metadata);
                }
                return new Frame(
                    frameC->firmwareVersionMajor,
                    frameC->firmwareVersionMinor,
                    frameC->firmwareVersionNonFunc,
                    frameC->mainTemp,
                    frameC->ledTemp,
                    frameC->genericTemp,
                    frameC->frameCounter,
                    frameC->sequenceCounter,
                    frameC->timeStamp,
                    retChannels,
                    frameArrived);
            }
            catch (OutOfMemoryException) {
                // Running out of memory while allocating the managed arrays gives null instead of
                // an exception, so callers must check the result for null.
                return null;
            }

        }

        /// <summary>
        /// Copies a marshallable value into a new HGlobal block of Marshal.SizeOf(T) bytes.
        /// fDeleteOld is false because the block is new and holds nothing to release. The caller
        /// owns the block and frees it with freeIntPtrShallow.
        /// </summary>
        internal static IntPtr toMarshalledItPtr<T>(T config) {
            IntPtr marshalledPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(config, marshalledPtr, false);
            return marshalledPtr;
        }

        /// <summary>
        /// Frees only the block itself; pointers stored inside the structure are not followed, so
        /// memory they own must be released separately.
        /// </summary>
        internal static void freeIntPtrShallow(IntPtr configPtr) {
            Marshal.FreeHGlobal(configPtr);
        }

        #endregion Ext functions

        #region real functions

        #region callback delegates

        /// <summary>
        /// Callbacks use StdCall, like the imports. String messages arrive as ANSI text through
        /// LPStr, and ref parameters receive the native structs by reference.
        /// </summary>
        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void DeviceFoundFunctionPointer(IntPtr handle, ref B.Structs.DeviceInfoC deviceInfoC);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void FrameArrivedExFunctionPointer(IntPtr handle, ref B.Structs.FrameC frame);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void FrameArrivedFunctionPointer(ref B.Structs.FrameC frame);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void InfoEventExFunctionPointer(IntPtr handle, B.Structs.EventId eventId, [MarshalAs(UnmanagedType.LPStr)] String msg);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void InfoEventFunctionPointer(B.Structs.EventId eventId, [MarshalAs(UnmanagedType.LPStr)] String msg);

        [UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
        internal delegate void ProgressReportFunctionPointer(Status status, Byte percentage);

        #endregion callback delegates

        /// <summary>
        /// Runs before any member of the class is used, so is64_ is set before the first wrapper
        /// picks an import.
        /// </summary>
        static LorvedorTofApiC() {
            is64_ = Environment.Is64BitProcess;
        }


        /// <summary>
        /// Each wrapper below follows the same pattern: pick the 64-bit or 32-bit import by is64_,
        /// pass the arguments through unchanged, and return the native status or flag.
        /// </summary>
        internal static B.Status getVersion(ref UInt32 verMaj, ref UInt32 verMin, ref UInt32 verNonFun, IntPtr buildDateTime, uint buildDateTimeLen, UInt16[] supportedDeviceTypes, ref uint supportedDeviceTypesLen) {
            if (is64_) {
                return BTAgetVersion64(ref verMaj, ref verMin, ref verNonFun, buildDateTime, buildDateTimeLen, supportedDeviceTypes, ref supportedDeviceTypesLen);
            } else {
                return BTAgetVersion32(ref verMaj, ref verMin, ref verNonFun, buildDateTime, buildDateTimeLen, supportedDeviceTypes, ref supportedDeviceTypesLen);
            }
        }

        internal static B.Status stopDiscovery(ref IntPtr handle) {
            if (is64_) {
                return BTAstopDiscovery64(ref handle);
            } else {
                return BTAstopDiscovery32(ref handle);
            }
        }

        internal static B.Status initConfig(IntPtr config) {
            if (is64_) {
                return BTAinitConfig64(config);
            } else {
                return BTAinitConfig32(config);
            }
        }

        /// <summary>
        /// config is a block such as the one built by toLorvedorTofApiConfig; the handle is written
        /// back through the ref parameter.
        /// </summary>
        internal static B.Status open(IntPtr config, ref IntPtr handle) {
            if (is64_) {
                return BTAopen64(config, ref handle);
            } else {
                return BTAopen32(config, ref handle);
            }
        }

        internal static B.Status close(ref IntPtr handle) {
            if (is64_) {
                return BTAclose64(ref handle);
            } else {
                return BTAclose32(ref handle);
            }
        }

        internal static B.Status getDeviceInfo(IntPtr handle, ref IntPtr deviceInfo) {
            if (is64_) {
                return BTAgetDeviceInfo64(handle, ref deviceInfo);
            } else {
                return BTAgetDeviceInfo32(handle, ref deviceInfo);
            }
        }

        internal static B.Status freeDeviceInfo([MarshalAs(UnmanagedType.SysUInt)] IntPtr deviceInfo) {
            if (is64_) {
                return BTAfreeDeviceInfo64(deviceInfo);
            } else {
                return BTAfreeDeviceInfo32(deviceInfo);
            }
        }

        internal static Byte isRunning(IntPtr handle) {
            if (is64_) {
                return BTAisRunning64(handle);
            } else {
                return BTAisRunning32(handle);
            }
        }

        internal static Byte isConnected(IntPtr handle) {
            if (is64_) {
                return BTAisConnected64(handle);
            } else {
                return BTAisConnected32(handle);
            }
        }

        internal static B.Status setFrameMode(IntPtr handle, FrameMode frameMode) {
            if (is64_) {
                return BTAsetFrameMode64(handle, frameMode);
            } else {
                return BTAsetFrameMode32(handle, frameMode);
            }
        }

        internal static B.Status getFrameMode(IntPtr handle, ref FrameMode frameMode) {
            if (is64_) {
                return BTAgetFrameMode64(handle, ref frameMode);
            } else {
                return BTAgetFrameMode32(handle, ref frameMode);
            }
        }

        internal static B.Status getIntegrationTime(IntPtr handle, ref UInt32 integrationTime) {
            if (is64_) {
                return BTAgetIntegrationTime64(handle, ref integrationTime);
            } else {
                return BTAgetIntegrationTime32(handle, ref integrationTime);
            }
        }

        internal static B.Status setIntegrationTime(IntPtr handle, UInt32 integrationTime) {
            if (is64_) {
                return BTAsetIntegrationTime64(handle, integrationTime);
            } else {
                return BTAsetIntegrationTime32(handle, integrationTime);
            }
        }

        internal static B.Status getFrameRate(IntPtr handle, ref float frameRate) {
            if (is64_) {
                return BTAgetFrameRate64(handle, ref frameRate);
            } else {
                return BTAgetFrameRate32(handle, ref frameRate);
            }
        }

        internal static B.Status setFrameRate(IntPtr handle, float frameRate) {
            if (is64_) {
                return BTAsetFrameRate64(handle, frameRate);
            } else {
                return BTAsetFrameRate32(handle, frameRate);
            }
        }

        internal static B.Status getModulationFrequency(IntPtr handle, ref UInt32 modulationFrequency) {
            if (is64_) {
                return BTAgetModulationFrequency64(handle, ref modulationFrequency);
            } else {
                return BTAgetModulationFrequency32(handle, ref modulationFrequency);
            }
        }

        internal static B.Status setModulationFrequency(IntPtr handle, UInt32 modulationFrequency) {
            if (is64_) {
                return BTAsetModulationFrequency64(handle, modulationFrequency);
            } else {
                return BTAsetModulationFrequency32(handle, modulationFrequency);
            }
        }

        internal static B.Status getGlobalOffset(IntPtr handle, ref float offset) {
            if (is64_) {
                return BTAgetGlobalOffset64(handle, ref offset);
            } else {
                return BTAgetGlobalOffset32(handle, ref offset);
            }
        }

        internal static B.Status setGlobalOffset(IntPtr handle, float offset) {
            if (is64_) {
                return BTAsetGlobalOffset64(handle, offset);
            } else {
                return BTAsetGlobalOffset32(handle, offset);
            }
        }

        /// <summary>
        /// data must hold at least length entries, because the import passes the array to the
        /// library as a raw pointer.
        /// </summary>
        internal static B.Status readRegister(IntPtr handle, UInt32 address, UInt32[] data, ref UInt32 length) {
            if (is64_) {
                return BTAreadRegister64(handle, address, data, ref length);
            } else {
                return BTAreadRegister32(handle, address, data, ref length);
            }
        }

        internal static B.Status writeRegister(IntPtr handle, UInt32 address, UInt32[] data, ref UInt32 length) {
            if (is64_) {
                return BTAwriteRegister64(handle, address, data, ref length);
            } else {
                return BTAwriteRegister32(handle, address, data, ref length);
            }
        }

        internal static B.Status setLibParam(IntPtr handle, IntPtr libParam, float value) {
            if (is64_) {
                return BTAsetLibParam64(handle, libParam, value);
            } else {
                return BTAsetLibParam32(handle, libParam, value);
            }
        }

        /// <summary>
        /// value is an out parameter here but a ref parameter on the import, so it is set to 0
        /// first; that meets C# definite assignment and leaves 0 if the library does not write it.
        /// </summary>
        internal static B.Status getLibParam(IntPtr handle, IntPtr libParam, out float value) {
            value = 0f;
            if (is64_) {
                return BTAgetLibParam64(handle, libParam, ref value);
            } else {
                return BTAgetLibParam32(handle, libParam, ref value);
            }
        }

        internal static B.Status sendReset(IntPtr handle) {
            if (is64_) {
                return BTAsendReset64(handle);
            } else {
                return BTAsendReset32(handle);
            }
        }

        /// <summary>
        /// The progress delegate is kept alive by the marshaller only while this call runs.
        /// </summary>
        internal static B.Status flashUpdate(IntPtr handle, ref B.Structs.FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport) {
            if (is64_) {
                return BTAflashUpdate64(handle, ref config, progressReport);
            } else {
                return BTAflashUpdate32(handle, ref config, progressReport);
            }
        }

        internal static B.Status getLensParameters(IntPtr handle, IntPtr intData, ref UInt32 intDataLen, IntPtr extData, ref UInt32 extDataLen) {
            if (is64_) {
                return BTAgetLensParameters64(handle, intData, ref intDataLen, extData, ref extDataLen);
            } else {
                return BTAgetLensParameters32(handle, intData, ref intDataLen, extData, ref extDataLen);
            }
        }

        internal static B.Status firmwareUpdate(IntPtr handle, IntPtr filename, ProgressReportFunctionPointer progressReport) {
            if (is64_) {
                return BTAfirmwareUpdate64(handle, filename, progressReport);
            } else {
                return BTAfirmwareUpdate32(handle, filename, progressReport);
            }
        }

        internal static B.Status flashRead(IntPtr handle, ref B.Structs.FlashUpdateConfigC config, ProgressReportFunctionPointer progressReport) {
            if (is64_) {
                return BTAflashRead64(handle, ref config, progressReport);
            } else {
                return BTAflashRead32(handle, ref config, progressReport);
            }
        }

        /// <summary>
        /// The frame pointer comes back through the ref parameter; toLorvedorFrame can read it, and
        /// freeFrame takes it by reference.
        /// </summary>
        internal static B.Status getFrame(IntPtr handle, ref IntPtr frame, UInt32 millisecondsTimeout) {
            if (is64_) {
                return BTAgetFrame64(handle, ref frame, millisecondsTimeout);
            } else {
                return BTAgetFrame32(handle, ref frame, millisecondsTimeout);
            }
        }

        internal static B.Status writeCurrentConfigToNvm(IntPtr handle) {
            if (is64_) {
                return BTAwriteCurrentConfigToNvm64(handle);
            } else {
                return BTAwriteCurrentConfigToNvm32(handle);
            }
        }

        internal static B.Status restoreDefaultConfig(IntPtr handle) {
            if (is64_) {
                return BTArestoreDefaultConfig64(handle);
            } else {
                return BTArestoreDefaultConfig32(handle);
            }
        }

        internal static B.Status freeFrame(ref IntPtr frame) {
            if (is64_) {
                return BTAfreeFrame64(ref frame);
            } else {
                return BTAfreeFrame32(ref frame);
            }
        }

        internal static B.Status cloneFrame(ref B.Structs.FrameC frameSrc, ref IntPtr frameDst) {
            if (is64_) {
                return BTAcloneFrame64(ref frameSrc, ref frameDst);
            } else {
                return BTAcloneFrame32(ref frameSrc, ref frameDst);
            }
        }

        /// <summary>
        /// Both pointers are passed through as they are; the caller keeps the memory fixed for the
        /// call.
        /// </summary>
        internal static unsafe B.Status getSerializedLength(B.Structs.FrameC* frame, UInt32* frameSerializedLen) {
            if (is64_) {
                return BTAgetSerializedLength64(frame, frameSerializedLen);
            } else {
                return BTAgetSerializedLength32(frame, frameSerializedLen);
            }
        }

        internal static unsafe B.Status serializeFrame(B.Structs.FrameC* frame, Byte* frameSerialized, UInt32* frameSerializedLen) {
            if (is64_) {
                return BTAserializeFrame64(frame, frameSerialized, frameSerializedLen);
            } else {
                return BTAserializeFrame32(frame, frameSerialized, frameSerializedLen);
            }
        }

        internal static B.Status deserializeFrame(ref IntPtr frame, Byte[] frameSerialized, ref UInt32 frameSerializedLen) {
            if (is64_) {
                return BTAdeserializeFrame64(ref frame, frameSerialized, ref frameSerializedLen);
            } else {
                return BTAdeserializeFrame32(ref frame, frameSerialized, ref frameSerializedLen);
            }
        }

        /// <summary>
        /// config is typically built by toLorvedorTofApiGrabbingConfig, whose filename copy is
        /// released with freeLorvedorTofApiGrabbingConfig.
        /// </summary>
        internal static B.Status startGrabbing(IntPtr handle, ref B.Structs.GrabbingConfigC config) {
            if (is64_) {
                return BTAstartGrabbing64(handle, ref config);
            } else {
                return BTAstartGrabbing32(handle, ref config);
            }
        }

        internal static B.Status stopGrabbing(IntPtr handle) {
            if (is64_) {
                return BTAstopGrabbing64(handle, IntPtr.Zero);
            } else {
                return BTAstopGrabbing32(handle, IntPtr.Zero);
            }
        }

        internal static B.Status initGrabbingConfig(ref B.Structs.GrabbingConfigC config) {
            if (is64_) {
                return BTAinitGrabbingConfig64(ref config);
            } else {
                return BTAinitGrabbingConfig32(ref config);
            }
        }

        /// <summary>
        /// filename is an unmanaged string pointer prepared by the caller, not a managed string, so
        /// the caller also releases it.
        /// </summary>
        internal static B.Status fppnUpdate(IntPtr handle, IntPtr filename) {
            if (is64_) {
                return BTAfppnUpdate64(handle, filename);
            } else {
                return BTAfppnUpdate32(handle, filename);
            }
        }

        internal static B.Status fpnUpdate(IntPtr handle, IntPtr filename) {
            if (is64_) {
                return BTAfpnUpdate64(handle, filename);
            } else {
                return BTAfpnUpdate32(handle, filename);
            }
        }

        internal static B.Status wigglingUpdate(IntPtr handle, IntPtr filename) {
            if (is64_) {
                return BTAwigglingUpdate64(handle, filename);
            } else {
                return BTAwigglingUpdate32(handle, filename);
            }
        }

        internal static Byte isEthDevice(UInt16 deviceType) {
            if (is64_) {
                return (Byte)isEthDevice64(deviceType);
            } else {
                return (Byte)isEthDevice32(deviceType);
            }
        }

        internal static byte isUsbDevice(UInt16 deviceType) {
            if (is64_) {
                return BTAisUsbDevice64(deviceType);
            } else {
                return BTAisUsbDevice32(deviceType);
            }
        }

        internal static Byte isP100Device(UInt16 deviceType) {
            if (is64_) {
                return (Byte)isP100Device64(deviceType);
            } else {
                return (Byte)isP100Device32(deviceType);
            }
        }

        /// <summary>
        /// Overload for callers that already hold a native DiscoveryConfigC; unlike the helper that
        /// takes a managed config, it allocates and frees nothing.
        /// </summary>
        internal static B.Status startDiscovery(ref B.Structs.DiscoveryConfigC config, DeviceFoundFunctionPointer deviceFound, InfoEventFunctionPointer infoEvent, ref IntPtr handle) {
            if (is64_) {
                return BTAstartDiscovery64(ref config, deviceFound, infoEvent, ref handle);
            } else {
                return BTAstartDiscovery32(ref config, deviceFound, infoEvent, ref handle);
            }
        }

        internal static Byte isUartDevice(UInt16 deviceType) {
            if (is64_) {
                return BTAisUartDevice64(deviceType);
            } else {
                return BTAisUartDevice32(deviceType);
            }
        }

        #endregion real functions

    }

}
