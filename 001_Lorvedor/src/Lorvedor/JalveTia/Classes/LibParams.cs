/*
 * Defines the library's own tunable and counter parameters as RegisterConfig entries, so they can
 * be read and written like device registers. Each parameter has a paired address constant and name
 * constant. loadRegisterConfigs builds one entry per pair, all under the prefix pf and all wired
 * to the same read and write delegates, and publishes them as a read-only collection.
 * getRregisterConfig then finds an entry by address. loadRegisterConfigs must run before any
 * lookup, because registerConfigs stays null until then.
 */
using ZalneDex;
using Lorvedor.JalveTia.C;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lorvedor.JalveTia.Classes {
  /// <summary>
  /// Local RegisterConfig definitions. The libParam is an in-app register configuration.
  /// </summary>
  public static class LibParams {
    /// <summary>
    /// Shared prefix passed to every entry built in loadRegisterConfigs.
    /// </summary>
    private const string pf = "LibParam";
    /// <summary>
    /// Addresses 0 to 30 are consecutive and unique. getRregisterConfig matches on these numbers,
    /// so a new parameter needs an unused address and an entry in loadRegisterConfigs, or lookups
    /// for it return null.
    /// </summary>
    public const int KeepAliveMsgIntervalAddr = 0;
    public const string KeepAliveMsgInterval = "KeepAliveMsgInterval";
    public const int CrcControlEnabledAddr = 1;
    public const string CrcControlEnabled = "CrcControlEnabled";
    public const int LorvedorStreamTotalFrameCountAddr = 2;
    public const string LorvedorStreamTotalFrameCount = "LorvedorStreamTotalFrameCount";
    public const int LorvedorStreamAutoPlaybackSpeedAddr = 3;
    public const string LorvedorStreamAutoPlaybackSpeed = "LorvedorStreamAutoPlaybackSpeed";
    public const int LorvedorStreamPosAddr = 4;
    public const string LorvedorStreamPos = "LorvedorStreamPos";
    public const int LorvedorStreamPosIncrementAddr = 5;
    public const string LorvedorStreamPosIncrement = "LorvedorStreamPosIncrement";
    public const int TestPatternEnabledAddr = 6;
    public const string TestPatternEnabled = "TestPatternEnabled";
    public const int PauseCaptureThreadAddr = 7;
    public const string PauseCaptureThread = "PauseCaptureThread";
    public const int DisableDataScalingAddr = 8;
    public const string DisableDataScaling = "DisableDataScaling";
    public const int UndistortRgbAddr = 9;
    public const string UndistortRgb = "UndistortRgb";
    public const int InfoEventVerbosityAddr = 10;
    public const string InfoEventVerbosity = "InfoEventVerbosity";
    public const int EnableJpgDecodingAddr = 11;
    public const string EnableJpgDecoding = "EnableJpgDecoding";
    public const int DataStreamReadFailedCountAddr = 12;
    public const string DataStreamReadFailedCount = "DataStreamReadFailedCount";
    public const int DataStreamBytesReceivedCountAddr = 13;
    public const string DataStreamBytesReceivedCount = "DataStreamBytesReceivedCount";
    public const int DataStreamPacketsReceivedCountAddr = 14;
    public const string DataStreamPacketsReceivedCount = "DataStreamPacketsReceivedCount";
    public const int DataStreamPacketsMissedCountAddr = 15;
    public const string DataStreamPacketsMissedCount = "DataStreamPacketsMissedCount";
    public const int DataStreamPacketsToParseAddr = 16;
    public const string DataStreamPacketsToParse = "DataStreamPacketsToParse";
    public const int DataStreamParseFrameDurationAddr = 17;
    public const string DataStreamParseFrameDuration = "DataStreamParseFrameDuration";
    public const int DataStreamFrameCounterGapsCountAddr = 18;
    public const string DataStreamFrameCounterGapsCount = "DataStreamFrameCounterGapsCount";
    public const int DataStreamFramesParsedCountAddr = 19;
    public const string DataStreamFramesParsedCount = "DataStreamFramesParsedCount";
    public const int DataStreamFramesParsedPerSecAddr = 20;
    public const string DataStreamFramesParsedPerSec = "DataStreamFramesParsedPerSec";
    public const int DataStreamRetReqModeAddr = 21;
    public const string DataStreamRetReqMode = "DataStreamRetReqMode";
    public const int DataStreamPacketWaitTimeoutAddr = 22;
    public const string DataStreamPacketWaitTimeout = "DataStreamPacketWaitTimeout";
    public const int DataStreamRetrReqIntervalMinAddr = 23;
    public const string DataStreamRetrReqIntervalMin = "DataStreamRetrReqIntervalMin";
    public const int DataStreamRetrReqMaxAttemptsAddr = 24;
    public const string DataStreamRetrReqMaxAttemps = "DataStreamRetrReqMaxAttempts";
    public const int DataStreamRetrReqsCountAddr = 25;
    public const string DataStreamRetrReqsCount = "DataStreamRetrReqsCount";
    public const int DataStreamRetransPacketCountAddr = 26;
    public const string DataStreamRetransPacketCount = "DataStreamRetransPacketCount";
    public const int DataStreamNdasReceivedAddr = 27;
    public const string DataStreamNdasReceived = "DataStreamNdasReceived";
    public const int DataStreamRedundantPacketCountAddr = 28;
    public const string DataStreamRedundantPacketCount = "DataStreamRedundantPacketCount";
    public const int DataSockOptRcvtimeoAddr = 29;
    public const string DataSockOptRcvtimeo = "DataSockOptRcvtimeo";
    public const int DataSockOptRcvbufAddr = 30;
    public const string DataSockOptRcvbuf = "DataSockOptRcvbuf";
    /// <summary>
    /// Debug parameters start at 5000, leaving a gap after 30; the lookup is a linear scan by
    /// value, so the gap costs nothing.
    /// </summary>
    public const int DebugFlags01Addr = 5000;
    public const string DebugFlags01 = "DebugFlags01";
    public const int DebugValue01Addr = 5001;
    public const string DebugValue01 = "DebugValue01";
    public const int DebugValue02Addr = 5002;
    public const string DebugValue02 = "DebugValue02";
    public const int DebugValue03Addr = 5003;
    public const string DebugValue03 = "DebugValue03";
    public const int DebugValue04Addr = 5004;
    public const string DebugValue04 = "DebugValue04";
    public const int DebugValue05Addr = 5005;
    public const string DebugValue05 = "DebugValue05";
    public const int DebugValue06Addr = 5006;
    public const string DebugValue06 = "DebugValue06";
    public const int DebugValue07Addr = 5007;
    public const string DebugValue07 = "DebugValue07";
    public const int DebugValue08Addr = 5008;
    public const string DebugValue08 = "DebugValue08";
    public const int DebugValue09Addr = 5009;
    public const string DebugValue09 = "DebugValue09";
    public const int DebugValue10Addr = 5010;
    public const string DebugValue10 = "DebugValue10";

    /// <summary>
    /// Null until loadRegisterConfigs runs. The private setter means only this class replaces it,
    /// and each load swaps in a new collection rather than editing the old one.
    /// </summary>
    internal static ReadOnlyCollection<RegisterConfig> registerConfigs { get; private set; }

    /// <summary>
    /// Takes the one read delegate and the one write delegate that back every parameter. The
    /// delegate receives only an address, as the handlers in LocalRegisters show, so that address
    /// is what tells the parameters apart inside them.
    /// </summary>
    internal static void loadRegisterConfigs(RegisterConfig.ReadRegisterDelegate getLibParam, RegisterConfig.WriteRegisterDelegate setLibParam) {
      List<RegisterConfig> libParams_ = new List<RegisterConfig>();

      // The arrays hold one entry per field: name, flag, mask and factor. Here a single field with
      // mask 0xffff keeps the low 16 bits, so raw values run from 0 to 65535, with factor 0.001.
      libParams_.Add(new RegisterConfig(pf, 0, KeepAliveMsgInterval, new string[] { KeepAliveMsgInterval }, new bool[] { false },
        new ulong[] { 0xffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      // Mask 0x1 leaves a single bit, so this parameter holds only 0 or 1; the same shape recurs
      // for the other on/off parameters below.
      libParams_.Add(new RegisterConfig(pf, 1, CrcControlEnabled, new string[] { CrcControlEnabled }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      // Mask 0xffffffff keeps 32 bits. The first ten entries give their address as a literal 0 to
      // 9 instead of the Addr constant, so both must be changed together or a lookup by the
      // constant misses.
      libParams_.Add(new RegisterConfig(pf, 2, LorvedorStreamTotalFrameCount, new string[] { LorvedorStreamTotalFrameCount }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      // The flag array is true here, unlike the entries above; the two stream position entries
      // that follow and all the DebugValue entries also use true.
      libParams_.Add(new RegisterConfig(pf, 3, LorvedorStreamAutoPlaybackSpeed, new string[] { LorvedorStreamAutoPlaybackSpeed }, new bool[] { true },
        new ulong[] { 0xffffffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 4, LorvedorStreamPos, new string[] { LorvedorStreamPos }, new bool[] { true },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 5, LorvedorStreamPosIncrement, new string[] { LorvedorStreamPosIncrement }, new bool[] { true },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 6, TestPatternEnabled, new string[] { TestPatternEnabled }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 7, PauseCaptureThread, new string[] { PauseCaptureThread }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 8, DisableDataScaling, new string[] { DisableDataScaling }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, 9, UndistortRgb, new string[] { UndistortRgb }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      // From here on the address comes from the Addr constant, so the entry and the constant
      // cannot drift apart. Mask 0xff gives 8 bits, a range of 0 to 255.
      libParams_.Add(new RegisterConfig(pf, InfoEventVerbosityAddr, InfoEventVerbosity, new string[] { InfoEventVerbosity }, new bool[] { false },
        new ulong[] { 0xff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, EnableJpgDecodingAddr, EnableJpgDecoding, new string[] { EnableJpgDecoding }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      // Counter entries use mask 0xffffffffffffff, which is fourteen hex digits or 56 bits, so the
      // top 8 bits of a 64-bit raw word are not part of this field.
      libParams_.Add(new RegisterConfig(pf, DataStreamReadFailedCountAddr, DataStreamReadFailedCount, new string[] { DataStreamReadFailedCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamBytesReceivedCountAddr, DataStreamBytesReceivedCount, new string[] { DataStreamBytesReceivedCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamPacketsReceivedCountAddr, DataStreamPacketsReceivedCount, new string[] { DataStreamPacketsReceivedCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamPacketsMissedCountAddr, DataStreamPacketsMissedCount, new string[] { DataStreamPacketsMissedCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamPacketsToParseAddr, DataStreamPacketsToParse, new string[] { DataStreamPacketsToParse }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamParseFrameDurationAddr, DataStreamParseFrameDuration, new string[] { DataStreamParseFrameDuration }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamFrameCounterGapsCountAddr, DataStreamFrameCounterGapsCount, new string[] { DataStreamFrameCounterGapsCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamFramesParsedCountAddr, DataStreamFramesParsedCount, new string[] { DataStreamFramesParsedCount }, new bool[] { false },
        new ulong[] { 0xffffffffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      // Unlike the 56-bit counters above, this entry is 32 bits wide with factor 0.001.
      libParams_.Add(new RegisterConfig(pf, DataStreamFramesParsedPerSecAddr, DataStreamFramesParsedPerSec, new string[] { DataStreamFramesParsedPerSec }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      // Single-bit mask, so the mode is 0 or 1 only.
      libParams_.Add(new RegisterConfig(pf, DataStreamRetReqModeAddr, DataStreamRetReqMode, new string[] { DataStreamRetReqMode }, new bool[] { false },
        new ulong[] { 0x1 }, new double[] { 1 }, getLibParam, setLibParam));

      // Entries for addresses 22 to 30 are all 32 bits wide; they differ only in factor, 1 or
      // 0.001, as written per entry.
      libParams_.Add(new RegisterConfig(pf, DataStreamPacketWaitTimeoutAddr, DataStreamPacketWaitTimeout, new string[] { DataStreamPacketWaitTimeout }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamRetrReqIntervalMinAddr, DataStreamRetrReqIntervalMin, new string[] { DataStreamRetrReqIntervalMin }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamRetrReqMaxAttemptsAddr, DataStreamRetrReqMaxAttemps, new string[] { DataStreamRetrReqMaxAttemps }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamRetrReqsCountAddr, DataStreamRetrReqsCount, new string[] { DataStreamRetrReqsCount }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamRetransPacketCountAddr, DataStreamRetransPacketCount, new string[] { DataStreamRetransPacketCount }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamNdasReceivedAddr, DataStreamNdasReceived, new string[] { DataStreamNdasReceived }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataStreamRedundantPacketCountAddr, DataStreamRedundantPacketCount, new string[] { DataStreamRedundantPacketCount }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataSockOptRcvtimeoAddr, DataSockOptRcvtimeo, new string[] { DataSockOptRcvtimeo }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 0.001 }, getLibParam, setLibParam));

      libParams_.Add(new RegisterConfig(pf, DataSockOptRcvbufAddr, DataSockOptRcvbuf, new string[] { DataSockOptRcvbuf }, new bool[] { false },
        new ulong[] { 0xffffffff }, new double[] { 1 }, getLibParam, setLibParam));


      // The only multi-field entry: six fields share one raw word. The flags sit at bits 0, 1 and
      // 2 (0x1, 0x2, 0x4), PacketCounterMax covers bits 8 to 19 (0xFFF00, 12 bits, up to 4095),
      // and the last field covers bits 20 to 47 (0xFFFFFFF00000). All five arrays must keep the
      // same length and order, because position i in each array describes field i.
      libParams_.Add(new RegisterConfig(pf, DebugFlags01Addr, DebugFlags01,
        new string[] { "PrintPacketNumbers", "PrintMissingPackets", "SkipPacketParsing", "x", "PacketCounterMax", "x" },
        new bool[] { false, false, false, false, false, false },
        new ulong[] { 0x1, 0x2, 0x4, 0xFB, 0xFFF00, 0xFFFFFFF00000 },
        new double[] { 1, 1, 1, 1, 1, 1 }, getLibParam, setLibParam));
      // DebugValue01 to DebugValue10 share one shape: flag true, a 56-bit mask, factor 0.0001, and
      // addresses 5001 to 5010.
      libParams_.Add(new RegisterConfig(pf, DebugValue01Addr, DebugValue01, new string[] { DebugValue01 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue02Addr, DebugValue02, new string[] { DebugValue02 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue03Addr, DebugValue03, new string[] { DebugValue03 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue04Addr, DebugValue04, new string[] { DebugValue04 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue05Addr, DebugValue05, new string[] { DebugValue05 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue06Addr, DebugValue06, new string[] { DebugValue06 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue07Addr, DebugValue07, new string[] { DebugValue07 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue08Addr, DebugValue08, new string[] { DebugValue08 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue09Addr, DebugValue09, new string[] { DebugValue09 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));
      libParams_.Add(new RegisterConfig(pf, DebugValue10Addr, DebugValue10, new string[] { DebugValue10 },
        new bool[] { true }, new ulong[] { 0xffffffffffffff }, new double[] { 0.0001 }, getLibParam, setLibParam));

      // Wrapped as read-only so callers cannot add or remove entries; the local list is not kept
      // anywhere else, so this collection is the only reference to it.
      registerConfigs = new ReadOnlyCollection<RegisterConfig>(libParams_);
    }

    /// <summary>
    /// Linear search that returns the first entry whose address matches, or null if none does. With
    /// 42 entries and all addresses distinct, each address maps to at most one entry:
    /// getRregisterConfig(5003) gives DebugValue03, and getRregisterConfig(31) gives null. Calling
    /// this before loadRegisterConfigs throws NullReferenceException, because foreach over a null
    /// collection does.
    /// </summary>
    internal static RegisterConfig getRregisterConfig(int address) {
      foreach (RegisterConfig rc in registerConfigs) {
        if (rc.address == address) {
          return rc;
        }
      }
      // Null means the address is not one of these parameters, so callers have to check before
      // use.
      return null;
    }

  }
}
