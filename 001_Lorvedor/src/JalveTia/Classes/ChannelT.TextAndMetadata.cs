/*
 * Provides per-pixel statistics, text output and metadata handling for a channel whose pixels are
 * stored in the typed array data_. Statistics work from data_ together with validRange and
 * valuesToIgnore: getAvgStd hands the whole channel to an AvgStdCalc, and getMinMax picks a branch
 * from the runtime types of data_ and validRange, skips invalid pixels and sets minMaxDone_. Pixel
 * lookups use the flat index x + y * xRes, shared by the string builders and the getPixelInfo
 * overloads, which report a single value, a difference between two pixels or a 3D distance. The
 * metadata methods leave metadata_ untouched and return a new Channel<TPix> built from this one
 * with a freshly built metadata array.
 */
using ZalneDex;
using JalveTia.C;
using JalveTia.StaticClasses;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using static ZalneDex.Utils;

namespace JalveTia.Classes
{
    public partial class Channel<TPix> : Channel where TPix : struct
    {
        #region Data handling

        /// <summary>
        /// Feeds each pixel into its own accumulator, so avgStdCalcs[pix] receives only data_[pix];
        /// calling this on several equally sized channels with one array builds statistics for each
        /// pixel position separately.
        /// </summary>
        public override void addSeparatelyTo(AvgStdCalc[] avgStdCalcs)
        {
            // An empty channel returns before the null check, so a null array is accepted when
            // pixelCount is 0.
            if (pixelCount == 0)
                return;

            if (avgStdCalcs == null)
                throw new NotSupportedException("Channel: addSeparatelyTo: avgStdCalcs is null!");

            // The array must match the pixel count exactly, e.g. a 640 x 480 channel needs 307200
            // accumulators.
            if (avgStdCalcs.Length != pixelCount)
                throw new NotSupportedException($"Channel: addSeparatelyTo: avgStdCalcs count is {avgStdCalcs.Length}, pixelCount is {pixelCount}!");

            // Each entry must be an AvgStdCalc<TPix, double> for this pixel type; a mismatched
            // entry throws, but pixels before it have already been added, so their accumulators
            // stay changed.
            for (int pix = 0; pix < pixelCount; pix++)
                if (avgStdCalcs[pix] is AvgStdCalc<TPix, double> avgStdCalc)
                    avgStdCalc.add(data_[pix]);
                else
                    throw new NotSupportedException($"Channel: addSeparatelyTo! {avgStdCalcs[0].GetType()}");
        }

        /// <summary>
        /// Builds a fresh accumulator from validRange and valuesToIgnore, adds the whole channel in
        /// one call and returns its average, standard deviation and sct.
        /// </summary>
        void getAvgStd(out double avg, out double std, out int sct)
        {
            // Only single-byte color channels pass; multi-byte color pixels hold packed
            // components, which a plain average would mix together.
            if (id == ChannelId.Color && bytesPerPixel > 1)
                throw new Exception($"We choose to not support averaging of color channels");

            var avgStdCalc = new AvgStdCalc<TPix, double>(validRange, valuesToIgnore);
            avgStdCalc.add(this);
            avgStdCalc.getResult(out avg, out std, out sct);
        }

        /// <summary>
        /// Finds the smallest and largest pixels that Pix.isInvalid accepts; both outputs stay null
        /// when no pixel is valid, including an empty array.
        /// </summary>
        void getMinMax(out TPix? min, out TPix? max)
        {
            min = max = null;

            if (data_ is ushort[] ushorts && validRange is MinMaxRange<ushort> mmrushorts)
            {
                // The int start values lie outside the ushort range, so they can never be a real
                // pixel and still being at the start value after the loop means nothing valid was
                // seen. Example: data {5, 65535} with 65535 invalid ends with iMin = iMax = 5.
                int iMin = int.MaxValue;
                int iMax = int.MinValue;

                foreach (var ushv in ushorts)
                {
                    if (Pix.isInvalid(ushv, mmrushorts))
                        continue;

                    if (ushv > iMax)
                        iMax = ushv;

                    if (ushv < iMin)
                        iMin = ushv;
                }

                // The double cast boxes a ushort and unboxes it as TPix, which only succeeds when
                // TPix is ushort; the branch test on data_ keeps these matched.
                if (iMin != int.MaxValue)
                    min = (TPix)(object)(ushort)iMin;

                if (iMax != int.MinValue)
                    max = (TPix)(object)(ushort)iMax;
            }
            else if (data_ is short[] shorts && validRange is MinMaxRange<short> mmrshorts)
            {
                // Same approach as the ushort branch; the int start values lie outside the short
                // range.
                int iMin = int.MaxValue;
                int iMax = int.MinValue;

                foreach (var shv in shorts)
                {
                    if (Pix.isInvalid(shv, mmrshorts))
                        continue;

                    if (shv > iMax)
                        iMax = shv;

                    if (shv < iMin)
                        iMin = shv;
                }

                if (iMin != int.MaxValue)
                    min = (TPix)(object)(short)iMin;

                if (iMax != int.MinValue)
                    max = (TPix)(object)(short)iMax;
            }
            else if (data_ is byte[] bytes && validRange is MinMaxRange<byte> mmrbytes)
            {
                // Same approach as the ushort branch for byte pixels.
                int iMin = int.MaxValue;
                int iMax = int.MinValue;

                foreach (var bytv in bytes)
                {
                    if (Pix.isInvalid(bytv, mmrbytes))
                        continue;

                    if (bytv > iMax)
                        iMax = bytv;

                    if (bytv < iMin)
                        iMin = bytv;
                }

                if (iMin != int.MaxValue)
                    min = (TPix)(object)(byte)iMin;

                if (iMax != int.MinValue)
                    max = (TPix)(object)(byte)iMax;
            }
            else if (data_ is int[] ints && validRange is MinMaxRange<int> mmrints)
            {
                // int is widened to 64-bit so that extreme inputs (such as int.MaxValue) are not mistaken for the start values
                long lMin = long.MaxValue;
                long lMax = long.MinValue;

                foreach (var intv in ints)
                {
                    if (Pix.isInvalid(intv, mmrints))
                        continue;

                    if (intv > lMax)
                        lMax = intv;

                    if (intv < lMin)
                        lMin = intv;
                }

                if (lMin != long.MaxValue)
                    min = (TPix)(object)(int)lMin;

                if (lMax != long.MinValue)
                    max = (TPix)(object)(int)lMax;
            }
            else if (data_ is float[] floats && validRange is MinMaxRange<float> mmrfloats)
            {
                // Floats use their own extremes as start values; any NaN that passes isInvalid
                // never changes fMin or fMax, because comparisons with NaN are false.
                float fMin = float.MaxValue;
                float fMax = float.MinValue;

                foreach (var flov in floats)
                {
                    if (Pix.isInvalid(flov, mmrfloats))
                        continue;

                    if (flov > fMax)
                        fMax = flov;

                    if (flov < fMin)
                        fMin = flov;
                }

                if (fMin != float.MaxValue)
                    min = (TPix)(object)fMin;

                if (fMax != float.MinValue)
                    max = (TPix)(object)fMax;
            }
            else if (data_ is double[] doubles && validRange is MinMaxRange<double> mmrdoubles)
            {
                // Same approach as the float branch, using the double extremes.
                double dMin = double.MaxValue;
                double dMax = double.MinValue;

                foreach (var douv in doubles)
                {
                    if (Pix.isInvalid(douv, mmrdoubles))
                        continue;

                    if (douv > dMax)
                        dMax = douv;

                    if (douv < dMin)
                        dMin = douv;
                }

                if (dMin != double.MaxValue)
                    min = (TPix)(object)dMin;

                if (dMax != double.MinValue)
                    max = (TPix)(object)dMax;
            }
            else if (data_ is sbyte[] sbytes && validRange is MinMaxRange<sbyte> mmrsbytes)
            {
                // Same approach as the ushort branch; the int start values lie outside the sbyte
                // range.
                int iMin = int.MaxValue;
                int iMax = int.MinValue;

                foreach (var sbytesv in sbytes)
                {
                    if (Pix.isInvalid(sbytesv, mmrsbytes))
                        continue;

                    if (sbytesv > iMax)
                        iMax = sbytesv;

                    if (sbytesv < iMin)
                        iMin = sbytesv;
                }

                if (iMin != int.MaxValue)
                    min = (TPix)(object)(sbyte)iMin;

                if (iMax != int.MinValue)
                    max = (TPix)(object)(sbyte)iMax;
            }
            else if (data_ is uint[] uints && validRange is MinMaxRange<uint> mmruints)
            {
                // uint is widened to long so that the whole uint range, up to uint.MaxValue, stays
                // below the start value of lMin.
                long lMin = long.MaxValue;
                long lMax = long.MinValue;

                foreach (var intv in uints)
                {
                    if (Pix.isInvalid(intv, mmruints))
                        continue;

                    if (intv > lMax)
                        lMax = intv;

                    if (intv < lMin)
                        lMin = intv;
                }

                if (lMin != long.MaxValue)
                    min = (TPix)(object)(uint)lMin;

                if (lMax != long.MinValue)
                    max = (TPix)(object)(uint)lMax;
            }
            else
            {
                // Any other pairing throws, including data_ of a supported type with a validRange
                // of a different element type.
                throw new NotSupportedException($"Channel: calcColorData! {data_.GetType()} {valuesToIgnore.GetType()}");
            }

            // Set only after a supported branch has run; the throw above leaves the flag as it
            // was.
            minMaxDone_ = true;
        }

        #endregion

        #region Conversion

        /// <summary>
        /// A null min or max becomes default(TPix), which is 0 for the numeric pixel types.
        /// </summary>
        public override MinMaxRange initMinMaxRange()
        {
            return new MinMaxRange<TPix>(min ?? default, max ?? default);
        }

        /// <summary>
        /// Converts the double bounds to the pixel type through Pix.convert before building the
        /// range.
        /// </summary>
        public override MinMaxRange initMinMaxRange(double min, double max)
        {
            return new MinMaxRange<TPix>(Pix.convert<double, TPix>(min), Pix.convert<double, TPix>(max));
        }


        /// <summary>
        /// index is the flat position x + y * xRes.
        /// </summary>
        public override string pixelToString(int index, System.Globalization.CultureInfo culture)
        {
            return Pix.toString(data_[index], null, culture);
        }

        public override string dataLineToString(int line, string separator, System.Globalization.CultureInfo culture)
        {
            var dataLine = new StringBuilder();

            for (int x = 0; x < xRes; x++)
            {
                if (x != 0)
                    dataLine.Append(separator);

                dataLine.Append(Pix.toString(data_[x + line * xRes], null, culture));
            }

            return dataLine.ToString();
        }

        /// <summary>
        /// Joins every pixel of data_ in flat order, so row boundaries are not marked by anything
        /// but the separator.
        /// </summary>
        public override string dataToString(string separator, System.Globalization.CultureInfo culture)
        {
            var data = new StringBuilder();

            for (int i = 0; i < data_.Length; i++)
            {
                if (i != 0)
                    data.Append(separator);

                data.Append(Pix.toString(data_[i], null, culture));
            }

            return data.ToString();
        }
        #endregion

        #region Info-string

        /// <summary>
        /// Begins with the coordinates and nl. Flags are shown as hex, color channels show the
        /// caller's pic value plus dataFormat_, and other channels show the value with its unit
        /// and, when rejected, the reason.
        /// </summary>
        public override string getPixelInfo(int[] pic, int x, int y)
        {
            var sb = $"({x}, {y})" + nl;

            if (id == ChannelId.Flags)
                sb += "0x" + Pix.convert<TPix, int>(data_[x + y * xRes]).ToString("x");
            else if (id == ChannelId.Color)
                sb += $"0x{pic[x + y * xRes].ToString("x")} {dataFormat_}";
            else
            {
                // A non-negative result indexes reasonsToIgnore_ and marks the pixel as rejected;
                // only then is the reason appended after the value.
                var reason = isValidPixel(x + y * xRes);

                sb += Pix.toString(Pix.convert<TPix, double>(data_[x + y * xRes]), unit);

                if (reason >= 0)
                    sb += " (" + reasonsToIgnore_[reason].ToString() + ")";
            }

            return sb;
        }

        /// <summary>
        /// Reports the first pixel minus the second; Flags channels, unhandled color formats and
        /// rejected pixels give null.
        /// </summary>
        public override string getPixelInfo(int x1, int y1, int x2, int y2)
        {
            if (id == ChannelId.Flags)
                return null;

            if (id == ChannelId.Color)
            {
                if (dataFormat_ == DataFormat.Rgb24)
                {
                    // Rgb24 pixels are unboxed as int, so TPix must be int here; the component
                    // differences can be negative.
                    Utils.splitRgb24((int)(object)data_[x1 + y1 * xRes], out var r1, out var g1, out var b1);
                    Utils.splitRgb24((int)(object)data_[x2 + y2 * xRes], out var r2, out var g2, out var b2);

                    return $"Δ{Utils.rgbToString(r1 - r2, g1 - g2, b1 - b2)}";
                }
                else if (dataFormat_ == DataFormat.Rgb565)
                {
                    // Rgb565 pixels are unboxed as ushort, so TPix must be ushort for this format.
                    Utils.splitRgb565((ushort)(object)data_[x1 + y1 * xRes], out var r1, out var g1, out var b1);
                    Utils.splitRgb565((ushort)(object)data_[x2 + y2 * xRes], out var r2, out var g2, out var b2);

                    return $"Δ{Utils.rgbToString(r1 - r2, g1 - g2, b1 - b2)}";
                }
                else if (dataFormat_ == DataFormat.Yuv422)
                {
                    byte luma1, cb1, cr1, luma2, cb2, cr2;
                    ushort f;

                    // Yuv422 shares one chroma pair across two neighbouring 16-bit words. An even
                    // flat index is joined with the next word and the first luma output is kept;
                    // an odd index is joined with the previous word and the second luma output is
                    // kept. Example: index 7 uses words 6 and 7.
                    if ((x1 + y1 * xRes) % 2 == 0)
                    {
                        f = (ushort)(object)data_[x1 + y1 * xRes];
                        ushort g = (ushort)(object)data_[x1 + y1 * xRes + 1];

                        // The shift promotes f to int, placing it in the high 16 bits with g in
                        // the low 16 bits.
                        Utils.splitYuv422(f << 16 | g, out luma1, out _, out cb1, out cr1);
                    }
                    else
                    {
                        ushort e = (ushort)(object)data_[x1 + y1 * xRes - 1];
                        f = (ushort)(object)data_[x1 + y1 * xRes];

                        Utils.splitYuv422(e << 16 | f, out _, out luma1, out cb1, out cr1);
                    }

                    ushort h;

                    // The second pixel is decoded the same way, again choosing its word pair by
                    // the parity of its flat index.
                    if ((x2 + y2 * xRes) % 2 == 0)
                    {
                        h = (ushort)(object)data_[x2 + y2 * xRes];
                        ushort g = (ushort)(object)data_[x2 + y2 * xRes + 1];

                        Utils.splitYuv422(h << 16 | g, out luma2, out _, out cb2, out cr2);
                    }
                    else
                    {
                        ushort i = (ushort)(object)data_[x2 + y2 * xRes - 1];
                        h = (ushort)(object)data_[x2 + y2 * xRes];

                        Utils.splitYuv422(i << 16 | h, out _, out luma2, out cb2, out cr2);
                    }

                    return $"Δ{Utils.yuvToString(luma1 - luma2, cb1 - cb2, cr1 - cr2)}";
                }
                else if (dataFormat_ == DataFormat.Yuv444)
                {
                    // BitConverter.GetBytes returns the int in machine byte order, so bytes1[0] is
                    // the lowest byte on little-endian machines; bytes 2, 1 and 0 are passed in
                    // that order.
                    int i = (int)(object)data_[x1 + y1 * xRes];
                    byte[] bytes1 = BitConverter.GetBytes(i);

                    int j = (int)(object)data_[x2 + y2 * xRes];
                    byte[] bytes2 = BitConverter.GetBytes(j);

                    return $"Δ{Utils.yuvToString(bytes1[2] - bytes2[2], bytes1[1] - bytes2[1], bytes1[0] - bytes2[0])}";
                }
                else if (dataFormat_ == DataFormat.Yuv444UYV)
                {
                    // Same as Yuv444 but the first two arguments take bytes 1 and 2, reflecting a
                    // different component order inside the packed int.
                    int i = (int)(object)data_[x1 + y1 * xRes];
                    byte[] bytes1 = BitConverter.GetBytes(i);

                    int j = (int)(object)data_[x2 + y2 * xRes];
                    byte[] bytes2 = BitConverter.GetBytes(j);

                    return $"Δ{Utils.yuvToString(bytes1[1] - bytes2[1], bytes1[2] - bytes2[2], bytes1[0] - bytes2[0])}";
                }

                // Any other color format has no difference text.
                return null;
            }
            else if (!isInvalidPixel(x1 + y1 * xRes) && !isInvalidPixel(x2 + y2 * xRes))
                return $"Δ{id.ToString().Substring(0, 1)} {(Pix.convert<TPix, double>(data_[x1 + y1 * xRes]) - Pix.convert<TPix, double>(data_[x2 + y2 * xRes])).toStr(4)}{unit.toStr()}";

            // Reached when either pixel is rejected, so no difference is shown. For valid pixels
            // the line above labels the result with the first letter of id, e.g. "ΔZ", and prints
            // four digits plus the unit.
            return null;
        }

        /// <summary>
        /// Computes the Euclidean distance between two points whose X comes from this channel and
        /// whose Y and Z come from chY and chZ at the same flat indices; only an X channel answers.
        /// Example: (0,0,0) and (3,4,0) give 5.
        /// </summary>
        public override string getPixelInfo(Channel chY, Channel chZ, int x1, int y1, int x2, int y2)
        {
            if (id != ChannelId.X)
                return null;

            var x1_ = Pix.convert<TPix, double>(data_[x1 + y1 * xRes]);  // Values that don't need interpretation
            var x2_ = Pix.convert<TPix, double>(data_[x2 + y2 * xRes]);
            var y1_ = chY.getPixel<double>(x1 + y1 * xRes);         // Values that need interpretation
            var y2_ = chY.getPixel<double>(x2 + y2 * xRes);
            var z1_ = chZ.getPixel<double>(x1 + y1 * xRes);
            var z2_ = chZ.getPixel<double>(x2 + y2 * xRes);

            // The unit of this X channel is applied to the whole distance.
            return $"ΔD {Math.Sqrt(Math.Pow(x1_ - x2_, 2) + Math.Pow(y1_ - y2_, 2) + Math.Pow(z1_ - z2_, 2)).toStr(4)}{unit.toStr()}";
        }

        /// <summary>
        /// Checks the histogram's average against validRange and valuesToIgnore and returns "
        /// (reason)" when rejected. Histogram, range and ignore list must all have the same element
        /// type; any mismatch falls through to null.
        /// </summary>
        public override string getReason(HistoData histoData)
        {
            if (histoData == null)
                return null;

            if (histoData is HistoData<ushort> ushortHD && validRange is MinMaxRange<ushort> ushortVR && valuesToIgnore is ushort[] ushortVTI)
            {
                // Despite the name, Pix.isValid returns a reason index that is non-negative when
                // the value is rejected, matching its use as an index into reasonsToIgnore_.
                var reason = Pix.isValid(ushortHD.avg, ushortVR, ushortVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<short> shortHD && validRange is MinMaxRange<short> shortVR && valuesToIgnore is short[] shortVTI)
            {
                var reason = Pix.isValid(shortHD.avg, shortVR, shortVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<byte> byteHD && validRange is MinMaxRange<byte> byteVR && valuesToIgnore is byte[] byteVTI)
            {
                var reason = Pix.isValid(byteHD.avg, byteVR, byteVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<int> intHD && validRange is MinMaxRange<int> intVR && valuesToIgnore is int[] intVTI)
            {
                var reason = Pix.isValid(intHD.avg, intVR, intVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<float> floatHD && validRange is MinMaxRange<float> floatVR && valuesToIgnore is float[] floatVTI)
            {
                var reason = Pix.isValid(floatHD.avg, floatVR, floatVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<double> doubleHD && validRange is MinMaxRange<double> doubleVR && valuesToIgnore is double[] doubleVTI)
            {
                var reason = Pix.isValid(doubleHD.avg, doubleVR, doubleVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<sbyte> sbyteHD && validRange is MinMaxRange<sbyte> sbyteVR && valuesToIgnore is sbyte[] sbyteVTI)
            {
                var reason = Pix.isValid(sbyteHD.avg, sbyteVR, sbyteVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }
            else if (histoData is HistoData<uint> uintHD && validRange is MinMaxRange<uint> uintVR && valuesToIgnore is uint[] uintVTI)
            {
                var reason = Pix.isValid(uintHD.avg, uintVR, uintVTI);

                if (reason >= 0)
                    return " (" + reasonsToIgnore_[reason].ToString() + ")";
            }

            return null;
        }
        #endregion

        #region Metadata
        public override Metadata[] metadata => metadata_;

        /// <summary>
        /// Linear scan that returns the first entry with the id, or null when there is none; with
        /// duplicate ids, later entries are never returned.
        /// </summary>
        public override Metadata getMetadata(MetadataId metadataId)
        {
            foreach (var md in metadata_)
                if (md.id == metadataId)
                    return md;

            return null;
        }

        /// <summary>
        /// Copies the current entries and appends the new one without checking for an existing id,
        /// so after a duplicate, getMetadata still returns the older entry.
        /// </summary>
        public override Channel addMetadata(Metadata metadata)
        {
            var md = new List<Metadata>(metadata_); 
            md.Add(metadata);

            return new Channel<TPix>(this, ChannelId.Unknown, metadata: md.ToArray());
        }

        /// <summary>
        /// Drops every entry with the id; when none matches, a new channel with the same entries is
        /// still returned.
        /// </summary>
        public override Channel removeMetadata(MetadataId metadataId)
        {
            var md = new List<Metadata>();

            for (int i = 0; i < metadata_.Length; i++)
                if (metadata_[i].id != metadataId)
                    md.Add(metadata_[i]);

            return new Channel<TPix>(this, ChannelId.Unknown, metadata: md.ToArray());
        }

        /// <summary>
        /// Returns a new channel with an empty metadata array, passing ChannelId.Unknown as the
        /// other mutators do.
        /// </summary>
        public override Channel removeAllMetadata()
        {
            return new Channel<TPix>(this, ChannelId.Unknown, metadata: new Metadata[0]);
        }

        #endregion
    }
}
