/*
 * Tests for the core classes: registers built from a RegisterConfig (field packing, parsing, range
 * checks, reading and writing through delegates), the local and library register sets, pixel
 * conversion and ranges, invalid-pixel rules per device, averaging, histogram buckets and
 * channel-selection helpers. The register tests share twoFieldConfig, whose delegates default to
 * null. The Holder collects the configs that a register extension hands over, so a test can look
 * them up by denotation or index. Tests that need a store or holder make their own, but LibParams
 * keeps its configs in static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalveTia.C;
using JalveTia.Classes;
using JalveTia.Interfaces;
using JalveTia.StaticClasses;
using Xunit;

namespace CyveTro.Tests
{
  public class CoreTests
  {
    // 16 bits: "Low" in the low byte, unsigned; "High" in the high byte, signed, in steps of 0.5.
    private static RegisterConfig twoFieldConfig(RegisterConfig.ReadRegisterDelegate read = null, RegisterConfig.WriteRegisterDelegate write = null)
      => new RegisterConfig("Chip", 0xCD, "CONTROL", new[] { "Low", "High" }, new[] { false, true },
                            new ulong[] { 0x00FF, 0xFF00 }, new[] { 1.0, 0.5 }, read, write);

    /// <summary>
    /// Records every config it is given, in arrival order, so tests can pick them by denotation or
    /// by list index. PluginsTests reuses it and indexes the list by address. That works only if
    /// the extension adds configs so that list index n holds address n.
    /// </summary>
    internal class Holder : IRegisterExtesionHolder
    {
      public readonly List<RegisterConfig> configs = new List<RegisterConfig>();
      public void addRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs) => configs.AddRange(registerConfigs);
      /// <summary>
      /// Ignored, so configs stay listed even if an extension removes them.
      /// </summary>
      public void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs) { }
    }

    [Fact]
    public void RegisterParsesFieldValuesAndFormatsTheRawValue()
    {
      var reg = new Register(twoFieldConfig());
      // The first value goes to the highest field: High -2 is -4 steps, 0xFC in two's complement.
      reg.parse("-2 7");
      // Low 7 fills the low byte under High's 0xFC, giving 0xFC07.
      Assert.Equal(0xFC07ul, reg.rawValue);
      Assert.Equal("0xfc07", reg.ToString("x"));
      // Field names are matched without regard to case, so "high" finds High.
      Assert.Equal(-2, reg["high"]);
      Assert.Equal(7, reg["Low"]);

      // A single hex number sets the raw value directly. 0x01 in High is one step, 0.5, and 0x80
      // in Low is 128.
      reg.parse("0x0180");
      Assert.Equal(0.5, reg["High"]);
      Assert.Equal(128, reg["Low"]);
      // Setting one field keeps the other, so High stays 0x01 and Low becomes 0x03.
      reg["Low"] = 3;
      Assert.Equal(0x0103ul, reg.rawValue);
      Assert.True(reg.hasField("HIGH"));
      // tryParse tolerates surrounding and repeated spaces. High -64 is -128 steps, 0x80, and Low
      // 255 is 0xFF.
      Assert.True(reg.tryParse("  -64   255 "));
      Assert.Equal(0x80FFul, reg.rawValue);
    }

    [Fact]
    public void RegisterRejectsValuesTheFieldsCannotHold()
    {
      var reg = new Register(twoFieldConfig());
      // Low is 8 unsigned bits, 0..255, so 256 does not fit.
      Assert.Throws<ArgumentOutOfRangeException>(() => reg["Low"] = 256);
      // High holds -128..127 steps of 0.5, that is -64..63.5, so both 64 and -64.5 lie just
      // outside.
      Assert.Throws<ArgumentOutOfRangeException>(() => reg["High"] = 64);
      Assert.Throws<ArgumentOutOfRangeException>(() => reg["High"] = -64.5);
      // Three values for two fields, or a raw text wider than 16 bits, fail as format errors.
      // Assigning that same wide value to rawValue fails as a range error.
      Assert.Throws<FormatException>(() => reg.parse("1 2 3"));
      Assert.Throws<FormatException>(() => reg.parse("0x10000"));
      Assert.Throws<ArgumentOutOfRangeException>(() => reg.rawValue = 0x10000);
      // An unknown field name throws instead of returning a default.
      Assert.Throws<IndexOutOfRangeException>(() => reg["Mid"]);
      // tryParse reports the failure as false rather than throwing; here Low 256 does not fit.
      Assert.False(reg.tryParse("1 256"));
    }

    [Fact]
    public void RegisterConfigRejectsOverlappingGappedOrUnorderedMasks()
    {
      // Builds a config whose field names are the mask values, with every field unsigned and a
      // factor of 1.
      RegisterConfig make(params ulong[] masks)
        => new RegisterConfig("", 1, "R", masks.Select(m => m.ToString()).ToArray(), new bool[masks.Length], masks, masks.Select(m => 1.0).ToArray(), null, null);
      Assert.Equal(2, make(0x3, 0xC).nofFieldsInReg);
      // 0x3 and 0x6 share bit 1.
      Assert.Contains("overlap", Assert.Throws<Exception>(() => make(0x3, 0x6)).Message);
      // 0x1 and 0x4 leave bit 1 uncovered between them.
      Assert.Contains("gaps", Assert.Throws<Exception>(() => make(0x1, 0x4)).Message);
      // Masks must run from low bits to high, so 0x2 before 0x1 is refused.
      Assert.Contains("order", Assert.Throws<Exception>(() => make(0x2, 0x1)).Message);
      // A config with address -1 and a blank name is refused; only the exception type is checked.
      Assert.Throws<Exception>(() => new RegisterConfig("", -1, " ", new[] { "a" }, new[] { false }, new ulong[] { 1 }, new[] { 1.0 }, null, null));
    }

    [Fact]
    public void RegisterReadsAndWritesThroughTheConfigDelegates()
    {
      var store = new Dictionary<int, double>();
      // The delegates keep each written value in a dictionary keyed by register address.
      var config = twoFieldConfig(a => store[a], (a, v) => store[a] = v);
      // High -1.5 is -3 steps, 0xFD, and Low 9 is 0x09, so the write delegate receives 0xFD09 as a
      // double.
      new Register(config).set(new[] { -1.5, 9 }).write();
      Assert.Equal(0xFD09, store[0xCD]);
      var reg = new Register(config).read();
      Assert.Equal(-1.5, reg["High"]);
      Assert.Equal(9, reg["Low"]);
      // matches accepts "prefix: name" without regard to case, or the address in hex; a different
      // prefix does not match.
      Assert.True(config.matches("Chip: control"));
      Assert.True(config.matches("0xcd"));
      Assert.False(config.matches("Other: CONTROL"));
    }

    [Fact]
    public void LocalRegistersKeepWrittenValuesAndRefuseWritingTheTime()
    {
      var holder = new Holder();
      // The constructor hands its configs to the holder; the instance itself is not kept.
      new LocalRegisters(holder);
      var dummy = holder.configs.Single(c => c.matches("Local: Dummy2"));
      // A written value survives into a separate Register object, while Dummy1, never written
      // here, reads 0.
      new Register(dummy).set("Dummy", 42).write();
      Assert.Equal(42, new Register(dummy).read().firstAndOnlyField);
      Assert.Equal(0, new Register(holder.configs.Single(c => c.matches("Local: Dummy1"))).read().firstAndOnlyField);

      var time = holder.configs.Single(c => c.matches("Local: Time"));
      // Time reads the current time in seconds (ticks are 100 ns, hence /1e7), allowed to differ
      // by one second. Writing it throws.
      Assert.InRange(new Register(time).read().firstAndOnlyField, DateTime.Now.Ticks / 1e7 - 1, DateTime.Now.Ticks / 1e7 + 1);
      Assert.Throws<Exception>(() => new Register(time).write());
    }

    [Fact]
    public void LibParamsConfigsScaleSignAndLookUpByAddress()
    {
      var store = new Dictionary<int, double>();
      // Loads the static configs so that their delegates read and write this test's store.
      LibParams.loadRegisterConfigs(a => store[a], (a, v) => store[a] = v);
      var configs = LibParams.registerConfigs;
      // Addresses are unique, and getRregisterConfig returns the very same config object for each
      // one, or null for an unused address.
      Assert.Equal(configs.Count, configs.Select(c => c.address).Distinct().Count());
      Assert.All(configs, c => Assert.Same(c, LibParams.getRregisterConfig(c.address)));
      Assert.Null(LibParams.getRregisterConfig(999));

      // Seconds in steps of 1 ms.
      new Register(LibParams.getRregisterConfig(LibParams.KeepAliveMsgIntervalAddr)).set(LibParams.KeepAliveMsgInterval, 2.5).write();
      // 2.5 s at 1 ms per step is stored as 2500.
      Assert.Equal(2500, store[LibParams.KeepAliveMsgIntervalAddr]);

      // Signed 32 bits: -1.5 is -1500 steps.
      var speed = LibParams.getRregisterConfig(LibParams.LorvedorStreamAutoPlaybackSpeedAddr);
      new Register(speed) { firstAndOnlyField = -1.5 }.write();
      // -1500 in 32-bit two's complement is 2^32 - 1500. Reading converts it back, compared to 9
      // decimal places.
      Assert.Equal(0x100000000 - 1500, store[LibParams.LorvedorStreamAutoPlaybackSpeedAddr]);
      Assert.Equal(-1.5, new Register(speed).read().firstAndOnlyField, 9);

      // The debug flags are separate fields: setting the first two leaves the spare field "x" clear.
      var flags = new Register(LibParams.getRregisterConfig(LibParams.DebugFlags01Addr)) { rawValue = 0x3 };
      Assert.Equal(1, flags["PrintMissingPackets"]);
      // Field index 3 stays 0 after rawValue 0x3.
      Assert.Equal(0, flags.getField(3));
      flags["PacketCounterMax"] = 0xfff;
      // 0xfff lands above bit 7, giving 0xfff00, with the first two flags, 0x03, kept.
      Assert.Equal(0xfff03ul, flags.rawValue);
    }

    [Fact]
    public void PixConvertRoundsAndClampsToTheTargetType()
    {
      // Halves round away from zero, so 2.5 becomes 3 and -2.5f becomes -3. Values beyond the
      // target type clamp to its limits, and NaN becomes 0.
      Assert.Equal((ushort)3, Pix.convert<double, ushort>(2.5));
      Assert.Equal((ushort)0, Pix.convert<double, ushort>(-1));
      Assert.Equal((ushort)65535, Pix.convert<double, ushort>(70000));
      Assert.Equal((ushort)0, Pix.convert<double, ushort>(double.NaN));
      Assert.Equal((short)-3, Pix.convert<float, short>(-2.5f));
      Assert.Equal((byte)255, Pix.convert<int, byte>(300));
      Assert.Equal(uint.MaxValue, Pix.convert<double, uint>(1e12));
      Assert.Equal(4294967295.0, Pix.convert<uint, double>(uint.MaxValue));
      // A null nullable input stays null.
      Assert.Null(Pix.convert<ushort, double>((ushort?)null));
      Assert.Equal(7.0, Pix.convert<ushort, double>((ushort?)7));

      // convertTo clamps each element, so 40000 exceeds short and becomes 32767.
      var shorts = (short[])new ushort[] { 1, 40000 }.convertTo(typeof(short));
      Assert.Equal(new short[] { 1, 32767 }, shorts);
    }

    [Fact]
    public void MinMaxRangeOrdersItsBoundsAndMapsValuesBetweenRanges()
    {
      // Bounds given in either order are swapped so that min <= max; amplitude is max - min, 7.
      var range = new MinMaxRange<ushort>(10, 3);
      Assert.Equal((ushort)3, range.min);
      Assert.Equal((ushort)10, range.max);
      Assert.Equal(7, range.amplitude);
      Assert.True(range.spans(3) && range.spans(10));
      Assert.False(range.spans(2) || range.spans(11));
      // On 3..10, normalize maps 10 to 1. denormalize(0.5) gives 3 + 3.5 = 6.5, which rounds to 7.
      Assert.Equal(1, range.normalize(10));
      Assert.Equal((ushort)7, range.denormalize(0.5));

      // 1000 is halfway through 0..2000, so on 0..255 it becomes 127.5, which rounds to 128.
      Assert.Equal((byte)128, MinMaxRange.scaleTo<ushort, byte>(1000, new MinMaxRange<ushort>(0, 2000), MinMaxRange<byte>.fullRange()));
      // create clamps -5 and 300 to byte's 0..255.
      var created = Assert.IsType<MinMaxRange<byte>>(MinMaxRange.create(typeof(byte), -5, 300));
      Assert.Equal((byte)0, created.min);
      Assert.Equal((byte)255, created.max);
      var exceptMin = Assert.IsType<MinMaxRange<short>>(MinMaxRange.fullRangeExceptMin(typeof(short)));
      Assert.False(exceptMin.spans(short.MinValue));
      Assert.Equal(3.0, range.convert<double>().getMin<double>());
    }

    [Fact]
    public void InvalidPixelValuesOfADeviceCarryTheirReasonAndColour()
    {
      var range = (MinMaxRange<ushort>)Invalidation.getValidRange(DeviceType.Argos3dP100, ChannelId.Distance, typeof(ushort));
      var values = (ushort[])Invalidation.getValuesToIgnore(DeviceType.Argos3dP100, ChannelId.Distance, typeof(ushort));
      var reasons = Invalidation.getReasons(DeviceType.Argos3dP100, ChannelId.Distance);
      // Each ignored value has its reason at the same index. Pix.isValid returns that index, or -1
      // for a valid value.
      Assert.Equal(values.Length, reasons.Length);
      Assert.Equal(-1, Pix.isValid(1000, range, values));
      Assert.Equal(Invalidation.Reason.Underexposed, reasons[Pix.isValid(0, range, values)]);
      Assert.Equal(Invalidation.Reason.Overexposed, reasons[Pix.isValid(65535, range, values)]);
      // getColors gives one colour per Reason, indexed by the enum value. With null, Overexposed
      // is black, and the preset paints it green.
      Assert.Equal(0x000000, Invalidation.getColors(null)[(int)Invalidation.Reason.Overexposed]);
      Assert.Equal(0x00ff00, Invalidation.getColors("preset:RedGreenBlue")[(int)Invalidation.Reason.Overexposed]);
      // "Show invalid pixels black" in the view's menu: every reason paints black.
      Assert.Equal(new[] { 0, 0, 0, 0 }, Invalidation.getColors("Black"));

      var flags = (uint[])Invalidation.getValuesToIgnore(DeviceType.TimUp19kS3Eth, ChannelId.Flags, typeof(uint));
      var flagRange = (MinMaxRange<uint>)Invalidation.getValidRange(DeviceType.TimUp19kS3Eth, ChannelId.Flags, typeof(uint));
      // On the flags channel, 5 is an ignored value with reason Flagged, while 0 is valid.
      Assert.Equal(Invalidation.Reason.Flagged, Invalidation.getReasons(DeviceType.TimUp19kS3Eth, ChannelId.Flags)[Pix.isValid(5u, flagRange, flags)]);
      Assert.Equal(-1, Pix.isValid(0u, flagRange, flags));

      // Amplitude 65535 is invalid on every device, and other channels keep all but the minimum.
      Assert.Equal(new ushort[] { 65535 }, (ushort[])Invalidation.getValuesToIgnore(DeviceType.Unknown, ChannelId.Amplitude, typeof(ushort)));
      var unknown = (MinMaxRange<ushort>)Invalidation.getValidRange(DeviceType.Unknown, ChannelId.Distance, typeof(ushort));
      // Minimum 1 leaves 0 out of the valid range.
      Assert.Equal((ushort)1, unknown.min);
      // Scaled data, such as metres as float, keeps its small values.
      Assert.True(((MinMaxRange<float>)Invalidation.getValidRange(DeviceType.Argos3dP100, ChannelId.Distance, typeof(float))).spans(1.5f));
      // On the unknown device, distance has no reasons.
      Assert.Empty(Invalidation.getReasons(DeviceType.Unknown, ChannelId.Distance));
    }

    [Fact]
    public void AvgStdCalcAveragesValidSamplesOrReturnsTheCommonestIgnoredValue()
    {
      var calc = new AvgStdCalc<ushort, double>(new MinMaxRange<ushort>(1, 65534), new ushort[] { 0, 65535 });
      foreach (ushort v in new ushort[] { 2, 0, 4, 65535, 0 })
        calc.add(v);
      calc.getResult(out double avg, out double std, out int sct);
      Assert.Equal(3, avg);
      Assert.Equal(1, std);
      Assert.Equal(2, sct);

      var invalids = new AvgStdCalc<ushort, double>(new MinMaxRange<ushort>(1, 65534), new ushort[] { 0, 65535 });
      foreach (ushort v in new ushort[] { 65535, 0, 65535 })
        invalids.add(v);
      invalids.getResult(out avg, out std, out sct);
      // With no valid sample, the result is the ignored value seen most often (65535 twice against
      // 0 once), with count 0 and std NaN.
      Assert.Equal(65535, avg);
      Assert.Equal(0, sct);
      Assert.True(double.IsNaN(std));
      // add with a double on this ushort calculator throws NotSupportedException.
      Assert.Throws<NotSupportedException>(() => invalids.add(1.0));
    }

    [Fact]
    public void HistogramBucketsHaveAWidthAndAHoverText()
    {
      HistoData single = new HistoData<ushort>(5, 5, 3);
      // A bucket from 5 to 5 is one unit wide. Its hover text shows the single value with its
      // unit, then the count.
      Assert.Equal(1, single.amplitude<double>());
      Assert.Equal("5mm: 3", single.hoverValPosText(Unit.Millimeter));
      HistoData wide = new HistoData<short>(short.MinValue, 99, 2);
      Assert.Equal(short.MaxValue, wide.amplitude<double>());
      // A bucket spanning a range shows both ends joined by "..".
      Assert.Equal("-32768 .. 99: 2", wide.hoverValPosText(Unit.UnitLess));
      // A bucket of one float or double value is one step wide, as an integer one is, so its
      // count per width does not dwarf every other column.
      Assert.Equal(1, new HistoData<double>(0.5, 0.5, 1).amplitude<double>());
      Assert.Equal(1, new HistoData<float>(2.5f, 2.5f, 1).amplitude<double>());
    }

    [Fact]
    public void ChannelSelectionTextSplitsIntoIndexAndId()
    {
      // The text is trimmed and an optional '#' is dropped. The number before ':' is the index,
      // and the name after it is read without regard to case. A missing name gives Invalid, text
      // without ':' is a name with index -1, and unreadable or null text gives -1 and Invalid.
      Helper.splitChannelSelection(" # 3 : z ", out int index, out ChannelId id);
      Assert.Equal((3, ChannelId.Z), (index, id));
      Helper.splitChannelSelection("3:", out index, out id);
      Assert.Equal((3, ChannelId.Invalid), (index, id));
      Helper.splitChannelSelection("amplitude", out index, out id);
      Assert.Equal((-1, ChannelId.Amplitude), (index, id));
      Helper.splitChannelSelection("#x", out index, out id);
      Assert.Equal((-1, ChannelId.Invalid), (index, id));
      Helper.splitChannelSelection(null, out index, out id);
      Assert.Equal((-1, ChannelId.Invalid), (index, id));
    }

    [Fact]
    public void FrameModeFollowsTheChannelSetInAnyOrder()
    {
      // Order and duplicates do not matter. A set that fits no mode, such as Distance twice, gives
      // CurrentConfig.
      Assert.Equal(FrameMode.DistAmp, Helper.getFrameMode(new[] { ChannelId.Amplitude, ChannelId.Distance }));
      Assert.Equal(FrameMode.DistAmpColor, Helper.getFrameMode(new[] { ChannelId.Color, ChannelId.Distance, ChannelId.Color, ChannelId.Amplitude }));
      Assert.Equal(FrameMode.CurrentConfig, Helper.getFrameMode(new[] { ChannelId.Distance, ChannelId.Distance }));
    }
  }
}
