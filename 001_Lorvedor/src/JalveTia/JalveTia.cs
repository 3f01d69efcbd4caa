/*
 * Computes per-pixel calibration tables from sequences of sensor frames, supplies one-way WPF
 * converters that turn a bound integer into a bool or a Visibility, and defines a discovery
 * settings struct. Both table builders follow the same steps: keep one channel, require at least
 * 50 frames, average them, and insist that every pixel was valid in every frame before building
 * the table. The converters form a chain: the Visibility converters call the bool logic in the
 * base class, and the most derived one only presets a value to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JalveTia.Classes;
using JalveTia.Structs;

namespace JalveTia {
    public static class Calibration {
        public static void calcFpnCompensation(string bltstreamFilename, string resultFilename) { }

        /// <summary>
        /// Builds the offset that moves the averaged raw phase to zero: each entry is the negated
        /// average. For example, a pixel averaging 120 yields -120. Frames are filtered to the
        /// Phase0 channel first, so other channels never reach the average.
        /// </summary>
        internal static List<double> calcFpn(IEnumerable<Frame> frames) {
            frames = Frame.retainChannel(frames, C.ChannelId.Phase0);
            if (frames.Count() < 50) {
                throw new Exception("At least 50 frames containing raw phase (0\u00B0) needed");
            }
            int[][] validPixels;
            Frame avg = Frame.average(frames, out _, out validPixels);
            // Each validPixels row must have a minimum equal to the frame count, so a single pixel
            // that was invalid in any one frame rejects the whole set.
            if (!validPixels.All(x => x.Min() == frames.Count())) {
                throw new Exception($"All of the {frames.Count()} averaged frames must contain 100% valid pixels!");
            }
            double[] data = avg.channels[0].getData<double>();
            List<double> res = new List<double>();
            for (int i = 0; i < data.Length; i++) {
                res.Add(-data[i]); // 0 - FrameValue[0]
            }
            return res;
        }

        /// <summary>
        /// Builds a table in which each entry is the channel maximum minus that pixel's averaged
        /// scaled distance. For example, with a maximum of 65535 and a pixel at 65000, the entry is
        /// 535. It uses the Distance channel and otherwise follows the same checks as calcFpn, plus
        /// handling of overflowing frames.
        /// </summary>
        internal static List<double> calcFppn(IEnumerable<Frame> frames) {
            frames = Frame.retainChannel(frames, C.ChannelId.Distance);
            if (frames.Count() < 50) {
                throw new Exception("At least 50 frames containing raw phase (0\u00B0) needed");
            }
            // Overflowing frames are removed once. If overflow remains after that, the set is
            // rejected instead of being averaged.
            if (Frame.hasOverflow(frames)) {
                frames = Frame.removeOverflow(frames);
            }
            if (Frame.hasOverflow(frames)) {
                throw new ArgumentException("The data is above noisy!");
            }
            int[][] validPixels;
            Frame avg = Frame.average(frames, out _, out validPixels);
            if (!validPixels.All(x => x.Min() == frames.Count())) {
                throw new Exception($"All of the {frames.Count()} averaged frames must contain 100% valid pixels!");
            }
            // Splits the unambiguous range into 65535 steps. For example, a range of 7.5 gives
            // about 0.000114 per step, and the average is divided by that step.
            double max = avg.channels[0].unambiguousRange / 65535d;
            Channel dist = avg.channels[0].divideBy(max);
            // The maximum comes from the rescaled channel, so it is on the same scale as the data
            // it is subtracted from.
            double unambiguousRange = dist.maxD;
            double[] data = dist.getData<double>();
            List<double> res = new List<double>();
            for (int i = 0; i < data.Length; i++) {
                res.Add(unambiguousRange - data[i]); // max - FrameValue[0]
            }
            return res;
        }

        public static void calcFppnCompensation(string bltstreamFilename, string resultFilename) { }

        /// <summary>
        /// Three integer coefficients kept together as one value.
        /// </summary>
        public struct TemperatureCompensationGradients {
            public int a;

            public int b;

            public int c;

            public TemperatureCompensationGradients(int a, int b, int c) {
                this.a = a;
                this.b = b;
                this.c = c;
            }
        }

        /// <summary>
        /// Pixel bounds of an area, given as a start corner and an end corner.
        /// </summary>
        public struct RegionOfInterest {
            public int startX;
            public int startY;
            public int endX;
            public int endY;

            public RegionOfInterest(int startX, int startY, int endX, int endY) {
                this.startX = startX;
                this.startY = startY;
                this.endX = endX;
                this.endY = endY;
            }
        }

        public static TemperatureCompensationGradients calcTemperatureCompensation(
            string[] bltstreamFilenames,
            double[] temperatures,
            RegionOfInterest roi) {
            return new TemperatureCompensationGradients(0, 0, 0);
        }

        public static float calcOffset(string bltstreamFilename, double realWorldDistance, RegionOfInterest roi) {
            return float.NaN;
        }

        public static void calcWigglingCompensation(
            string[] bltstreamFilenames,
            double[] realWorldDistances,
            RegionOfInterest roi,
            string[] resultFilenames) { }

        public static double measureFocus(byte[] serializedFrame, RegionOfInterest roi) {
            return 0.0;
        }

        /// <summary>
        /// A point given by three double coordinates.
        /// </summary>
        public struct Point3d {
            public double x;
            public double y;
            public double z;

            public Point3d(double x, double y, double z) {
                this.x = x;
                this.y = y;
                this.z = z;
            }
        }

        public static void calcIntrinsicCompensation(double[] cameraMatrix, double[] distortionCoefficients, string resultFilename) { }

        public static void calcExtrinsicCompensation(double[] rotationTranslationMatrix, string resultFilename) { }

        public static bool checkSensorQuality(string bltstreamFilename, double amplitudeReference, double toleranceAmplitude, double distanceReference, double toleranceDistance) {
            return false;
        }

        public static bool checkXYZQuality(string bltstreamFilename, Point3d[] pointsReference, double tolerance, out bool[] pointOk, out double[] deviation) {
            pointOk = null;
            deviation = null;
            return false;
        }

        public static bool checkLightProofness(string bltstreamFilename, double amplitudeMax) {
            return false;
        }
    }
}

namespace JalveTia.Classes {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// One-way int-to-bool converter. int.MinValue marks a property as unset, which is why every
    /// property defaults to it.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntToBoolConverter : IValueConverter {
        /// <summary>
        /// The value is unboxed to int, so a null or a non-int value throws. If any intNot property
        /// is set, the value matches only when it equals none of the set ones, and int1 to int3 are
        /// ignored. Otherwise the value matches when it equals int1, int2 or int3. With all
        /// defaults, only int.MinValue itself returns true.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            int val = (int)value;
            if (intNot01 != int.MinValue ||
                intNot02 != int.MinValue ||
                intNot03 != int.MinValue ||
                intNot04 != int.MinValue ||
                intNot05 != int.MinValue ||
                intNot06 != int.MinValue ||
                intNot07 != int.MinValue ||
                intNot08 != int.MinValue ||
                intNot09 != int.MinValue ||
                intNot10 != int.MinValue ||
                intNot11 != int.MinValue ||
                intNot12 != int.MinValue ||
                intNot13 != int.MinValue ||
                intNot14 != int.MinValue ||
                intNot15 != int.MinValue ||
                intNot16 != int.MinValue ||
                intNot17 != int.MinValue) {
                // Starts at true, and each set exclusion can only clear it. For example, with
                // intNot01 = 3 and intNot02 = 5, a value of 5 gives false and a value of 4 gives
                // true.
                bool res = true;
                if (intNot01 != int.MinValue) 
                    res &= !(val == intNot01);
                if (intNot02 != int.MinValue) 
                    res &= !(val == intNot02);
                if (intNot03 != int.MinValue) 
                    res &= !(val == intNot03);
                if (intNot04 != int.MinValue) 
                    res &= !(val == intNot04);
                if (intNot05 != int.MinValue) 
                    res &= !(val == intNot05);
                if (intNot06 != int.MinValue) 
                    res &= !(val == intNot06);
                if (intNot07 != int.MinValue) 
                    res &= !(val == intNot07);
                if (intNot08 != int.MinValue) 
                    res &= !(val == intNot08);
                if (intNot09 != int.MinValue) 
                    res &= !(val == intNot09);
                if (intNot10 != int.MinValue) 
                    res &= !(val == intNot10);
                if (intNot11 != int.MinValue) 
                    res &= !(val == intNot11);
                if (intNot12 != int.MinValue) 
                    res &= !(val == intNot12);
                if (intNot13 != int.MinValue) 
                    res &= !(val == intNot13);
                if (intNot14 != int.MinValue) 
                    res &= !(val == intNot14);
                if (intNot15 != int.MinValue) 
                    res &= !(val == intNot15);
                if (intNot16 != int.MinValue) 
                    res &= !(val == intNot16);
                if (intNot17 != int.MinValue) 
                    res &= !(val == intNot17);

                return res;
            } else {
                // An unset int1 to int3 still holds int.MinValue, so those comparisons only
                // succeed for that exact value.
                if (val == int1) return true;
                if (val == int2) return true;
                if (val == int3) return true;
                return false;
            }
        }

        /// <summary>
        /// Bindings that use this converter must be one-way, because any write back from the target
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Values that map to true when no exclusion is set.
        /// </summary>
        public int int1 { get; set; } = int.MinValue;
        public int int2 { get; set; } = int.MinValue;
        public int int3 { get; set; } = int.MinValue;
        /// <summary>
        /// Values that map to false. Setting any one of these switches the converter to exclusion
        /// mode.
        /// </summary>
        public int intNot01 { get; set; } = int.MinValue;
        public int intNot02 { get; set; } = int.MinValue;
        public int intNot03 { get; set; } = int.MinValue;
        public int intNot04 { get; set; } = int.MinValue;
        public int intNot05 { get; set; } = int.MinValue;
        public int intNot06 { get; set; } = int.MinValue;
        public int intNot07 { get; set; } = int.MinValue;
        public int intNot08 { get; set; } = int.MinValue;
        public int intNot09 { get; set; } = int.MinValue;
        public int intNot10 { get; set; } = int.MinValue;
        public int intNot11 { get; set; } = int.MinValue;
        public int intNot12 { get; set; } = int.MinValue;
        public int intNot13 { get; set; } = int.MinValue;
        public int intNot14 { get; set; } = int.MinValue;
        public int intNot15 { get; set; } = int.MinValue;
        public int intNot16 { get; set; } = int.MinValue;
        public int intNot17 { get; set; } = int.MinValue;
    }

    [ValueConversion(typeof(int), typeof(Visibility))]
    public class IntToVisibilityConverter : IntToBoolConverter {
        /// <summary>
        /// Reuses the base decision and maps false to Collapsed rather than Hidden, so an unmatched
        /// element takes no layout space.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            bool val = (bool)base.Convert(value, targetType, parameter, culture);
            return val ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    [ValueConversion(typeof(int), typeof(Visibility))]
    public class MlxEvkVgaVisibileConverter : IntToVisibilityConverter {
        /// <summary>
        /// Presets int1 to 12799 so the element shows only for that bound value. Setting any intNot
        /// property would still override this.
        /// </summary>
        public MlxEvkVgaVisibileConverter() {
            int1 = 12799; // VGA is 0x31FF
        }
    }
}

namespace JalveTia.Structs {
    using System.IO.Ports;
    using System.Net;

    /// <summary>
    /// Holds both network settings (broadcast and callback address with port) and serial settings
    /// (port name, baud rate, framing and transmitter address) in one value. Ports are ushort, so
    /// they cannot exceed 65535.
    /// </summary>
    public struct DiscoveryConfig {
        public C.InterfaceType deviceType;
        public IPAddress broadcastIpAddr;
        public ushort broadcastPort;
        public IPAddress callbackIpAddr;
        public ushort callbackPort;
        public string uartPortName;
        public uint uartBaudRate;
        public byte uartDataBits;
        public StopBits uartStopBits;
        public Parity uartParity;
        public byte uartTransmitterAddress;
    }
}
