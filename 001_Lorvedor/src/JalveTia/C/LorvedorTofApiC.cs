/*
 * Wraps a native time-of-flight camera library for .NET. Each imported entry point is declared
 * twice, once bound to the x64 DLL path and once to the x86 path, and a thin internal wrapper
 * picks one by the process bitness captured in the static constructor. The wrappers cover these
 * groups: discovery, opening and configuring a device, register and parameter access, flashing and
 * firmware, frame retrieval and (de)serialization, grabbing to file, and correction-file updates.
 * Managed settings and objects are converted into structs allocated with Marshal.AllocHGlobal,
 * passed to the library, and released by matching free helpers once the call returns. On the
 * normal path, frames and device info returned by the library are copied into managed Frame and
 * DeviceInfo objects, and the native memory then goes back to the library's own free functions.
 * The open configuration differs from the rest: its field layout is read from the library at run
 * time and filled field by field by name.
 */
using Lorvedor.Settings;
using JalveTia.Classes;
using JalveTia.Structs;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace JalveTia.C
{
    /// <summary>
    /// Interne Klasse, die direkte Unterstützung der C-Schnittstelle bietet.
    /// </summary>
    /// <remarks>
    /// <para style="Alert C# Users">
    /// 1. Variante zum Auto-stellen der korrekten Architektur (32-/64-Bit)
    /// </para>
    /// </remarks>
    internal static partial class LorvedorTofApiC
    {
        #region Konstanten, Variablen:
        /// <summary>
        /// Relative path of the 64-bit build, the target of every import whose name ends in 64.
        /// P/Invoke loads a DLL on the first call to one of its imports, so a process that only
        /// ever takes the 32-bit branch never loads this file.
        /// </summary>
        private const string libName64_ = @"LorvedorTofApi\x64\LorvedorTofApi.dll";
        /// <summary>
        /// Relative path of the 32-bit build, the target of every import whose name ends in 32. It
        /// follows the same lazy-loading rule as the 64-bit path: it is loaded only on the first
        /// call that actually takes the 32-bit branch.
        /// </summary>
        private const string libName32_ = @"LorvedorTofApi\x86\LorvedorTofApi.dll";
        /// <summary>
        /// Process bitness, read by every wrapper to choose between the 64 and 32 imports. It is
        /// readonly and set only in the static constructor, so the choice is fixed for the lifetime
        /// of the process and both branches of a wrapper can never mix within one run.
        /// </summary>
        internal static readonly bool is64_;
        #endregion
        #region Konstruktor:
        /// <summary>
        /// The runtime runs a static constructor before any static member of the class is used, so
        /// is64_ already holds its value when the first wrapper asks for it.
        /// </summary>
        static LorvedorTofApiC()
        {
            // Is64BitProcess reflects the process, not the operating system. A 32-bit process on
            // 64-bit Windows gets false and is routed to the x86 library, which is the one it can
            // actually load.
            is64_ = Environment.Is64BitProcess;
        }
        #endregion
        #region Methoden externer Bibliotheken:
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetConfigStructOrg", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr BTAgetConfigStructOrg32(ref uint fieldCount, ref byte bytesPerField);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetConfigStructOrg", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr BTAgetConfigStructOrg64(ref uint fieldCount, ref byte bytesPerField);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetVersion32(ref uint verMaj, ref uint verMin, ref uint verNonFun, [MarshalAs(UnmanagedType.SysUInt)] IntPtr buildDateTime, uint buildDateTimeLen,
            [MarshalAs(UnmanagedType.LPArray)] ushort[] supportedDeviceTypes, ref uint supportedDeviceTypesLen);
        /// <summary>
        /// 64-bit binding of BTAgetVersion with exactly the 32-bit signature, so getVersion can
        /// forward its arguments to either import unchanged.
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetVersion", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetVersion64(ref uint verMaj, ref uint verMin, ref uint verNonFun, [MarshalAs(UnmanagedType.SysUInt)] IntPtr buildDateTime, uint buildDateTimeLen,
            [MarshalAs(UnmanagedType.LPArray)] ushort[] supportedDeviceTypes, ref uint supportedDeviceTypesLen);
        // discovery
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitDiscoveryConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitDiscoveryConfig32(DiscoveryConfigC* config);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAinitDiscoveryConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitDiscoveryConfig64(DiscoveryConfigC* config);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAstartDiscoveryEx", CallingConvention = CallingConvention.StdCall)]

        private static unsafe extern Status BTAstartDiscoveryEx32(DiscoveryConfigC* discoveryConfig, ref IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAstartDiscoveryEx", CallingConvention = CallingConvention.StdCall)]

        private static unsafe extern Status BTAstartDiscoveryEx64(DiscoveryConfigC* discoveryConfig, ref IntPtr handle);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAstopDiscovery", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAstopDiscovery32(ref IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAstopDiscovery", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAstopDiscovery64(ref IntPtr handle);


        // capturing
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitConfig", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAinitConfig32([MarshalAs(UnmanagedType.SysUInt)] IntPtr config);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAinitConfig", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAinitConfig64([MarshalAs(UnmanagedType.SysUInt)] IntPtr config);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAopen", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAopen32(IntPtr config, ref IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAopen", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAopen64(IntPtr config, ref IntPtr handle);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAclose", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAclose32(ref IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAclose", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAclose64(ref IntPtr handle);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetDeviceInfo32(IntPtr handle, ref DeviceInfoC* deviceInfo);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetDeviceInfo64(IntPtr handle, ref DeviceInfoC* deviceInfo);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfreeDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAfreeDeviceInfo32(DeviceInfoC* deviceInfo);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAfreeDeviceInfo", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAfreeDeviceInfo64(DeviceInfoC* deviceInfo);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAisRunning", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisRunning32(IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAisRunning", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisRunning64(IntPtr handle);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAisConnected", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisConnected32(IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAisConnected", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisConnected64(IntPtr handle);



        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetFrameMode", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetFrameMode32(IntPtr handle, FrameMode frameMode);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetFrameMode", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetFrameMode64(IntPtr handle, FrameMode frameMode);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetFrameMode", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetFrameMode32(IntPtr handle, ref FrameMode frameMode);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetFrameMode", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetFrameMode64(IntPtr handle, ref FrameMode frameMode);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetChannelSelection", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetChannelSelection32(IntPtr handle, ChannelSelection[] channelSelection, int channelSelectionCount);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetChannelSelection", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetChannelSelection64(IntPtr handle, ChannelSelection[] channelSelection, int channelSelectionCount);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetChannelSelection", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetChannelSelection32(IntPtr handle, ChannelSelection[] channelSelection, ref int channelSelectionCount);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetChannelSelection", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetChannelSelection64(IntPtr handle, ChannelSelection[] channelSelection, ref int channelSelectionCount);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetIntegrationTime32(IntPtr handle, ref uint integrationTime);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetIntegrationTime64(IntPtr handle, ref uint integrationTime);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetIntegrationTime32(IntPtr handle, uint integrationTime);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetIntegrationTime", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetIntegrationTime64(IntPtr handle, uint integrationTime);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetFrameRate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetFrameRate32(IntPtr handle, ref float frameRate);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetFrameRate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetFrameRate64(IntPtr handle, ref float frameRate);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetFrameRate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetFrameRate32(IntPtr handle, float frameRate);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetFrameRate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetFrameRate64(IntPtr handle, float frameRate);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetValidModulationFrequencies", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetValidModulationFrequencies32(IntPtr handle, ref uint* modulationFrequencies, ref int modulationFrequenciesCount);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetValidModulationFrequencies", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetValidModulationFrequencies64(IntPtr handle, ref uint* modulationFrequencies, ref int modulationFrequenciesCount);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetModulationFrequency32(IntPtr handle, ref uint modulationFrequency);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetModulationFrequency64(IntPtr handle, ref uint modulationFrequency);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetModulationFrequency32(IntPtr handle, uint modulationFrequency);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetModulationFrequency", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetModulationFrequency64(IntPtr handle, uint modulationFrequency);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetGlobalOffset32(IntPtr handle, ref float offset);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetGlobalOffset64(IntPtr handle, ref float offset);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetGlobalOffset32(IntPtr handle, float offset);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetGlobalOffset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetGlobalOffset64(IntPtr handle, float offset);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAreadRegister", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAreadRegister32(IntPtr handle, uint address, [MarshalAs(UnmanagedType.LPArray)] uint[] data, ref uint length);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAreadRegister", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAreadRegister64(IntPtr handle, uint address, [MarshalAs(UnmanagedType.LPArray)] uint[] data, ref uint length);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAwriteRegister", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwriteRegister32(IntPtr handle, uint address, [MarshalAs(UnmanagedType.LPArray)] uint[] data, ref uint length);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAwriteRegister", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwriteRegister64(IntPtr handle, uint address, [MarshalAs(UnmanagedType.LPArray)] uint[] data, ref uint length);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsetLibParam", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetLibParam32(IntPtr handle, IntPtr libParam, float value);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsetLibParam", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsetLibParam64(IntPtr handle, IntPtr libParam, float value);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetLibParam", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetLibParam32(IntPtr handle, IntPtr libParam, ref float value);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetLibParam", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetLibParam64(IntPtr handle, IntPtr libParam, ref float value);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAsendReset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsendReset32(IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAsendReset", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAsendReset64(IntPtr handle);


        // flashing
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitFlashUpdateConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitFlashUpdateConfig32(FlashUpdateConfigC* config);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAinitFlashUpdateConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitFlashUpdateConfig64(FlashUpdateConfigC* config);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAflashUpdate", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAflashUpdate32(IntPtr handle, FlashUpdateConfigC* config, ProgressReportFunctionPointer progressReport);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAflashUpdate", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAflashUpdate64(IntPtr handle, FlashUpdateConfigC* config, ProgressReportFunctionPointer progressReport);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetLensParameters", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetLensParameters32(IntPtr handle, IntPtr intData, ref uint intDataLen, IntPtr extData, ref uint extDataLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetLensParameters", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAgetLensParameters64(IntPtr handle, IntPtr intData, ref uint intDataLen, IntPtr extData, ref uint extDataLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfirmwareUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfirmwareUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename, ProgressReportFunctionPointer progressReport);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAfirmwareUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfirmwareUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename, ProgressReportFunctionPointer progressReport);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAflashRead", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAflashRead32(IntPtr handle, FlashUpdateConfigC* config, ProgressReportFunctionPointer progressReport);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAflashRead", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAflashRead64(IntPtr handle, FlashUpdateConfigC* config, ProgressReportFunctionPointer progressReport);


        // taking frames
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetFrame32(IntPtr handle, FrameC** frame, uint millisecondsTimeout);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetFrame64(IntPtr handle, FrameC** frame, uint millisecondsTimeout);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfreeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAfreeFrame32(FrameC** frameC);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAfreeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAfreeFrame64(FrameC** frameC);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAwriteCurrentConfigToNvm", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwriteCurrentConfigToNvm32(IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAwriteCurrentConfigToNvm", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwriteCurrentConfigToNvm64(IntPtr handle);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTArestoreDefaultConfig", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTArestoreDefaultConfig32(IntPtr handle);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTArestoreDefaultConfig", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTArestoreDefaultConfig64(IntPtr handle);


        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAgetSerializedLength", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetSerializedLength32(FrameC* frame, uint* frameSerializedLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAgetSerializedLength", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAgetSerializedLength64(FrameC* frame, uint* frameSerializedLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAserializeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAserializeFrame32(FrameC* frame, byte* frameSerialized, uint* frameSerializedLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAserializeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAserializeFrame64(FrameC* frame, byte* frameSerialized, uint* frameSerializedLen);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAdeserializeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAdeserializeFrame32(FrameC** frameC, byte* frameSerialized, uint* frameSerializedLen);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAdeserializeFrame", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAdeserializeFrame64(FrameC** frameC, byte* frameSerialized, uint* frameSerializedLen);


        // recording frames
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAinitGrabbingConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitGrabbingConfig32(GrabbingConfigC* config);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAinitGrabbingConfig", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAinitGrabbingConfig64(GrabbingConfigC* config);

        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAstartGrabbing32(IntPtr handle, GrabbingConfigC* config);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAstartGrabbing", CallingConvention = CallingConvention.StdCall)]
        private static unsafe extern Status BTAstartGrabbing64(IntPtr handle, GrabbingConfigC* config);

        // correction
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfppnUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfppnUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAfppnUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfppnUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAfpnUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfpnUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAfpnUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAfpnUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName32_, EntryPoint = "BTAwigglingUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwigglingUpdate32(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);
        /// <summary>
        /// Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur
        /// </summary>
        [DllImport(libName64_, EntryPoint = "BTAwigglingUpdate", CallingConvention = CallingConvention.StdCall)]
        private static extern Status BTAwigglingUpdate64(IntPtr handle, [MarshalAs(UnmanagedType.SysUInt)] IntPtr filename);


        /// <summary>Liefert True wenn deviceType von einem Ethernet Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName32_, EntryPoint = "BTAisEthDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte isEthDevice32(ushort deviceType);
        /// <summary>Liefert True wenn deviceType von einem Ethernet Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName64_, EntryPoint = "BTAisEthDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte isEthDevice64(ushort deviceType);

        /// <summary>Liefert True wenn deviceType von einem USB Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName32_, EntryPoint = "BTAisUsbDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisUsbDevice32(ushort deviceType);
        /// <summary>Liefert True wenn deviceType von einem USB Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName64_, EntryPoint = "BTAisUsbDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisUsbDevice64(ushort deviceType);

        /// <summary>Liefert True wenn deviceType von einem Platform 100 Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName32_, EntryPoint = "BTAisP100Device", CallingConvention = CallingConvention.StdCall)]
        private static extern byte isP100Device32(ushort deviceType);
        /// <summary>Liefert True wenn deviceType von einem Platform 100 Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName64_, EntryPoint = "BTAisP100Device", CallingConvention = CallingConvention.StdCall)]
        private static extern byte isP100Device64(ushort deviceType);

        /// <summary>Liefert True wenn deviceType von einem UART-Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName32_, EntryPoint = "BTAisUartDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisUartDevice32(ushort deviceType);
        /// <summary>Liefert True wenn deviceType von einem UART-Gerät kommt.
        /// <para>Die LorvedorTofApi unterstützt Auto-stellen der korrekten Architektur</para></summary>
        [DllImport(libName64_, EntryPoint = "BTAisUartDevice", CallingConvention = CallingConvention.StdCall)]
        private static extern byte BTAisUartDevice64(ushort deviceType);
        #endregion
        #region Methoden für externe Bibliotheken:
        /// <summary>
        /// Forwards every argument unchanged. buildDateTime is a raw pointer with its capacity in
        /// buildDateTimeLen, so the caller allocates and frees that buffer. supportedDeviceTypes is
        /// an array the library fills in place, and supportedDeviceTypesLen passes by reference, so
        /// the count seen after the call is whatever the library wrote.
        /// </summary>
        internal static Status getVersion(ref uint verMaj, ref uint verMin, ref uint verNonFun, IntPtr buildDateTime, uint buildDateTimeLen,
            [MarshalAs(UnmanagedType.LPArray)] ushort[] supportedDeviceTypes, ref uint supportedDeviceTypesLen)
        {
            // This is the shape of almost every wrapper below: call the 64 import when is64_ is
            // set, otherwise fall through to the 32 import. The status is returned to the caller
            // without any translation.
            if (is64_) { return BTAgetVersion64(ref verMaj, ref verMin, ref verNonFun, buildDateTime, buildDateTimeLen, supportedDeviceTypes, ref supportedDeviceTypesLen); }
            return BTAgetVersion32(ref verMaj, ref verMin, ref verNonFun, buildDateTime, buildDateTimeLen, supportedDeviceTypes, ref supportedDeviceTypesLen);
        }

        // discovery
        public static unsafe Status startDiscoveryEth(LorvedorTofApi.DeviceFound deviceFound, IPAddress broadcastIpAddr, IPAddress callbackIpAddr,
            ushort callbackPort, InfoEventEx2FunctionPointer infoEventEx2Receiver, out DiscoveryInst discoveryInst)
        {
            // The DiscoveryInst is created before the native call and is handed out through out
            // even if the start fails. It owns the discoveryDeviceFoundExReceiver delegate whose
            // function pointer goes to the library, so the caller must keep the instance
            // referenced while discovery runs, or the garbage collector may reclaim a delegate the
            // library can still call.
            discoveryInst = new(deviceFound);
            // The broadcast port is fixed at 0 here, while the caller supplies the broadcast
            // address, the callback address and the callback port. toDiscoveryConfigC copies each
            // non-null address into an unmanaged buffer; an IPv4 broadcast address gives a 4-byte
            // buffer with broadcastIpAddrLen 4.
            DiscoveryConfigC* discoveryConfigC = toDiscoveryConfigC(discoveryInst.discoveryDeviceFoundExReceiver, InterfaceType.Ethernet, broadcastIpAddr,
                0, callbackIpAddr, callbackPort, infoEventEx2Receiver);
            Status retVal;
            // The library writes the new discovery handle straight into
            // discoveryInst.discoveryHandle through the ref. stopDiscovery later passes that same
            // field back, so the instance carries the handle from start to stop.
            if (is64_) { retVal = BTAstartDiscoveryEx64(discoveryConfigC, ref discoveryInst.discoveryHandle); }
            else { retVal = BTAstartDiscoveryEx32(discoveryConfigC, ref discoveryInst.discoveryHandle); }
            // The config and its address buffers are released right after BTAstartDiscoveryEx
            // returns, whether it succeeded or not. That memory therefore exists only for the
            // duration of the start call.
            freeDiscoveryConfigC(discoveryConfigC);
            return retVal;
        }
        /// <summary>
        /// USB discovery follows the same steps as the Ethernet start. Because the addresses are
        /// null and both ports are 0, toDiscoveryConfigC writes no address buffers and the address
        /// fields keep the values BTAinitDiscoveryConfig wrote.
        /// </summary>
        public static unsafe Status startDiscoveryUsb(LorvedorTofApi.DeviceFound deviceFound, InfoEventEx2FunctionPointer infoEventEx2Receiver,
            out DiscoveryInst discoveryInst)
        {
            discoveryInst = new(deviceFound);
            DiscoveryConfigC* discoveryConfigC = toDiscoveryConfigC(discoveryInst.discoveryDeviceFoundExReceiver, InterfaceType.Usb, null, 0, null, 0,
                infoEventEx2Receiver);
            Status retVal;
            if (is64_) { retVal = BTAstartDiscoveryEx64(discoveryConfigC, ref discoveryInst.discoveryHandle); }
            else { retVal = BTAstartDiscoveryEx32(discoveryConfigC, ref discoveryInst.discoveryHandle); }
            freeDiscoveryConfigC(discoveryConfigC);
            return retVal;
        }

        /// <summary>
        /// Ends a discovery started by startDiscoveryEth or startDiscoveryUsb, using the handle
        /// stored in discoveryInst. The handle passes by reference, so the library can update that
        /// field in place.
        /// </summary>
        public static void stopDiscovery(DiscoveryInst discoveryInst)
        {
            Status retVal;
            // The branches are in reverse order compared with the other wrappers, testing !is64_
            // first, but the import chosen for each bitness is the same.
            if (!is64_) { retVal = BTAstopDiscovery32(ref discoveryInst.discoveryHandle); }
            else { retVal = BTAstopDiscovery64(ref discoveryInst.discoveryHandle); }
        }



        // capturing
        internal static Status open(LorvedorTofApiSettings lorvedorTofApiSettings, InfoEventEx2FunctionPointer infoEventEx2Receiver,
            FrameArrivedEx2FunctionPointer frameArrivedEx2Receiver, out IntPtr handle)
        {
            // The handle stays IntPtr.Zero if the config cannot be built. A missing layout is
            // reported as OutOfMemory. A setting error throws out of toLorvedorTofApiConfig, and
            // the buffer is already freed by then.
            handle = IntPtr.Zero;
            // toLorvedorTofApiConfig builds the buffer and turns both delegates into function
            // pointers. Those delegates must therefore stay referenced by the caller for as long
            // as the opened device may call back.
            IntPtr lorvedorTofConfig = toLorvedorTofApiConfig(lorvedorTofApiSettings, infoEventEx2Receiver, frameArrivedEx2Receiver);
            if (lorvedorTofConfig == IntPtr.Zero) { return Status.OutOfMemory; }
            Status retVal;
            // BTAopen writes the device handle through the ref. When it fails, handle holds
            // whatever the library left in it, starting from IntPtr.Zero.
            if (is64_) { retVal = BTAopen64(lorvedorTofConfig, ref handle); }
            else { retVal = BTAopen32(lorvedorTofConfig, ref handle); }
            // The buffer, together with every pointer-typed field it owns, is freed right after
            // BTAopen, whatever the status. The configuration memory is therefore not kept beyond
            // the open call.
            freeLorvedorTofApiConfig(lorvedorTofConfig);
            return retVal;
        }
        /// <summary>
        /// The handle passes by reference so the library can reset the caller's variable during
        /// close.
        /// </summary>
        internal static Status close(ref IntPtr handle)
        {
            if (is64_) { return BTAclose64(ref handle); }
            return BTAclose32(ref handle);
        }
        /// <summary>
        /// deviceInfo stays null unless the native call returns Ok. Only then is the native struct
        /// converted and handed back to the library through freeDeviceInfo.
        /// </summary>
        internal static unsafe Status getDeviceInfo(IntPtr handle, out DeviceInfo deviceInfo)
        {
            deviceInfo = null;

            // deviceInfoC starts null and is passed by ref, so after the call it points to a
            // struct the library allocated.
            DeviceInfoC* deviceInfoC = null;
            Status retVal;
            if (is64_) { retVal = BTAgetDeviceInfo64(handle, ref deviceInfoC); }
            else { retVal = BTAgetDeviceInfo32(handle, ref deviceInfoC); }
            if (retVal == Status.Ok)
            {
                // toDeviceInfo returns null when a managed allocation throws OutOfMemoryException,
                // yet this method still returns Ok in that case. Callers must therefore test
                // deviceInfo for null as well as checking the status.
                deviceInfo = toDeviceInfo(deviceInfoC);
                // Releasing right after conversion works because toDeviceInfo copies every string
                // and address into managed objects and keeps no pointer into the native struct.
                freeDeviceInfo(deviceInfoC);
            }
            return retVal;
        }
        /// <summary>
        /// Returns a native DeviceInfoC to the library's allocator. getDeviceInfo calls it after
        /// the data has been copied out.
        /// </summary>
        internal static unsafe Status freeDeviceInfo(DeviceInfoC* deviceInfo)
        {
            if (is64_) { return BTAfreeDeviceInfo64(deviceInfo); }
            return BTAfreeDeviceInfo32(deviceInfo);
        }
        /// <summary>
        /// Returns the library's byte flag without turning it into a bool, so callers compare it
        /// against zero themselves.
        /// </summary>
        internal static byte isRunning(IntPtr handle)
        {
            if (is64_) { return BTAisRunning64(handle); }
            return BTAisRunning32(handle);
        }
        /// <summary>
        /// Same raw byte result as isRunning, here for the connection state of the handle.
        /// </summary>
        internal static byte isConnected(IntPtr handle)
        {
            if (is64_) { return BTAisConnected64(handle); }
            return BTAisConnected32(handle);
        }



        /// <summary>
        /// The FrameMode value passes through as its underlying integer, so the enum values must
        /// match those the library expects.
        /// </summary>
        internal static Status setFrameMode(IntPtr handle, FrameMode frameMode)
        {
            if (is64_) { return BTAsetFrameMode64(handle, frameMode); }
            return BTAsetFrameMode32(handle, frameMode);
        }
        /// <summary>
        /// frameMode passes by reference. The caller's current value goes in, and only the library
        /// can change it.
        /// </summary>
        internal static Status getFrameMode(IntPtr handle, ref FrameMode frameMode)
        {
            if (is64_) { return BTAgetFrameMode64(handle, ref frameMode); }
            return BTAgetFrameMode32(handle, ref frameMode);
        }



        /// <summary>
        /// Offers a buffer of 8 entries. returnedLength carries that capacity in and the reported
        /// count out. On Ok the array is trimmed to the reported count, so a device reporting 3
        /// channels yields an array of length 3. On any failure channelSelection is null.
        /// </summary>
        internal static Status getChannelSelection(IntPtr handle, out ChannelSelection[] channelSelection)
        {
            channelSelection = new ChannelSelection[8];
            // The capacity handed to the library is taken from the buffer itself, so the two
            // cannot drift apart if the 8 is changed.
            int returnedLength = channelSelection.Length;
            Status retVal;
            if (is64_) { retVal = BTAgetChannelSelection64(handle, channelSelection, ref returnedLength); }
            else { retVal = BTAgetChannelSelection32(handle, channelSelection, ref returnedLength); }
            // Returning null on failure stops a caller from reading the untouched 8-entry buffer
            // as if it were a result.
            if (retVal != Status.Ok)
            {
                channelSelection = null;
                return retVal;
            }
            // korrektes Resizing 
            Array.Resize(ref channelSelection, returnedLength);
            return retVal;
        }
        /// <summary>
        /// The count comes from the array length, so a null array throws NullReferenceException
        /// before any native call is made.
        /// </summary>
        internal static Status setChannelSelection(IntPtr handle, ChannelSelection[] channelSelection)
        {
            if (!is64_) { return BTAsetChannelSelection32(handle, channelSelection, channelSelection.Length); }
            return BTAsetChannelSelection64(handle, channelSelection, channelSelection.Length);
        }



        /// <summary>
        /// Passes integrationTime by reference and returns it exactly as the library reports it. No
        /// unit conversion happens here.
        /// </summary>
        internal static Status getIntegrationTime(IntPtr handle, ref uint integrationTime)
        {
            if (is64_) { return BTAgetIntegrationTime64(handle, ref integrationTime); }
            return BTAgetIntegrationTime32(handle, ref integrationTime);
        }
        /// <summary>
        /// Passes the value through unchanged. Any range check is left to the library and shows up
        /// only in the returned status.
        /// </summary>
        internal static Status setIntegrationTime(IntPtr handle, uint integrationTime)
        {
            if (is64_) { return BTAsetIntegrationTime64(handle, integrationTime); }
            return BTAsetIntegrationTime32(handle, integrationTime);
        }



        /// <summary>
        /// The frame rate travels as a float in both directions. The getter fills the caller's
        /// variable through the ref.
        /// </summary>
        internal static Status getFrameRate(IntPtr handle, ref float frameRate)
        {
            if (is64_) { return BTAgetFrameRate64(handle, ref frameRate); }
            return BTAgetFrameRate32(handle, ref frameRate);
        }
        /// <summary>
        /// Passes the requested rate unchanged. Whether it is accepted shows only in the returned
        /// status.
        /// </summary>
        internal static Status setFrameRate(IntPtr handle, float frameRate)
        {
            if (is64_) { return BTAsetFrameRate64(handle, frameRate); }
            return BTAsetFrameRate32(handle, frameRate);
        }



        /// <summary>
        /// The library hands back a pointer to its own array of frequencies and a count. The values
        /// are copied into a new list, which is therefore independent of that native memory.
        /// Nothing here releases the returned array.
        /// </summary>
        internal static unsafe Status getValidModulationFrequencies(IntPtr handle, out List<uint> modulationFrequencies)
        {
            // Both outputs start at null and 0, so a call that returns Ok without writing them
            // produces an empty list.
            uint* modFreqPtr = null;
            int modFreqLen = 0;
            Status retVal;
            if (is64_) { retVal = BTAgetValidModulationFrequencies64(handle, ref modFreqPtr, ref modFreqLen); }
            else { retVal = BTAgetValidModulationFrequencies32(handle, ref modFreqPtr, ref modFreqLen); }
            // On failure the list is null, not empty, so callers can tell an error apart from a
            // device with no frequencies.
            if (retVal != Status.Ok)
            {
                modulationFrequencies = null;
                return retVal;
            }
            modulationFrequencies = new();
            // Copies modFreqLen entries in library order. A count of 3 gives a three-element list,
            // and a count of 0 gives an empty list.
            for (int i = 0; i < modFreqLen; i++)
            {
                modulationFrequencies.Add(modFreqPtr[i]);
            }
            return Status.Ok;
        }
        /// <summary>
        /// Reads the active modulation frequency into the caller's variable through the ref.
        /// </summary>
        internal static Status getModulationFrequency(IntPtr handle, ref uint modulationFrequency)
        {
            if (is64_) { return BTAgetModulationFrequency64(handle, ref modulationFrequency); }
            return BTAgetModulationFrequency32(handle, ref modulationFrequency);
        }
        /// <summary>
        /// Passes the requested frequency unchanged. getValidModulationFrequencies lists the values
        /// the library reports as valid.
        /// </summary>
        internal static Status setModulationFrequency(IntPtr handle, uint modulationFrequency)
        {
            if (is64_) { return BTAsetModulationFrequency64(handle, modulationFrequency); }
            return BTAsetModulationFrequency32(handle, modulationFrequency);
        }



        /// <summary>
        /// The global offset is a float read through the ref. The caller's variable keeps its old
        /// value only if the library leaves it untouched.
        /// </summary>
        internal static Status getGlobalOffset(IntPtr handle, ref float offset)
        {
            if (is64_) { return BTAgetGlobalOffset64(handle, ref offset); }
            return BTAgetGlobalOffset32(handle, ref offset);
        }
        /// <summary>
        /// Passes the offset unchanged, with no range check on the managed side.
        /// </summary>
        internal static Status setGlobalOffset(IntPtr handle, float offset)
        {
            if (is64_) { return BTAsetGlobalOffset64(handle, offset); }
            return BTAsetGlobalOffset32(handle, offset);
        }



        /// <summary>
        /// data is marshalled as an array that the library writes into, so it must be allocated
        /// with enough room before the call. length passes by reference, so the library can report
        /// how many values it handled.
        /// </summary>
        internal static Status readRegister(IntPtr handle, uint address, uint[] data, ref uint length)
        {
            if (is64_) { return BTAreadRegister64(handle, address, data, ref length); }
            return BTAreadRegister32(handle, address, data, ref length);
        }
        /// <summary>
        /// Marshals the caller's data array for the library. As with readRegister, length is
        /// in/out, so the caller can see what the library reports back.
        /// </summary>
        internal static Status writeRegister(IntPtr handle, uint address, uint[] data, ref uint length)
        {
            if (is64_) { return BTAwriteRegister64(handle, address, data, ref length); }
            return BTAwriteRegister32(handle, address, data, ref length);
        }



        /// <summary>
        /// libParam is an opaque IntPtr that the caller supplies and this wrapper forwards
        /// untouched.
        /// </summary>
        internal static Status setLibParam(IntPtr handle, IntPtr libParam, float value)
        {
            if (is64_) { return BTAsetLibParam64(handle, libParam, value); }
            return BTAsetLibParam32(handle, libParam, value);
        }
        /// <summary>
        /// value is set to 0 first because out parameters must be assigned before use, and it then
        /// travels to the library through ref. A call that leaves it unwritten yields 0.
        /// </summary>
        internal static Status getLibParam(IntPtr handle, IntPtr libParam, out float value)
        {
            value = 0;
            if (is64_) { return BTAgetLibParam64(handle, libParam, ref value); }
            return BTAgetLibParam32(handle, libParam, ref value);
        }
        

        /// <summary>
        /// Sends a reset over the open handle. The returned status is the only feedback.
        /// </summary>
        internal static Status sendReset(IntPtr handle)
        {
            if (is64_) { return BTAsendReset64(handle); }
            return BTAsendReset32(handle);
        }



        // flashing
        internal static unsafe Status flashUpdate(IntPtr handle, FlashConfig flashConfig, ProgressReportFunctionPointer progressReport)
        {
            // toFlashConfigC copies flashConfig.data into an unmanaged buffer. progressReport goes
            // over as a function pointer for the duration of the call. The buffer and the struct
            // are freed after the call on every status.
            FlashUpdateConfigC* flashUpdateConfigC = toFlashConfigC(flashConfig);

            Status retVal;
            if (is64_) { retVal = BTAflashUpdate64(handle, flashUpdateConfigC, progressReport); }
            else { retVal = BTAflashUpdate32(handle, flashUpdateConfigC, progressReport); }
            freeFlashUpdateConfigC(flashUpdateConfigC);
            return retVal;
        }
        /// <summary>
        /// Both parameter buffers are raw pointers owned by the caller. Their lengths are in/out,
        /// so they carry the capacity in and the length the library reports out.
        /// </summary>
        internal static Status getLensParameters(IntPtr handle, IntPtr intData, ref uint intDataLen, IntPtr extData, ref uint extDataLen)
        {
            if (is64_) { return BTAgetLensParameters64(handle, intData, ref intDataLen, extData, ref extDataLen); }
            return BTAgetLensParameters32(handle, intData, ref intDataLen, extData, ref extDataLen);
        }
        /// <summary>
        /// filename must be an unmanaged string pointer that the caller allocates and frees; this
        /// wrapper only forwards it.
        /// </summary>
        internal static Status firmwareUpdate(IntPtr handle, IntPtr filename, ProgressReportFunctionPointer progressReport)
        {
            if (is64_) { return BTAfirmwareUpdate64(handle, filename, progressReport); }
            return BTAfirmwareUpdate32(handle, filename, progressReport);
        }
        internal static unsafe Status flashRead(IntPtr handle, ref FlashConfig flashConfig, ProgressReportFunctionPointer progressReport)
        {
            // With dataAllocSize set, toFlashConfigC allocates an empty receive buffer of
            // 0x3200000 bytes (52,428,800) and sets dataLen to that size. flashConfig.data is not
            // copied in this case.
            FlashUpdateConfigC* flashUpdateConfigC = toFlashConfigC(flashConfig, 0x3200000);
            
            Status retVal;
            if (is64_) { retVal = BTAflashRead64(handle, flashUpdateConfigC, progressReport); }
            else { retVal = BTAflashRead32(handle, flashUpdateConfigC, progressReport); }
            // On failure the receive buffer is released and flashConfig keeps the data it had
            // before.
            if (retVal != Status.Ok) { freeFlashUpdateConfigC(flashUpdateConfigC); return retVal; }

            IntPtr data = (IntPtr)flashUpdateConfigC->data;
            // The managed array is sized from dataLen as it stands after the call. If the library
            // lowers dataLen to 4096, a 4096-byte array is allocated and filled.
            flashConfig.data = new byte[flashUpdateConfigC->dataLen];
            System.Runtime.InteropServices.Marshal.Copy((IntPtr)flashUpdateConfigC->data, flashConfig.data, 0, (int)flashUpdateConfigC->dataLen);
            // The unmanaged buffer is released only after Marshal.Copy, so the copy never reads
            // freed memory.
            freeFlashUpdateConfigC(flashUpdateConfigC);
            return retVal;
        }



        // taking frames
        internal static unsafe Status getFrame(IntPtr handle, DeviceType deviceType, uint millisecondsTimeout, out Frame frame)
        {
            // frame is null on every path that does not end in Ok.
            frame = null;

            // frameC starts null and its address is passed, so the library can store a pointer to
            // a frame it allocated.
            FrameC* frameC = null;
            Status retVal;
            if (is64_) { retVal = BTAgetFrame64(handle, &frameC, millisecondsTimeout); }
            else { retVal = BTAgetFrame32(handle, &frameC, millisecondsTimeout); }
            // Die Frames werden in toLorvedorFrame freigegeben.
            if (retVal != Status.Ok) { return retVal; }
            // toLorvedorFrame copies the native frame into managed objects and releases it through
            // BTAfreeFrame. It returns null both for an allocation failure and for an unsupported
            // channel data format. Both cases are reported to the caller as OutOfMemory.
            frame = toLorvedorFrame(frameC, deviceType);
            if (frame == null) { return Status.OutOfMemory; }

            // freeFrameC(frameC) direkt in toLorvedorFrame erledigt
            return Status.Ok;
        }



        /// <summary>
        /// Asks the library to store the device's current settings. The status is returned
        /// unchanged.
        /// </summary>
        internal static Status writeCurrentConfigToNvm(IntPtr handle)
        {
            if (is64_) { return BTAwriteCurrentConfigToNvm64(handle); }
            return BTAwriteCurrentConfigToNvm32(handle);
        }
        /// <summary>
        /// Counterpart to writeCurrentConfigToNvm. The library restores the defaults, and the
        /// status is passed back.
        /// </summary>
        internal static Status restoreDefaultConfig(IntPtr handle)
        {
            if (is64_) { return BTArestoreDefaultConfig64(handle); }
            return BTArestoreDefaultConfig32(handle);
        }



        /// <summary>
        /// The managed frame is rebuilt as a native FrameC, measured with BTAgetSerializedLength,
        /// and then serialized into a managed array. The FrameC built here is released with
        /// freeFrameC on every path after it exists.
        /// </summary>
        internal static unsafe Status serializeFrame(Frame frame, out byte[] frameSerialized)
        {
            FrameC* frameC = toFrameC(frame);
            // A null FrameC is reported as RuntimeError, with no output array.
            if (frameC == null) { frameSerialized = null; return Status.RuntimeError; }
            uint frameSerializedLen = 0;
            Status retVal;
            // frameSerializedLen starts at 0 and receives the byte count the serialized frame will
            // need.
            if (is64_) { retVal = BTAgetSerializedLength64(frameC, &frameSerializedLen); }
            else { retVal = BTAgetSerializedLength32(frameC, &frameSerializedLen); }
            if (retVal != Status.Ok)
            {
                // The length query failed, so the native frame is released before returning, and
                // the caller gets null plus the library's status.
                freeFrameC(frameC);
                frameSerialized = null;
                return retVal;
            }
            // The array is sized exactly to the reported length. The same variable then carries
            // that capacity into BTAserializeFrame and can receive the written length back.
            frameSerialized = new byte[frameSerializedLen];
            // fixed pins the array so the garbage collector cannot move it while the native code
            // writes through fsPtr.
            fixed (byte* fsPtr = frameSerialized)
            {
                if (is64_) { retVal = BTAserializeFrame64(frameC, fsPtr, &frameSerializedLen); }
                else { retVal = BTAserializeFrame32(frameC, fsPtr, &frameSerializedLen); }
            }
            // The native copy is no longer needed once the bytes are in the managed array, so it
            // is released before the status is examined.
            freeFrameC(frameC);
            // On a failed serialize the partly filled array is dropped and the caller gets null.
            if (retVal != Status.Ok) { frameSerialized = null; return retVal; }
            return Status.Ok;
        }
        /// <summary>
        /// The native frame created here belongs to the library. toLorvedorFrame releases it, and
        /// DeviceType.Unknown selects the generic validity ranges.
        /// </summary>
        internal static unsafe Status deserializeFrame(byte[] frameSerialized, out Frame frame)
        {
            // The whole array length is handed over, so a null array throws NullReferenceException
            // before pinning.
            uint frameSerializedLen = (uint)frameSerialized.Length;
            FrameC* frameC = null;
            Status retVal;
            // Pinning keeps fsPtr valid while the library parses the bytes and allocates the
            // frame.
            fixed (byte* fsPtr = frameSerialized)
            {
                if(is64_) { retVal = BTAdeserializeFrame64(&frameC, fsPtr, &frameSerializedLen); }
                else { retVal = BTAdeserializeFrame32(&frameC, fsPtr, &frameSerializedLen); }
                // The native frame is released only by toLorvedorFrame. On a failed deserialize,
                // frameC is assumed to stay null.
                if (retVal != Status.Ok)
                {
                    frame = null;
                    return retVal;
                }
            }
            frame = toLorvedorFrame(frameC, DeviceType.Unknown);
            // As in getFrame, any null from toLorvedorFrame, whether from an allocation failure or
            // an unsupported format, becomes OutOfMemory.
            if (frame == null) { return Status.OutOfMemory; }
            // freeFrameC(frameC) direkt in toLorvedorFrame erledigt
            return Status.Ok;
        }

        // recording frames
        internal static unsafe Status startGrabbing(IntPtr handle, GrabbingConfig grabbingConfig)
        {
            // toGrabbingConfigC copies the file name into an unmanaged ANSI string. That string
            // and the struct are freed right after BTAstartGrabbing returns.
            GrabbingConfigC* grabbingConfigC = toGrabbingConfigC(grabbingConfig);
            Status retVal;
            if (is64_) { retVal = BTAstartGrabbing64(handle, grabbingConfigC); }
            else { retVal = BTAstartGrabbing32(handle, grabbingConfigC); }
            freeGrabbingConfigC(grabbingConfigC);
            return retVal;
        }
        /// <summary>
        /// There is no separate stop import. Grabbing is stopped by calling BTAstartGrabbing with a
        /// null config.
        /// </summary>
        internal static unsafe Status stopGrabbing(IntPtr handle)
        {
            if (is64_) { return BTAstartGrabbing64(handle, null); }
            return BTAstartGrabbing32(handle, null);
        }

        // correction
        internal static Status fppnUpdate(IntPtr handle, IntPtr filename)
        {
            // The fppn, fpn and wiggling updates share one shape: a handle plus an unmanaged file
            // name pointer that the caller owns, forwarded to the matching import.
            if (is64_) { return BTAfppnUpdate64(handle, filename); }
            return BTAfppnUpdate32(handle, filename);
        }
        /// <summary>
        /// Same forwarding as fppnUpdate, bound to the BTAfpnUpdate entry point.
        /// </summary>
        internal static Status fpnUpdate(IntPtr handle, IntPtr filename)
        {
            if (is64_) { return BTAfpnUpdate64(handle, filename); }
            return BTAfpnUpdate32(handle, filename);
        }
        /// <summary>
        /// Same forwarding again, bound to the BTAwigglingUpdate entry point.
        /// </summary>
        internal static Status wigglingUpdate(IntPtr handle, IntPtr filename)
        {
            if (is64_) { return BTAwigglingUpdate64(handle, filename); }
            return BTAwigglingUpdate32(handle, filename);
        }


        /// <summary>
        /// The private import names differ from one another, with only some carrying the BTA
        /// prefix, but binding goes by the EntryPoint string, so each wrapper reaches the matching
        /// native function. The result is a raw byte flag.
        /// </summary>
        internal static byte isEthDevice(ushort deviceType)
        {
            if (is64_) { return isEthDevice64(deviceType); }
            return isEthDevice32(deviceType);
        }
        /// <summary>
        /// Byte flag from BTAisUsbDevice for the given device type code.
        /// </summary>
        internal static byte isUsbDevice(ushort deviceType)
        {
            if (is64_) { return BTAisUsbDevice64(deviceType); }
            return BTAisUsbDevice32(deviceType);
        }
        /// <summary>
        /// Byte flag from BTAisP100Device for the given device type code.
        /// </summary>
        internal static byte isP100Device(ushort deviceType)
        {
            if (is64_) { return isP100Device64(deviceType); }
            return isP100Device32(deviceType);
        }
        /// <summary>
        /// Byte flag from BTAisUartDevice for the given device type code.
        /// </summary>
        internal static byte isUartDevice(ushort deviceType)
        {
            if (is64_) { return BTAisUartDevice64(deviceType); }
            return BTAisUartDevice32(deviceType);
        }
        #endregion
        #region Methoden:
        /// <summary>
        /// Builds the native open configuration from the layout the library reports. The layout is
        /// element_number fields of length_count bytes each, and every field is written as a
        /// pointer-sized value. Fields whose preconditions are not met keep the default written by
        /// BTAinitConfig. The caller must free the result with freeLorvedorTofApiConfig. A return
        /// of IntPtr.Zero means the library reported no layout.
        /// </summary>
        private static IntPtr toLorvedorTofApiConfig(LorvedorTofApiSettings settings, InfoEventEx2FunctionPointer infoEventEx2Receiver, FrameArrivedEx2FunctionPointer frameArrivedEx2Receiver)
        {
            // The buffer does not exist yet, so IntPtr.Zero tells checkSetting there is nothing to
            // free before it throws on an invalid interface type.
            checkSetting(settings, "ConfigInterfaceType", IntPtr.Zero);
            // This InterfaceType decides which case branches below write their fields. Fields for
            // any other interface keep their defaults.
            InterfaceType deviceType = settings.configInterfaceType.sourceVal;

            // generate a ConfigStructOrg Array
            uint element_number = 0;
            byte length_count = 0;
            IntPtr LorvedorTofApiConfig;
            // The library returns a pointer to element_number ConfigStructOrg entries, each naming
            // one field of the config. length_count is the byte width of each field slot in the
            // buffer built here.
            if (is64_) { LorvedorTofApiConfig = BTAgetConfigStructOrg64(ref element_number, ref length_count); }
            else { LorvedorTofApiConfig = BTAgetConfigStructOrg32(ref element_number, ref length_count); }
            // No layout means no buffer. open turns the IntPtr.Zero returned here into
            // Status.OutOfMemory.
            if (LorvedorTofApiConfig == IntPtr.Zero || element_number == 0) { return IntPtr.Zero; }
            // The buffer size is the field count times the slot width. For example, 40 fields of 8
            // bytes give a 320-byte buffer. AllocHGlobal does not clear memory, so BTAinitConfig
            // writes the defaults before any field is overwritten.
            IntPtr configStructOrg_dings = Marshal.AllocHGlobal((int)element_number * length_count);
            if (is64_) BTAinitConfig64(configStructOrg_dings);
            else BTAinitConfig32(configStructOrg_dings);

            // value walks the buffer one slot at a time, in step with the layout pointer that
            // walks the ConfigStructOrg entries.
            IntPtr value = configStructOrg_dings;
            String variableName;
            for (int i = 0; i < element_number; i++)
            {
                // Each pass reads the name pointer of the current layout entry. A name that
                // matches no case below leaves that slot at its default.
                IntPtr temp = Marshal.PtrToStructure<ConfigStructOrg>(LorvedorTofApiConfig).variableName;
                variableName = Marshal.PtrToStringAnsi(temp);

                switch (variableName)
                {
                    case "deviceType":
                        // Written without any precondition whenever the layout contains this
                        // field, so the library receives the interface type taken from the
                        // settings.
                        Marshal.WriteIntPtr(value, (IntPtr)deviceType); break;
                    case "udpDataIpAddr":
                        // The data address is written only for Ethernet, with auto-config off and
                        // a nonzero data port. Otherwise the default slot value stays.
                        if (deviceType != InterfaceType.Ethernet || settings.ConfigUdpDataAutoConfig
                            || settings.configUdpDataPort.sourceVal == 0) { break; }
                        // From here on checkSetting receives the buffer, so a settings error frees
                        // it, with any pointers already stored, before the exception leaves.
                        checkSetting(settings, "ConfigUdpDataIpAddr", configStructOrg_dings);
                        if (settings.configUdpDataIpAddr.sourceVal != null)
                        {
                            // This unmanaged copy of the address bytes is released in
                            // freeLorvedorTofApiConfig. An IPv4 address gives 4 bytes and an IPv6
                            // address gives 16.
                            IntPtr ptr = Marshal.AllocHGlobal(settings.configUdpDataIpAddr.sourceVal.GetAddressBytes().Length);
                            // Each GetAddressBytes call returns a new array with the same bytes,
                            // so the allocated size, the copied bytes and the copied length all
                            // agree.
                            Marshal.Copy(settings.configUdpDataIpAddr.sourceVal.GetAddressBytes(), 0, ptr,
                                settings.configUdpDataIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.WriteIntPtr(value, ptr);
                        }
                        break;
                    // The length field uses the same preconditions as the address field, so an
                    // address pointer and its length are written together or not at all.
                    case "udpDataIpAddrLen":
                        if (deviceType != InterfaceType.Ethernet || settings.ConfigUdpDataAutoConfig
                            || settings.configUdpDataPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigUdpDataIpAddr", configStructOrg_dings);
                        if (settings.configUdpDataIpAddr.sourceVal != null)
                        { Marshal.WriteIntPtr(value, (IntPtr)settings.configUdpDataIpAddr.sourceVal.GetAddressBytes().Length); }
                        break;
                    case "udpDataPort":
                        // The port is gated on the address being set, not on the port itself. With
                        // port 0 and an address present, the port slot is written as 0 while the
                        // address and its length keep their defaults.
                        if (deviceType != InterfaceType.Ethernet || settings.ConfigUdpDataAutoConfig
                            || settings.configUdpDataIpAddr.sourceVal == null) { break; }
                        checkSetting(settings, "ConfigUdpDataPort", configStructOrg_dings);
                        ushort udpDataPort = settings.configUdpDataPort.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)udpDataPort);
                        break;
                    case "udpControlOutIpAddr":
                        // The control-out address comes from configDeviceIpAddr, the same setting
                        // the TCP and control-in port cases test, and is written only when the
                        // control-out port is nonzero.
                        if (deviceType != InterfaceType.Ethernet || settings.configUdpControlOutPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configStructOrg_dings);
                        if (settings.configDeviceIpAddr.sourceVal != null)
                        {
                            IntPtr ptr = Marshal.AllocHGlobal(settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.Copy(settings.configDeviceIpAddr.sourceVal.GetAddressBytes(), 0, ptr,
                                settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.WriteIntPtr(value, ptr);
                        }
                        break;
                    case "udpControlOutIpAddrLen":
                        if (deviceType != InterfaceType.Ethernet || settings.configUdpControlOutPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigUdpControlOutPort", configStructOrg_dings);
                        if (settings.configDeviceIpAddr.sourceVal != null)
                        { Marshal.WriteIntPtr(value, (IntPtr)settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length); }
                        break;
                    case "udpControlOutPort":
                        // The control-out port is gated on the device address being present and is
                        // then written even if it is 0.
                        if (deviceType != InterfaceType.Ethernet || settings.configDeviceIpAddr.sourceVal == null) { break; }
                        checkSetting(settings, "ConfigUdpControlOutPort", configStructOrg_dings);
                        ushort udpControlOutPort = settings.configUdpControlOutPort.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)udpControlOutPort);
                        break;
                    case "udpControlInIpAddr":
                        // The control-in address has its own setting, configUdpControlInIpAddr,
                        // gated by the control-in port.
                        if (deviceType != InterfaceType.Ethernet || settings.configUdpControlInPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigUdpControlInIpAddr", configStructOrg_dings);
                        if (settings.configUdpControlInIpAddr.sourceVal != null)
                        {
                            IntPtr ptr = Marshal.AllocHGlobal(settings.configUdpControlInIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.Copy(settings.configUdpControlInIpAddr.sourceVal.GetAddressBytes(), 0, ptr,
                                settings.configUdpControlInIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.WriteIntPtr(value, ptr);
                        }
                        break;
                    case "udpControlInIpAddrLen":
                        if (deviceType != InterfaceType.Ethernet || settings.configUdpControlInPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigUdpControlInIpAddr", configStructOrg_dings);
                        if (settings.configUdpControlInIpAddr.sourceVal != null)
                        { Marshal.WriteIntPtr(value, (IntPtr)settings.configUdpControlInIpAddr.sourceVal.GetAddressBytes().Length); }
                        break;
                    case "udpControlInPort":
                        // The control-in port, unlike its address, is gated on the device address
                        // rather than on the control-in address.
                        if (deviceType != InterfaceType.Ethernet || settings.configDeviceIpAddr.sourceVal == null) { break; }
                        checkSetting(settings, "ConfigUdpControlInPort", configStructOrg_dings);
                        ushort udpControlInPort = settings.configUdpControlInPort.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)udpControlInPort);
                        break;
                    case "tcpDeviceIpAddr":
                        // The TCP device address is again configDeviceIpAddr, written only when a
                        // TCP control port is set.
                        if (deviceType != InterfaceType.Ethernet || settings.configTcpControlPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configStructOrg_dings);
                        if (settings.configDeviceIpAddr.sourceVal != null)
                        {
                            IntPtr ptr = Marshal.AllocHGlobal(settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.Copy(settings.configDeviceIpAddr.sourceVal.GetAddressBytes(), 0, ptr,
                                settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length);
                            Marshal.WriteIntPtr(value, ptr);
                        }
                        break;
                    case "tcpDeviceIpAddrLen":
                        if (deviceType != InterfaceType.Ethernet || settings.configTcpControlPort.sourceVal == 0) { break; }
                        checkSetting(settings, "ConfigDeviceIpAddr", configStructOrg_dings);
                        if (settings.configDeviceIpAddr.sourceVal != null)
                        { Marshal.WriteIntPtr(value, (IntPtr)settings.configDeviceIpAddr.sourceVal.GetAddressBytes().Length); }
                        break;
                    case "tcpControlPort":
                        // The TCP port is gated on the device address and then written as given,
                        // including 0.
                        if (deviceType != InterfaceType.Ethernet || settings.configDeviceIpAddr.sourceVal == null) { break; }
                        checkSetting(settings, "ConfigTcpControlPort", configStructOrg_dings);
                        ushort tcpControlPort = settings.configTcpControlPort.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)tcpControlPort);
                        break;
                    case "uartPortName":
                        // The UART fields are written only when the interface type is Uart, so
                        // they cannot clash with the network fields.
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartPortName", configStructOrg_dings);
                        string uartPortName = settings.configUartPortName.sourceVal;
                        // StringToHGlobalAnsi allocates an ANSI copy that freeLorvedorTofApiConfig
                        // releases if the layout marks the field as a pointer. A null name yields
                        // IntPtr.Zero.
                        Marshal.WriteIntPtr(value, Marshal.StringToHGlobalAnsi(uartPortName));
                        break;
                    case "uartBaudRate":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartBaudRate", configStructOrg_dings);
                        // The baud rate is a uint widened into the pointer-sized slot. For
                        // example, 115200 is stored as the integer 115200.
                        uint uartBaudRate = settings.configUartBaudRate.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartBaudRate);
                        break;
                    case "uartDataBits":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartDataBits", configStructOrg_dings);
                        byte uartDataBits = settings.configUartDataBits.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartDataBits);
                        break;
                    case "uartStopBits":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartStopBits", configStructOrg_dings);
                        // StopBits and Parity are System.IO.Ports enums written as their numeric
                        // values. StopBits.One writes 1 and Parity.None writes 0.
                        StopBits uartStopBits = settings.configUartStopBits.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartStopBits);
                        break;
                    case "uartParity":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartParity", configStructOrg_dings);
                        Parity uartParity = settings.configUartParity.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartParity);
                        break;
                    case "uartTransmitterAddress":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartTransmitterAddress", configStructOrg_dings);
                        // The transmitter and receiver addresses are single bytes, widened into
                        // their slots like every scalar here.
                        byte uartTransmitterAddress = settings.configUartTransmitterAddress.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartTransmitterAddress);
                        break;
                    case "uartReceiverAddress":
                        if (deviceType != InterfaceType.Uart) { break; }
                        checkSetting(settings, "ConfigUartReceiverAddress", configStructOrg_dings);
                        byte uartReceiverAddress = settings.configUartReceiverAddress.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)uartReceiverAddress);
                        break;
                    case "pon":
                        // pon and serialNumber are both cut from the one ConfigSerialNr setting,
                        // and only for USB.
                        if (deviceType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigSerialNr", configStructOrg_dings);
                        string serialNrPon = settings.configSerialNr.sourceVal;
                        if (serialNrPon != null)
                        {
                            // The first 10 characters form the product order number, so a serial
                            // "012-3456-7-1234" gives "012-3456-7". A serial shorter than 10
                            // characters makes Substring throw ArgumentOutOfRangeException.
                            string pon = serialNrPon.Substring(0, 10);
                            // A pon equal to "000-0000-0" is written as a null pointer rather than
                            // as a string, replacing the default.
                            IntPtr ptr = (pon == "000-0000-0")
                                ? IntPtr.Zero
                                : Marshal.StringToHGlobalAnsi(pon);
                            Marshal.WriteIntPtr(value, ptr);
                        }
                        break;
                    case "serialNumber":
                        if (deviceType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigSerialNr", configStructOrg_dings);
                        string serialNrSn = settings.configSerialNr.sourceVal;
                        if (serialNrSn != null)
                        {
                            // Everything after the last dash is the number. For "012-3456-7-1234"
                            // that is "1234", so 1234 is written. Without a dash, LastIndexOf
                            // returns -1 and the whole string is parsed. uint.Parse throws
                            // FormatException on anything that is not digits.
                            string sn = serialNrSn.Substring(serialNrSn.LastIndexOf('-') + 1);
                            Marshal.WriteIntPtr(value, (IntPtr)uint.Parse(sn));
                        }
                        break;
                    case "calibFileName":
                        if (deviceType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigLensCalibrationFilename", configStructOrg_dings);
                        string calibFileName = settings.configLensCalibrationFilename.sourceVal;
                        // The calibration and z-factor file names are USB-only ANSI copies, owned
                        // by the buffer the same way as the UART port name.
                        Marshal.WriteIntPtr(value, Marshal.StringToHGlobalAnsi(calibFileName));
                        break;
                    case "zFactorsFileName":
                        if (deviceType != InterfaceType.Usb) { break; }
                        checkSetting(settings, "ConfigZFactorsFilename", configStructOrg_dings);
                        string zFactorsFileName = settings.configZFactorsFilename.sourceVal;
                        Marshal.WriteIntPtr(value, Marshal.StringToHGlobalAnsi(zFactorsFileName));
                        break;
                    case "frameMode":
                        // The setting is checked before the Bltstream test, so an invalid frame
                        // mode throws even for a Bltstream source, where it is never written.
                        checkSetting(settings, "ConfigFrameMode", configStructOrg_dings);
                        if (deviceType == InterfaceType.Bltstream) { break; }
                        FrameMode frameMode = settings.configFrameMode.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)frameMode);
                        break;
                    case "infoEventEx2":
                        // The info callback is written unconditionally. A null
                        // infoEventEx2Receiver makes GetFunctionPointerForDelegate throw
                        // ArgumentNullException.
                        Marshal.WriteIntPtr(value, Marshal.GetFunctionPointerForDelegate(infoEventEx2Receiver));
                        break;
                    case "verbosity":
                        checkSetting(settings, "ConfigVerbosity", configStructOrg_dings);
                        byte verbosity = settings.configVerbosity.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)verbosity);
                        break;
                    case "frameArrivedEx2":
                        // The callback and the queue settings exclude each other. With
                        // configUseFrameArrived set only frameArrivedEx2 is written; otherwise
                        // only frameQueueLength and frameQueueMode are.
                        if (!settings.configUseFrameArrived.sourceVal) { break; }
                        Marshal.WriteIntPtr(value, Marshal.GetFunctionPointerForDelegate(frameArrivedEx2Receiver));
                        break;
                    case "frameQueueLength":
                        if (settings.configUseFrameArrived.sourceVal) { break; }
                        // The queue settings are checked only in queue mode, so invalid queue
                        // values cannot block an open in callback mode.
                        checkSetting(settings, "ConfigFrameQueueLength", configStructOrg_dings);
                        ushort frameQueueLength = settings.configFrameQueueLength.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)frameQueueLength);
                        break;
                    case "frameQueueMode":
                        if (settings.configUseFrameArrived.sourceVal) { break; }
                        checkSetting(settings, "ConfigFrameQueueMode", configStructOrg_dings);
                        QueueMode frameQueueMode = settings.configFrameQueueMode.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)frameQueueMode);
                        break;
                    case "averageWindowLength":
                        // The averaging window is written for every interface type once its
                        // setting passes the check.
                        checkSetting(settings, "ConfigAverageWindowLength", configStructOrg_dings);
                        ushort averageWindowLength = settings.configAverageWindowLength.sourceVal;
                        Marshal.WriteIntPtr(value, (IntPtr)averageWindowLength);
                        break;
                    case "bltstreamFilename":
                        // The stream file name is the only Bltstream-specific field; it is copied
                        // as an ANSI string owned by the buffer.
                        if (deviceType != InterfaceType.Bltstream) { break; }
                        checkSetting(settings, "ConfigBltstreamFilename", configStructOrg_dings);
                        string bltstreamFilename = settings.configBltstreamFilename.sourceVal;
                        Marshal.WriteIntPtr(value, Marshal.StringToHGlobalAnsi(bltstreamFilename));
                        break;
                    case "infoEventFilename":
                        // The info event file name is written for every interface type. A null
                        // setting stores a null pointer.
                        checkSetting(settings, "ConfigInfoEventFilename", configStructOrg_dings);
                        string infoEventFilename = settings.configInfoEventFilename.sourceVal;
                        Marshal.WriteIntPtr(value, Marshal.StringToHGlobalAnsi(infoEventFilename));
                        break;
                    case "udpDataAutoConfig":
                        // Only 1 is ever written, and only when auto-config is enabled. When it is
                        // disabled, the slot keeps the default from BTAinitConfig.
                        if(settings.ConfigUdpDataAutoConfig) { Marshal.WriteIntPtr(value, (IntPtr)1); }
                        break;
                }
                // Both cursors advance together: the buffer by one slot width and the layout by
                // one entry. With length_count 8, field i sits at byte offset 8·i, so field 3 is
                // at offset 24.
                value = IntPtr.Add(value, length_count);
                LorvedorTofApiConfig = IntPtr.Add(LorvedorTofApiConfig, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStructOrg)));
            }
            // The caller now owns the buffer and every allocation stored in it. open releases them
            // through freeLorvedorTofApiConfig.
            return configStructOrg_dings;
        }
        /// <summary>
        /// Turns a settings error into an exception whose message reads "key: error". A non-zero
        /// config is freed first, so the throw leaks neither the buffer nor the strings and
        /// addresses already stored in it.
        /// </summary>
        private static void checkSetting(LorvedorTofApiSettings settings, string key, IntPtr config)
        {
            if (settings.hasError(key, out string errorMsg))
            {
                if (config != IntPtr.Zero) { freeLorvedorTofApiConfig(config); }
                throw new Exception($"{key}: {errorMsg}");
            }
        }
        /// <summary>
        /// Releases a buffer from toLorvedorTofApiConfig. It reads the layout again and walks it
        /// with the same stride, so each slot is matched with the same entry that described it when
        /// it was written.
        /// </summary>
        private static void freeLorvedorTofApiConfig(IntPtr config)
        {
            // generate a LorvedorTOFConfig Array
            uint element_number = 0;
            byte length_count = 0;
            IntPtr LorvedorTofApiConfig;
            if (is64_) { LorvedorTofApiConfig = BTAgetConfigStructOrg64(ref element_number, ref length_count); }
            else { LorvedorTofApiConfig = BTAgetConfigStructOrg32(ref element_number, ref length_count); }
            // The layout query runs again here. Without a layout, the walk and the final
            // FreeHGlobal below do not happen.
            if (LorvedorTofApiConfig == IntPtr.Zero || element_number == 0) { return; }

            // value starts at the buffer and advances in step with the layout, just as in the
            // builder.
            IntPtr value = config;
            for (int i = 0; i < element_number; i++)
            {
                ConfigStructOrg configStructOrg_dings = Marshal.PtrToStructure<ConfigStructOrg>(LorvedorTofApiConfig);
                // Es wird ein Pointer auf eine der Konstanten zurückgegeben. Daher dürfen die nicht gelöscht werden.
                if (System.Runtime.InteropServices.Marshal.PtrToStringAnsi(configStructOrg_dings.variableName) == null) { throw new ArgumentNullException("just 'cause of compiler warning"); } // warning: "Dereferenz eines möglichen NULL-Verweises."
                // A positive pointer flag marks a slot that holds an address. That address is read
                // and freed. FreeHGlobal ignores IntPtr.Zero, so pointer slots that were left zero
                // cause no action.
                if (configStructOrg_dings.pointer > 0) { Marshal.FreeHGlobal(Marshal.ReadIntPtr(value)); }
                
                value = IntPtr.Add(value, length_count);
                LorvedorTofApiConfig = IntPtr.Add(LorvedorTofApiConfig, System.Runtime.InteropServices.Marshal.SizeOf(typeof(ConfigStructOrg)));
            }
            // The buffer itself is released last, after every slot in it has been read.
            Marshal.FreeHGlobal(config);
        }

        /// <summary>
        /// Allocates a DiscoveryConfigC, lets the library write its defaults, and then overwrites
        /// the interface type, the ports, any given addresses (as unmanaged byte copies with their
        /// lengths) and any given callbacks. The result must be released with freeDiscoveryConfigC.
        /// </summary>
        private static unsafe DiscoveryConfigC* toDiscoveryConfigC(DeviceFoundExFunctionPointer deviceFoundEx, 
            InterfaceType deviceType, IPAddress broadcastIpAddr, ushort broadcastPort, IPAddress callbackIpAddr, 
            ushort callbackPort, InfoEventEx2FunctionPointer infoEventEx2)
        {
            DiscoveryConfigC* discoveryConfigC = (DiscoveryConfigC*)Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DiscoveryConfigC)));
            if (is64_) { BTAinitDiscoveryConfig64(discoveryConfigC); }
            else { BTAinitDiscoveryConfig32(discoveryConfigC); }

            discoveryConfigC->deviceType = (uint)deviceType;
            if (broadcastIpAddr != null)
            {
                // The address length is stored in a byte: 4 for IPv4 and 16 for IPv6.
                discoveryConfigC->broadcastIpAddrLen = (byte)broadcastIpAddr.GetAddressBytes().Length;
                discoveryConfigC->broadcastIpAddr = (byte*)Marshal.AllocHGlobal(discoveryConfigC->broadcastIpAddrLen);
                Marshal.Copy(broadcastIpAddr.GetAddressBytes(), 0, (IntPtr)discoveryConfigC->broadcastIpAddr,
                    discoveryConfigC->broadcastIpAddrLen);
            }
            // The ports are written even when they are 0, so the caller's value always replaces
            // the library default.
            discoveryConfigC->broadcastPort = broadcastPort;
            if (callbackIpAddr != null)
            {
                discoveryConfigC->callbackIpAddrLen = (byte)callbackIpAddr.GetAddressBytes().Length;
                discoveryConfigC->callbackIpAddr = (byte*)Marshal.AllocHGlobal(discoveryConfigC->callbackIpAddrLen);
                Marshal.Copy(callbackIpAddr.GetAddressBytes(), 0, (IntPtr)discoveryConfigC->callbackIpAddr,
                    discoveryConfigC->callbackIpAddrLen);
            }
            discoveryConfigC->callbackPort = callbackPort;
            // A null delegate leaves the callback pointer at the default from
            // BTAinitDiscoveryConfig. A given delegate must outlive the discovery, because only
            // its function pointer is stored.
            if (deviceFoundEx != null) { discoveryConfigC->deviceFoundEx = Marshal.GetFunctionPointerForDelegate(deviceFoundEx); }
            if (infoEventEx2 != null) { discoveryConfigC->infoEventEx2 = Marshal.GetFunctionPointerForDelegate(infoEventEx2); }
            return discoveryConfigC;
        }
        /// <summary>
        /// Releases the address and port-name pointers and then the struct. FreeHGlobal ignores
        /// IntPtr.Zero, so fields that hold no pointer cause no action.
        /// </summary>
        private static unsafe void freeDiscoveryConfigC(DiscoveryConfigC* discoveryConfigC)
        {
            Marshal.FreeHGlobal((IntPtr)discoveryConfigC->uartPortName);
            Marshal.FreeHGlobal((IntPtr)discoveryConfigC->callbackIpAddr);
            Marshal.FreeHGlobal((IntPtr)discoveryConfigC->broadcastIpAddr);
            Marshal.FreeHGlobal((IntPtr)discoveryConfigC);
        }

        /// <summary>
        /// When dataAllocSize is nonzero, an empty receive buffer of that size is allocated and
        /// flashConfig.data is ignored. Otherwise non-empty data is copied in, so a 1024-byte image
        /// gives dataLen 1024. target, flashId and address always come from flashConfig.
        /// </summary>
        private static unsafe FlashUpdateConfigC* toFlashConfigC(FlashConfig flashConfig, int dataAllocSize = 0)
        {
            FlashUpdateConfigC* flashUpdateConfigC = (FlashUpdateConfigC*)Marshal.AllocHGlobal(Marshal.SizeOf(typeof(FlashUpdateConfigC)));
            if (is64_) { BTAinitFlashUpdateConfig64(flashUpdateConfigC); }
            else { BTAinitFlashUpdateConfig32(flashUpdateConfigC); }

            // Only flashRead passes a size, so for flashUpdate this branch is skipped and the
            // image bytes are copied instead.
            if (dataAllocSize != 0)
            {
                flashUpdateConfigC->data = (byte*)Marshal.AllocHGlobal(dataAllocSize);
                flashUpdateConfigC->dataLen = (uint)dataAllocSize;
            }
            else if (flashConfig.data != null && flashConfig.data.Length != 0)
            {
                flashUpdateConfigC->data = (byte*)Marshal.AllocHGlobal(flashConfig.data.Length);
                Marshal.Copy(flashConfig.data, 0, (IntPtr)flashUpdateConfigC->data, flashConfig.data.Length);
                flashUpdateConfigC->dataLen = (uint)flashConfig.data.Length;
            }
            flashUpdateConfigC->target = flashConfig.target;
            flashUpdateConfigC->flashId = flashConfig.flashId;

            flashUpdateConfigC->address = flashConfig.address;
            return flashUpdateConfigC;
        }
        /// <summary>
        /// Frees the data buffer before the struct, because the data pointer is read from inside
        /// the struct.
        /// </summary>
        private static unsafe void freeFlashUpdateConfigC(FlashUpdateConfigC* flashUpdateConfigC)
        {
            Marshal.FreeHGlobal((IntPtr)flashUpdateConfigC->data);
            Marshal.FreeHGlobal((IntPtr)flashUpdateConfigC);
        }

        /// <summary>
        /// The file name is copied as an ANSI string only when it is non-empty. An empty or null
        /// name leaves the default from BTAinitGrabbingConfig in place.
        /// </summary>
        private static unsafe GrabbingConfigC* toGrabbingConfigC(GrabbingConfig grabbingConfig)
        {
            GrabbingConfigC* grabbingConfigC = (GrabbingConfigC*)Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GrabbingConfigC)));
            if (is64_) { BTAinitGrabbingConfig64(grabbingConfigC); }
            else { BTAinitGrabbingConfig32(grabbingConfigC); }

            if (!String.IsNullOrEmpty(grabbingConfig.filename)) { grabbingConfigC->filename = (byte*)Marshal.StringToHGlobalAnsi(grabbingConfig.filename); }
            return grabbingConfigC;
        }
        /// <summary>
        /// The file name is freed before the struct that holds its pointer.
        /// </summary>
        private static unsafe void freeGrabbingConfigC(GrabbingConfigC* grabbingConfigC)
        {
            Marshal.FreeHGlobal((IntPtr)grabbingConfigC->filename);
            Marshal.FreeHGlobal((IntPtr)grabbingConfigC);
        }

        /// <summary>
        /// Builds a native frame from a managed one. Header scalars are copied, the temperatures
        /// are narrowed to float, and sequenceCounter is set to 0. Each channel and metadata item
        /// converts itself into a native block that is stored in a freshly allocated pointer array.
        /// Everything allocated here is released by freeFrameC.
        /// </summary>
        private static unsafe FrameC* toFrameC(Frame frame)
        {
            FrameC* frameC = (FrameC*)Marshal.AllocHGlobal(sizeof(FrameC));

            frameC->firmwareVersionMajor = frame.firmwareVersionMajor;
            frameC->firmwareVersionMinor = frame.firmwareVersionMinor;
            frameC->firmwareVersionNonFunc = frame.firmwareVersionNonFunc;
            frameC->mainTemp = (float)frame.mainTemp;
            frameC->ledTemp = (float)frame.ledTemp;
            frameC->genericTemp = (float)frame.genericTemp;
            frameC->frameCounter = frame.frameCounter;
            frameC->timeStamp = frame.timeStamp;
            // channelsLen is one byte, so channelsCount must stay below 256 for the stored length
            // to match the pointer array built below.
            frameC->channelsLen = (byte)frame.channelsCount;
            frameC->sequenceCounter = 0;
            frameC->metadataLen = (uint)frame.metadataCount;

            // With no channels the pointer stays null. freeFrameC's loop then runs zero times and
            // FreeHGlobal on the null array pointer does nothing.
            if (frame.channelsCount == 0) { frameC->channels = null; }
            else
            {
                // Holds one pointer per channel. Three channels in a 64-bit process need 24 bytes.
                frameC->channels = (ChannelC**)Marshal.AllocHGlobal(frame.channelsCount * sizeof(ChannelC*));
                for (int i = 0; i < frame.channelsCount; i++)
                {
                    frameC->channels[i] = frame.channels[i].toChannelC();
                }
            }
            if (frame.metadataCount == 0) { frameC->metadata = null; }
            else
            {
                // The metadata pointer array follows the same pattern, sized as metadataCount
                // pointers.
                frameC->metadata = (MetadataC**)Marshal.AllocHGlobal(frame.metadataCount * sizeof(MetadataC*));
                for (int i = 0; i < frame.metadataCount; i++)
                {
                    frameC->metadata[i] = frame.metadata[i].toMetadataC();
                }
            }
            return frameC;
        }
        /// <summary>
        /// Frees a native frame built by toFrameC: each channel with its data, its metadata and
        /// its pointer array, then the frame's metadata, the frame's pointer arrays and the frame.
        /// </summary>
        private static unsafe void freeFrameC(FrameC* frameC)
        {
            for (int i = 0; i < frameC->channelsLen; i++)
            {
                ChannelC* channelC = frameC->channels[i];
                // A channel's metadata and data are freed before the channel block itself, because
                // their pointers are read from inside that block.
                freeMetadataC(channelC->metadata, channelC->metadataLen);
                Marshal.FreeHGlobal((IntPtr)channelC->data);
                Marshal.FreeHGlobal((IntPtr)channelC);
            }
            // The frame-level metadata is freed after all channels. The pointer array and then the
            // frame go last, since both are read during the loop.
            freeMetadataC(frameC->metadata, frameC->metadataLen);
            Marshal.FreeHGlobal((IntPtr)frameC->channels);
            Marshal.FreeHGlobal((IntPtr)frameC);
        }
        /// <summary>
        /// Frees each entry's data and then the entry, and finally the pointer array. With
        /// metadataLen 0 only the array pointer is passed to FreeHGlobal.
        /// </summary>
        private static unsafe void freeMetadataC(MetadataC** metadata, uint metadataLen)
        {
            for (int i = 0; i < metadataLen; i++)
            {
                Marshal.FreeHGlobal((IntPtr)metadata[i]->data);
                Marshal.FreeHGlobal((IntPtr)metadata[i]);
            }
            Marshal.FreeHGlobal((IntPtr)metadata);
        }
        /// <summary>
        /// Copies a native DeviceInfoC into a managed DeviceInfo. Strings become managed strings,
        /// and the address buffers become PhysicalAddress and IPAddress objects. Only
        /// OutOfMemoryException is caught and turned into null. Other exceptions propagate, for
        /// example the ArgumentException the IPAddress constructor throws for a byte count other
        /// than 4 or 16.
        /// </summary>
        internal static unsafe DeviceInfo toDeviceInfo(DeviceInfoC* deviceInfoC)
        {
            try
            {
                DeviceInfo deviceInfo = new((int)deviceInfoC->deviceType);

                if (deviceInfoC->productOrderNumber != null) { deviceInfo.pon = Marshal.PtrToStringAnsi((IntPtr)deviceInfoC->productOrderNumber); }
                // The native serial number is cast to int, so the managed field gets the raw value
                // without any parsing.
                deviceInfo.sequentialNr = (int)deviceInfoC->serialNumber;

                deviceInfo.firmwareVersionMajor = deviceInfoC->firmwareVersionMajor;
                deviceInfo.firmwareVersionMinor = deviceInfoC->firmwareVersionMinor;
                deviceInfo.firmwareVersionNonFunc = deviceInfoC->firmwareVersionNonFunc;
                deviceInfo.mode0 = deviceInfoC->mode0;
                deviceInfo.status = deviceInfoC->status;
                // upTime is read as seconds, so 3600 becomes a TimeSpan of one hour.
                deviceInfo.uptime = TimeSpan.FromSeconds(deviceInfoC->upTime);

                if (deviceInfoC->deviceMacAddr != null)
                {
                    // The MAC bytes are copied by the length the library reports, so
                    // PhysicalAddress receives exactly that many bytes.
                    byte[] macAddrBytes = new byte[deviceInfoC->deviceMacAddrLen];
                    Marshal.Copy((IntPtr)deviceInfoC->deviceMacAddr, macAddrBytes, 0, (int)deviceInfoC->deviceMacAddrLen);
                    deviceInfo.macAddr = new PhysicalAddress(macAddrBytes);
                }
                if (deviceInfoC->deviceIpAddr != null)
                {
                    // Each IP-style field copies its reported length. IPAddress accepts 4 or 16
                    // bytes.
                    byte[] ipAddrBytes = new byte[deviceInfoC->deviceIpAddrLen];
                    Marshal.Copy((IntPtr)deviceInfoC->deviceIpAddr, ipAddrBytes, 0, (int)deviceInfoC->deviceIpAddrLen);
                    deviceInfo.ipAddr = new IPAddress(ipAddrBytes);
                }
                if (deviceInfoC->subnetMask != null)
                {
                    byte[] subnetMaskBytes = new byte[deviceInfoC->subnetMaskLen];
                    Marshal.Copy((IntPtr)deviceInfoC->subnetMask, subnetMaskBytes, 0, (int)deviceInfoC->subnetMaskLen);
                    deviceInfo.subnetMask = new IPAddress(subnetMaskBytes);
                }
                if (deviceInfoC->gatewayIpAddr != null)
                {
                    byte[] gatewayIpAddrBytes = new byte[deviceInfoC->gatewayIpAddrLen];
                    Marshal.Copy((IntPtr)deviceInfoC->gatewayIpAddr, gatewayIpAddrBytes, 0, (int)deviceInfoC->gatewayIpAddrLen);
                    deviceInfo.gatewayIpAddr = new IPAddress(gatewayIpAddrBytes);
                }
                deviceInfo.tcpControlPort = deviceInfoC->tcpControlPort;
                deviceInfo.tcpDataPort = deviceInfoC->tcpDataPort;
                deviceInfo.udpControlPort = deviceInfoC->udpControlPort;
                if (deviceInfoC->udpDataIpAddr != null)
                {
                    byte[] udpDataIpAddrBytes = new byte[deviceInfoC->udpDataIpAddrLen];
                    Marshal.Copy((IntPtr)deviceInfoC->udpDataIpAddr, udpDataIpAddrBytes, 0, (int)deviceInfoC->udpDataIpAddrLen);
                    deviceInfo.udpDataIpAddr = new IPAddress(udpDataIpAddrBytes);
                }
                deviceInfo.udpDataPort = deviceInfoC->udpDataPort;
                // The stream file name is copied only when present; otherwise the managed field
                // keeps its default.
                if (deviceInfoC->bltstreamFilename != null) { deviceInfo.bltstreamFilename = Marshal.PtrToStringAnsi((IntPtr)deviceInfoC->bltstreamFilename); }
                return deviceInfo;
            }
            catch (OutOfMemoryException)
            {
                return null;
            }
        }
        /// <summary>
        /// For each channel it copies the channel metadata, picks an element type from the data
        /// format, copies or repacks the pixel data, looks up the validity rules, and builds a
        /// typed Channel. It then copies the frame metadata, builds the Frame, and releases the
        /// native frame with BTAfreeFrame. For an unknown format or an allocation failure, the
        /// native frame is released and null is returned.
        /// </summary>
        internal static unsafe Frame toLorvedorFrame(FrameC* frameC, DeviceType deviceType)
        {
            try
            {
                // The host time at conversion, passed to Frame alongside the device's own
                // frameC->timeStamp.
                DateTime timeStamp = DateTime.Now;
                Channel[] channel = new Channel[frameC->channelsLen];
                ChannelC** channelsPtr = frameC->channels;
                // channelsPtr advances together with i, so each pass reads the next entry of the
                // native pointer array.
                for (int i = 0; i < channel.Length; i++, channelsPtr++)
                {
                    ChannelC* fooPtr = *channelsPtr;
                    MetadataC** metaPtr = fooPtr->metadata;
                    Metadata[] metadata = new Metadata[fooPtr->metadataLen];
                    for (int j = 0; j < metadata.Length; j++, metaPtr++)
                    {
                        MetadataC* bar1Ptr = *metaPtr;
                        // Each channel's metadata bytes are copied into a managed array, so the
                        // Metadata objects stay valid after BTAfreeFrame.
                        byte[] md_data = new byte[bar1Ptr->dataLen];
                        Marshal.Copy((IntPtr)bar1Ptr->data, md_data, 0, (int)bar1Ptr->dataLen);
                        metadata[j] = new Metadata(bar1Ptr->id, md_data);
                    }


                    Array tmp;
                    Type tmpType;
                    // The element type follows from the data format, and the buffer holds one
                    // element per pixel. For xRes 224 and yRes 172 with UInt16, that is a
                    // ushort[38528].
                    switch (fooPtr->dataFormat)
                    {
                        case DataFormat.UInt8:
                            tmp = new byte[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(byte);
                            break;
                        case DataFormat.UInt16:
                        case DataFormat.Rgb565:
                        case DataFormat.Yuv422:
                        case DataFormat.UInt16Mlx1C11U:
                        case DataFormat.UInt16Mlx12U:
                            tmp = new ushort[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(ushort);
                            break;
                        case DataFormat.SInt16:
                        case DataFormat.UInt16Mlx1C11S:
                        case DataFormat.UInt16Mlx12S:
                            tmp = new short[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(short);
                            break;
                        case DataFormat.UInt32:
                            tmp = new uint[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(uint);
                            break;
                        case DataFormat.SInt32:
                        case DataFormat.Rgb24:
                        case DataFormat.Yuv444:
                        case DataFormat.Yuv444UYV:
                            // Rgb24 and both Yuv444 forms get one int per pixel, because the three
                            // colour bytes of a pixel are later packed into a single int.
                            tmp = new int[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(int);
                            break;
                        case DataFormat.Jpeg:
                            // Jpeg is sized by dataLen rather than by resolution, since compressed
                            // data has no fixed size per pixel.
                            tmp = new byte[fooPtr->dataLen];
                            tmpType = typeof(byte);
                            break;
                        case DataFormat.Float32:
                            tmp = new float[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(float);
                            break;
                        case DataFormat.Float64:
                            tmp = new double[fooPtr->xRes * fooPtr->yRes];
                            tmpType = typeof(double);
                            break;
                        default:
                            // An unknown format ends the whole frame: the native frame goes back
                            // to the library and null is returned, so channels already converted
                            // are discarded.
                            if (is64_) { BTAfreeFrame64(&frameC); }
                            else { BTAfreeFrame32(&frameC); }
                            return null;
                    }
                    short* channelDataPtr = (short*)fooPtr->data;
                    // The pixel count, which sets how many triples the packing loop below reads.
                    int len1 = fooPtr->xRes * fooPtr->yRes;
                    switch (fooPtr->dataFormat)
                    {
                        case DataFormat.UInt8:
                            // A byte format copies dataLen bytes, which for UInt8 equals the pixel
                            // count.
                            Marshal.Copy((IntPtr)fooPtr->data, (byte[])tmp, 0, (int)fooPtr->dataLen); break;
                        case DataFormat.UInt16:
                        case DataFormat.SInt16:
                        case DataFormat.Rgb565:
                        case DataFormat.Yuv422:
                        case DataFormat.UInt16Mlx1C11S:
                        case DataFormat.UInt16Mlx12S:
                        case DataFormat.UInt16Mlx1C11U:
                        case DataFormat.UInt16Mlx12U:
                            // All 16-bit formats copy dataLen/2 elements through a short[] view.
                            // The runtime accepts the ushort[] buffers in that view because the
                            // element size matches. For example, 77056 bytes give 38528 values.
                            Marshal.Copy((IntPtr)fooPtr->data, (short[])tmp, 0, (int)(fooPtr->dataLen / 2)); break;
                        case DataFormat.UInt32:
                        case DataFormat.SInt32:
                            // uint and int buffers share the int[] view and copy dataLen/4
                            // elements.
                            Marshal.Copy((IntPtr)fooPtr->data, (int[])tmp, 0, (int)(fooPtr->dataLen / 4)); break;
                        case DataFormat.Float32:
                            Marshal.Copy((IntPtr)fooPtr->data, (float[])tmp, 0, (int)(fooPtr->dataLen / 4)); break;
                        case DataFormat.Float64:
                            // Float64 copies dataLen/8 values into the double buffer.
                            Marshal.Copy((IntPtr)fooPtr->data, (double[])tmp, 0, (int)(fooPtr->dataLen / 8)); break;
                        case DataFormat.Rgb24:
                        case DataFormat.Yuv444:
                        case DataFormat.Yuv444UYV:
                            // Marshal.Copy() methode übergibt die Daten nicht Byte-weise richtig.
                            // Daher wird die nachfolgende Methode gewählt.
                            byte* a = fooPtr->data + 0;
                            // a, b and c point at the three bytes of the current pixel and each
                            // step moves 3 bytes. The bytes 0x12, 0x34, 0x56 pack into 0x00123456.
                            // The native data must hold at least 3·len1 bytes.
                            byte* b = fooPtr->data + 1;
                            byte* c = fooPtr->data + 2;
                            // Pinning the int array gives a stable pointer, so the loop can write
                            // the packed pixels straight into it.
                            fixed (int* pPtr1 = (int[])tmp)
                            {
                                int* pPtr = pPtr1;
                                for (int r = 0; r < len1; r++)
                                {
                                    *pPtr++ = (*a << 16) | (*b << 8) | *c;
                                    a = a + 3;
                                    b = b + 3;
                                    c = c + 3;
                                }
                            }
                            break;
                        case DataFormat.Jpeg:
                            // Jpeg bytes are copied unchanged; decoding is left to whoever reads
                            // the channel.
                            Marshal.Copy((IntPtr)fooPtr->data, (byte[])tmp, 0, (int)fooPtr->dataLen); break;
                        default:
                            return null;
                    }

                    // The valid range, the values to ignore and the invalidation reasons depend on
                    // the device type, the channel id and the element type. With
                    // DeviceType.Unknown the generic rules apply.
                    MinMaxRange valueRange = StaticClasses.Invalidation.getValidRange(deviceType, fooPtr->id, tmpType);
                    Array valuesToIgnore = StaticClasses.Invalidation.getValuesToIgnore(deviceType, fooPtr->id, tmpType);
                    StaticClasses.Invalidation.Reason[] validationReasons = StaticClasses.Invalidation.getReasons(deviceType, fooPtr->id);

                    // For Argos3dPulse the lens index in the native channel is overwritten with 1
                    // before it is copied into the Channel.
                    if (deviceType == DeviceType.Argos3dPulse){ fooPtr->lensIndex = 1; }
                    {
                        // Each type test constructs the matching Channel<T> and continues with the
                        // next channel. Both the data buffer and valuesToIgnore must be arrays of
                        // that element type, otherwise the test fails and control falls through.
                        if (tmpType == typeof(ushort))
                        {
                            if (tmp is ushort[] data1)
                            {
                                if (valuesToIgnore is ushort[] valuesToIgnore1)
                                {
                                    channel[i] = new Channel<ushort>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data1,
                                    fooPtr->dataFormat, (MinMaxRange<ushort>)valueRange, valuesToIgnore1, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // Signed 16-bit formats land here with a short[] buffer and short ignore
                        // values.
                        if (tmpType == typeof(short))
                        {
                            if (tmp is short[] data2)
                            {
                                if (valuesToIgnore is short[] valuesToIgnore2)
                                {
                                    channel[i] = new Channel<short>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data2,
                                    fooPtr->dataFormat, (MinMaxRange<short>)valueRange, valuesToIgnore2, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // UInt8 and Jpeg data both arrive as byte[] and are handled here.
                        if (tmpType == typeof(byte))
                        {
                            if (tmp is byte[] data3)
                            {
                                if (valuesToIgnore is byte[] valuesToIgnore3)
                                {
                                    channel[i] = new Channel<byte>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data3,
                                    fooPtr->dataFormat, (MinMaxRange<byte>)valueRange, valuesToIgnore3, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // SInt32 and the packed colour formats use int[].
                        if (tmpType == typeof(int))
                        {
                            if (tmp is int[] data4)
                            {
                                if (valuesToIgnore is int[] valuesToIgnore4)
                                {
                                    channel[i] = new Channel<int>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data4,
                                    fooPtr->dataFormat, (MinMaxRange<int>)valueRange, valuesToIgnore4, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // Float32 channels, built only when the ignore list is also a float[].
                        if (tmpType == typeof(float))
                        {
                            if (tmp is float[] data5)
                            {
                                if (valuesToIgnore is float[] valuesToIgnore5)
                                {
                                    channel[i] = new Channel<float>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data5,
                                    fooPtr->dataFormat, (MinMaxRange<float>)valueRange, valuesToIgnore5, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // Float64 channels, built only when the ignore list is also a double[].
                        if (tmpType == typeof(double))
                        {
                            if (tmp is double[] data6)
                            {
                                if (valuesToIgnore is double[] valuesToIgnore6)
                                {
                                    channel[i] = new Channel<double>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data6,
                                    fooPtr->dataFormat, (MinMaxRange<double>)valueRange, valuesToIgnore6, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        if (tmpType == typeof(sbyte))
                        {
                            if (tmp is sbyte[] data7)
                            {
                                if (valuesToIgnore is sbyte[] valuesToIgnore7)
                                {
                                    channel[i] = new Channel<sbyte>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data7,
                                    fooPtr->dataFormat, (MinMaxRange<sbyte>)valueRange, valuesToIgnore7, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                        // UInt32 channels, built only when the ignore list is also a uint[].
                        if (tmpType == typeof(uint))
                        {
                            if (tmp is uint[] data8)
                            {
                                if (valuesToIgnore is uint[] valuesToIgnore8)
                                {
                                    channel[i] = new Channel<uint>(null, fooPtr->id, fooPtr->xRes,
                                    fooPtr->yRes, fooPtr->unit, (int)fooPtr->integrationTime, (int)fooPtr->modulationFrequency,
                                    fooPtr->lensIndex, fooPtr->flags, fooPtr->sequenceCounter, fooPtr->gain, data8,
                                    fooPtr->dataFormat, (MinMaxRange<uint>)valueRange, valuesToIgnore8, validationReasons, metadata);
                                    continue;
                                }
                            }
                        }
                    }
                    // Reached only when no Channel<T> was built, that is, when the element type or
                    // the ignore-list type matched no branch. The exception is not caught by the
                    // OutOfMemoryException handler below.
                    throw new NotSupportedException("ChannelBase: create: unknown Pixel type!");
                }


                // The frame-level metadata is copied the same way as the channel metadata, with
                // pMeta advancing in step with p.
                MetadataC** pMeta = frameC->metadata;
                Metadata[] metadata1 = new Metadata[frameC->metadataLen];
                for (int p = 0; p < metadata1.Length; p++, pMeta++)
                {
                    MetadataC* bar2Ptr = *pMeta;
                    byte[] data = new byte[bar2Ptr->dataLen];
                    Marshal.Copy((IntPtr)bar2Ptr->data, data, 0, (int)bar2Ptr->dataLen);
                    metadata1[p] = new Metadata(bar2Ptr->id, data);
                }

                // Frame receives the device header fields, the channel and metadata arrays, and
                // the host timeStamp, all copied from or made independent of native memory.
                Frame frame = new(frameC->firmwareVersionMajor, frameC->firmwareVersionMinor, frameC->firmwareVersionNonFunc,
                    frameC->mainTemp, frameC->ledTemp, frameC->genericTemp, frameC->frameCounter, frameC->timeStamp,
                    channel, metadata1, timeStamp);

                // The native frame is released only after every value has been copied, and it is
                // not touched afterwards.
                if (is64_) { BTAfreeFrame64(&frameC); }
                else { BTAfreeFrame32(&frameC); }
                return frame;
            }
            catch (OutOfMemoryException)
            {
                // An allocation failure partway through still returns the native frame to the
                // library before the method reports null.
                if (is64_) { BTAfreeFrame64(&frameC); }
                else { BTAfreeFrame32(&frameC); }
                return null;
            }
        }
        #endregion
        #region Delegate-Signaturen für externe Bibliotheken:
        /// <summary>
        /// Delegate signatures for library callbacks, declared StdCall to match the imports. Any
        /// instance passed as a function pointer must be kept referenced for as long as the library
        /// may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal unsafe delegate void DeviceFoundExFunctionPointer(IntPtr handle, DeviceInfoC* deviceInfoC, void* userArg);
        /// <summary>
        /// The info callback receives an event id and a pointer to a message string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal unsafe delegate void InfoEventEx2FunctionPointer(IntPtr handle, EventId eventId, byte* msg, void* userArg);
        /// <summary>
        /// The frame callback receives a native frame and a pointer to return options it can fill
        /// in.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal unsafe delegate void FrameArrivedEx2FunctionPointer(IntPtr handle, FrameC* frame, void* userArg, FrameArrivedReturnOptions* frameArrivedReturnOptions);
        /// <summary>
        /// Progress callback used by the flash, flash-read and firmware updates, reporting a status
        /// and a percentage byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void ProgressReportFunctionPointer(Status status, byte percentage);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void DummyFunctionPointer();
        #endregion
    }
}
