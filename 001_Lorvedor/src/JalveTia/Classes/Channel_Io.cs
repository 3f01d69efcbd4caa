/*
 * Implements per-pixel arithmetic and checks for a generic image channel whose pixels sit in a
 * flat row-major array data_ of xRes * yRes elements. Each transform checks the runtime element
 * type of data_, fills a fresh array of that same element type, and wraps it in a new
 * Channel<TPix> built from this one with DataFormat.Unknown. The source data_ is only read.
 * toGray8 turns a non-color channel into an 8-bit grayscale channel with a radial gain, using minD
 * and maxD for the stretch. The has... properties scan pixels and return as soon as a qualifying
 * pixel or row is found, and element types without a branch throw.
 */
using ZalneDex;
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace JalveTia.Classes
{
    public partial class Channel<TPix> : Channel where TPix : struct
    {
        /// <summary>
        /// Each product is computed in double and handed to Pix.convert for the channel's element
        /// type; for example, a UInt16 of 300 times 1.5 gives 450.0 before conversion. The result
        /// array is allocated with pxType, so the final cast to TPix[] only works when pxType is
        /// the element type TPix.
        /// </summary>
        public override Channel multiplyWith(Double factor)
        {
            Array data = Array.CreateInstance(pxType, xRes * yRes);
            if (data_ is UInt16[] ui16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt16[])data)[i] = StaticClasses.Pix.convert<Double, UInt16>(ui16[i] * factor);
            }
            else if (data_ is Int16[] i16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int16[])data)[i] = StaticClasses.Pix.convert<Double, Int16>(i16[i] * factor);
            }
            else if (data_ is Byte[] b)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Byte[])data)[i] = StaticClasses.Pix.convert<Double, Byte>(b[i] * factor);
            }
            else if (data_ is Int32[] i32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int32[])data)[i] = StaticClasses.Pix.convert<Double, Int32>(i32[i] * factor);
            }
            else if (data_ is Single[] sgl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Single[])data)[i] = StaticClasses.Pix.convert<Double, Single>(sgl[i] * factor);
            }
            else if (data_ is Double[] dbl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Double[])data)[i] = StaticClasses.Pix.convert<Double, Double>(dbl[i] * factor);
            }
            else if (data_ is SByte[] sb)
            {
                for (int i = 0; i < xRes * yRes; i++) ((SByte[])data)[i] = StaticClasses.Pix.convert<Double, SByte>(sb[i] * factor);
            }
            else if (data_ is UInt32[] ui32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt32[])data)[i] = StaticClasses.Pix.convert<Double, UInt32>(ui32[i] * factor);
            }
            else
            {
                throw new NotSupportedException($"Channel: divideBy! {pxType}");
            }
            // This channel and the new array are passed to the constructor, and the format is set
            // to Unknown rather than kept from the source.
            return new Channel<TPix>(this, data: (TPix[])data, dataFormat: C.DataFormat.Unknown);
        }
        /// <summary>
        /// The quotient is computed in double and cast straight back, so integer types drop the
        /// fraction toward zero. A Byte of 7 divided by 2 gives 3.5 and stores 3, and an Int16 of
        /// -7 stores -3. Unlike multiplyWith, no Pix.convert call is involved.
        /// </summary>
        public override Channel divideBy(Double divisor)
        {
            Array data = Array.CreateInstance(pxType, xRes * yRes);
            if (data_ is UInt16[] ui16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt16[])data)[i] = (UInt16)(ui16[i] / divisor);
            }
            else if (data_ is Int16[] i16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int16[])data)[i] = (Int16)(i16[i] / divisor);
            }
            else if (data_ is Byte[] b)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Byte[])data)[i] = (Byte)(b[i] / divisor);
            }
            else if (data_ is Int32[] i32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int32[])data)[i] = (Int32)(i32[i] / divisor);
            }
            else if (data_ is Single[] sgl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Single[])data)[i] = (Single)(sgl[i] / divisor);
            }
            else if (data_ is Double[] dbl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Double[])data)[i] = (Double)(dbl[i] / divisor);
            }
            else if (data_ is SByte[] sb)
            {
                for (int i = 0; i < xRes * yRes; i++) ((SByte[])data)[i] = (SByte)(sb[i] / divisor);
            }
            else if (data_ is UInt32[] ui32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt32[])data)[i] = (UInt32)(ui32[i] / divisor);
            }
            else
            {
                throw new NotSupportedException($"Channel: divideBy! {pxType}");
            }
            return new Channel<TPix>(this, data: (TPix[])data, dataFormat: C.DataFormat.Unknown);
        }
        /// <summary>
        /// Pixels strictly below threshold become 0 and all others are copied unchanged. The pixel
        /// is promoted to double for the comparison, so with threshold 10 a value of 9 becomes 0
        /// while 10 stays 10. A NaN Single or Double pixel compares false and is kept.
        /// </summary>
        public override Channel applyThresholdLow(Double threshold)
        {
            Array data = Array.CreateInstance(pxType, xRes * yRes);
            if (data_ is UInt16[] ui16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt16[])data)[i] = ui16[i] < threshold ? (UInt16)0 : ui16[i];
            }
            else if (data_ is Int16[] i16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int16[])data)[i] = i16[i] < threshold ? (Int16)0 : i16[i];
            }
            else if (data_ is Byte[] b)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Byte[])data)[i] = b[i] < threshold ? (Byte)0 : b[i];
            }
            else if (data_ is Int32[] i32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int32[])data)[i] = i32[i] < threshold ? 0 : i32[i];
            }
            else if (data_ is Single[] sgl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Single[])data)[i] = sgl[i] < threshold ? 0 : sgl[i];
            }
            else if (data_ is Double[] dbl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Double[])data)[i] = dbl[i] < threshold ? 0 : dbl[i];
            }
            else if (data_ is SByte[] sb)
            {
                for (int i = 0; i < xRes * yRes; i++) ((SByte[])data)[i] = sb[i] < threshold ? (SByte)0 : sb[i];
            }
            else if (data_ is UInt32[] ui32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt32[])data)[i] = ui32[i] < threshold ? 0 : ui32[i];
            }
            else
            {
                throw new NotSupportedException($"Channel: applyThresholdLow! {pxType}");
            }
            return new Channel<TPix>(this, data: (TPix[])data, dataFormat: C.DataFormat.Unknown);
        }
        /// <summary>
        /// Byte, UInt16 and UInt32 channels return the same instance instead of a new channel, so
        /// callers must not assume the result is a distinct object. Signed and floating types get a
        /// new array in which each negative value is negated, so -5 becomes 5.
        /// </summary>
        public override Channel abs() 
        {
            if (data_ is UInt16[] || data_ is Byte[] || data_ is UInt32[]) return this;
            Array data = Array.CreateInstance(pxType, xRes * yRes);
            if (data_ is Int16[] i16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int16[])data)[i] = i16[i] < 0 ? (Int16)(-i16[i]) : i16[i];
            }
            else if (data_ is Int32[] i32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int32[])data)[i] = i32[i] < 0 ? -i32[i] : i32[i];
            }
            else if (data_ is Single[] sgl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Single[])data)[i] = sgl[i] < 0 ? -sgl[i] : sgl[i];
            }
            else if (data_ is Double[] dbl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Double[])data)[i] = dbl[i] < 0 ? -dbl[i] : dbl[i];
            }
            else if (data_ is SByte[] sb)
            {
                for (int i = 0; i < xRes * yRes; i++) ((SByte[])data)[i] = sb[i] < 0 ? (SByte)(-sb[i]) : sb[i];
            }
            else
            {
                throw new NotSupportedException($"Channel: {Utils.myname()} {pxType}");
            }
            return new Channel<TPix>(this, data: (TPix[])data, dataFormat: C.DataFormat.Unknown);
        }
        /// <summary>
        /// Unsigned types are inverted by bitwise complement, which mirrors the value within its
        /// range: a Byte of 200 becomes 55 and 0 becomes 255. Signed and floating types are negated
        /// instead, so an Int16 of 200 becomes -200 and the result is centered on zero rather than
        /// mirrored.
        /// </summary>
        public override Channel invert()
        {
            Array data = Array.CreateInstance(pxType, xRes * yRes);
            if (data_ is UInt16[] ui16)
            {
                // The complement of a UInt16 is computed as int, hence the cast back; 0 becomes
                // 65535.
                for (int i = 0; i < xRes * yRes; i++) ((UInt16[])data)[i] = (UInt16)(~ui16[i]);
            }
            else if (data_ is Int16[] i16)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int16[])data)[i] = (Int16)(-i16[i]);
            }
            else if (data_ is Byte[] b)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Byte[])data)[i] = (Byte)(~b[i]);
            }
            else if (data_ is Int32[] i32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Int32[])data)[i] = -i32[i];
            }
            else if (data_ is Single[] sgl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Single[])data)[i] = (Single)(-sgl[i]);
            }
            else if (data_ is Double[] dbl)
            {
                for (int i = 0; i < xRes * yRes; i++) ((Double[])data)[i] = (Double)(-dbl[i]);
            }
            else if (data_ is SByte[] sb)
            {
                for (int i = 0; i < xRes * yRes; i++) ((SByte[])data)[i] = (SByte)(-sb[i]);
            }
            else if (data_ is UInt32[] ui32)
            {
                for (int i = 0; i < xRes * yRes; i++) ((UInt32[])data)[i] = ~ui32[i];
            }
            else
            {
                throw new NotSupportedException($"Channel: applyThresholdLow! {pxType}");
            }
            return new Channel<TPix>(this, data: (TPix[])data, dataFormat: C.DataFormat.Unknown);
        }      
        /// <summary>
        /// Only non-color channels at 1:1 scale are accepted, and both checks throw before any work
        /// is done. centerX and centerY arrive as fractions of the image size, a and b set the
        /// radial gain, and only UInt16, Single and Double data are handled.
        /// </summary>
        public override Channel<Byte> toGray8(double a, double b, double centerX, double centerY, int downscaleFactor, int upscaleFactor)
        {
            if (id == C.ChannelId.Color)
            {
                throw new NotSupportedException(Utils.prename("Channel: ") + ": must not be color! use toGray8()");
            }
            if (downscaleFactor != 1 || upscaleFactor != 1)
            {
                throw new NotSupportedException("Channel: " + Utils.myname() + ": invalid scaling");
            }
            // minD and maxD are read once before the loops. A NaN min ends the method with null
            // before any array is allocated.
            double min = minD;
            double max = maxD;
            if (double.IsNaN(min))
            {
                return null;
            }
            // The fractions become pixel coordinates: 0.5 on an image with xRes 5 gives centerX 2,
            // the middle column, while 0 and 1 give the first and last columns.
            centerX *= xRes - 1;
            centerY *= yRes - 1;

            Byte[] data = new Byte[xRes * yRes];
            // smax is the squared distance from the image's geometric center to a corner and
            // normalizes s. For a 5 by 3 image it is 2*2 + 1*1 = 5. When the center fractions are
            // not 0.5, s can exceed smax at the far corners, which pushes the gain beyond a + b.
            double smax = ((xRes - 1) / 2.0) * ((xRes - 1) / 2.0) + ((yRes - 1) / 2.0) * ((yRes - 1) / 2.0);
            if (data_ is UInt16[] kde)
            {
                // fac stretches min..max onto 0..255. With min 100 and max 1100, fac is 0.255, so
                // a pixel of 600 at gain 1 gives 127.5 and is stored as 127 after the cast.
                double fac = 255.0 / (max - min);
                for (int y = 0; y < yRes; y++)
                {
                    for (int x = 0; x < xRes; x++)
                    {
                        double s = (x - centerX) * (x - centerX) + (y - centerY) * (y - centerY);
                        // The pixel is stretched linearly so min maps to 0 and max to 255. It is
                        // then multiplied by the radial gain a * s / smax + b, which is b at the
                        // center and a + b at the corners. The result is clamped to the byte
                        // range before the cast.
                        data[x + y * xRes] = (Byte)Math.Min(255.0, Math.Max(0.0, (kde[x + y * xRes] - min) * fac * (a * s / smax + b)));
                    }
                }
                // The result is a new GrayScale channel holding 8-bit data. Its valid range is the
                // full byte range, with no ignored values, invalidation reasons or metadata, so
                // none of the source channel's validity rules carry over.
                return new Channel<byte>(this, C.ChannelId.GrayScale, data: data, dataFormat: C.DataFormat.UInt8, validRange: MinMaxRange<byte>.fullRange(), valuesToIgnore: new byte[0], reasonsToIgnore: new StaticClasses.Invalidation.Reason[0], metadata: new Metadata[0]);
            }
            else if (data_ is Single[] rde)
            {
                // Same stretch and radial gain as the UInt16 branch, applied to Single pixels
                // promoted to double.
                double fac = 255.0 / (max - min);
                for (int y = 0; y < yRes; y++)
                {
                    for (int x = 0; x < xRes; x++)
                    {
                        double s = (x - centerX) * (x - centerX) + (y - centerY) * (y - centerY);
                        data[x + y * xRes] = (Byte)Math.Min(255.0, Math.Max(0.0, (rde[x + y * xRes] - min) * fac * (a * s / smax + b)));
                    }
                }
                return new Channel<byte>(this, C.ChannelId.GrayScale, data: data, dataFormat: C.DataFormat.UInt8, validRange: MinMaxRange<byte>.fullRange(), valuesToIgnore: new byte[0], reasonsToIgnore: new StaticClasses.Invalidation.Reason[0], metadata: new Metadata[0]);
            }
            else if (data_ is Double[] dbl)
            {
                // Same stretch and radial gain again, applied to Double pixels.
                double fac = 255.0 / (max - min);
                for (int y = 0; y < yRes; y++)
                {
                    for (int x = 0; x < xRes; x++)
                    {
                        double s = (x - centerX) * (x - centerX) + (y - centerY) * (y - centerY);
                        data[x + y * xRes] = (Byte)Math.Min(255.0, Math.Max(0.0, (dbl[x + y * xRes] - min) * fac * (a * s / smax + b)));
                    }
                }
                return new Channel<byte>(this, C.ChannelId.GrayScale, data: data, dataFormat: C.DataFormat.UInt8, validRange: MinMaxRange<byte>.fullRange(), valuesToIgnore: new byte[0], reasonsToIgnore: new StaticClasses.Invalidation.Reason[0], metadata: new Metadata[0]);
            }
            else
            {
                throw new NotSupportedException("Channel: " + Utils.myname() + ": unsopported type");
            }
        }

        /// <summary>
        /// A pixel counts as invalid if it lies outside validRange or equals any entry in
        /// valuesToIgnore, and the first such pixel returns true. Each branch needs data_,
        /// validRange and valuesToIgnore to share one element type; if any of them differs, every
        /// branch is skipped and the final throw is reached. The cost grows with pixel count times
        /// the number of ignored values.
        /// </summary>
        public override bool hasInvalidPixel
        {
            get
            {
                if (data_ is UInt16[] ui16 && validRange is MinMaxRange<UInt16> r && valuesToIgnore is UInt16[] i2ignore)
                {
                    foreach (UInt16 px in ui16)
                    {
                        if (!r.spans(px)) return true;
                        // An empty valuesToIgnore leaves only the range test for each pixel.
                        foreach (UInt16 item in i2ignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is Int16[] i16 && validRange is MinMaxRange<Int16> R && valuesToIgnore is Int16[] I2ignore)
                {
                    foreach (Int16 px in i16)
                    {
                        if (!R.spans(px)) return true;
                        foreach (Int16 item in I2ignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is Byte[] b && validRange is MinMaxRange<Byte> _r && valuesToIgnore is Byte[] _ignore)
                {
                    foreach (Byte px in b)
                    {
                        if (!_r.spans(px)) return true;
                        foreach (Byte item in _ignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is Int32[] i32 && validRange is MinMaxRange<Int32> ri32 && valuesToIgnore is Int32[] i32ignore)
                {
                    foreach (Int32 px in i32)
                    {
                        if (!ri32.spans(px)) return true;
                        foreach (Int32 item in i32ignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is Single[] sgl && validRange is MinMaxRange<Single> rsgl && valuesToIgnore is Single[] sglignore)
                {
                    foreach (Single px in sgl)
                    {
                        if (!rsgl.spans(px)) return true;
                        // Equality is exact, so a NaN entry in sglignore never matches any pixel.
                        foreach (Single item in sglignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is Double[] dbl && validRange is MinMaxRange<Double> rdbl && valuesToIgnore is Double[] dblignore)
                {
                    foreach (Double px in dbl)
                    {
                        if (!rdbl.spans(px)) return true;
                        foreach (Double item in dblignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is SByte[] sb && validRange is MinMaxRange<SByte> rsb && valuesToIgnore is SByte[] sbignore)
                {
                    foreach (SByte px in sb)
                    {
                        if (!rsb.spans(px)) return true;
                        foreach (SByte item in sbignore) if (item == px) return true;
                    }
                    return false;
                }
                else if (data_ is UInt32[] ui32 && validRange is MinMaxRange<UInt32> rui32 && valuesToIgnore is UInt32[] ui32ignore)
                {
                    foreach (UInt32 px in ui32)
                    {
                        if (!rui32.spans(px)) return true;
                        foreach (UInt32 item in ui32ignore) if (item == px) return true;
                    }
                    return false;
                }
                else
                {
                    throw new NotSupportedException($"Channel: hasTransmissionError! {pxType}");
                }
            }
        }

        /// <summary>
        /// Non-color channels report false without scanning. For color data, a row counts when
        /// every pixel in it equals the format's blank value: 128 for Yuv422 words, and 0 for
        /// Rgb565 and Rgb24. One such row is enough to return true. A color channel in any other
        /// format or element type throws.
        /// </summary>
        public override bool hasBlackLine
        {
            get
            {
                if (id != C.ChannelId.Color) return false;
                if (dataFormat == C.DataFormat.Yuv422 && data_ is UInt16[] ui16)
                {
                    for (int y = 0; y < yRes; y++)
                    {
                        bool used = false;
                        for (int x = 0; x < xRes; x++)
                        {
                            // One pixel that differs from 128 marks the row as used and ends the
                            // scan of that row early.
                            if (ui16[x + y * xRes] != 128)
                            {
                                used = true;
                                break;
                            }
                        }
                        if (!used) return true;
                    }
                }
                else if (dataFormat == C.DataFormat.Rgb565 && data_ is UInt16[] ui16r)
                {
                    for (int y = 0; y < yRes; y++)
                    {
                        bool used = false;
                        for (int x = 0; x < xRes; x++)
                        {
                            if (ui16r[x + y * xRes] != 0)
                            {
                                used = true;
                                break;
                            }
                        }
                        if (!used) return true;
                    }
                }
                else if (dataFormat == C.DataFormat.Rgb24 && data_ is Int32[] i32)
                {
                    for (int y = 0; y < yRes; y++)
                    {
                        bool used = false;
                        for (int x = 0; x < xRes; x++)
                        {
                            if (i32[x + y * xRes] != 0)
                            {
                                used = true;
                                break;
                            }
                        }
                        if (!used) return true;
                    }
                }
                else
                {
                    throw new NotImplementedException($"{dataFormat}, {pxType} not supported");
                }
                // Reached when every row held at least one non-blank pixel, or when yRes is 0.
                return false;
            }
        }
        /// <summary>
        /// A dead line is a row whose pixels all equal that row's first pixel, whatever the value,
        /// for example 512, 512, 512. Unlike hasBlackLine there is no channel id check. Only Int16
        /// data is supported, and any other element type throws.
        /// </summary>
        public override bool hasDeadLine
        {
            get
            {
                if (data_ is Int16[] i16)
                {
                    for (int y = 0; y < yRes; y++)
                    {
                        // first is the row's leftmost pixel. The loop starts at x = 0 and so
                        // compares it with itself, which cannot mark the row as used.
                        var first = i16[y * xRes];
                        bool used = false;
                        for (int x = 0; x < xRes; x++)
                        {
                            if (i16[x + y * xRes] != first)
                            {
                                used = true;
                                break;
                            }
                        }
                        // The first dead row returns true, and the remaining rows are not checked.
                        if (!used) return true;
                    }
                }
                else
                {
                    throw new NotImplementedException($"{dataFormat}, {pxType} not supported");
                }

                return false;
            }
        }
    }
}
