/*
 * Gives one set of helpers for the eight numeric pixel types ushort, short, byte, int, float,
 * double, sbyte and uint; each method branches on the type and throws for any other type.
 * Constants come boxed for a Type argument or typed for a generic parameter, and averages sum in a
 * wide accumulator. Formatting turns NaN and missing nullable values into "N.a." and can append a
 * unit suffix, while range checks defer to MinMaxRange.spans. The generic toString overloads
 * funnel into the one taking a format and a provider, and add, subt and convertTo all route values
 * through convert. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using JalveTia.Classes;
using Unit = JalveTia.C.Unit;

namespace JalveTia.StaticClasses {
    /// <summary>
    /// Represents the elementary data type of Channel class, such as byte, ushort, uint, float, double etc. in the most unified way.
    /// </summary>
    public static partial class Pix {

        /// <summary>
        /// Zero value of the given data type.
        /// </summary>
        /// <param name="type">Data type</param>
        /// <returns>Boxed zero of the data type.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static object zero(Type type) {
            // Each supported type is tested in turn, and the zero comes back boxed as that exact
            // type, so a caller can only unbox it to the same type; unboxing a boxed short as int
            // throws InvalidCastException. A null or unlisted Type falls through to
            // NotSupportedException, whose message holds the type name.
            if (type == typeof(ushort)) return (ushort)0;
            else if (type == typeof(short)) return (short)0;
            else if (type == typeof(byte)) return (byte)0;
            else if (type == typeof(int)) return (int)0;
            else if (type == typeof(float)) return (float)0;
            else if (type == typeof(double)) return (double)0;
            else if (type == typeof(sbyte)) return (sbyte)0;
            else if (type == typeof(uint)) return (uint)0;
            else throw new System.NotSupportedException("Pix: zero! " + type);
        }
        /// <summary>
        /// Generic twin of zero(Type). The typeof tests pick the branch from TPix itself. The
        /// double cast through object turns the freshly boxed value into TPix, which works only
        /// because the branch guarantees the two types are equal.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix zero<TPix>() where TPix : struct {
            if (typeof(TPix) == typeof(ushort)) return (TPix)(object)(ushort)0;
            else if (typeof(TPix) == typeof(short)) return (TPix)(object)(short)0;
            else if (typeof(TPix) == typeof(byte)) return (TPix)(object)(byte)0;
            else if (typeof(TPix) == typeof(int)) return (TPix)(object)(int)0;
            else if (typeof(TPix) == typeof(float)) return (TPix)(object)(float)0;
            else if (typeof(TPix) == typeof(double)) return (TPix)(object)(double)0;
            else if (typeof(TPix) == typeof(sbyte)) return (TPix)(object)(sbyte)0;
            else if (typeof(TPix) == typeof(uint)) return (TPix)(object)(uint)0;
            else throw new System.NotSupportedException("Pix: zero! " + typeof(TPix));
        }

        /// <summary>
        /// Boxed lowest value per type. For float and double this is the most negative finite
        /// value, not the smallest positive one, which is what epsilon returns. For ushort, byte
        /// and uint it is 0, the same as zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static object minValue(Type type) {
            if (type == typeof(ushort)) return (ushort)ushort.MinValue;
            else if (type == typeof(short)) return (short)short.MinValue;
            else if (type == typeof(byte)) return (byte)byte.MinValue;
            else if (type == typeof(int)) return int.MinValue;
            else if (type == typeof(float)) return float.MinValue;
            else if (type == typeof(double)) return double.MinValue;
            else if (type == typeof(sbyte)) return (sbyte)sbyte.MinValue;
            else if (type == typeof(uint)) return uint.MinValue;
            else throw new System.NotSupportedException("Pix: minValue! " + type);
        }
        /// <summary>
        /// Typed form of minValue(Type) with the same per-type results; for example
        /// minValue&lt;short&gt;() gives -32768 and minValue&lt;uint&gt;() gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix minValue<TPix>() where TPix : struct {
            if (typeof(TPix) == typeof(ushort)) return (TPix)(object)(ushort)ushort.MinValue;
            else if (typeof(TPix) == typeof(short)) return (TPix)(object)(short)short.MinValue;
            else if (typeof(TPix) == typeof(byte)) return (TPix)(object)(byte)byte.MinValue;
            else if (typeof(TPix) == typeof(int)) return (TPix)(object)int.MinValue;
            else if (typeof(TPix) == typeof(float)) return (TPix)(object)float.MinValue;
            else if (typeof(TPix) == typeof(double)) return (TPix)(object)double.MinValue;
            else if (typeof(TPix) == typeof(sbyte)) return (TPix)(object)(sbyte)sbyte.MinValue;
            else if (typeof(TPix) == typeof(uint)) return (TPix)(object)uint.MinValue;
            else throw new System.NotSupportedException("Pix: minValue! " + typeof(TPix));
        }

        /// <summary>
        /// For the integer types the result is one step above the lowest value: ushort, byte and
        /// uint give 1, short gives -32767, sbyte -127 and int -2147483647. For float and double it
        /// is float.MinValue or double.MinValue itself, with nothing added. The exception text for
        /// an unlisted type reads the same as in minValue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix minValuePlusOne<TPix>() where TPix : struct {
            if (typeof(TPix) == typeof(ushort)) return (TPix)(object)(ushort)(ushort.MinValue + 1);
            else if (typeof(TPix) == typeof(short)) return (TPix)(object)(short)(short.MinValue + 1);
            else if (typeof(TPix) == typeof(byte)) return (TPix)(object)(byte)(byte.MinValue + 1);
            else if (typeof(TPix) == typeof(int)) return (TPix)(object)(int)(int.MinValue + 1);
            else if (typeof(TPix) == typeof(float)) return (TPix)(object)float.MinValue;
            else if (typeof(TPix) == typeof(double)) return (TPix)(object)double.MinValue;
            else if (typeof(TPix) == typeof(sbyte)) return (TPix)(object)(sbyte)(sbyte.MinValue + 1);
            else if (typeof(TPix) == typeof(uint)) return (TPix)(object)(uint)(uint.MinValue + 1);
            else throw new System.NotSupportedException("Pix: minValue! " + typeof(TPix));
        }

        /// <summary>
        /// Boxed highest value per type, for example 255 for byte, 65535 for ushort and 4294967295
        /// for uint. float and double give their largest finite value, not positive infinity.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static object maxValue(Type type) {
            if (type == typeof(ushort)) return (ushort)ushort.MaxValue;
            else if (type == typeof(short)) return (short)short.MaxValue;
            else if (type == typeof(byte)) return (byte)byte.MaxValue;
            else if (type == typeof(int)) return int.MaxValue;
            else if (type == typeof(float)) return float.MaxValue;
            else if (type == typeof(double)) return double.MaxValue;
            else if (type == typeof(sbyte)) return (sbyte)sbyte.MaxValue;
            else if (type == typeof(uint)) return uint.MaxValue;
            else throw new System.NotSupportedException("Pix: maxValue! " + type);
        }
        /// <summary>
        /// Typed form of maxValue(Type). convert clamps integer results to the same bounds that
        /// these branches return.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix maxValue<TPix>() where TPix : struct {
            if (typeof(TPix) == typeof(ushort)) return (TPix)(object)(ushort)ushort.MaxValue;
            else if (typeof(TPix) == typeof(short)) return (TPix)(object)(short)short.MaxValue;
            else if (typeof(TPix) == typeof(byte)) return (TPix)(object)(byte)byte.MaxValue;
            else if (typeof(TPix) == typeof(int)) return (TPix)(object)int.MaxValue;
            else if (typeof(TPix) == typeof(float)) return (TPix)(object)float.MaxValue;
            else if (typeof(TPix) == typeof(double)) return (TPix)(object)double.MaxValue;
            else if (typeof(TPix) == typeof(sbyte)) return (TPix)(object)(sbyte)sbyte.MaxValue;
            else if (typeof(TPix) == typeof(uint)) return (TPix)(object)uint.MaxValue;
            else throw new System.NotSupportedException("Pix: maxValue! " + typeof(TPix));
        }

        /// <summary>
        /// Smallest positive step per type. Each integer type gives 1. float and double give their
        /// Epsilon constant, the smallest positive subnormal value, not the gap between 1 and the
        /// next representable number. The value is boxed as the exact type, as in zero(Type).
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static object epsilon(Type type) {
            if (type == typeof(ushort)) return (ushort)1;
            else if (type == typeof(short)) return (short)1;
            else if (type == typeof(byte)) return (byte)1;
            else if (type == typeof(int)) return (int)1;
            else if (type == typeof(float)) return (float)float.Epsilon;
            else if (type == typeof(double)) return (double)double.Epsilon;
            else if (type == typeof(sbyte)) return (sbyte)1;
            else if (type == typeof(uint)) return (uint)1;
            else throw new System.NotSupportedException("Pix: epsilon! " + type);
        }

        /// <summary>
        /// Typed form of epsilon(Type) with the same per-type values, so epsilon&lt;byte&gt;() is 1
        /// and epsilon&lt;double&gt;() is double.Epsilon.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix epsilon<TPix>() where TPix : struct {
            if (typeof(TPix) == typeof(ushort)) return (TPix)(object)(ushort)1;
            else if (typeof(TPix) == typeof(short)) return (TPix)(object)(short)1;
            else if (typeof(TPix) == typeof(byte)) return (TPix)(object)(byte)1;
            else if (typeof(TPix) == typeof(int)) return (TPix)(object)(int)1;
            else if (typeof(TPix) == typeof(float)) return (TPix)(object)(float)float.Epsilon;
            else if (typeof(TPix) == typeof(double)) return (TPix)(object)(double)double.Epsilon;
            else if (typeof(TPix) == typeof(sbyte)) return (TPix)(object)(sbyte)1;
            else if (typeof(TPix) == typeof(uint)) return (TPix)(object)(uint)1;
            else throw new System.NotSupportedException("Pix: epsilon! " + typeof(TPix));
        }

        /// <summary>
        /// Arithmetic mean that keeps the element type. The list is tested against IEnumerable of
        /// each supported type, so a plain collection of TPix lands in the branch of TPix. Each
        /// branch makes one pass over the sequence, sums into a 64-bit or double accumulator,
        /// divides as double and casts back. An empty sequence gives 0. A null list or any other
        /// element type matches no pattern and throws System.Exception, not NotSupportedException.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix average<TPix>(IEnumerable<TPix> list) where TPix : struct {
            // The element count is shared by all branches and also decides the empty case, where
            // the division is skipped.
            ulong nn = 0;
            // The pattern both tests and casts; a ushort[] or List<ushort> passed with TPix =
            // ushort lands here.
            if (list is IEnumerable<ushort> ushorts) {
                // The sum of unsigned values is held in a ulong; at no more than 65535 per element
                // it takes about 2.8e14 elements to reach the ulong limit.
                ulong avrg = 0;
                foreach (ushort e in ushorts) {
                    avrg += e;
                    nn++;
                }
                // The division is done in double, and the cast to ushort truncates toward zero:
                // the values 1 and 2 give 1.5, which is returned as 1. With nn == 0 the
                // conditional gives 0 without dividing.
                return (TPix)(object)(ushort)(nn == 0 ? 0 : (double)avrg / nn);
            } else if (list is IEnumerable<short> shorts) {
                // Signed elements are summed in a long so that negative values lower the sum.
                long avrg = 0;
                foreach (short e in shorts) {
                    avrg += e;
                    nn++;
                }
                // Truncation toward zero also holds for negatives: -1 and -2 average to -1.5,
                // which the cast turns into -1, not -2.
                return (TPix)(object)(short)(nn == 0 ? 0 : (double)avrg / nn);
            } else if (list is IEnumerable<byte> bytes) {
                // Same path as ushort, with a ulong accumulator for unsigned bytes.
                ulong avrg = 0;
                foreach (byte e in bytes) {
                    avrg += e;
                    nn++;
                }
                // A mean of byte values always lies in 0..255, so the cast back only drops the
                // fraction.
                return (TPix)(object)(byte)(nn == 0 ? 0 : (double)avrg / nn);
            } else if (list is IEnumerable<int> ints) {
                // int elements are summed in a long; a mean of int values stays within int range.
                long avrg = 0;
                foreach (int e in ints) {
                    avrg += e;
                    nn++;
                }
                // Example: 3, 4 and 4 sum to 11, and 11 / 3 = 3.666..., which is returned as 3.
                return (TPix)(object)(int)(nn == 0 ? 0 : (double)avrg / nn);
            } else if (list is IEnumerable<float> floats) {
                // float values are summed in double, which keeps more precision over long
                // sequences than a float sum would. A NaN element makes the sum, and so the mean,
                // NaN.
                double avrg = 0;
                foreach (float e in floats) {
                    avrg += e;
                    nn++;
                }
                // The double mean is narrowed to float only at the end, so 0.1f and 0.2f average
                // to about 0.15f.
                return (TPix)(object)(float)(nn == 0 ? 0 : avrg / nn);
            } else if (list is IEnumerable<double> doubles) {
                double avrg = 0;
                foreach (double e in doubles) {
                    avrg += e;
                    nn++;
                }
                // Already double, so there is no cast: the mean is boxed as double and unboxed as
                // TPix.
                return (TPix)(object)(nn == 0 ? 0 : avrg / nn);
            } else if (list is IEnumerable<sbyte> sbytes) {
                // sbyte elements are summed in a long, like short and int.
                long avrg = 0;
                foreach (sbyte e in sbytes) {
                    avrg += e;
                    nn++;
                }
                // As with short, a mean of -0.5 from -1 and 0 becomes 0 after truncation.
                return (TPix)(object)(sbyte)(nn == 0 ? 0 : (double)avrg / nn);
            } else if (list is IEnumerable<uint> uints) {
                // uint elements are summed in a ulong; the mean of uint values fits uint again.
                ulong avrg = 0;
                foreach (uint e in uints) {
                    avrg += e;
                    nn++;
                }
                // The cast to uint drops the fraction: 1 and 2 give 1.
                return (TPix)(object)(uint)(nn == 0 ? 0 : (double)avrg / nn);
            } else throw new System.Exception("Channel: average! " + typeof(TPix));
        }

        /// <summary>
        /// Same mean as average, but returned as double without narrowing or truncation, so the
        /// integer values 1 and 2 give 1.5 here where average gives 1. One double accumulator
        /// serves every branch, so integer sums are exact only while they stay below 2^53. An empty
        /// sequence gives 0, and a null list or unsupported type throws System.Exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static double averageD<TPix>(IEnumerable<TPix> list) where TPix : struct {
            ulong nn = 0;
            // A single accumulator declared before the branches lets one return statement serve
            // every type.
            double avrg = 0;
            if (list is IEnumerable<ushort> ushorts) {
                foreach (ushort e in ushorts) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<short> shorts) {
                foreach (short e in shorts) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<byte> bytes) {
                foreach (byte e in bytes) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<int> ints) {
                foreach (int e in ints) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<float> floats) {
                foreach (float e in floats) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<double> doubles) {
                foreach (double e in doubles) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<sbyte> sbytes) {
                foreach (sbyte e in sbytes) {
                    avrg += e;
                    nn++;
                }
            } else if (list is IEnumerable<uint> uints) {
                foreach (uint e in uints) {
                    avrg += e;
                    nn++;
                }
            } else throw new System.Exception("Channel: averageD! " + typeof(TPix));
            // The empty check comes after all branches, which only accumulate; without it an empty
            // sequence would give 0.0 / 0 = NaN.
            return (nn == 0 ? 0 : avrg / nn);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort pixelValue) {
            // "G5" keeps up to five significant digits with the current culture's symbols; every
            // ushort has at most five digits, so 65535 prints in full.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short pixelValue) {
            // short values up to five digits print in full; for example -32768 gives -32768.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte pixelValue) {
            // A byte has at most three digits, so "G5" shows it in full.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int pixelValue) {
            // For integers with more than five digits "G5" switches to exponent notation: 123456
            // formats as 1.2346E+05, with the decimal separator taken from the current culture.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float pixelValue) {
            // NaN is caught before formatting and shown as "N.a." instead of the culture's NaN
            // symbol. Infinities are not caught and go through ToString.
            return float.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double pixelValue) {
            // Same NaN rule as the float overload; "G5" shows 3.14159265 as 3.1416.
            return double.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte pixelValue) {
            // sbyte has at most three digits, so "G5" never rounds it.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint pixelValue) {
            // uint values above 99999 switch to exponent form, as described for int.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort pixelValue, string format) {
            // The caller's format is used with the current culture. In .NET a null or empty format
            // acts like "G", and an invalid one throws FormatException.
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short pixelValue, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte pixelValue, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int pixelValue, string format) {
            // With a format such as "N0" the current culture supplies the group separators.
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float pixelValue, string format) {
            // Same NaN rule as the "G5" float overload; the format is not used for NaN.
            return float.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double pixelValue, string format) {
            // NaN gives "N.a." whatever the format; a format such as "F2" shows 2.5 as 2.50 with
            // the current culture's separator.
            return double.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte pixelValue, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint pixelValue, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort pixelValue, Unit unit) {
            // Whatever unit.toStr() returns is appended right after the number; this overload adds
            // no space between them.
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short pixelValue, Unit unit) {
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte pixelValue, Unit unit) {
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int pixelValue, Unit unit) {
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float pixelValue, Unit unit) {
            // A NaN float returns "N.a." alone, so the unit is left out in that case; other values
            // get the number and then the unit.
            return float.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double pixelValue, Unit unit) {
            // Same as the float overload: NaN gives "N.a." with no unit.
            return double.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte pixelValue, Unit unit) {
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint pixelValue, Unit unit) {
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr();
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort pixelValue, Unit unit, string format) {
            // Combines the caller's format with the unit suffix; the current culture still decides
            // the separators.
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short pixelValue, Unit unit, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte pixelValue, Unit unit, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int pixelValue, Unit unit, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float pixelValue, Unit unit, string format) {
            // NaN returns "N.a." without the unit and without using the format.
            return float.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double pixelValue, Unit unit, string format) {
            return double.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte pixelValue, Unit unit, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint pixelValue, Unit unit, string format) {
            return pixelValue.ToString(format, CultureInfo.CurrentCulture) + unit.toStr();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort pixelValue, Unit unit, string format, IFormatProvider provider) {
            // The provider replaces the current culture; for example CultureInfo.InvariantCulture
            // gives a dot as decimal separator whatever the user's settings.
            return pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float pixelValue, Unit unit, string format, IFormatProvider provider) {
            // The NaN test runs before the provider is used, so the result is "N.a." in every
            // culture and carries no unit.
            return float.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double pixelValue, Unit unit, string format, IFormatProvider provider) {
            return double.IsNaN(pixelValue) ? "N.a." : pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.ToString(format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.ToString(format, provider) + unit.toStr();
        }

        // nullable values
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort? pixelValue) {
            // A missing value becomes "N.a."; a present one formats exactly like the non-nullable
            // ushort overload.
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short? pixelValue) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte? pixelValue) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int? pixelValue) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float? pixelValue) {
            // Two nested conditionals: both null and NaN give "N.a.", so the text cannot tell the
            // two apart.
            return pixelValue.HasValue ? float.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double? pixelValue) {
            // Same nesting as the float? overload.
            return pixelValue.HasValue ? double.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte? pixelValue) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint? pixelValue) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) : "N.a.";
        }

        // format
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort? pixelValue, string format) {
            // The format is only used when a value is present; with no value it is never examined,
            // so an invalid format does not throw then.
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short? pixelValue, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte? pixelValue, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int? pixelValue, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float? pixelValue, string format) {
            return pixelValue.HasValue ? float.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double? pixelValue, string format) {
            // Null, NaN and any other value are tested in that order; only the last case uses
            // format.
            return pixelValue.HasValue ? double.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte? pixelValue, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint? pixelValue, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) : "N.a.";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort? pixelValue, Unit unit) {
            // A missing value gives "N.a." with no unit, because the concatenation sits inside the
            // true branch of the conditional.
            return pixelValue.HasValue ? (pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr()) : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short? pixelValue, Unit unit) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte? pixelValue, Unit unit) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int? pixelValue, Unit unit) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float? pixelValue, Unit unit) {
            // The nested conditional adds the unit only in the innermost false branch: null gives
            // "N.a.", NaN gives "N.a.", and any other value gives the number followed by the unit.
            return pixelValue.HasValue ? float.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double? pixelValue, Unit unit) {
            return pixelValue.HasValue ? double.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte? pixelValue, Unit unit) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint? pixelValue, Unit unit) {
            return pixelValue.HasValue ? pixelValue.Value.ToString("G5", CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort? pixelValue, Unit unit, string format) {
            // Null gives "N.a." without the unit; otherwise the caller's format and the current
            // culture are used.
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? float.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? double.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint? pixelValue, Unit unit, string format) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, CultureInfo.CurrentCulture) + unit.toStr() : "N.a.";
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(ushort? pixelValue, Unit unit, string format, IFormatProvider provider) {
            // With an explicit provider the nullable path matches the non-nullable one, apart from
            // the "N.a." result for a missing value.
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(short? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(byte? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(int? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(float? pixelValue, Unit unit, string format, IFormatProvider provider) {
            // Null and NaN both give "N.a." before the provider is used.
            return pixelValue.HasValue ? float.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(double? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? double.IsNaN(pixelValue.Value) ? "N.a." : pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(sbyte? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString(uint? pixelValue, Unit unit, string format, IFormatProvider provider) {
            return pixelValue.HasValue ? pixelValue.Value.ToString(format, provider) + unit.toStr() : "N.a.";
        }

        // generic
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue, Unit unit) where TPix : struct {
            // TPix is open here, so overload resolution binds to the generic toString<TPix>(TPix)
            // and not to the typed overloads. That call then forwards with format and provider to
            // toString<TPix>(TPix, string, IFormatProvider).
            return toString(pixelValue) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue, Unit unit, string format) where TPix : struct {
            // toString(pixelValue, format) binds to the generic toString<TPix>(TPix, string),
            // which adds the current culture. For a NaN float or double that gives "N.a.", and the
            // unit is still appended, unlike in the typed float and double overloads.
            return toString(pixelValue, format) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue, Unit unit, string format, IFormatProvider provider) where TPix : struct {
            // Direct call to the provider overload; the unit follows whatever that returns, "N.a."
            // included.
            return toString(pixelValue, format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue) where TPix : struct {
            // Defaults to "G5" and the current culture, like the typed overloads; with TPix open,
            // this call can only bind to the generic provider overload.
            return toString(pixelValue, "G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue, string format) where TPix : struct {
            // Only the culture is added here; the format goes through unchanged.
            return toString(pixelValue, format, CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue, Unit unit) where TPix : struct {
            // A TPix? without a value gives "N.a.". The unit is appended to the result in either
            // case, unlike the typed nullable overloads.
            return toString(pixelValue, "G5") + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue, Unit unit, string format) where TPix : struct {
            // toString<TPix>(TPix?, string) returns "N.a." when there is no value, and the unit
            // follows in every case.
            return toString(pixelValue, format) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue, Unit unit, string format, IFormatProvider provider) where TPix : struct {
            // Same as above with a caller-supplied provider; the unit is appended even after
            // "N.a.".
            return toString(pixelValue, format, provider) + unit.toStr();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue) where TPix : struct {
            // The argument is a TPix?, and a Nullable type cannot meet the struct constraint of
            // the non-nullable generic overload, so this binds to toString<TPix>(TPix?, string,
            // IFormatProvider).
            return toString(pixelValue, "G5", CultureInfo.CurrentCulture);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue, string format) where TPix : struct {
            // Adds the current culture and forwards to the nullable provider overload.
            return toString(pixelValue, format, CultureInfo.CurrentCulture);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(ushort value, MinMaxRange<ushort> validRange, ushort[] valuesToIgnore) {
            // Returns -1 whenever validRange.spans(value) is true. Otherwise it returns the
            // position of value in valuesToIgnore found by Array.IndexOf, which is itself -1 when
            // the value is not listed. For example, if spans rejects 0, 30 and 65535 and the list
            // is {0, 65535}, then 0 gives 0, 65535 gives 1 and 30 gives -1. The array is only read
            // for values outside the range, and a null array then throws ArgumentNullException.
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(short value, MinMaxRange<short> validRange, short[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(byte value, MinMaxRange<byte> validRange, byte[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(int value, MinMaxRange<int> validRange, int[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(float value, MinMaxRange<float> validRange, float[] valuesToIgnore) {
            // Same rule for float: an ignore value is found only when it is equal to value, not
            // merely close to it.
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(double value, MinMaxRange<double> validRange, double[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(sbyte value, MinMaxRange<sbyte> validRange, sbyte[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int isValid(uint value, MinMaxRange<uint> validRange, uint[] valuesToIgnore) {
            return !validRange.spans(value) ? Array.IndexOf(valuesToIgnore, value) : -1;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(ushort value, MinMaxRange<ushort> validRange) {
            // Only the range test, negated. No ignore list is checked, so a value that spans
            // rejects counts as invalid here even if it is listed in an ignore array used with
            // isValid.
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(short value, MinMaxRange<short> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(byte value, MinMaxRange<byte> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(int value, MinMaxRange<int> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(float value, MinMaxRange<float> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(double value, MinMaxRange<double> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(sbyte value, MinMaxRange<sbyte> validRange) {
            return !validRange.spans(value);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool isInvalid(uint value, MinMaxRange<uint> validRange) {
            return !validRange.spans(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static ushort min(ushort val1, ushort val2) {
            // On equal values val1 is returned, which for integers is the same as returning val2.
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static short min(short val1, short val2) {
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte min(byte val1, byte val2) {
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int min(int val1, int val2) {
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static float min(float val1, float val2) {
            // A comparison involving NaN is false, so the second argument is returned: min(NaN,
            // 3f) gives 3 but min(3f, NaN) gives NaN. Math.Min would return NaN in both cases.
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static double min(double val1, double val2) {
            // Same NaN rule for double: min(double.NaN, 1.0) gives 1.0, and min(1.0, double.NaN)
            // gives NaN.
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static sbyte min(sbyte val1, sbyte val2) {
            return val1 <= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint min(uint val1, uint val2) {
            return val1 <= val2 ? val1 : val2;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static ushort max(ushort val1, ushort val2) {
            // On equal values val1 is returned.
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static short max(short val1, short val2) {
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static byte max(byte val1, byte val2) {
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int max(int val1, int val2) {
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static float max(float val1, float val2) {
            // The comparison is again false with NaN: max(NaN, 3f) gives 3 and max(3f, NaN) gives
            // NaN.
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static double max(double val1, double val2) {
            // Same rule for double as the float overload.
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static sbyte max(sbyte val1, sbyte val2) {
            return val1 >= val2 ? val1 : val2;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static uint max(uint val1, uint val2) {
            return val1 >= val2 ? val1 : val2;
        }

        /// <summary>
        /// End point of the generic formatting chain: every generic toString overload in this file
        /// reaches it. The type patterns look for NaN only in float and double.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix pixelValue, string format, IFormatProvider provider) where TPix : struct {
            // NaN is shown as "N.a.", as in the typed overloads.
            if ((pixelValue is float f && float.IsNaN(f)) || (pixelValue is double d && double.IsNaN(d))) return "N.a.";
            // Boxes the value and casts it to IFormattable. All eight pixel types implement it,
            // while a struct that does not makes this cast throw InvalidCastException. Any other
            // IFormattable struct is also accepted here, not just the eight types.
            return ((IFormattable)pixelValue).ToString(format, provider);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static string toString<TPix>(TPix? pixelValue, string format, IFormatProvider provider) where TPix : struct {
            // A missing value gives "N.a."; a present one is unwrapped and formatted by the
            // non-nullable provider overload, NaN rule included.
            return pixelValue.HasValue ? toString(pixelValue.Value, format, provider) : "N.a.";
        }

        /// <summary>
        /// Converts a pixel value between the eight pixel types. Integer targets get the value
        /// rounded to the nearest integer and clamped to the type's range; NaN gives 0.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TOut convert<TIn, TOut>(TIn value) where TIn : struct where TOut : struct {
            // When the input and output types are the same the value is returned without rounding,
            // so convert<float, float> keeps fractions and NaN.
            if (typeof(TIn) == typeof(TOut)) return (TOut)(object)value;
            // Every input is first widened to double. This is exact for all eight types, because
            // int and uint fit within the 53-bit mantissa of double.
            double val;
            if (typeof(TIn) == typeof(ushort)) val = (ushort)(object)value;
            else if (typeof(TIn) == typeof(short)) val = (short)(object)value;
            else if (typeof(TIn) == typeof(byte)) val = (byte)(object)value;
            else if (typeof(TIn) == typeof(int)) val = (int)(object)value;
            else if (typeof(TIn) == typeof(float)) val = (float)(object)value;
            else if (typeof(TIn) == typeof(double)) val = (double)(object)value;
            else if (typeof(TIn) == typeof(sbyte)) val = (sbyte)(object)value;
            else if (typeof(TIn) == typeof(uint)) val = (uint)(object)value;
            else throw new System.NotSupportedException("Pix: convert! " + typeof(TIn));

            // For a double target the widened value is returned as is, NaN and infinities
            // included.
            if (typeof(TOut) == typeof(double)) return (TOut)(object)val;
            // For a float target, narrowing from double rounds to the nearest float. Double values
            // beyond the float range become infinity, NaN stays NaN, and nothing is clamped.
            if (typeof(TOut) == typeof(float)) return (TOut)(object)(float)val;
            // From here on the target is an integer type, and NaN becomes 0 through zero<TOut>()
            // before any rounding.
            if (double.IsNaN(val)) return zero<TOut>();
            // Ties round away from zero: 2.5 becomes 3 and -2.5 becomes -3, where Math.Round's
            // default rounding to even would give 2 and -2.
            val = Math.Round(val, MidpointRounding.AwayFromZero);
            // Clamp, then cast. For example convert<float, byte>(300.4f) rounds to 300 and clamps
            // to 255, convert<int, ushort>(-7) clamps to 0, and convert<int, sbyte>(-200) gives
            // -128. Infinities are clamped too, so positive infinity as ushort gives 65535. The
            // cast only ever receives a whole number inside the target range.
            if (typeof(TOut) == typeof(ushort)) return (TOut)(object)(ushort)Math.Max(ushort.MinValue, Math.Min(ushort.MaxValue, val));
            else if (typeof(TOut) == typeof(short)) return (TOut)(object)(short)Math.Max(short.MinValue, Math.Min(short.MaxValue, val));
            else if (typeof(TOut) == typeof(byte)) return (TOut)(object)(byte)Math.Max(byte.MinValue, Math.Min(byte.MaxValue, val));
            else if (typeof(TOut) == typeof(int)) return (TOut)(object)(int)Math.Max(int.MinValue, Math.Min(int.MaxValue, val));
            else if (typeof(TOut) == typeof(sbyte)) return (TOut)(object)(sbyte)Math.Max(sbyte.MinValue, Math.Min(sbyte.MaxValue, val));
            else if (typeof(TOut) == typeof(uint)) return (TOut)(object)(uint)Math.Max(uint.MinValue, Math.Min(uint.MaxValue, val));
            else throw new System.NotSupportedException("Pix: convert! " + typeof(TOut));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TOut? convert<TIn, TOut>(TIn? value) where TIn : struct where TOut : struct {
            // Null stays null; a value goes through the non-nullable convert with the same
            // rounding and clamping.
            return value.HasValue ? convert<TIn, TOut>(value.Value) : null;
        }

        /// <summary>
        /// Compares two pixel values: negative if val1 is the smaller, 0 if equal, positive else.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static int compare<TPix>(TPix val1, TPix val2) where TPix : struct {
            // Comparer<TPix>.Default uses the type's own CompareTo. For float and double, NaN
            // sorts below every other value and equals another NaN, so sorting gets a total order.
            // For example compare(3, 5) is negative and compare(5, 5) is 0.
            return Comparer<TPix>.Default.Compare(val1, val2);
        }

        /// <summary>
        /// Sum and difference, clamped to the range of the pixel type like convert.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix add<TPix>(TPix val1, TPix val2) where TPix : struct {
            // Both operands are widened to double, added, and narrowed back through convert's
            // rounding and clamping. For byte, 200 + 100 = 300 gives 255; for int, int.MaxValue +
            // 1 gives int.MaxValue instead of wrapping. For float the sum is formed in double and
            // rounded to float once.
            return convert<double, TPix>(convert<TPix, double>(val1) + convert<TPix, double>(val2));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static TPix subt<TPix>(TPix val1, TPix val2) where TPix : struct {
            // The difference takes the same route: for byte, 10 - 20 = -10 clamps to 0, and for
            // ushort, 0 - 1 gives 0 rather than 65535. For float and double a NaN operand carries
            // through to the result.
            return convert<double, TPix>(convert<TPix, double>(val1) - convert<TPix, double>(val2));
        }

        /// <summary>
        /// Extension method that converts a one-dimensional array of any of the eight types into a
        /// new array of the target element type. The outer test picks the source element type and
        /// the inner test the target type. Each element goes through convert, so integer targets
        /// get rounding and clamping. Arrays of other element types, multidimensional arrays and
        /// unlisted target types all reach the NotSupportedException at the end.
        /// </summary>
        public static Array convertTo(this Array arr, Type type) {
            if (arr is ushort[] ushortData) {
                if (type == typeof(ushort)) {
                    // With equal types convert returns each element unchanged, and Select with
                    // ToArray still builds a new array, so the result is a copy.
                    return ushortData.Select(convert<ushort, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    // The method group becomes a Func<ushort, short>; for example 40000 is above
                    // short.MaxValue and becomes 32767.
                    return ushortData.Select(convert<ushort, short>).ToArray();
                } else if (type == typeof(byte)) {
                    // ushort to byte: 300 clamps to 255.
                    return ushortData.Select(convert<ushort, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return ushortData.Select(convert<ushort, int>).ToArray();
                } else if (type == typeof(float)) {
                    // ushort to float needs no rounding; every ushort value is exact in float.
                    return ushortData.Select(convert<ushort, float>).ToArray();
                } else if (type == typeof(double)) {
                    return ushortData.Select(convert<ushort, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return ushortData.Select(convert<ushort, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return ushortData.Select(convert<ushort, uint>).ToArray();
                }
            } else if (arr is short[] shortData) {
                if (type == typeof(ushort)) {
                    // short to ushort: negative values such as -5 clamp to 0.
                    return shortData.Select(convert<short, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return shortData.Select(convert<short, short>).ToArray();
                } else if (type == typeof(byte)) {
                    // short to byte: -1 gives 0 and 1000 gives 255.
                    return shortData.Select(convert<short, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return shortData.Select(convert<short, int>).ToArray();
                } else if (type == typeof(float)) {
                    return shortData.Select(convert<short, float>).ToArray();
                } else if (type == typeof(double)) {
                    return shortData.Select(convert<short, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return shortData.Select(convert<short, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return shortData.Select(convert<short, uint>).ToArray();
                }
            } else if (arr is byte[] byteData) {
                if (type == typeof(ushort)) {
                    return byteData.Select(convert<byte, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return byteData.Select(convert<byte, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return byteData.Select(convert<byte, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return byteData.Select(convert<byte, int>).ToArray();
                } else if (type == typeof(float)) {
                    return byteData.Select(convert<byte, float>).ToArray();
                } else if (type == typeof(double)) {
                    return byteData.Select(convert<byte, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return byteData.Select(convert<byte, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return byteData.Select(convert<byte, uint>).ToArray();
                }
            } else if (arr is int[] intData) {
                if (type == typeof(ushort)) {
                    // int to ushort: 70000 clamps to 65535.
                    return intData.Select(convert<int, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return intData.Select(convert<int, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return intData.Select(convert<int, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return intData.Select(convert<int, int>).ToArray();
                } else if (type == typeof(float)) {
                    // int to float can lose low digits above 2^24, because the double value is
                    // rounded to the nearest float.
                    return intData.Select(convert<int, float>).ToArray();
                } else if (type == typeof(double)) {
                    return intData.Select(convert<int, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return intData.Select(convert<int, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return intData.Select(convert<int, uint>).ToArray();
                }
            } else if (arr is float[] floatData) {
                if (type == typeof(ushort)) {
                    // float to ushort: 12.5f rounds to 13, -3.2f clamps to 0, and NaN gives 0.
                    return floatData.Select(convert<float, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return floatData.Select(convert<float, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return floatData.Select(convert<float, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return floatData.Select(convert<float, int>).ToArray();
                } else if (type == typeof(float)) {
                    // float to float is the same-type case in convert, so NaN and fractions are
                    // kept.
                    return floatData.Select(convert<float, float>).ToArray();
                } else if (type == typeof(double)) {
                    return floatData.Select(convert<float, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return floatData.Select(convert<float, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return floatData.Select(convert<float, uint>).ToArray();
                }
            } else if (arr is double[] doubleData) {
                if (type == typeof(ushort)) {
                    // double to ushort uses the same round-then-clamp path, so 65535.4 gives 65535
                    // and 65535.6 rounds to 65536 and clamps to 65535.
                    return doubleData.Select(convert<double, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return doubleData.Select(convert<double, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return doubleData.Select(convert<double, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return doubleData.Select(convert<double, int>).ToArray();
                } else if (type == typeof(float)) {
                    // double to float keeps NaN; values beyond the float range become infinity.
                    return doubleData.Select(convert<double, float>).ToArray();
                } else if (type == typeof(double)) {
                    return doubleData.Select(convert<double, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return doubleData.Select(convert<double, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return doubleData.Select(convert<double, uint>).ToArray();
                }
            } else if (arr is sbyte[] sbyteData) {
                if (type == typeof(ushort)) {
                    // sbyte to ushort: -128 clamps to 0.
                    return sbyteData.Select(convert<sbyte, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return sbyteData.Select(convert<sbyte, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return sbyteData.Select(convert<sbyte, byte>).ToArray();
                } else if (type == typeof(int)) {
                    return sbyteData.Select(convert<sbyte, int>).ToArray();
                } else if (type == typeof(float)) {
                    return sbyteData.Select(convert<sbyte, float>).ToArray();
                } else if (type == typeof(double)) {
                    return sbyteData.Select(convert<sbyte, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return sbyteData.Select(convert<sbyte, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return sbyteData.Select(convert<sbyte, uint>).ToArray();
                }
            } else if (arr is uint[] uintData) {
                if (type == typeof(ushort)) {
                    // uint to ushort: 70000 clamps to 65535.
                    return uintData.Select(convert<uint, ushort>).ToArray();
                } else if (type == typeof(short)) {
                    return uintData.Select(convert<uint, short>).ToArray();
                } else if (type == typeof(byte)) {
                    return uintData.Select(convert<uint, byte>).ToArray();
                } else if (type == typeof(int)) {
                    // uint to int: values above int.MaxValue, such as 3000000000, clamp to
                    // 2147483647.
                    return uintData.Select(convert<uint, int>).ToArray();
                } else if (type == typeof(float)) {
                    return uintData.Select(convert<uint, float>).ToArray();
                } else if (type == typeof(double)) {
                    return uintData.Select(convert<uint, double>).ToArray();
                } else if (type == typeof(sbyte)) {
                    return uintData.Select(convert<uint, sbyte>).ToArray();
                } else if (type == typeof(uint)) {
                    return uintData.Select(convert<uint, uint>).ToArray();
                }
            }
            // Reached when no branch returned: a known source with an unlisted target type, or an
            // unlisted source. The message names both types. A null arr matches none of the
            // patterns and also ends here, where the GetType call throws NullReferenceException.
            throw new System.NotSupportedException($"Pix: convertTo! {arr.GetType()}, {type}");
        }
    }
}
