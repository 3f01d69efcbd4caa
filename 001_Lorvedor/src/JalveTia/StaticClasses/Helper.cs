/*
 * Collects small conversion, parsing and system utilities. The static constructor fills three
 * colour lookup tables once, when the type is initialised: raw RGB565 to 24-bit colour, RGB565 to
 * 8-bit gray, and palette to 256-entry colour. After that, pixToRgb24 colours a pixel with one
 * clamped array read. The remaining methods turn channel lists and user text into enum values,
 * check register input, compare or rewrite Windows Firewall rules against the fixed rules_ table,
 * change an adapter address through netsh, and parse a CRC-checked binary calibration file into
 * intrinsic and extrinsic data objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Net;
using System.IO;

using ZalneDex;
using JalveTia.C;
using JalveTia.Classes;
using JalveTia.Enums;

namespace JalveTia.StaticClasses
{
    /// <summary>
    ///  This static class provides a number of small useful functions.
    /// </summary>
    public static class Helper
    {
        #region members

        /// <summary>
        /// Indexed directly by the raw 16-bit RGB565 value, so it needs all 65536 entries. Each
        /// entry holds the colour as 0x00RRGGBB, with the top byte left zero.
        /// </summary>
        public static int[] lutRgb565ToRgb24 = new int[0x10000];

        /// <summary>
        /// Indexed by the raw 16-bit RGB565 value like lutRgb565ToRgb24. Each entry holds the luma
        /// of that colour, truncated to a byte.
        /// </summary>
        public static byte[] lutRgb565ToGray8 = new byte[0x10000];

        /// <summary>
        /// The maximum range for lookup tables
        /// </summary>
        internal const ushort lutMax = 0xff;

        /// <summary>
        /// Maps each palette to its colour table, which pixToRgb24 indexes with a value clamped to
        /// 0..0xff. Only the palettes added in the static constructor have an entry. Any other key
        /// makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<ColorPalette, int[]> lutTPixToRgb24
            = new Dictionary<ColorPalette, int[]>();

        /// <summary>
        /// The PON prefix + product name + device type mappings.
        /// </summary>
        internal static Dictionary<string, Tuple<DeviceType, string>>
            ponToProductNameDeviceType = new Dictionary<string, Tuple<DeviceType, string>>
        {
            {"150-2030", Tuple.Create(DeviceType.Argos3dP310, "Argos3D - P310")},
            {"150-2031", Tuple.Create(DeviceType.Argos3dP310, "Argos3D - P310")},
            {"150-2032", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P320")},
            {"150-2033", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P320")},
            {"150-2038", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P321")},
            {"150-2040", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P322")},
            {"150-2051", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P323")},
            {"150-2037", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P330")},
            {"150-2042", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P331")},
            {"150-2052", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P332")},
            {"909-2238", Tuple.Create(DeviceType.MhsCamera, "MHS Camera")},
            {"150-3086", Tuple.Create(DeviceType.ToreoP65x, "Toreo - P650")},
            {"150-2049", Tuple.Create(DeviceType.TimUp19kS3Eth, "Argos3D - P220")},
            {"150-2050", Tuple.Create(DeviceType.TimUp19kS3Eth, "Argos3D - P220")},
            {"150-2206", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 L Eth")},
            {"170-2206", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 L Eth")},
            {"150-2207", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 P Eth")},
            {"170-2207", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 P Eth")},
            {"150-3053", Tuple.Create(DeviceType.TimUpIrs1125, "Argos3D - P230")},
            {"150-3060", Tuple.Create(DeviceType.TimUpIrs1125, "Argos3D - P231")},
            {"150-3058", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 L")},
            {"170-2208", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 L")},
            {"150-3055", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 P")},
            {"170-2209", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 P")},
            {"150-3087", Tuple.Create(DeviceType.Argos3dPulse, "Argos3D - Pulse")},
            {"150-3088", Tuple.Create(DeviceType.Argos3dPulse, "Argos3D - Pulse")},
            {"150-3001", Tuple.Create(DeviceType.Sentis3dM100, "Sentis3D - M100")},
            {"150-3010", Tuple.Create(DeviceType.Sentis3dM100, "Sentis3D - M120")},
            {"150-2225", Tuple.Create(DeviceType.Sentis3dP509, "Sentis3D - M421")},
            {"150-2063", Tuple.Create(DeviceType.Sentis3dP509, "Sentis3D - M521")},
            {"150-3042", Tuple.Create(DeviceType.Sentis3dP509, "Sentis3D - M521")},
            {"150-2020", Tuple.Create(DeviceType.Sentis3dP510, "Sentis3D - M520")},
            {"150-2060", Tuple.Create(DeviceType.Sentis3dP510, "Argos3D - P510 SKT")},
            {"150-3045", Tuple.Create(DeviceType.Sentis3dM530, "Sentis3D - M530")},
            {"150-2001", Tuple.Create(DeviceType.Argos3dP100, "Argos3D - P100")},
            {"160-0001", Tuple.Create(DeviceType.Argos3dP100, "Argos3D - P100")},
            {"909-2173", Tuple.Create(DeviceType.P320S, "Argos3D - P320S")},
            {"909-2166", Tuple.Create(DeviceType.GrabberBoard, "Grabber Board")},
            {"909-2169", Tuple.Create(DeviceType.Evk7512x, "Melexis Evaluation Kit QVGA")},
            {"909-2229", Tuple.Create(DeviceType.Evk75027, "Melexis Evaluation Kit VGA")},
            {"150-3050", Tuple.Create(DeviceType.MultiTofPlatformMlx, "multi-ToF platform")},
            {"150-3051", Tuple.Create(DeviceType.MultiTofPlatformMlx, "multi-ToF platform front end")},
            {"150-2201", Tuple.Create(DeviceType.TimUp19kS3Usb, "TIM-UP-19k-S3 USB")},
            {"170-2201", Tuple.Create(DeviceType.TimUp19kS3Usb, "TIM-UP-19k-S3 USB")},            
            {"150-2220", Tuple.Create(DeviceType.EPC610TofModule, "EPC610 ToF module")},            
            {"170-2220", Tuple.Create(DeviceType.EPC610TofModule, "EPC610 ToF module")},            
            {"909-9999", Tuple.Create(DeviceType.PuFCamera, "P+F Camera")},
            {"909-2222", Tuple.Create(DeviceType.TimUp19kS3Usb, "TIM-UP-19k-S3 USB FFC")},
            {"909-2266", Tuple.Create(DeviceType.TimUpIrs1125LFfc, "TIM-UP-IRS1125 L FFC")},
        };

        /// <summary>
        /// Holds the expected inbound rules as (display name, remote address scope, local port or
        /// port range). getFirewallRules matches Item1 and Item3 against the installed rules.
        /// fixFirewallRules passes Item2 to -RemoteAddress and Item3 to -LocalPort, so Item3 must
        /// use the port syntax that both the firewall API and PowerShell accept.
        /// </summary>
        private static readonly Tuple<string, string, string>[] rules_ = new Tuple<string, string, string>[]
        {
            new Tuple<string, string, string>("LorvedorTofApiDiscovery","LocalSubnet", "11003-11023"),
            new Tuple<string, string, string>("LorvedorTofApiUdpControl","LocalSubnet", "10004-10024"),
            new Tuple<string, string, string>("LorvedorTofApiStreamDefault","LocalSubnet,PlayToDevice", "10002"),
            new Tuple<string, string, string>("LorvedorTofApiStreamExtended","LocalSubnet,PlayToDevice", "49152-49663"),
        };

        #endregion

        #region constructors

        /// <summary>
        /// Runs once, before the first use of Helper. The field initializers above run first, so
        /// every table exists when it is filled here. A duplicate key in
        /// ponToProductNameDeviceType, or a repeated palette in the Add calls below, would throw
        /// from type initialisation and leave Helper unusable.
        /// </summary>
        static Helper()
        {
            // Covers the full ushort range 0..0xffff inclusive, so any RGB565 value can be used as
            // an index without a bounds check.
            for (int i = 0; i <= 0xffff; i++)
                lutRgb565ToRgb24[i] = calcRgb565ToRgb24((ushort)i);

            for (int i = 0; i <= 0xffff; i++)
                lutRgb565ToGray8[i] = calcRgb565ToGray8((ushort)i);

            // These palettes take ready-made tables from Colormaps. The arrays are stored by
            // reference, not copied.
            lutTPixToRgb24.Add(ColorPalette.Monochrome, Colormaps.l1);
            lutTPixToRgb24.Add(ColorPalette.MagentaRedYellowGreenCyanBlue, Colormaps.r1);
            lutTPixToRgb24.Add(ColorPalette.RedYellowGreenCyanBlue, Colormaps.r2);
            lutTPixToRgb24.Add(ColorPalette.Heatmap, Colormaps.l4);

            lutTPixToRgb24.Add(ColorPalette.Isoluminant, Colormaps.i1);
            lutTPixToRgb24.Add(ColorPalette.Cyclic, Colormaps.c1);
            lutTPixToRgb24.Add(ColorPalette.ProtanopicDeuteranopic, Colormaps.cbl1);
            lutTPixToRgb24.Add(ColorPalette.Tritanopic, Colormaps.cbtl2);

            // These three palettes have no prebuilt table, so empty 256-entry arrays are
            // registered first and filled by the loop below.
            lutTPixToRgb24.Add(ColorPalette.RedYellowGreenCyanBlueLegacy, new int[0x100]);
            lutTPixToRgb24.Add(ColorPalette.GreenOrangeRed, new int[0x100]);
            lutTPixToRgb24.Add(ColorPalette.RedOrangeGreen, new int[0x100]);
            // Maps i = 0..255 onto 0.0..1.0 for calcPixToRgb24. For example, i = 0x80 gives
            // 128/255 ≈ 0.502.
            for (int i = 0; i <= 0xff; i++)
            {
                lutTPixToRgb24[ColorPalette.RedYellowGreenCyanBlueLegacy][i]
                    = calcPixToRgb24(ColorPalette.RedYellowGreenCyanBlueLegacy, i / (double)0xff);
                lutTPixToRgb24[ColorPalette.GreenOrangeRed][i]
                    = calcPixToRgb24(ColorPalette.GreenOrangeRed, i / (double)0xff);
                lutTPixToRgb24[ColorPalette.RedOrangeGreen][i]
                    = calcPixToRgb24(ColorPalette.RedOrangeGreen, i / (double)0xff);
            }
        }

        #endregion

        #region functions

        /// <summary>
        /// Compares the channel list, through areEqualIgnoreOrder, with each known combination in
        /// turn and returns the mode of the first match. Some modes accept several lists. Color may
        /// appear once or twice, one to eight RawPhase entries all give RawPhasesExt, and X, Y, Z
        /// with either Confidence or Amplitude plus Color gives XYZConfColor. When no combination
        /// matches, the result is FrameMode.CurrentConfig.
        /// </summary>
        public static FrameMode getFrameMode(IEnumerable<ChannelId> channels)
        {
            // Order matters only where two lists could both match. Keep new combinations distinct
            // from the existing ones, or place them so the intended mode is reached first.
            if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Amplitude }))
                return FrameMode.DistAmp;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Z,
                    ChannelId.Amplitude }))
                return FrameMode.ZAmp;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Amplitude, ChannelId.Color }))
                return FrameMode.DistAmpColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Amplitude, ChannelId.Color, ChannelId.Color }))
                return FrameMode.DistAmpColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Amplitude, ChannelId.Flags }))
                return FrameMode.DistAmpFlags;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Color }))
                return FrameMode.DistColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance, 
                    ChannelId.Color, ChannelId.Color }))
                return FrameMode.DistColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.GrayScale }))
                return FrameMode.Intensities;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Phase0,
                    ChannelId.Phase90, ChannelId.Phase180, ChannelId.Phase270 }))
                return FrameMode.RawPhases;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y,
                    ChannelId.Z }))
                return FrameMode.XYZ;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y,
                    ChannelId.Z, ChannelId.Amplitude }))
                return FrameMode.XYZAmp;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y,
                    ChannelId.Z, ChannelId.Amplitude, ChannelId.Flags }))
                return FrameMode.XYZAmpFlags;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance, 
                    ChannelId.Amplitude, ChannelId.Balance }))
                return FrameMode.DistAmpBalance;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, 
                    ChannelId.Z, ChannelId.Color }))
                return FrameMode.XYZColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y,
                    ChannelId.Z, ChannelId.Color, ChannelId.Color }))
                return FrameMode.XYZColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance }))
                return FrameMode.Dist;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Distance,
                    ChannelId.Confidence }))
                return FrameMode.DistConfExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Amplitude }))
                return FrameMode.Amp;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.Phase,
                    ChannelId.Amplitude }))
                return FrameMode.RawdistAmp;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, 
                    ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, 
                    ChannelId.RawPhase, ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, 
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawPhase, 
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase,
                    ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase,
                    ChannelId.RawPhase }))
                return FrameMode.RawPhasesExt;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.RawI, ChannelId.RawQ }))
                return FrameMode.RawQI;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, ChannelId.Z,
                    ChannelId.Confidence, ChannelId.Color }))
                return FrameMode.XYZConfColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, 
                    ChannelId.Z, ChannelId.Confidence, ChannelId.Color, ChannelId.Color }))
                return FrameMode.XYZConfColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, ChannelId.Z,
                    ChannelId.Amplitude, ChannelId.Color }))
                return FrameMode.XYZConfColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, ChannelId.Z,
                    ChannelId.Amplitude, ChannelId.Color, ChannelId.Color }))
                return FrameMode.XYZConfColor;
            else if (channels.areEqualIgnoreOrder(new[] { ChannelId.X, ChannelId.Y, ChannelId.Z,
                    ChannelId.Amplitude, ChannelId.Color, ChannelId.Color, ChannelId.Color,
                    ChannelId.Color }))
                return FrameMode.XYZAmpColorOverlay;
            else
                return FrameMode.CurrentConfig;
        }

        /// <summary>
        /// Accepts three input forms. "#2:Distance" gives index 2 and id Distance. "3", "#3" or
        /// "3:" give index 3 and id Invalid. A bare enum name such as "amplitude"
        /// (case-insensitive) gives index -1 and that id. Anything else, including null, gives -1
        /// and ChannelId.Invalid.
        /// </summary>
        public static void splitChannelSelection(string channelSelection, out int selectedIndex, 
            out ChannelId selectedId)
        {
            if (channelSelection == null)
            {
                selectedIndex = -1;
                selectedId = ChannelId.Invalid;
                return;
            }
            // Trimming first lets the anchored patterns below ignore surrounding spaces.
            channelSelection = channelSelection.Trim();

            // Requires the leading '#', digits, a colon and one word. Spaces are allowed around
            // the digits and the colon. \w also matches digits, so "#1:5" reaches Enum.TryParse
            // with "5".
            if (Regex.IsMatch(channelSelection, "^#\\s*\\d+" + "\\s*:\\s*" + "\\w+$"))
            {
                // Dropping the '#' leaves "index:name". The pattern guarantees exactly one colon,
                // so split has two elements.
                channelSelection = channelSelection.Substring(1);
                var split = channelSelection.Split(':');
                // Each half is parsed on its own. A bad index or an unknown name sets only that
                // output to its invalid value and keeps the other.
                if (!int.TryParse(split[0].Trim(), out selectedIndex))
                    selectedIndex = -1;
                // Parses case-insensitively, so "distance" and "DISTANCE" both give
                // ChannelId.Distance.
                if (!Enum.TryParse<ChannelId>(split[1].Trim(), true, out selectedId))
                    selectedId = ChannelId.Invalid;
                return;
            }
            else if (Regex.IsMatch(channelSelection, "^#?\\s*\\d+" + "\\s*:?$"))
            {
                // This branch covers the index-only form with optional '#' and trailing ':'. After
                // both marks are removed, "#3:" becomes "3".
                channelSelection = channelSelection.Replace("#", "");
                channelSelection = channelSelection.Replace(":", "");
                // If the digits do not fit in an int, parsing fails and control falls through to
                // the enum parse below instead of returning.
                if (int.TryParse(channelSelection, out selectedIndex))
                {
                    selectedId = ChannelId.Invalid;
                    return;
                }
            }
            // Reached for plain names and for index-only strings that failed to parse.
            // selectedIndex is set to -1 because a name alone carries no index.
            if (Enum.TryParse<ChannelId>(channelSelection, true, out selectedId))
            {
                selectedIndex = -1;
                return;
            }
            // Both outputs are reset together, so the caller never sees a partial result from a
            // failed enum parse.
            selectedIndex = -1;
            selectedId = ChannelId.Invalid;
        }

        /// <summary>
        /// Accepts either one hex token with a "0x" prefix that fits in 64 bits, or one or more
        /// space-separated decimal numbers. "0x1F" and "12 3.5 -7" are valid. "0xZZ", "" and "12
        /// 0x5" are not, because a hex token only counts when it is the only token.
        /// </summary>
        public static bool isValidRegisterValue(string value)
        {
            if (value == null)
                return false;

            // Trimming and collapsing runs of spaces keep Split(' ') from producing empty tokens.
            // Otherwise "1  2" would contain an empty token that fails double.TryParse.
            value = value.Trim(); // remove whitespaces in the beginning and the end
            while (value.Contains("  ")) // remove double occurences
                value = value.Replace("  ", " ");
            var split = value.Split(' ');
            double d;
            // The "0x" test is case-sensitive, so "0X1F" goes to the decimal branch and is
            // rejected.
            if (split.Length == 1 && split[0].StartsWith("0x")) // might be hex value, otherwise it is definitely no
            {
                try
                {
                    // Convert.ToUInt64 with base 16 accepts the "0x" prefix. It throws on bad
                    // digits or on overflow beyond 64 bits, and the catch turns that into false.
                    Convert.ToUInt64(split[0], 16);
                    return true;
                }
                catch { return false; }
            }
            else
            {
                // double.TryParse uses the current culture, so which decimal separator is accepted
                // depends on the machine settings.
                for (int i = 0; i < split.Length; i++) // for each single byte check if it is a number
                {
                    if (!double.TryParse(split[i], out d))
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gives the default display palette for a channel. Spatial and phase channels get
        /// RedYellowGreenCyanBlue, Sharpness gets GreenOrangeRed, Color gets ColorPalette.Default,
        /// and every other id, listed or not, gets Monochrome.
        /// </summary>
        public static ColorPalette getStdColorPalette(ChannelId id)
        {
            switch (id)
            {
                case ChannelId.Unknown: return ColorPalette.Monochrome;
                case ChannelId.Distance: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Amplitude: return ColorPalette.Monochrome;
                case ChannelId.X: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Y: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Z: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Confidence: return ColorPalette.Monochrome;
                case ChannelId.HeightMap: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Color: return ColorPalette.Default;
                case ChannelId.Flags: return ColorPalette.Monochrome;
                case ChannelId.Test: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Phase: return ColorPalette.RedYellowGreenCyanBlue;
                case ChannelId.Phase0: return ColorPalette.Monochrome;
                case ChannelId.Phase90: return ColorPalette.Monochrome;
                case ChannelId.Phase180: return ColorPalette.Monochrome;
                case ChannelId.Phase270: return ColorPalette.Monochrome;
                case ChannelId.Balance: return ColorPalette.Monochrome;
                case ChannelId.StdDev: return ColorPalette.Monochrome;
                case ChannelId.Sharpness: return ColorPalette.GreenOrangeRed;
                default: return ColorPalette.Monochrome;
            }
        }

        #region rgb-conversion

        /// <summary>
        /// Widens 5/6/5-bit fields to 8 bits by copying each field's top bits into the empty low
        /// bits, so a full field reaches 0xFF. For example, red field 11111 gives 0xF8 | 0x07 =
        /// 0xFF, and blue 10000 gives 0x80 | 0x04 = 0x84.
        /// </summary>
        private static int calcRgb565ToRgb24(ushort color)
        {
            byte b = (byte)((color & 0x1f) << 3 | (color & 0x1f) >> 2);
            // The 6-bit green field is shifted right by 3 to fill bits 2..7, and its top two bits,
            // shifted right by 9, fill bits 0..1.
            byte g = (byte)((color & 0x7E0) >> 3 | (color & 0x7E0) >> 9);
            byte r = (byte)((color & 0xF800) >> 8 | (color & 0xF800) >> 13);
            // Packs the result as 0x00RRGGBB. Pure RGB565 red 0xF800 becomes 0xFF0000.
            int i = r << 16 | g << 8 | b;
            return i;
        }

        /// <summary>
        /// Expands the channels the same way as calcRgb565ToRgb24, then applies the luma weights
        /// 0.299/0.587/0.114.
        /// </summary>
        private static byte calcRgb565ToGray8(ushort color)
        {
            byte b = (byte)((color & 0x1f) << 3 | (color & 0x1f) >> 2);
            byte g = (byte)((color & 0x7E0) >> 3 | (color & 0x7E0) >> 9);
            byte r = (byte)((color & 0xF800) >> 8 | (color & 0xF800) >> 13);
            // The byte cast truncates. For pure red 0xF800 the result is 0.299 × 255 = 76.245,
            // stored as 76.
            return (byte)(0.299 * r + 0.587 * g + 0.114 * b);
        }

        /// <summary>
        /// Returns the expected rules that are present as allow rules. missing starts as a copy of
        /// every rules_ entry and loses each one that is found. blocked collects non-allow rules
        /// whose names contain either of the two tool names. If the firewall cannot be queried,
        /// found comes back empty, while missing and blocked keep whatever they held when the error
        /// occurred.
        /// </summary>
        public static List<Tuple<string, string, string>> getFirewallRules(
            out List<Tuple<string, string, string>> missing,
            out List<Tuple<string, string, string>> blocked)
        {
            List<Tuple<string, string, string>> found = new List<Tuple<string, string, string>>();
            // A copy is taken so that removing matched entries never changes rules_.
            missing = new List<Tuple<string, string, string>>(rules_.ToArray());
            blocked = new List<Tuple<string, string, string>>();
            
            try
            {
                // Creates the Windows Firewall policy COM object from its ProgID. Any failure
                // here, or while reading rules, lands in the catch below.
                NetFwTypeLib.INetFwPolicy2 policy = Activator.CreateInstance(
                    Type.GetTypeFromProgID("HNetCfg.FwPolicy2")) as NetFwTypeLib.INetFwPolicy2;
                foreach (NetFwTypeLib.INetFwRule rule in policy.Rules)
                {
                    // Only allow rules count as found. A disabled or block rule with the right
                    // name does not.
                    if (rule.Action == NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW)
                    {
                        for (int i = 0; i < missing.Count; i++)
                        {
                            var item = missing[i];
                            // Matches on exact name and exact LocalPorts text. The remote address
                            // scope (Item2) is not compared, so a rule with a different scope
                            // still counts as found.
                            if (rule.Name == item.Item1 && rule.LocalPorts == item.Item3)
                            {
                                found.Add(item);
                                // Removing the entry and breaking means each expected rule is
                                // satisfied by at most one installed rule, and later duplicates of
                                // the same rule are ignored.
                                missing.RemoveAt(i);
                                break;                                
                            }
                        }
                    }
                    // e.g. LorvedorTofApi, CyveTro, ...
                    else if (rule.Name.Contains("LorvedorTofApi") || rule.Name.Contains("CyveTro"))
                        blocked.Add(new Tuple<string, string, string>(rule.Name, rule.RemoteAddresses,
                            rule.LocalPorts));
                }
                // Reached only when every rule has been read without error.
                return found;
            }
            catch (Exception) // in case of any error do not throw and disable firewall stuff on client
            {
                // An empty list tells the caller that nothing was confirmed, and no exception is
                // thrown.
                return new List<Tuple<string, string, string>>();
            }            
        }

        /// <summary>
        /// Builds a single PowerShell command line. It first removes any rule with the other tool's
        /// display name. Then, for each rules_ entry, it deletes any rule with that display name
        /// and adds an inbound UDP allow rule using the entry's remote scope and port.
        /// </summary>
        public static void fixFirewallRules()
        {
            List<string> cmd = new List<string>();
            cmd.Add("powershell Remove-NetFirewallRule -DisplayName \"CyveTro\"");
            foreach (var item in rules_)
            {
                // Removing before adding keeps repeated runs from creating duplicate rules with
                // the same display name.
                cmd.Add("powershell Remove-NetFirewallRule -DisplayName \"" + item.Item1 + "\"");
                cmd.Add("powershell New-NetFirewallRule -DisplayName \"" + item.Item1
                + "\" -Direction in -Action allow -Protocol UDP -RemoteAddress "
                + item.Item2 + " -LocalPort " + item.Item3);
            }
            // Each entry begins with "powershell" and the entries are joined with "; ", so each
            // step runs as its own nested PowerShell call. A failed removal, such as when no rule
            // with that name exists, does not stop the later steps.
            CommandLine.Execute("powershell " + string.Join("; ", cmd), true, 15);
        }

        /// <summary>
        /// Sets the named adapter to a static address by running netsh. Only the address is passed,
        /// with no mask or gateway arguments. A null ipAddr throws when ToString is called.
        /// </summary>
        public static void changeLocalIpAddr(string adapterName, IPAddress ipAddr)
        {
            // A null name becomes empty, and double quotes are stripped so the name stays one
            // quoted netsh argument.
            adapterName = (adapterName ?? "").Replace("\"", "");
            CommandLine.Execute("netsh interface ip set address \"" + adapterName
                + "\" static " + ipAddr.ToString(), true, 15);
        }

        /// <summary>
        /// Maps a value in 0.0..1.0 to 0x00RRGGBB for the three computed palettes. Any other
        /// palette returns 0, which is black. The static constructor calls this to fill the
        /// 256-entry tables, so changing it changes those tables.
        /// </summary>
        public static int calcPixToRgb24(ColorPalette colorPalette, double pix)
        {
            if (colorPalette == ColorPalette.RedOrangeGreen)
            {
                // Red stays at 255 while green rises to 0xAA at pix = 0.5, going from red to
                // orange. For example, pix = 0.25 gives green 85, which is 0xFF5500.
                if (pix <= 0.5)
                    return 0xff << 16 | (byte)(pix * 255.0 / 0.75) << 8;
                pix -= 0.5;
                // For pix above 0.5, red falls from 255 to 0 while green stays at 0xAA, going from
                // orange to green.
                return (byte)(255.0 - pix * 255.0 / 0.5) << 16 | (0xaa << 8);
            }
            else if (colorPalette == ColorPalette.GreenOrangeRed)
            {
                // This is the mirror of RedOrangeGreen. Red rises from 0 to 255 at green 0xAA up
                // to pix = 0.5.
                if (pix <= 0.5)
                    return (byte)(pix * 255.0 / 0.5) << 16 | (0xaa << 8);
                pix -= 0.5;
                // Green falls from 170 to 0 as pix goes from 0.5 to 1.0 (0.5 × 255 / 0.75 = 170),
                // ending at pure red.
                return 0xff << 16 | (byte)(170.0 - pix * 255.0 / 0.75) << 8;
            }
            else if (colorPalette == ColorPalette.RedYellowGreenCyanBlueLegacy)
            {
                // Four segments run red→yellow (0..1/3), yellow→green (1/3..1/2), green→cyan
                // (1/2..2/3) and cyan→blue (2/3..1). In each segment one channel ramps while the
                // other stays at 255.
                if (pix <= 1.0 / 3.0)
                    return 0xff << 16 | (byte)(pix * 255.0 / (1.0 / 3.0)) << 8;
                else if (pix <= 1.0 / 2.0)
                {
                    pix -= 1.0 / 3.0;
                    // pix is shifted to start at 0 in each segment, and the ramp uses the segment
                    // width (1/6 here) so the channel covers the full 0..255 range.
                    return (byte)(255.0 - pix * 255.0 / (1.0 / 6.0)) << 16 | (0xff << 8);
                }
                else if (pix <= 2.0 / 3.0)
                {
                    pix -= 1.0 / 2.0;
                    return (0xff << 8) | (byte)(pix * 255.0 / (1.0 / 6.0));
                }
                else
                {
                    pix -= 2.0 / 3.0;
                    // At pix = 1.0 green reaches 0 and only blue 0xFF remains.
                    return (byte)(255.0 - pix * 255.0 / (1.0 / 3.0)) << 8 | 0xff;
                }
            }
            return 0;
        }

        /// <summary>
        /// This is the per-pixel path used after the tables are built. Inlining is requested so a
        /// call costs no more than the table read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int pixToRgb24(ColorPalette colorPalette, int pix)
        {            
            // Clamps pix to 0..255 before indexing, so any int is safe as an index. For example,
            // -5 reads entry 0 and 300 reads entry 255. An unregistered palette still throws.
            return lutTPixToRgb24[colorPalette][pix < 0 ? 0 : pix > 0xff ? 0xff : pix];            
        }

        #endregion

        /// <summary>
        /// Reads a version-1 calibration file, verifies it, and builds the intrinsic and extrinsic
        /// objects selected by the role bitmask. Outputs whose bits are clear stay null. It throws
        /// on a version other than 1, on a CRC mismatch, or, through BitConverter, when the file is
        /// too short for the fixed layout.
        /// </summary>
        public static void readGeomModel(string filename,
            out IntrinsicData intDataTof, out IntrinsicData intDataRgb, 
            out ExtrinsicData extDataTof, out ExtrinsicData extDataRgb)
        {
            // The whole file is loaded, and all fields are read with BitConverter at a running
            // offset in machine byte order.
            byte[] file = File.ReadAllBytes(filename);

            // The first 6 bytes are the common header of three ushorts. Only version is checked.
            int offset = 0;
            UInt16 magic = BitConverter.ToUInt16(file, offset);
            offset += 2;
            UInt16 hSize = BitConverter.ToUInt16(file, offset);
            offset += 2;
            UInt16 version = BitConverter.ToUInt16(file, offset);
            offset += 2;

            // version 1 specific
            if (version == 1)
            {
                // Seven ushorts follow, bringing the offset to 20.
                UInt16 inst = BitConverter.ToUInt16(file, offset);
                offset += 2;
                UInt16 dev = BitConverter.ToUInt16(file, offset);
                offset += 2;
                UInt16 idepthpix_x = BitConverter.ToUInt16(file, offset);
                offset += 2;
                UInt16 idepthpix_y = BitConverter.ToUInt16(file, offset);
                offset += 2;
                UInt16 irgbpix_x = BitConverter.ToUInt16(file, offset);
                offset += 2;
                UInt16 irgbpix_y = BitConverter.ToUInt16(file, offset);
                offset += 2;
                // This ushort is the role bitmask that decides which outputs below are built.
                UInt16 really_prelim_role = BitConverter.ToUInt16(file, offset);
                offset += 2;
                // Skips 42 bytes to offset 62, where the header CRC is stored.
                offset += 42;
                var crc = new ZalneDex.CrcTool();
                // The 16-bit CRC is computed by the tool over the bytes from 0 up to offset 62,
                // the bytes that come before the stored value.
                UInt16 realSheadcrc = crc.crctable16(file, 0, offset);
                UInt16 sheadcrc = BitConverter.ToUInt16(file, offset);
                offset += 2;
                // A mismatch stops parsing before any data field is read.
                if (sheadcrc != realSheadcrc)
                    throw new Exception("readGeomModel: header crc mismatch");

                // At offset 64, 24 floats follow (96 bytes): the focal lengths and principal
                // points for both cameras, then eight distortion slots for each camera, ending at
                // offset 160.
                float depth_cam_fx_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_fy_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_cx_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_cy_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_fx_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_fy_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_cx_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_cy_m = BitConverter.ToSingle(file, offset);
                offset += 4;
                // The depth distortion slots are stored in the order k1, k2, k3, k4, two reserved
                // floats, k5, k6. The RGB block below uses the same order.
                float depth_cam_k1 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_k2 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_k3 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_k4 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_reserved1 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_reserved2 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_k5 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float depth_cam_k6 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k1 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k2 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k3 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k4 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_reserved1 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_reserved2 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k5 = BitConverter.ToSingle(file, offset);
                offset += 4;
                float rgb_cam_k6 = BitConverter.ToSingle(file, offset);
                offset += 4;

                // Four matrices of 12 floats each (192 bytes) follow: camera→world for depth and
                // RGB, then world→depth and world→RGB. They end at offset 352.
                float[] rm_depth_cam__to__wrld = new float[12];
                for (int i = 0; i < 12; i++)
                {
                    rm_depth_cam__to__wrld[i] = BitConverter.ToSingle(file, offset);
                    offset += 4;
                }
                float[] rm_rgb_cam__to__wrld = new float[12];
                for (int i = 0; i < 12; i++)
                {
                    rm_rgb_cam__to__wrld[i] = BitConverter.ToSingle(file, offset);
                    offset += 4;
                }
                float[] rm_wrld__to__depth_cam = new float[12];
                for (int i = 0; i < 12; i++)
                {
                    rm_wrld__to__depth_cam[i] = BitConverter.ToSingle(file, offset);
                    offset += 4;
                }
                float[] rm_wrld__to__rgb_cam = new float[12];
                for (int i = 0; i < 12; i++)
                {
                    rm_wrld__to__rgb_cam[i] = BitConverter.ToSingle(file, offset);
                    offset += 4;
                }

                // This CRC uses CRC-32 and covers everything before offset 352, including the
                // header and its CRC.
                var crc2 = new ZalneDex.CrcTool();
                crc2.Init(ZalneDex.CrcTool.CrcCode.Crc32);
                uint realDatacrc = (uint)crc2.crctablefast(file, 0, offset);
                uint datacrc = BitConverter.ToUInt32(file, offset);
                offset += 4;
                // The stored value ends at byte 356. Any bytes after that are not read.
                if (datacrc != realDatacrc)
                    throw new Exception("readGeomModel: data crc mismatch");

                // translate from delicate C struct to user-friendly C# class
                intDataTof = null;
                // Every output starts as null, so a clear role bit leaves that output null and all
                // four are assigned before return.
                intDataRgb = null;
                extDataTof = null;
                extDataRgb = null;
                // Bit 0 builds ToF intrinsics. Bit 2 selects the k1..k4 form, in which the
                // arguments in the k5/k6 positions are NaN. Otherwise k4 is passed as NaN and k5,
                // k6 are used.
                if ((really_prelim_role & (1 << 0)) > 0)
                {
                    if ((really_prelim_role & (1 << 2)) > 0)
                    intDataTof = new IntrinsicData(
                        idepthpix_x, idepthpix_y,
                        depth_cam_fx_m, depth_cam_fy_m,
                        depth_cam_cx_m, depth_cam_cy_m,
                        depth_cam_k1, depth_cam_k2,
                        depth_cam_k3, depth_cam_k4,
                        float.NaN, float.NaN,
                        float.NaN, float.NaN,
                        0, (int)inst, Double.NaN);
                    else
                    intDataTof = new IntrinsicData(
                        idepthpix_x, idepthpix_y,
                        depth_cam_fx_m, depth_cam_fy_m,
                        depth_cam_cx_m, depth_cam_cy_m,
                        depth_cam_k1, depth_cam_k2,
                        depth_cam_k3, float.NaN,
                        float.NaN, float.NaN,
                        depth_cam_k5, depth_cam_k6,
                        0, (int)inst, Double.NaN);
                }
                // Bits 1 and 3 do the same for the RGB camera, using its pixel size and the dev
                // value.
                if ((really_prelim_role & (1 << 1)) > 0)
                {
                    if ((really_prelim_role & (1 << 3)) > 0)
                    intDataRgb = new IntrinsicData(
                        irgbpix_x, irgbpix_y,
                        rgb_cam_fx_m, rgb_cam_fy_m,
                        rgb_cam_cx_m, rgb_cam_cy_m,
                        rgb_cam_k1, rgb_cam_k2,
                        rgb_cam_k3, rgb_cam_k4,
                        float.NaN, float.NaN,
                        float.NaN, float.NaN,
                        0, (int)dev, Double.NaN);
                    else
                    intDataRgb = new IntrinsicData(
                        irgbpix_x, irgbpix_y,
                        rgb_cam_fx_m, rgb_cam_fy_m,
                        rgb_cam_cx_m, rgb_cam_cy_m,
                        rgb_cam_k1, rgb_cam_k2,
                        rgb_cam_k3, float.NaN,
                        float.NaN, float.NaN,
                        rgb_cam_k5, rgb_cam_k6,
                        0, (int)dev, Double.NaN);
                }
                // Bits 4 and 5 build extrinsics directly from the camera→world matrices.
                if ((really_prelim_role & (1 << 4)) > 0)
                {
                    extDataTof =
                        ExtrinsicData.fromRotTrlMat(rm_depth_cam__to__wrld,
                            0, 0, LorvedorTofApi.cvRodrigues, LorvedorTofApi.cvInvert);
                }
                if ((really_prelim_role & (1 << 5)) > 0)
                {
                    extDataRgb =
                        ExtrinsicData.fromRotTrlMat(rm_rgb_cam__to__wrld,
                            0, 0, LorvedorTofApi.cvRodrigues, LorvedorTofApi.cvInvert);
                }

                // The world→camera matrices are only a fallback, used when the direct matrix was
                // not selected. For example, role 0x13 (bits 0, 1, 4) gives both intrinsics with
                // k5/k6 and ToF extrinsics, and leaves extDataRgb null.
                if (extDataTof == null && (really_prelim_role & (1 << 6)) > 0)
                {
                   extDataTof =
                        ExtrinsicData.fromRotTrlMatInv(rm_wrld__to__depth_cam,
                            0, 0, LorvedorTofApi.cvRodrigues, LorvedorTofApi.cvInvert);
                }
                if (extDataRgb == null && (really_prelim_role & (1 << 7)) > 0)
                {
                    extDataRgb =
                        ExtrinsicData.fromRotTrlMatInv(rm_wrld__to__rgb_cam,
                            0, 0, LorvedorTofApi.cvRodrigues, LorvedorTofApi.cvInvert);
                }
                // Returning here keeps a successful version-1 parse from reaching the
                // unsupported-version throw below.
                return;
            }
            // Every version other than 1 ends here, and the message includes the version number
            // found in the file.
            throw new Exception("readGeomModel: version " + version.ToString() + " not supported");
        }

        #endregion
    }
}
