/*
 * Defines the abstract pixel channel. It holds read-only capture properties and declares the typed
 * pixel, transform, render, statistics and metadata operations that each Channel<T> subclass
 * implements. The protected constructor fills every property either from an explicit argument or,
 * when a sentinel is passed, from a template channel, and clone relies on that same pattern. The
 * static helpers cut, average, bound, combine or compute phase and amplitude across several
 * channels. Several of them find the concrete Channel<T> by runtime type checks over ushort,
 * short, byte, int, float, double, sbyte and UInt32, and throw NotSupportedException for any other
 * pixel type. The JPEG helpers render through calcColor24 into a 32-bit GDI+ bitmap.
 */
using JalveTia.C;
using DataFormat = JalveTia.C.DataFormat;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using Invalidation = JalveTia.StaticClasses.Invalidation;
using ColorPalette = JalveTia.Enums.ColorPalette;
using Point = System.Windows.Point;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Media3D;

namespace JalveTia.Classes
{
    public abstract class Channel
    {
        #region read only properties
        // pixel information            
        public readonly ChannelId id;
        /// <summary>
        /// Zero when neither an explicit value nor a template channel is given to the constructor,
        /// as in Channel.empty. That is why pixelCount-style loops over xRes * yRes simply do
        /// nothing for such a channel.
        /// </summary>
        public readonly int xRes, yRes;
        public readonly Unit unit;
        // optional parameters
        public readonly int integrationTime;
        /// <summary>
        /// Used as the divisor of unambiguousRange, which is a double division. The constructor
        /// default of 0 therefore yields positive infinity there, not an exception.
        /// </summary>
        public readonly int modulationFrequency;
        /// <summary>
        /// current index of lens that was used for capturing
        /// 1 for RGB
        /// </summary>
        public readonly int lensIndex;
        /// <summary>
        /// current capturing flags
        /// </summary>
        public readonly uint flags;
        /// <summary>
        /// incrementing counter of current capturing sequence
        /// </summary>
        public readonly int sequenceCounter;
        /// <summary>
        /// current gain used for capturing
        /// </summary>
        public readonly uint gain;
        #endregion
        #region abstract properties
        public abstract DataFormat dataFormat { get; }
        #endregion
        #region abstract functions
        public abstract T getPixel<T>(int xy) where T : struct;
        public abstract T getPixel<T>(int x, int y) where T : struct;
        public abstract double getPixelIntrpl(double x, double y);
        public abstract MinMaxRange<T> getValidRange<T>() where T : struct;
        public abstract T[] getValuesToIgnore<T>() where T: struct;
        public abstract Invalidation.Reason[] reasonsToIgnore { get; }
        /// <summary>
        /// get lowest value
        /// </summary>
        /// <returns>Nullable</returns>
        public abstract Nullable<T> getMin<T>() where T : struct;
        /// <summary>
        /// get highest value
        /// </summary>
        /// <returns>Nullable</returns>
        public abstract Nullable<T> getMax<T>() where T : struct;
        public abstract bool minMaxDone();
        #region basic informations
        public abstract double avg { get; }
        public abstract double std { get; }
        public abstract int sct { get; }
        public abstract int pixelCount { get; }
        public abstract int bytesPerPixel { get; }
        public abstract Type pxType { get; }
        #endregion
        #region data changhing operations
        // returns -1 for a valid pixel, or an invalid one whose value is not to be ignored
        // returns the index into getValuesToIgnore/reasonsToIgnore for a pixel that should be ignored
        public abstract int isValidPixel(int index);
        public abstract bool isInvalidPixel(int index);
        /// <summary>
        /// The static list overloads below call these instance overloads once per channel, so each
        /// subclass decides how an out-of-range region is handled.
        /// </summary>
        public abstract Channel cutToRoi(int roiStartX, int roiStartY, int roiEndX, int roiEndY);
        public abstract Channel cutToRoi(Roi roi);
        public abstract Channel cutToRoi(int roiResX, int roiResY);
        public abstract Channel invalidate(Point start, Point end);
        public abstract Channel scaleDown(int step);
        public abstract Channel multiplyWith(double factor);
        public abstract Channel divideBy(double divisor);
        public abstract Channel applyThresholdLow(double threshold);        
        public abstract Channel abs();
        public abstract Channel invert();
        #endregion
        #region source check functions
        public abstract bool hasInvalidPixel { get; }
        public abstract bool hasBlackLine { get; }
        public abstract bool hasDeadLine { get; }
        #endregion
        #region data returning operations
        public abstract Channel mirrorAtYZPlane();
        public abstract Channel rotate180AroundZ();
        public abstract Channel alignWhiteWall();
        public abstract Channel undistort(UndistortionMap undistortionMap);
        public abstract int[] calcHistogramm(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids, out HistoData[] histoDatas, ref int xRes, int yRes);
        public abstract int[] calcBars(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids, out int xRes, int yRes);
        public abstract Bitmap generateBmp(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids);
        public abstract int[] calcColor24(ColorPalette colorPalette, MinMaxRange minMaxRange, string colorMapOfInvalids);
        public abstract Channel<Byte> toGray8();
        public abstract Channel<Byte> toGray8(double a, double b, double centerX, double centerY, int downscaleFactor, int upscaleFactor);
        public abstract T[] getData<T>() where T : struct;        
        #endregion
        #region cs operations
        internal abstract unsafe ChannelC* toChannelC();
        public abstract AvgStdCalc initAvgStdCalc<TResult>() where TResult : struct;
        public abstract void addTo(AvgStdCalc avgStdCalc);
        /// <summary>
        /// The per-pixel average hands in an array of firstCh.xRes * firstCh.yRes calculators, one
        /// per pixel. An implementation must therefore index it by flat pixel position and expects
        /// channels of the same resolution as the first one.
        /// </summary>
        public abstract void addSeparatelyTo(AvgStdCalc[] avgStdCalcs);
        /// <summary>
        /// Both JPEG helpers call this with no arguments to get the colour range for calcColor24,
        /// so the rendered contrast depends on what this default range covers.
        /// </summary>
        public abstract MinMaxRange initMinMaxRange();
        public abstract MinMaxRange initMinMaxRange(double min, double max);
        #endregion
        #region toString
        public abstract string pixelToString(int index, System.Globalization.CultureInfo culture = null);
        public abstract string dataLineToString(int line, string separator, System.Globalization.CultureInfo culture = null);
        public abstract string dataToString(string separator, System.Globalization.CultureInfo culture = null);
        public abstract string getPixelInfo(int[] pic, int x, int y);
        public abstract string getPixelInfo(int x1, int y1, int x2, int y2);
        public abstract string getPixelInfo(Channel chY, Channel chZ, int mousePosX_, int mousePosY_, int roiStartX, int roiStartY);
        public abstract string getReason(HistoData histoData);
        #endregion
        #endregion
        #region metadata properties
        public abstract Metadata[] metadata { get; }
        #endregion
        #region metadata functions
        public abstract Metadata getMetadata(MetadataId metadataId);
        public abstract Channel addMetadata(Metadata metadata);
        public abstract Channel removeMetadata(MetadataId metadataId);
        public abstract Channel removeAllMetadata();
        #endregion        
        #region offset functions
        public abstract Channel addOffset(double offset);
        public abstract Channel modulo(double modOp);
        public abstract Channel addOffsetModulo(Nullable<double> range = null);
        public abstract Channel[] calcXYZ(List<Vector3D> vectors);
        #endregion
        #region static properties
        /// <summary>
        /// empty channel object
        /// </summary>
        public static Channel empty => new Channel<byte>(null, ChannelId.Unknown, 0, 0, Unit.Unknown, 0, 0, 0, 0, 0, 0,
                    new byte[0], DataFormat.UInt8, new  MinMaxRange<byte>(0, 255), new byte[0], new Invalidation.Reason[0], new Metadata[0]);
        #endregion
        #region creation
        // generic, no data
        protected
        Channel(Channel channel, ChannelId id = ChannelId.Unknown, int xRes = -1, int yRes = -1, Unit unit = Unit.Unknown, 
            int integrationTime = -1, int modulationFrequency = -1, int lensIndex = -1, UInt32? flags = null, int sequenceCounter = -1, UInt32? gain = null)
        {
            // pixel information            
            if (id == ChannelId.Unknown)
            {
                // Every property here follows one rule: a sentinel argument (Unknown, -1 or null)
                // takes the template channel's value, or a fixed default when there is no
                // template. For example, xRes = -1 with a 320-wide template gives 320, and with a
                // null template gives 0. A consequence is that -1 can never be stored explicitly
                // in the int properties.
                if (channel == null)
                    this.id = ChannelId.Unknown;
                else
                    this.id = channel.id;
            }
            else
                this.id = id;

            if (xRes == -1)
            {
                if (channel == null)
                    this.xRes = 0;
                else
                    this.xRes = channel.xRes;
            }
            else
                this.xRes = xRes;

            if (yRes == -1)
            {
                if (channel == null)
                    this.yRes = 0;
                else
                    this.yRes = channel.yRes;
            }
            else
                this.yRes = yRes;

            // The default without a template is UnitLess, not Unknown. A result can therefore only
            // carry Unit.Unknown when it was copied from a template that already had it.
            if (unit == Unit.Unknown)
            {
                if (channel == null)
                    this.unit = Unit.UnitLess;
                else
                    this.unit = channel.unit;
            }
            else
                this.unit = unit;

            // optional parameters
            if (integrationTime == -1)
            {
                if (channel == null)
                    this.integrationTime = 0;
                else
                    this.integrationTime = channel.integrationTime;
            }
            else
                this.integrationTime = integrationTime;

            if (modulationFrequency == -1)
            {
                if (channel == null)
                    this.modulationFrequency = 0;
                else
                    this.modulationFrequency = channel.modulationFrequency;
            }
            else
                this.modulationFrequency = modulationFrequency;

            if (lensIndex == -1)
            {
                if (channel == null)
                    this.lensIndex = 0;
                else
                    this.lensIndex = channel.lensIndex;
            }
            else
                this.lensIndex = lensIndex;

            // Flags and gain use a nullable sentinel instead of -1, so every uint value, including
            // 0, can be passed explicitly. A null still means copy from the template, or 0 without
            // one.
            if (flags == null)
            {
                if (channel == null)
                    this.flags = 0;
                else
                    this.flags = channel.flags;
            }
            else
                this.flags = (UInt32)flags;

            if (sequenceCounter == -1)
            {
                if (channel == null)
                    this.sequenceCounter = 0;
                else
                    this.sequenceCounter = channel.sequenceCounter;
            }
            else
                this.sequenceCounter = sequenceCounter;

            if (gain == null)
            {
                if (channel == null)
                    this.gain = 0;
                else
                    this.gain = channel.gain;
            }
            else
                this.gain = (UInt32)gain;
        }
        /// <summary>
        /// Creates a channel of the same concrete pixel type, with this channel as template. Every
        /// argument left at its sentinel keeps this channel's value, so clone(xRes: 100) changes
        /// only the width. The data-related arguments are passed through untouched to the
        /// Channel&lt;T&gt; constructor.
        /// </summary>
        public Channel
        clone(ChannelId id = ChannelId.Unknown, int xRes = -1, int yRes = -1, Unit unit = Unit.Unknown, 
            int integrationTime = -1, int modulationFrequency = -1, int lensIndex = -1, UInt32? flags = null, int sequenceCounter = -1, UInt32? gain = null,
            Array data = null, DataFormat dataFormat = DataFormat.Unknown, MinMaxRange validRange = null, Array valuesToIgnore = null,
            Invalidation.Reason[] reasonsToIgnore = null, Metadata[] metadata = null)
        {
            // The untyped data, validRange and valuesToIgnore arguments are cast to the matched
            // element type. A null stays null, but an array or range of a different element type
            // throws InvalidCastException, e.g. a float[] passed to clone on a Channel<ushort>.
            Channel<ushort> chUshort = this as Channel<ushort>;            
            if (chUshort != null)
                return new Channel<ushort>(chUshort, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (ushort[])data, dataFormat, (MinMaxRange<ushort>)validRange, (ushort[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<short> chShort = this as Channel<short>;            
            if (chShort != null)
                return new Channel<short>(chShort, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (short[])data, dataFormat, (MinMaxRange<short>)validRange, (short[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<byte> chByte = this as Channel<byte>;            
            if (chByte != null)
                return new Channel<byte>(chByte, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (byte[])data, dataFormat, (MinMaxRange<byte>)validRange, (byte[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<int> chInt = this as Channel<int>;            
            if (chInt != null)
                return new Channel<int>(chInt, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (int[])data, dataFormat, (MinMaxRange<int>)validRange, (int[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<float> chFloat = this as Channel<float>;            
            if (chFloat != null)
                return new Channel<float>(chFloat, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (float[])data, dataFormat, (MinMaxRange<float>)validRange, (float[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<double> chDouble = this as Channel<double>;            
            if (chDouble != null)
                return new Channel<double>(chDouble, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (double[])data, dataFormat, (MinMaxRange<double>)validRange, (double[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<sbyte> chSB = this as Channel<sbyte>;            
            if (chSB != null)
                return new Channel<sbyte>(chSB, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (sbyte[])data, dataFormat, (MinMaxRange<sbyte>)validRange, (sbyte[])valuesToIgnore, reasonsToIgnore, metadata);

            Channel<UInt32> chUInt = this as Channel<UInt32>;            
            if (chUInt != null)
                return new Channel<UInt32>(chUInt, id, xRes, yRes, unit,
                    integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain,
                    (UInt32[])data, dataFormat, (MinMaxRange<UInt32>)validRange, (UInt32[])valuesToIgnore, reasonsToIgnore, metadata);

            // Reached only when the runtime type is none of the eight Channel<T> types tested
            // above.
            throw new NotSupportedException("ChannelBase: clone: unknown Pixel type!");
        }
        #endregion        
        #region helper/cast properties
        /// <summary>
        /// Converts the subclass's nullable minimum to NaN when there is none, so callers can use
        /// it directly in double arithmetic. Comparisons with NaN are always false, so callers
        /// should test with double.IsNaN.
        /// </summary>
        public double minD
        {
            get
            {
                Nullable<double> min = this.getMin<double>();
                return min == null ? Double.NaN : (double)min;
            }            
        }
        public double maxD
        {
            get
            {
                Nullable<double> max = this.getMax<double>();
                return max == null ? Double.NaN : (double) max;
            }
        }
        // distance of 2pi
        public double unambiguousRange => (1.49896229e+11 / modulationFrequency);
        #endregion
        #region helper/cast functions
        /// <summary>
        /// The step is the floor of xRes / 240. For example, xRes 640 gives 2 and xRes 1280 gives
        /// 5. Any width below 240 passes a step of 0 to scaleDown.
        /// </summary>
        public Channel scaleSensible() => scaleDown((int)Math.Floor(xRes / 240.0));
        /// <summary>
        /// The pixel type name is shortened by removing "System.", so a Channel&lt;ushort&gt;
        /// reports "pxType UInt16".
        /// </summary>
        public override string ToString() => "channelId " + id.ToString()
                + ", unit " + unit.ToString()
                + ", xRes " + xRes.ToString()
                + ", yRes " + yRes.ToString()                
                + ", sequenceCounter " + sequenceCounter.ToString()
                + ", lensIndex " + lensIndex.ToString()
                + ", pxType " + pxType.ToString().Replace("System.", "");

        public void saveToJpgFile(string filename)
        {
            // Renders with the default palette, a fresh default range and an empty
            // colorMapOfInvalids string. The result is expected to hold one packed colour int per
            // pixel, xRes * yRes values in total.
            int[] data = calcColor24(ColorPalette.Default, initMinMaxRange(), "");

            var bmp = new Bitmap(xRes, yRes, PixelFormat.Format32bppRgb);
            // With Format32bppRgb each row is exactly xRes * 4 bytes, so the flat int array can be
            // copied in one block without per-row stride handling.
            var bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, xRes, yRes), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
            // Copies data.Length ints from the start of the locked buffer. An array shorter than
            // xRes * yRes leaves the remaining pixels untouched, and a longer one would write past
            // the bitmap buffer.
            Marshal.Copy(data, 0, bmpData.Scan0, data.Length);
            bmp.UnlockBits(bmpData);            
            bmp.Save(filename, ImageFormat.Jpeg);
        }
        public Channel toColorChannelJpg()
        {
            // Same rendering as saveToJpgFile, but the encoded JPEG bytes are kept in memory and
            // wrapped in a byte channel instead of being written to a file.
            int[] data = calcColor24(ColorPalette.Default, initMinMaxRange(), "");

            // calc jpg
            Bitmap bmp = new Bitmap(xRes, yRes, PixelFormat.Format32bppRgb);
            BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, xRes, yRes), ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);
            Marshal.Copy(data, 0, bmpData.Scan0, data.Length);
            bmp.UnlockBits(bmpData);
            var memoryStream = new MemoryStream();
            // The returned channel stores these compressed bytes as its data with DataFormat.Jpeg.
            // Its xRes and yRes are still copied from this channel through the -1 sentinels, so
            // they describe the image size, not the data length. Id, unit and the capture
            // properties are inherited the same way.
            bmp.Save(memoryStream, ImageFormat.Jpeg); // get bytes

            // generate jpg channel            
            return new Channel<byte>(this, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null,
                            memoryStream.ToArray(), DataFormat.Jpeg, MinMaxRange<byte>.fullRange(), new byte[0], new Invalidation.Reason[0]);            
        }
        #endregion
        #region static helper functions
        /// <summary>
        /// Returns new channels in input order and leaves the input channels unchanged. Every
        /// channel is cut with the same resolution, whatever its own size.
        /// </summary>
        public static List<Channel> cutToRoi(IEnumerable<Channel> channels, int roiResX, int roiResY)
        {           
            // Count() enumerates the sequence once only to size the list, and the foreach then
            // enumerates it again, so a lazily built sequence runs twice.
            var newChannels = new List<Channel>(channels.Count());
            foreach (Channel channel in channels)
                newChannels.Add(channel.cutToRoi(roiResX, roiResY));

            return newChannels;
        }
        public static List<Channel> cutToRoi(IEnumerable<Channel> channels, int roiStartX, int roiStartY, int roiEndX, int roiEndY)
        {            
            var newChannels = new List<Channel>(channels.Count());
            foreach (Channel channel in channels)
                newChannels.Add(channel.cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY));

            return newChannels;
        }
        // due to averaging of multiple raw images        
        public static void average<T>(IEnumerable<Channel> channels, out T avg, out T std, out int sct) where T : struct
        {
            // These are the results left in place whenever the method returns early or catches
            // OutOfMemoryException. A caller can recognise a failed or empty run by sct == 0
            // together with the maximum value of T as std.
            avg = default(T);
            std = StaticClasses.Pix.maxValue<T>();
            sct = 0;

            try
            {
                if (channels == null || !channels.Any())
                    return;                

                // The channels are only processed when ChannelRef.check accepts them as a group.
                // On rejection the early defaults above are returned without any exception.
                if (!global::JalveTia.Classes.ChannelRef.check(channels))
                    return;

                // The accumulator is set up from the first channel only, and then every channel,
                // including the first, is added to it in sequence order.
                AvgStdCalc avgStdCalc = channels.First().initAvgStdCalc<T>();                
                foreach (var channel in channels)                
                    avgStdCalc.add(channel);
                
                // get result
                avgStdCalc.getResult<T>(out avg, out std, out sct);
            }
            catch (OutOfMemoryException) { }            
        }
        // due to averaging of multiple raw images        
        public static void average(IEnumerable<Channel> channels, out Channel avg, out double[] std, out int[] scts)
        {
            try
            {
                // A null or empty sequence, or one rejected by ChannelRef.check, produces
                // Channel.empty and zero-length arrays rather than null. Callers can therefore
                // read Length without a null check.
                if ((channels == null || !channels.Any()) || !global::JalveTia.Classes.ChannelRef.check(channels))
                {
                    avg = Channel.empty;
                    std = new double[0];
                    scts = new int[0];

                    return;
                }

                // one calculator per pixel
                Channel firstCh = channels.First();
                // The pixel count comes from the first channel alone. For example, three 2 x 2
                // channels give four calculators, and each of them receives three values, one from
                // each channel.
                int pixelCount = firstCh.xRes * firstCh.yRes;
                AvgStdCalc[] avgStDevCalcArray = new AvgStdCalc[pixelCount];
                for (int i = 0; i < pixelCount; ++i)
                    avgStDevCalcArray[i] = firstCh.initAvgStdCalc<double>();

                // add the pixel data of every channel to the corresponding calculator
                foreach (Channel channel in channels)
                    channel.addSeparatelyTo(avgStDevCalcArray);

                // Calc avg std sct
                double[] avgs = new double[pixelCount];
                std = new double[pixelCount];
                scts = new int[pixelCount];
                // Each calculator yields the mean, standard deviation and sample count of one
                // pixel. Per-pixel std and scts are returned as flat arrays, and the means become
                // a Float64 channel that takes id, size, unit and the capture properties from the
                // first channel. The valid range and values to ignore are also taken from the
                // first channel, converted to double.
                for (int i = 0; i < pixelCount; ++i)                
                    avgStDevCalcArray[i].getResult(out avgs[i], out std[i], out scts[i]);

                // return avg
                avg = new Channel<double>(firstCh, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null,
                    avgs, DataFormat.Float64, firstCh.getValidRange<double>(), firstCh.getValuesToIgnore<double>());
            }
            catch (OutOfMemoryException) { avg = Channel.empty; std = new double[0]; scts = new int[0]; }
        }
        public static void getMinMax<T>(IEnumerable<Channel> channels, out Nullable<T> min, out Nullable<T> max) where T : struct
        {
            // Both results start as null and stay null for a null or empty sequence or a rejected
            // group.
            max = min = default(Nullable<T>);
            if (channels == null || channels.Count() == 0)
                return;

            if (!global::JalveTia.Classes.ChannelRef.check(channels))
                return;

            List<T> mins = new List<T>(channels.Count());
            List<T> maxs = new List<T>(channels.Count());
            foreach (Channel channel in channels)
            {
                Nullable<T> currentMin = channel.getMin<T>();
                if (currentMin != null)
                    mins.Add((T)currentMin);

                Nullable<T> currentMax = channel.getMax<T>();
                if (currentMax != null)
                    maxs.Add((T)currentMax);
            }
            // Channels that report no minimum or no maximum are skipped. If every channel lacks
            // one of the two, both results stay null, even when the other list has values.
            if (mins.Count == 0 || maxs.Count == 0)
                return;
            // minimum of all minimum values and maximum of all maximum values        
            min = mins.Min();
            // The overall range is the smallest minimum and the largest maximum. For example,
            // minima {3, 5} and maxima {10, 12} give min 3 and max 12.
            max = maxs.Max();
        }
        // phase, amp
        public static void
        phaseAmpFromRaw(Channel phase0, Channel phase90, Channel phase180, Channel phase270, out Channel<double> phase, out Channel<double> phaseAlt, out Channel<double> amp)
        {
            // The four raw phase images must share one pixel type. The method tries each of the
            // eight types in turn and delegates to Channel<T>.phaseAmpFromRaw only when all four
            // cast to that type. A mixed set matches no branch.
            Channel<ushort> p0Ushort   = phase0   as Channel<ushort>;
            if (p0Ushort != null)
            {
                Channel<ushort> p90Ushort  = phase90  as Channel<ushort>;
                if (p90Ushort != null)
                {
                    Channel<ushort> p180Ushort = phase180 as Channel<ushort>;
                    if (p180Ushort != null)
                    {
                        Channel<ushort> p270Ushort = phase270 as Channel<ushort>;
                        if (p270Ushort != null)
                        {
                            Channel<ushort>.phaseAmpFromRaw(p0Ushort, p90Ushort, p180Ushort, p270Ushort, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<short> p0Short = phase0 as Channel<short>;
            if (p0Short != null)
            {
                Channel<short> p90Short = phase90 as Channel<short>;
                if (p90Short != null)
                {
                    Channel<short> p180Short = phase180 as Channel<short>;
                    if (p180Short != null)
                    {
                        Channel<short> p270Short = phase270 as Channel<short>;
                        if (p270Short != null)
                        {
                            Channel<short>.phaseAmpFromRaw(p0Short, p90Short, p180Short, p270Short, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<byte> p0Byte   = phase0   as Channel<byte>;
            if (p0Byte != null)
            {
                Channel<byte> p90Byte  = phase90  as Channel<byte>;
                if (p90Byte != null)
                {
                    Channel<byte> p180Byte = phase180 as Channel<byte>;
                    if (p180Byte != null)
                    {
                        Channel<byte> p270Byte = phase270 as Channel<byte>;
                        if (p270Byte != null)
                        {
                            Channel<byte>.phaseAmpFromRaw(p0Byte, p90Byte, p180Byte, p270Byte, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<int> p0Int   = phase0   as Channel<int>;
            if (p0Int != null)
            {
                Channel<int> p90Int  = phase90  as Channel<int>;
                if (p90Int != null)
                {
                    Channel<int> p180Int = phase180 as Channel<int>;
                    if (p180Int != null)
                    {
                        Channel<int> p270Int = phase270 as Channel<int>;
                        if (p270Int != null)
                        {
                            Channel<int>.phaseAmpFromRaw(p0Int, p90Int, p180Int, p270Int, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<float> p0Float   = phase0   as Channel<float>;
            if (p0Float != null)
            {
                Channel<float> p90Float  = phase90  as Channel<float>;
                if (p90Float != null)
                {
                    Channel<float> p180Float = phase180 as Channel<float>;
                    if (p180Float != null)
                    {
                        Channel<float> p270Float = phase270 as Channel<float>;
                        if (p270Float != null)
                        {
                            Channel<float>.phaseAmpFromRaw(p0Float, p90Float, p180Float, p270Float, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<double> p0Double   = phase0   as Channel<double>;
            if (p0Double != null)
            {
                Channel<double> p90Double  = phase90  as Channel<double>;
                if (p90Double != null)
                {
                    Channel<double> p180Double = phase180 as Channel<double>;
                    if (p180Double != null)
                    {
                        Channel<double> p270Double = phase270 as Channel<double>;
                        if (p270Double != null)
                        {
                            Channel<double>.phaseAmpFromRaw(p0Double, p90Double, p180Double, p270Double, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<sbyte> p0SB   = phase0   as Channel<sbyte>;
            if (p0SB != null)
            {
                Channel<sbyte> p90SB  = phase90  as Channel<sbyte>;
                if (p90SB != null)
                {
                    Channel<sbyte> p180SB = phase180 as Channel<sbyte>;
                    if (p180SB != null)
                    {
                        Channel<sbyte> p270SB = phase270 as Channel<sbyte>;
                        if (p270SB != null)
                        {
                            Channel<sbyte>.phaseAmpFromRaw(p0SB, p90SB, p180SB, p270SB, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            Channel<UInt32> p0UInt = phase0 as Channel<UInt32>;
            if (p0UInt != null)
            {
                Channel<UInt32> p90UInt = phase90 as Channel<UInt32>;
                if (p90UInt != null)
                {
                    Channel<UInt32> p180UInt = phase180 as Channel<UInt32>;
                    if (p180UInt != null)
                    {
                        Channel<UInt32> p270UInt = phase270 as Channel<UInt32>;
                        if (p270UInt != null)
                        {
                            Channel<UInt32>.phaseAmpFromRaw(p0UInt, p90UInt, p180UInt, p270UInt, out phase, out phaseAlt, out amp);
                            return;
                        }
                    }
                }
            }

            // Thrown for a mixed set of pixel types as well as for an unsupported one. The message
            // names only the type of phase0.
            throw new NotSupportedException("ChannelBase: avg! " + phase0.GetType()?.ToString());
        }
        #region combine
        /// <summary>
        /// The concrete type is chosen from the first element alone. Every other element is then
        /// cast to that type inside Select, so a differing element throws InvalidCastException only
        /// once Channel&lt;T&gt;.combine enumerates it.
        /// </summary>
        public static Channel combine(IEnumerable<Channel> channels, int channelsPerRow)
        {
            // A null or empty sequence returns null instead of a channel, unlike the averaging
            // helpers, which return Channel.empty.
            if (channels == null || channels.Count() == 0)
                return null;

            else if (channels.ElementAt(0) is Channel<ushort>)
                return Channel<ushort>.combine(channels.Select(x => (Channel<ushort>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<short>)
                return Channel<short>.combine(channels.Select(x => (Channel<short>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<byte>)
                return Channel<byte>.combine(channels.Select(x => (Channel<byte>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<int>)
                return Channel<int>.combine(channels.Select(x => (Channel<int>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<float>)
                return Channel<float>.combine(channels.Select(x => (Channel<float>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<double>)
                return Channel<double>.combine(channels.Select(x => (Channel<double>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<sbyte>)
                return Channel<sbyte>.combine(channels.Select(x => (Channel<sbyte>)x), channelsPerRow);
            else if (channels.ElementAt(0) is Channel<UInt32>)
                return Channel<UInt32>.combine(channels.Select(x => (Channel<UInt32>)x), channelsPerRow);
            else
                throw new NotSupportedException("ChannelBase: combine! ");
        }
        #endregion
        #region createScale
        /// <summary>
        /// Builds a linear gradient channel with no template, so all capture properties are zero.
        /// Flags and gain are also 0, since new uint() is 0.
        /// </summary>
        public static Channel<double> createScale(int xRes, int yRes, ChannelId id, double max = 1)
        {
            double[] data = new double[xRes * yRes];
            // A wider-than-tall scale runs horizontally. Square or taller sizes take the vertical
            // branch.
            if (xRes > yRes)
            {
                double val = 0;
                for (int x = 0; x < xRes; x++)
                {
                    for (int y = 0; y < yRes; y++)
                        data[x + (y * xRes)] = val;
                    // Each column steps up by max / xRes, starting from 0. With xRes 4 and max 1
                    // the columns read 0, 0.25, 0.5 and 0.75, so the value max itself is never
                    // reached.
                    val += max / xRes;
                }
            }
            else
            {
                // The vertical scale starts at max in the top row and steps down by max / yRes.
                // With yRes 4 and max 1 the rows read 1, 0.75, 0.5 and 0.25, so 0 is never
                // reached.
                double val = max;
                for (int y = 0; y < yRes; y++)
                {
                    for (int x = 0; x < xRes; x++)
                        data[x + (y * xRes)] = val;
                    val -= max / yRes;
                }
            }

            // Pixels are stored row by row at x + y * xRes. Both loops above fill the array with
            // that same index, so only the order of filling differs.
            return new Channel<double>(null, id, xRes, yRes, Unit.UnitLess, 0, 0, 0, new uint(), 0, new uint(), 
                data, DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Invalidation.Reason[0]);
        }
        #endregion
        #endregion        
    }
}
