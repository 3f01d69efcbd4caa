/*
 * Turns raw device data into display and selection values: a product name and serial text from a
 * pon string, a FrameMode from a set of channels, a channel choice split into an index or a
 * ChannelId, per-channel raw values that count as invalid with their colors, and a check on
 * register value text. All members are static, and the only state they share is the read-only pon
 * table that getProductIdentification reads. getValuesToIgnore builds new dictionaries on every
 * call, so callers may change the result without affecting later calls. None of the methods has to
 * be called before another.
 */
using ZalneDex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Lorvedor.JalveTia;
using Lorvedor.JalveTia.C;
using Lorvedor.JalveTia.Structs;

namespace Lorvedor.JalveTia
{
    public static class Helper
    {
        /// <summary>
        /// Keys are the first eight characters of a pon in the form ddd-dddd, and each maps to the
        /// DeviceType that product should report plus its display name. Several keys share one
        /// pair; for example, 150-2030 and 150-2031 both give Argos3dP310 and "Argos3D - P310". A
        /// duplicate key in this initializer would throw while the static class initializes, so
        /// each new entry needs an unused key.
        /// </summary>
        internal static readonly Dictionary<string, Tuple<DeviceType, string>> ponToProductNameDeviceType = new Dictionary<string, Tuple<DeviceType, string>>
        {
            { "150-2030", Tuple.Create(DeviceType.Argos3dP310, "Argos3D - P310") },
            { "150-2031", Tuple.Create(DeviceType.Argos3dP310, "Argos3D - P310") },
            { "150-2032", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P320") },
            { "150-2033", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P320") },
            { "150-2038", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P321") },
            { "150-2040", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P322") },
            { "150-2051", Tuple.Create(DeviceType.Argos3dP32x, "Argos3D - P323") },
            { "150-2037", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P330") },
            { "150-2042", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P331") },
            { "150-2052", Tuple.Create(DeviceType.Argos3dP33x, "Argos3D - P332") },
            { "909-2238", Tuple.Create(DeviceType.MhsCamera, "MHS Camera") },
            { "150-2049", Tuple.Create(DeviceType.TimUp19kS3Eth, "Argos3D - P220") },
            { "150-2050", Tuple.Create(DeviceType.TimUp19kS3Eth, "Argos3D - P220") },
            { "150-2206", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 L Eth") },
            { "170-2206", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 L Eth") },
            { "150-2207", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 P Eth") },
            { "170-2207", Tuple.Create(DeviceType.TimUp19kS3Eth, "TIM-UP-19k-S3 P Eth") },
            { "150-3053", Tuple.Create(DeviceType.TimUpIrs1125, "Argos3D - P230") },
            { "150-3058", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 L") },
            { "170-2208", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 L") },
            { "150-2209", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 P") },
            { "170-3055", Tuple.Create(DeviceType.TimUpIrs1125, "TIM-UP-IRS1125 P") },
            { "150-3001", Tuple.Create(DeviceType.Sentis3dM100, "Sentis3D - M100") },
            { "150-3010", Tuple.Create(DeviceType.Sentis3dM100, "Sentis3D - M120") },
            { "150-2063", Tuple.Create(DeviceType.Sentis3dP509, "Sentis3D - M521") },
            { "150-3042", Tuple.Create(DeviceType.Sentis3dP509, "Sentis3D - M521") },
            { "150-2020", Tuple.Create(DeviceType.Sentis3dP510, "Sentis3D - M520") },
            { "150-2060", Tuple.Create(DeviceType.Sentis3dP510, "Argos3D - P510 SKT") },
            { "150-3045", Tuple.Create(DeviceType.Sentis3dM530, "Sentis3D - M530") },
            { "150-2001", Tuple.Create(DeviceType.Argos3dP100, "Argos3D - P100") },
            { "160-0001", Tuple.Create(DeviceType.Argos3dP100, "Argos3D - P100") },
            { "909-2173", Tuple.Create(DeviceType.P320S, "Argos3D - P320S") },
            { "909-2166", Tuple.Create(DeviceType.GrabberBoard, "Grabber Board") },
            { "909-2169", Tuple.Create(DeviceType.Evk7512x, "Melexis Evaluation Kit QVGA") },
            { "909-2229", Tuple.Create(DeviceType.Evk75027, "Melexis Evaluation Kit VGA") },
            { "150-3050", Tuple.Create(DeviceType.MultiTofPlatformMlx, "multi-ToF platform") },
            { "150-3051", Tuple.Create(DeviceType.MultiTofPlatformMlx, "multi-ToF platform front end") },
            { "150-2201", Tuple.Create(DeviceType.TimUp19kS3Usb, "TIM-UP-19k-S3 USB") },
            { "170-2201", Tuple.Create(DeviceType.TimUp19kS3Usb, "TIM-UP-19k-S3 USB") },
            { "150-2220", Tuple.Create(DeviceType.EPC610TofModule, "EPC610 ToF module") },
            { "170-2220", Tuple.Create(DeviceType.EPC610TofModule, "EPC610 ToF module") }
        };

        /// <summary>
        /// Builds deviceName and serialNr from the pon text, the reported device type as an int,
        /// and a running number that is always printed as six zero-padded digits. The shape of the
        /// pon picks the serial format: with a third group the serial is pon-number, with only
        /// ddd-dddd it is pon-?-number, and otherwise it is the number alone. A table hit supplies
        /// the name, and a miss falls back to the name of the reported DeviceType. When the table's
        /// type and the reported type differ, the serial gets a trailing warning that names the
        /// reported type.
        /// </summary>
        public static void getProductIdentification(string pon, int deviceType, uint sequentialNr, out string deviceName, out string serialNr)
        {
            // A type of -1 returns a placeholder name and a null serial before any pon parsing, so
            // the pon is ignored in that case.
            if (deviceType == -1)
            {
                deviceName = "<reading device info..>";
                serialNr = null;
                return;
            }

            // A null pon becomes empty text, which matches neither pattern below and so ends in
            // the number-only serial.
            if (pon == null) pon = "";
            // Only the text before the first slash is kept, then trimmed; for example, "150-2032-1
            // / A" becomes "150-2032-1".
            if (pon.Contains("/"))
            {
                try { pon = pon.Split('/')[0].Trim(); }
                catch { pon = ""; }
            }
            // The longer form ddd-dddd-d is tested first because any text that matches it also
            // matches the shorter ddd-dddd pattern below.
            if (Regex.IsMatch(pon, @"\d{3}-\d{4}-\d"))
            {
                // The first eight characters form the table key, for example "150-2032" from
                // "150-2032-1".
                string partialPon = pon.Substring(0, 8);
                if (ponToProductNameDeviceType.ContainsKey(partialPon))
                {
                    var tpl = ponToProductNameDeviceType[partialPon];
                    // Example: pon "150-2032-1", sequentialNr 42 and a reported type of
                    // Argos3dP32x give the name "Argos3D - P320" and the serial
                    // "150-2032-1-000042". Any other reported type gives the same name with the
                    // warning appended.
                    if (deviceType != -1 && tpl.Item1 != (DeviceType)deviceType)
                    {
                        deviceName = tpl.Item2;
                        // The name still comes from the table, and only the serial carries the
                        // mismatch, so both the expected product and the reported type stay
                        // visible.
                        serialNr = $"{pon}-{sequentialNr:D6}  (!! Device Type {((DeviceType)deviceType).getNameAndHex()} !!)";
                    }
                    else
                    {
                        deviceName = tpl.Item2;
                        serialNr = $"{pon}-{sequentialNr:D6}";
                    }
                }
                else
                {
                    // For an unknown prefix, the name comes from the reported DeviceType through
                    // getName, and the full pon still leads the serial.
                    deviceName = ((DeviceType)deviceType).getName();
                    serialNr = $"{pon}-{sequentialNr:D6}";
                }
            }
            else if (Regex.IsMatch(pon, @"\d{3}-\d{4}"))
            {
                // Here the whole pon is the key. For example, "150-2030" with sequentialNr 7 gives
                // the serial "150-2030-?-000007", where the "?" fills the place of the missing
                // third group.
                if (ponToProductNameDeviceType.ContainsKey(pon))
                {
                    var tpl = ponToProductNameDeviceType[pon];
                    if (deviceType != -1 && tpl.Item1 != (DeviceType)deviceType)
                    {
                        deviceName = tpl.Item2;
                        // This is the same mismatch warning as in the full form, placed after the
                        // "?" group.
                        serialNr = $"{pon}-?-{sequentialNr:D6}  (!! Device Type {((DeviceType)deviceType).getNameAndHex()} !!)";
                    }
                    else
                    {
                        deviceName = tpl.Item2;
                        serialNr = $"{pon}-?-{sequentialNr:D6}";
                    }
                }
                else
                {
                    deviceName = ((DeviceType)deviceType).getName();
                    serialNr = $"{pon}-?-{sequentialNr:D6}";
                }
            }
            else
            {
                // Text that matches neither pattern, including an empty pon, yields only the
                // six-digit number; for example, 42 becomes "000042".
                deviceName = ((DeviceType)deviceType).getName();
                serialNr = $"{sequentialNr:D6}";
            }
        }

        /// <summary>
        /// Checks the channel set against a fixed list of combinations, one by one, using
        /// Utils.areEqualIgnoreOrder, and returns the FrameMode of the first one that matches.
        /// Several combinations share a mode; for example, Distance and Amplitude with either one
        /// or two Color entries both give DistAmpColor. A new combination therefore needs its own
        /// branch even when its mode already exists.
        /// </summary>
        public static FrameMode getFrameMode(IEnumerable<ChannelId> channels)
        {
            if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Amplitude }))
            {
                return FrameMode.DistAmp;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Z, ChannelId.Amplitude }))
            {
                return FrameMode.ZAmp;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Color }))
            {
                return FrameMode.DistAmpColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Color, ChannelId.Color }))
            {
                // A second Color entry is listed as a separate case rather than covered by the one
                // above, and it returns the same mode.
                return FrameMode.DistAmpColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Flags }))
            {
                return FrameMode.DistAmpFlags;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Color }))
            {
                return FrameMode.DistColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Color, ChannelId.Color }))
            {
                return FrameMode.DistColor;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.GrayScale }))
            {
                return FrameMode.Intensities;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Phase0, ChannelId.Phase90, ChannelId.Phase180, ChannelId.Phase270 }))
            {
                return FrameMode.RawPhases;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z }))
            {
                return FrameMode.XYZ;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude }))
            {
                return FrameMode.XYZAmp;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude, ChannelId.Flags }))
            {
                return FrameMode.XYZAmpFlags;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Amplitude, ChannelId.Balance }))
            {
                return FrameMode.DistAmpBalance;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Color }))
            {
                return FrameMode.XYZColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Color, ChannelId.Color }))
            {
                return FrameMode.XYZColor;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance }))
            {
                return FrameMode.Dist;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Distance, ChannelId.Confidence }))
            {
                return FrameMode.DistConfExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.Amplitude }))
            {
                return FrameMode.Amp;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.Amplitude }))
            {
                return FrameMode.RawdistAmp;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase }))
            {
                // Sets of one to eight RawPhase entries are each listed here in turn, and all of
                // them give RawPhasesExt.
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase, ChannelId.RawPhase }))
            {
                return FrameMode.RawPhasesExt;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.RawI, ChannelId.RawQ }))
            {
                return FrameMode.RawQI;
            }

            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Confidence, ChannelId.Color }))
            {
                return FrameMode.XYZConfColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Confidence, ChannelId.Color, ChannelId.Color }))
            {
                return FrameMode.XYZConfColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude, ChannelId.Color }))
            {
                return FrameMode.XYZConfColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude, ChannelId.Color, ChannelId.Color }))
            {
                return FrameMode.XYZConfColor;
            }
            else if (Utils.areEqualIgnoreOrder(channels, new[] { ChannelId.X, ChannelId.Y, ChannelId.Z, ChannelId.Amplitude, ChannelId.Color, ChannelId.Color, ChannelId.Color, ChannelId.Color }))
            {
                return FrameMode.XYZAmpColorOverlay;
            }
            else
            {
                // This branch is reached when no listed combination matches, so callers get
                // CurrentConfig instead of an error.
                return FrameMode.CurrentConfig;
            }
        }

        /// <summary>
        /// Parses a channel choice into either an index or a ChannelId, and the output that is not
        /// used is set to -1 or ChannelId.Invalid. The accepted forms are "#index: Name" (which
        /// fills both outputs), "#3", "#Amplitude", "3" and "amplitude". Text that parses as
        /// neither gives -1 and Invalid.
        /// </summary>
        public static void splitChannelSelection(string channelByIndexOrName, out int channelByIndex, out ChannelId channelByName)
        {
            // A null choice gives -1 and Invalid without throwing.
            if (channelByIndexOrName == null)
            {
                channelByIndex = -1;
                channelByName = ChannelId.Invalid;
                return;
            }
            // Trimming first lets text with surrounding spaces, such as "  #1:Z  ", still match
            // the anchored pattern below.
            channelByIndexOrName = channelByIndexOrName.Trim();
            // The anchored pattern requires '#', digits, a colon and one word, with spaces allowed
            // around the digits and the colon.
            if (System.Text.RegularExpressions.Regex.IsMatch(channelByIndexOrName, @"^#\s*\d+\s*:\s*\w+$"))
            {
                // eg "#0: Distance"
                channelByIndexOrName = channelByIndexOrName.Substring(1);
                // The pattern allows exactly one colon, and \w+ contains none, so the split always
                // gives two parts. For example, "#2 : z" becomes "2 : z", then "2 " and " z",
                // giving index 2 and ChannelId Z.
                var split = channelByIndexOrName.Split(':');
                // Each half is parsed on its own, so an index that overflows int becomes -1 while
                // a valid name is still kept.
                if (!int.TryParse(split[0].Trim(), out channelByIndex))
                {
                    channelByIndex = -1;
                }
                // Name parsing ignores case, so "distance" and "DISTANCE" both give
                // ChannelId.Distance.
                if (!Enum.TryParse<ChannelId>(split[1].Trim(), true, out channelByName))
                {
                    channelByName = ChannelId.Invalid;
                }
            }
            else if (channelByIndexOrName.StartsWith("#"))
            {
                // The '#' is removed and the rest is parsed the same way as the plain case below;
                // int.TryParse also accepts a leading space, so "# 7" gives index 7.
                channelByIndexOrName = channelByIndexOrName.Substring(1);

                // The index is tried before the name, so "#5" is always an index even though
                // Enum.TryParse would also accept numeric text.
                if (int.TryParse(channelByIndexOrName, out channelByIndex))
                {
                    channelByName = ChannelId.Invalid;
                }
                else if (Enum.TryParse<ChannelId>(channelByIndexOrName, true, out channelByName))
                {
                    channelByIndex = -1;
                }
                else // invalid
                {
                    channelByIndex = -1;
                    channelByName = ChannelId.Invalid;
                }
            }
            else
            {
                // The same order applies without '#': "4" becomes index 4, and "distance" becomes
                // ChannelId.Distance.
                if (int.TryParse(channelByIndexOrName, out channelByIndex))
                {
                    channelByName = ChannelId.Invalid;
                }
                else if (Enum.TryParse<ChannelId>(channelByIndexOrName, true, out channelByName))
                {
                    channelByIndex = -1;
                }
                else // invalid
                {
                    channelByIndex = -1;
                    channelByName = ChannelId.Invalid;
                }
            }
        }

        /// <summary>
        /// Returns two new dictionaries with the same keys: the channels listed below plus
        /// Amplitude, Distance, Z and Flags. The first holds the raw values that count as invalid
        /// for the given device type, and the second pairs each such value with an r, g, b color.
        /// colorMapOfInvalids chooses the colors by an exact, case-sensitive match:
        /// "preset:RedGreenBlue" for the preset, "none" for no colors, and any other text,
        /// including null, for the gray-scale default. The device type only changes the Distance, Z
        /// and Flags entries.
        /// </summary>
        internal static Tuple<Dictionary<ChannelId, double[]>, Dictionary<ChannelId, ColorValuePair[]>> getValuesToIgnore(int deviceType, string colorMapOfInvalids)
        {
            // Each channel listed here gets an empty list. Amplitude, Distance, Z and Flags must
            // stay out of this list, because Dictionary.Add below throws on a key that already
            // exists.
            var defValues = new Dictionary<ChannelId, double[]>
                                {
                                    {ChannelId.Invalid, new double[0]},
                                    {ChannelId.Unknown, new double[0]},

                                    {ChannelId.Ambient, new double[0]},
                                    {ChannelId.Confidence, new double[0]},
                                    {ChannelId.GrayScale, new double[0]},

                                    {ChannelId.Phase, new double[0]},
                                    {ChannelId.Phase0, new double[0]},
                                    {ChannelId.Phase90, new double[0]},
                                    {ChannelId.Phase180, new double[0]},
                                    {ChannelId.Phase270, new double[0]},

                                    {ChannelId.RawPhase, new double[0]},
                                    {ChannelId.RawQ, new double[0]},
                                    {ChannelId.RawI, new double[0]},

                                    {ChannelId.Color, new double[0]},
                                    {ChannelId.Test, new double[0]},

                                    {ChannelId.X, new double[0]},
                                    {ChannelId.Y, new double[0]},
                                    {ChannelId.Balance, new double[0]},

                                    {ChannelId.Custom01, new double[0]},
                                    {ChannelId.Custom02, new double[0]},
                                    {ChannelId.Custom03, new double[0]},
                                    {ChannelId.Custom04, new double[0]},
                                    {ChannelId.Custom05, new double[0]},
                                    {ChannelId.Custom06, new double[0]},
                                    {ChannelId.Custom07, new double[0]},
                                    {ChannelId.Custom08, new double[0]},
                                    {ChannelId.Custom09, new double[0]},
                                    {ChannelId.Custom10, new double[0]}
                                };

            // This list mirrors the one above key for key so that both dictionaries end up with
            // the same keys, so a channel added to one list also needs adding to the other.
            var defValuesToColorMap = new Dictionary<ChannelId, ColorValuePair[]>
                                          {
                                              {ChannelId.Invalid, new ColorValuePair[0]},
                                              {ChannelId.Unknown, new ColorValuePair[0]},

                                              {ChannelId.Ambient, new ColorValuePair[0]},
                                              {ChannelId.Confidence, new ColorValuePair[0]},
                                              {ChannelId.GrayScale, new ColorValuePair[0]},

                                              {ChannelId.Phase, new ColorValuePair[0]},
                                              {ChannelId.Phase0, new ColorValuePair[0]},
                                              {ChannelId.Phase90, new ColorValuePair[0]},
                                              {ChannelId.Phase180, new ColorValuePair[0]},
                                              {ChannelId.Phase270, new ColorValuePair[0]},

                                              {ChannelId.RawPhase, new ColorValuePair[0]},
                                              {ChannelId.RawQ, new ColorValuePair[0]},
                                              {ChannelId.RawI, new ColorValuePair[0]},

                                              {ChannelId.Color, new ColorValuePair[0]},
                                              {ChannelId.Test, new ColorValuePair[0]},

                                              {ChannelId.X, new ColorValuePair[0]},
                                              {ChannelId.Y, new ColorValuePair[0]},
                                              {ChannelId.Balance, new ColorValuePair[0]},

                                              {ChannelId.Custom01, new ColorValuePair[0]},
                                              {ChannelId.Custom02, new ColorValuePair[0]},
                                              {ChannelId.Custom03, new ColorValuePair[0]},
                                              {ChannelId.Custom04, new ColorValuePair[0]},
                                              {ChannelId.Custom05, new ColorValuePair[0]},
                                              {ChannelId.Custom06, new ColorValuePair[0]},
                                              {ChannelId.Custom07, new ColorValuePair[0]},
                                              {ChannelId.Custom08, new ColorValuePair[0]},
                                              {ChannelId.Custom09, new ColorValuePair[0]},
                                              {ChannelId.Custom10, new ColorValuePair[0]}
                                          };

            // Amplitude is the same for every device: 65535 is invalid and is drawn black (0, 0,
            // 0) whatever colorMapOfInvalids says.
            defValues.Add(ChannelId.Amplitude, new[] { 65535.0 });
            defValuesToColorMap.Add(ChannelId.Amplitude, new[] { new ColorValuePair { value = 65535.0, r = 0, g = 0, b = 0 } });

            // Each case adds Distance, Z and Flags to both dictionaries exactly once, so every
            // device type, unknown ones included, gets the same set of keys.
            switch (deviceType)
            {
                // Types with Distance and Z
                case (int)DeviceType.Argos3dP100:
                case (int)DeviceType.Argos3dP310:
                case (int)DeviceType.Argos3dP32x:
                case (int)DeviceType.Argos3dP33x:
                case (int)DeviceType.Sentis3dP510:
                case (int)DeviceType.Sentis3dP509:
                case (int)DeviceType.Argos3dP230:
                case (int)DeviceType.Sentis3dM100:
                case (int)DeviceType.Sentis3dM521:
                case (int)DeviceType.TimUpIrs1125:
                case (int)DeviceType.Sentis3dM530:
                case (int)DeviceType.TimUp19kS3L:
                case (int)DeviceType.TimUp19kS3P:
                case (int)DeviceType.TimUp19kS3L2:
                case (int)DeviceType.Argos3dP220:
                case (int)DeviceType.Argos3dP323:
                case (int)DeviceType.Argos3dP321s:
                case (int)DeviceType.Argos3dP322s:
                case (int)DeviceType.EpcS1Vga:
                case (int)DeviceType.EpcS1Qvga:
                case (int)DeviceType.MultiTof_Master:
                case (int)DeviceType.MultiTof_Sensor:
                case (int)DeviceType.EpcE1Evk:
                    // Distance ignores 0, 1 and 65535, and Z ignores 0, 32767, -1 and 1. The color
                    // arrays below list their pairs in the same value order.
                    defValues.Add(ChannelId.Distance, new[] { 0.0, 1.0, 65535.0 });
                    defValues.Add(ChannelId.Z, new[] { 0.0, 32767.0, -1.0, 1.0 });
                    defValues.Add(ChannelId.Flags, new double[0]);

                    // In this preset, Distance 0 is drawn red, 1 blue and 65535 green; Z uses red
                    // for 0, green for 32767 and -1, and blue for 1.
                    if (colorMapOfInvalids == "preset:RedGreenBlue")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 255, g = 0, b = 0 }, new ColorValuePair { value = 1.0, r = 0, g = 0, b = 255 }, new ColorValuePair { value = 65535.0, r = 0, g = 255, b = 0 } });
                        defValuesToColorMap.Add(ChannelId.Z, new[] { new ColorValuePair { value = 0.0, r = 255, g = 0, b = 0 }, new ColorValuePair { value = 32767.0, r = 0, g = 255, b = 0 }, new ColorValuePair { value = -1.0, r = 0, g = 255, b = 0 }, new ColorValuePair { value = 1.0, r = 0, g = 0, b = 255 } });
                    }
                    else if (colorMapOfInvalids == "none")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new ColorValuePair[0]);
                        defValuesToColorMap.Add(ChannelId.Z, new ColorValuePair[0]);
                    }
                    else
                    {
                        // The gray-scale default draws 0 white, 1 mid gray (128) and 65535 black.
                        // Z uses the same scheme, with 32767 and -1 drawn black.
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 255, g = 255, b = 255 }, new ColorValuePair { value = 1.0, r = 128, g = 128, b = 128 }, new ColorValuePair { value = 65535.0, r = 0, g = 0, b = 0 } });
                        defValuesToColorMap.Add(ChannelId.Z, new[] { new ColorValuePair { value = 0.0, r = 255, g = 255, b = 255 }, new ColorValuePair { value = 32767.0, r = 0, g = 0, b = 0 }, new ColorValuePair { value = -1.0, r = 0, g = 0, b = 0 }, new ColorValuePair { value = 1.0, r = 128, g = 128, b = 128 } });
                    }
                    defValuesToColorMap.Add(ChannelId.Flags, new ColorValuePair[0]);
                    break;

                // Types with Distance and DCS
                case (int)DeviceType.TimUp19kS3Eth:
                case (int)DeviceType.TimUp19kS3Usb:
                case (int)DeviceType.EPC610TofModule:
                    // Here only 0 is invalid for Distance and Z, while Flags ignores the values 1
                    // through 31. Flags gets no color pairs, so those flag values are ignored
                    // without any color entry.
                    defValues.Add(ChannelId.Distance, new[] { 0.0 });
                    defValues.Add(ChannelId.Z, new[] { 0.0 });
                    defValues.Add(ChannelId.Flags, new[] { 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.0, 8.0, 9.0, 10.0, 11.0, 12.0, 13.0, 14.0, 15.0, 16.0, 17.0, 18.0, 19.0, 20.0, 21.0, 22.0, 23.0, 24.0, 25.0, 26.0, 27.0, 28.0, 29.0, 30.0, 31.0 });

                    if (colorMapOfInvalids == "preset:RedGreenBlue")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 255, g = 0, b = 0 } });
                        defValuesToColorMap.Add(ChannelId.Z, new[] { new ColorValuePair { value = 0.0, r = 255, g = 0, b = 0 } });
                    }
                    else if (colorMapOfInvalids == "none")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new ColorValuePair[0]);
                        defValuesToColorMap.Add(ChannelId.Z, new ColorValuePair[0]);
                    }
                    else
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 0, g = 0, b = 0 } });
                        defValuesToColorMap.Add(ChannelId.Z, new[] { new ColorValuePair { value = 0.0, r = 0, g = 0, b = 0 } });
                    }
                    defValuesToColorMap.Add(ChannelId.Flags, new ColorValuePair[0]);
                    break;

                // Types with Distance only
                case (int)DeviceType.Timof2kEth:
                case (int)DeviceType.Tim100Eth:
                    // Distance ignores 0 and 65535. Z and Flags have no invalid values, so their
                    // color arrays stay empty whatever colorMapOfInvalids says.
                    defValues.Add(ChannelId.Distance, new[] { 0.0, 65535.0 });
                    defValues.Add(ChannelId.Z, new double[0]);
                    defValues.Add(ChannelId.Flags, new double[0]);

                    if (colorMapOfInvalids == "preset:RedGreenBlue")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 255, g = 0, b = 0 }, new ColorValuePair { value = 65535.0, r = 0, g = 255, b = 0 } });
                    }
                    else if (colorMapOfInvalids == "none")
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new ColorValuePair[0]);
                    }
                    else
                    {
                        defValuesToColorMap.Add(ChannelId.Distance, new[] { new ColorValuePair { value = 0.0, r = 255, g = 255, b = 255 }, new ColorValuePair { value = 65535.0, r = 0, g = 0, b = 0 } });
                    }
                    defValuesToColorMap.Add(ChannelId.Z, new ColorValuePair[0]);
                    defValuesToColorMap.Add(ChannelId.Flags, new ColorValuePair[0]);
                    break;

                default:

                    // Unlisted device types, including -1, ignore nothing on Distance, Z or Flags,
                    // and only Amplitude keeps its 65535 entry.
                    defValues.Add(ChannelId.Distance, new double[0]);
                    defValues.Add(ChannelId.Z, new double[0]);
                    defValues.Add(ChannelId.Flags, new double[0]);
                    defValuesToColorMap.Add(ChannelId.Distance, new ColorValuePair[0]);
                    defValuesToColorMap.Add(ChannelId.Z, new ColorValuePair[0]);
                    defValuesToColorMap.Add(ChannelId.Flags, new ColorValuePair[0]);
                    break;
            }

            // Item1 holds the invalid values and Item2 the colors, and both are new objects on
            // every call.
            return new Tuple<Dictionary<ChannelId, double[]>, Dictionary<ChannelId, ColorValuePair[]>>(defValues, defValuesToColorMap);
        }

        /// <summary>
        /// Returns true for either a single hex value with a lowercase "0x" prefix that fits in 64
        /// unsigned bits, or one or more space-separated numbers that each parse as double. Null,
        /// empty or blank text returns false.
        /// </summary>
        public static bool isValidRegisterValue(string value)
        {
            if (value == null) return false;

            #region Check space separated list of integer/double values
            // Leading and trailing spaces are dropped before splitting, so " 5 " counts as one
            // value, while blank text becomes one empty token that fails to parse.
            value = value.Trim();
            // Runs of spaces collapse to one, so the split below yields no empty tokens. A tab
            // between numbers is not a separator and leaves them in one token, which then fails to
            // parse.
            while (value.Contains("  "))
            {
                value = value.Replace("  ", " ");
            }
            var values = value.Split(' ');
            // The hex path is taken only for exactly one token that starts with lowercase "0x".
            // Input such as "0x10 5" goes to the double loop, where "0x10" fails and the whole
            // value is rejected, and "0X10" fails there as well.
            if (values.Length == 1 && values[0].StartsWith("0x"))
            {
                // single value in hexadecimal notation
                try
                {
                    // Convert.ToUInt64 with base 16 accepts the "0x" prefix, and invalid digits or
                    // a value beyond UInt64.MaxValue throw, which is reported as false. The parsed
                    // number itself is not used.
                    var v = Convert.ToUInt64(values[0], 16);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
            else
            {
                for (int i = 0; i < values.Length; ++i)
                {
                    double v;
                    // double.TryParse here uses the current culture, so whether text such as "1,5"
                    // passes depends on the machine's number settings.
                    if (!double.TryParse(values[i], out v))
                    {
                        return false;
                    }
                }
                // Split always returns at least one token, so reaching this line means every token
                // parsed as a number.
                return true;
            }
            #endregion
        }
    }
}
