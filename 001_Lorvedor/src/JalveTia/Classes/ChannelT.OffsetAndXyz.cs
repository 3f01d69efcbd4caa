/*
 * Per-pixel arithmetic on a typed image channel, each operation returning a new channel instead of
 * changing this one. Every method uses the same dispatch: it tests the runtime element type of
 * data_ against eight numeric array types, runs one loop for the matching type, and throws for any
 * other type. addOffset, modulo and addOffsetModulo write into a fresh array of pxType sized
 * xRes*yRes and wrap it in a new Channel<TPix> built from this channel. calcXYZ turns a distance
 * channel and one direction vector per pixel into three double channels for X, Y and Z. None of
 * the methods write to data_.
 */
using JalveTia.StaticClasses;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Media.Media3D;
using System.Windows.Documents;
using System.Windows;
using JalveTia.C;
using DataFormat = JalveTia.C.DataFormat;
using JalveTia.Classes;

namespace JalveTia.Classes
{
    /// <summary>
    /// generic <see cref=" data "/>.<br/>
    /// </summary>
    public partial class Channel<TPix> :Channel where TPix : struct
    {
        /// <summary>
        /// Adds offset to every pixel and returns a new channel of the same pixel type. Sums are
        /// formed in double and turned back into the element type by Pix.convert, except for double
        /// data, which is stored directly.
        /// </summary>
        public override Channel addOffset(double offset)
        {
            // Returning this rather than a copy means callers get the same instance when there is
            // nothing to add.
            if (offset == 0 || double.IsNaN(offset))
                return this;
            // The destination is created from pxType, so the pattern matches below only succeed
            // when pxType matches the runtime type of data_. The loops run over data_.Length, so
            // data_ must hold no more than xRes*yRes elements.
            var arr = Array.CreateInstance(pxType, xRes * yRes);
            // Each branch narrows both arrays to the same element type in one test, so a mismatch
            // between data_ and pxType falls through to the exception.
            if (data_ is ushort[] arr_01 && arr is ushort[] destArr_01)
                for (int i = 0; i < data_.Length; i++)
                    destArr_01[i] = Pix.convert<double, ushort>(arr_01[i] + offset);
            else if (data_ is short[] arr_02 && arr is short[] destArr_02)
                for (int i = 0; i < data_.Length; i++)
                    destArr_02[i] = Pix.convert<double, short>(arr_02[i] + offset);
            else if (data_ is byte[] arr_03 && arr is byte[] destArr_03)
                for (int i = 0; i < data_.Length; i++)
                    destArr_03[i] = Pix.convert<double, byte>(arr_03[i] + offset);
            else if (data_ is Int32[] arr_04 && arr is Int32[] destArr_04)
                for (int i = 0; i < data_.Length; i++)
                    destArr_04[i] = Pix.convert<double, Int32>(arr_04[i] + offset);
            else if (data_ is float[] arr_05 && arr is float[] destArr_05)
                for (int i = 0; i < data_.Length; i++)
                    destArr_05[i] = Pix.convert<double, float>(arr_05[i] + offset);
            else if (data_ is double[] arr_06 && arr is double[] destArr_06)
                for (int i = 0; i < data_.Length; i++)
                    destArr_06[i] = arr_06[i] + offset;
            else if (data_ is sbyte[] arr_07 && arr is sbyte[] destArr_07)
                for (int i = 0; i < data_.Length; i++)
                    destArr_07[i] = Pix.convert<double, sbyte>(arr_07[i] + offset);
            else if (data_ is uint[] arr_08 && arr is uint[] destArr_08)
                for (int i = 0; i < data_.Length; i++)
                    destArr_08[i] = Pix.convert<double, uint>(arr_08[i] + offset);
            else
                throw new Exception("Channel.offset error");

            // The result keeps this channel as its source, is tagged ChannelId.Unknown with
            // Unit.Meter, and passes -1 or null for the remaining metadata arguments.
            return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Meter, -1, -1, -1, null, -1, null,
                (TPix[])arr);
        }
        /// <summary>
        /// Wraps every pixel into the range of modOp and returns a new channel of the same pixel
        /// type. Using ((v % m) + m) % m keeps results non-negative for positive m, where a plain %
        /// would keep the sign of v. Example with m = 5 and v = -3: -3 % 5 = -3, plus 5 gives 2,
        /// and 2 % 5 = 2. For v = 7 the result is also 2.
        /// </summary>
        public override Channel modulo(double modOp)
        {
            var arr = Array.CreateInstance(pxType, xRes * yRes);
            // The double result is cast back to the element type, and the cast truncates toward
            // zero. With modOp = 2.5 and a ushort value of 4, the steps are 4 % 2.5 = 1.5, then
            // 1.5 + 2.5 = 4, then 4 % 2.5 = 1.5, which is stored as 1.
            if (data_ is ushort[] arr_01 && arr is ushort[] destArr_01)
                for (int i = 0; i < data_.Length; i++)
                    destArr_01[i] = (ushort)(((arr_01[i] % modOp) + modOp) % modOp);
            else if (data_ is short[] arr_02 && arr is short[] destArr_02)
                for (int i = 0; i < data_.Length; i++)
                    destArr_02[i] = (short)(((arr_02[i] % modOp) + modOp) % modOp);
            else if (data_ is byte[] arr_03 && arr is byte[] destArr_03)
                for (int i = 0; i < data_.Length; i++)
                    destArr_03[i] = (byte)(((arr_03[i] % modOp) + modOp) % modOp);
            else if (data_ is Int32[] arr_04 && arr is Int32[] destArr_04)
                for (int i = 0; i < data_.Length; i++)
                    destArr_04[i] = (Int32)(((arr_04[i] % modOp) + modOp) % modOp);
            else if (data_ is float[] arr_05 && arr is float[] destArr_05)
                for (int i = 0; i < data_.Length; i++)
                    destArr_05[i] = (float)(((arr_05[i] % modOp) + modOp) % modOp);
            else if (data_ is double[] arr_06 && arr is double[] destArr_06)
                for (int i = 0; i < data_.Length; i++)
                    destArr_06[i] = ((arr_06[i] % modOp) + modOp) % modOp;
            else if (data_ is sbyte[] arr_07 && arr is sbyte[] destArr_07)
                for (int i = 0; i < data_.Length; i++)
                    destArr_07[i] = (sbyte)(((arr_07[i] % modOp) + modOp) % modOp);
            else if (data_ is uint[] arr_08 && arr is uint[] destArr_08)
                for (int i = 0; i < data_.Length; i++)
                    destArr_08[i] = (uint)(((arr_08[i] % modOp) + modOp) % modOp);
            else
                throw new Exception("Channel.modulo error");

            // Same metadata as addOffset: this channel as source, ChannelId.Unknown, Unit.Meter,
            // and -1 or null for the rest.
            return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Meter, -1, -1, -1, null, -1, null,
                (TPix[])arr);
        }

        /// <summary>
        /// Shifts every pixel by half of range and wraps the sum at range, moving the wrap point to
        /// the middle of the interval. Example with range 10: a pixel of 7 becomes (7 + 5) % 10 =
        /// 2, and a pixel of 3 becomes 8.
        /// </summary>
        public override Channel addOffsetModulo(double? range = null)
        {
            // When no range is passed, the channel's unambiguousRange is used.
            range = range ?? unambiguousRange;
            // A zero or NaN range returns this unchanged, which avoids dividing by zero below.
            if (range == 0 || double.IsNaN((double)range))
                return this;
            // offset is half of range, so it is fractional for odd ranges. With range 5 and a
            // ushort pixel of 1, the sum is 1 + 2.5 = 3.5, 3.5 % 5 = 3.5, and the stored value is
            // 3.
            double offset = (double)range / 2.0;
            double modOp = (double)range;
            var arr = Array.CreateInstance(pxType, xRes * yRes);
            // Unlike modulo, there is no second wrap here, so a negative sum stays negative. With
            // range 10 and a short pixel of -8, (-8 + 5) % 10 = -3.
            if (data_ is ushort[] arr_01 && arr is ushort[] destArr_01)
                for (int i = 0; i < data_.Length; i++)
                    destArr_01[i] = (ushort)((arr_01[i] + offset) % modOp);
            else if (data_ is short[] arr_02 && arr is short[] destArr_02)
                for (int i = 0; i < data_.Length; i++)
                    destArr_02[i] = (short)((arr_02[i] + offset) % modOp);
            else if (data_ is byte[] arr_03 && arr is byte[] destArr_03)
                for (int i = 0; i < data_.Length; i++)
                    destArr_03[i] = (byte)((arr_03[i] + offset) % modOp);
            else if (data_ is Int32[] arr_04 && arr is Int32[] destArr_04)
                for (int i = 0; i < data_.Length; i++)
                    destArr_04[i] = (Int32)((arr_04[i] + offset) % modOp);
            else if (data_ is float[] arr_05 && arr is float[] destArr_05)
                for (int i = 0; i < data_.Length; i++)
                    destArr_05[i] = (float)((arr_05[i] + offset) % modOp);
            else if (data_ is double[] arr_06 && arr is double[] destArr_06)
                for (int i = 0; i < data_.Length; i++)
                    destArr_06[i] = (arr_06[i] + offset) % modOp;
            else if (data_ is sbyte[] arr_07 && arr is sbyte[] destArr_07)
                for (int i = 0; i < data_.Length; i++)
                    destArr_07[i] = (sbyte)((arr_07[i] + offset) % modOp);
            else if (data_ is uint[] arr_08 && arr is uint[] destArr_08)
                for (int i = 0; i < data_.Length; i++)
                    destArr_08[i] = (uint)((arr_08[i] + offset) % modOp);
            else
                throw new Exception("Channel.offset error");

            return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Meter, -1, -1, -1, null, -1, null,
                (TPix[])arr);
        }

        /// <summary>
        /// Scales each pixel's distance by that pixel's direction vector and returns three double
        /// channels, X, Y and Z in that order. Example: a distance of 1000 with vector (0.6, 0,
        /// 0.8) gives X = 600, Y = 0 and Z = 800. The method returns an empty array when its inputs
        /// don't fit.
        /// </summary>
        public override Channel[] calcXYZ(List<Vector3D> vectors)
        {
            // The method only runs for distance channels that have exactly one vector per pixel.
            // In every other case it returns an empty array instead of throwing.
            if (id != ChannelId.Distance || vectors == null || vectors.Count != xRes * yRes)
                return new Channel[0];
            // The three coordinate arrays start at zero. If a branch's range or ignore-list
            // pattern does not match, its loop is skipped and the zeros are returned unchanged.
            double[] arrX = new double[xRes*yRes];
            double[] arrY = new double[xRes*yRes];
            double[] arrZ = new double[xRes*yRes];

            // i counts alongside the foreach, so pixel i is paired with vectors[i] and written to
            // index i of each coordinate array.
            int i = 0; 
            if (data_ is ushort[] arr_01 )
            {
                // Only the ushort branch also needs valuesToIgnore to be a ushort[]. The other
                // branches test only the type of validRange.
                if(validRange is MinMaxRange<ushort> validRange_01 && valuesToIgnore is ushort[] valuesToIgnore_01)
                    foreach (var px in arr_01)
                    {
                        // Pix.isInvalid decides per pixel, using the channel's typed valid range,
                        // whether the distance is used.
                        if (!Pix.isInvalid(px, validRange_01))
                        { 
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            // Invalid pixels are not scaled. Their raw value is copied into all
                            // three coordinates so the marker value survives the conversion.
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is short[] arr_02 )
            {
                // This branch and the later ones follow the ushort branch exactly, except that
                // they don't test valuesToIgnore.
                if (validRange is MinMaxRange<short> validRange_02)
                    foreach (var px in arr_02)
                    {
                        if (!Pix.isInvalid(px, validRange_02))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is byte[] arr_03)
            {
                if (validRange is MinMaxRange<byte> validRange_03)
                    foreach (var px in arr_03)
                    {
                        if (!Pix.isInvalid(px, validRange_03))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is Int32[] arr_04)
            {
                if (validRange is MinMaxRange<Int32> validRange_04)
                    foreach (var px in arr_04)
                    {
                        if (!Pix.isInvalid(px, validRange_04))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is float[] arr_05)
            {
                if (validRange is MinMaxRange<float> validRange_05)
                    foreach (var px in arr_05)
                    {
                        if (!Pix.isInvalid(px, validRange_05))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is double[] arr_06)
            { 
                // For double data the pixel value is multiplied without any conversion.
                if(validRange is MinMaxRange<double> validRange_06 )
                foreach (var px in arr_06)
                {
                    if (!Pix.isInvalid(px, validRange_06))
                    {
                        arrX[i] = px * vectors[i].X;
                        arrY[i] = px * vectors[i].Y;
                        arrZ[i] = px * vectors[i].Z;
                    }
                    else
                    {
                        arrX[i] = arrY[i] = arrZ[i] = px;
                    }

                    i++;
                }
            }
            else if (data_ is sbyte[] arr_07)
            {
                if (validRange is MinMaxRange<sbyte> validRange_07)
                    foreach (var px in arr_07)
                    {
                        if (!Pix.isInvalid(px, validRange_07))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px;
                        }

                        i++;
                    }
            }
            else if (data_ is uint[] arr_08)
            {
                if (validRange is MinMaxRange<uint> validRange_08)
                    foreach (var px in arr_08)
                    {
                        if (!Pix.isInvalid(px, validRange_08))
                        {
                            arrX[i] = px * vectors[i].X;
                            arrY[i] = px * vectors[i].Y;
                            arrZ[i] = px * vectors[i].Z;
                        }
                        else
                        {
                            arrX[i] = arrY[i] = arrZ[i] = px; 
                        }

                        i++;
                    }
            }
            else
                throw new NotSupportedException("Channel: calcXYZ!" + pxType);
            // X and Y get the full double range and no values to ignore. Z gets this channel's
            // valid range and ignore list converted to double, which matches the raw values copied
            // for invalid pixels. All three keep this channel as source and use Unit.Meter with
            // DataFormat.Float64.
            return new Channel[]
            {
                new Channel<double>(this, ChannelId.X, -1, -1, Unit.Meter, 
                                    -1, -1, -1, null, -1, null,
                                    arrX, DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Invalidation.Reason[0]),
                new Channel<double>(this, ChannelId.Y, -1, -1, Unit.Meter,
                                    -1, -1, -1, null, -1, null,
                                    arrY, DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Invalidation.Reason[0]),
                new Channel<double>(this, ChannelId.Z, -1, -1, Unit.Meter,
                                    -1, -1, -1, null, -1, null,
                                    arrZ, DataFormat.Float64, validRange.convert<double>(), 
                                    valuesToIgnore.Select(Pix.convert<TPix,double>).ToArray())
            };
        }
    }
}
