using JalveTia.C;
using JalveTia.StaticClasses;
using System;

namespace JalveTia.Classes
{
    /// <summary>
    /// non generic base class for HistoData
    /// </summary>
    public abstract class HistoData
    {
        /// <summary>
        /// Returns the minimum value of the histogram, type casts a generically stored histogramm to type T
        /// </summary>
        public T min<T>() where T : struct
        {
            // Only double is supported as target type. Any other T skips this block and throws
            // NotSupportedException.
            if (typeof(T) == typeof(double))
            {
                // Each supported pixel type is tried in turn. The stored min is widened to double
                // and boxed, so it can be returned as T without a compile-time conversion.
                var hd1 = this as HistoData<ushort>;
                if (hd1 != null)
                    return (T)(object)(double)hd1.min;
                var hd2 = this as HistoData<short>;
                if (hd2 != null)
                    return (T)(object)(double)hd2.min;
                var hd3 = this as HistoData<byte>;
                if (hd3 != null)
                    return (T)(object)(double)hd3.min;
                var hd4 = this as HistoData<int>;
                if (hd4 != null)
                    return (T)(object)(double)hd4.min;
                var hd5 = this as HistoData<float>;
                if (hd5 != null)
                    return (T)(object)(double)hd5.min;
                var hd6 = this as HistoData<double>;
                if (hd6 != null)
                    return (T)(object)(double)hd6.min;
                var hd7 = this as HistoData<sbyte>;
                if (hd7 != null)
                    return (T)(object)(double)hd7.min;
                var hd8 = this as HistoData<uint>;
                if (hd8 != null)
                    return (T)(object)(double)hd8.min;   // hint: uint can be stored as double (https://en.wikipedia.org/wiki/Double-precision_floating-point_format#IEEE_754_double-precision_binary_floating-point_format:_binary64)
            }

            // Also reached when T is double but the instance is HistoData of a pixel type not
            // listed above.
            throw new NotSupportedException("HistoData: min! " + GetType().ToString());
        }

        /// <summary>
        /// Returns the maximum value of the histogram, type casts a generically stored histogramm to type T
        /// </summary>
        public T max<T>() where T : struct
        {
            // Mirrors min<T>(): only double is accepted as T, and only the eight listed pixel
            // types are handled.
            if (typeof(T) == typeof(double))
            {
                var hd1 = this as HistoData<ushort>;
                if (hd1 != null)
                    return (T)(object)(double)hd1.max;
                var hd2 = this as HistoData<short>;
                if (hd2 != null)
                    return (T)(object)(double)hd2.max;
                var hd3 = this as HistoData<byte>;
                if (hd3 != null)
                    return (T)(object)(double)hd3.max;
                var hd4 = this as HistoData<int>;
                if (hd4 != null)
                    return (T)(object)(double)hd4.max;
                var hd5 = this as HistoData<float>;
                if (hd5 != null)
                    return (T)(object)(double)hd5.max;
                var hd6 = this as HistoData<double>;
                if (hd6 != null)
                    return (T)(object)(double)hd6.max;
                var hd7 = this as HistoData<sbyte>;
                if (hd7 != null)
                    return (T)(object)(double)hd7.max;
                var hd8 = this as HistoData<uint>;
                if (hd8 != null)
                    return (T)(object)(double)hd8.max;    // hint: uint can be stored as double (https://en.wikipedia.org/wiki/Double-precision_floating-point_format#IEEE_754_double-precision_binary_floating-point_format:_binary64)
            }

            // Thrown for any T other than double, or for an unlisted pixel type.
            throw new NotSupportedException("HistoData: max! " + GetType().ToString());
        }

        /// <summary>
        /// Returns the average value of the histogram, type casts a generically stored histogramm to type T
        /// </summary>
        public T avg<T>() where T : struct
        {
            // Unlike min and max, any T is accepted here. The conversion to T is left to
            // Pix.convert.
            var hd1 = this as HistoData<ushort>;
            if (hd1 != null)
                return Pix.convert<int, T>((hd1.min + hd1.max) / 2);
            var hd2 = this as HistoData<short>;
            if (hd2 != null)
                return Pix.convert<int, T>((hd2.min + hd2.max) / 2);
            var hd3 = this as HistoData<byte>;
            if (hd3 != null)
                return Pix.convert<int, T>((hd3.min + hd3.max) / 2);
            var hd4 = this as HistoData<int>;
            if (hd4 != null)
                return Pix.convert<int, T>((hd4.min + hd4.max) / 2);
            var hd5 = this as HistoData<float>;
            // The float sum is halved in float and then widened to double. Min 1.0 and max 2.0
            // give 1.5.
            if (hd5 != null)
                return Pix.convert<double, T>((hd5.min + hd5.max) / 2.0f);
            var hd6 = this as HistoData<double>;
            if (hd6 != null)
                return Pix.convert<double, T>((hd6.min + hd6.max) / 2.0);
            var hd7 = this as HistoData<sbyte>;
            if (hd7 != null)
                return Pix.convert<int, T>((hd7.min + hd7.max) / 2);
            var hd8 = this as HistoData<uint>;
            // The sum is computed in uint and halved by integer division. Min 10 and max 15 give
            // 12.
            if (hd8 != null)
                return Pix.convert<uint, T>((hd8.min + hd8.max) / 2);

            // Only the eight pixel types above are handled. Any other TPix throws.
            throw new NotSupportedException("HistoData: avg! " + GetType().ToString());
        }

        /// <summary>
        /// Returns the amplitude of the histogram, type casts a generically stored histogramm to type T
        /// </summary>
        public T amplitude<T>() where T : struct
        {
            // The amplitude member is read from the typed instance. The int, double or uint
            // overload of Pix.convert is chosen to match the pixel type, as in avg.
            var hd1 = this as HistoData<ushort>;
            if (hd1 != null)
                return Pix.convert<int, T>(hd1.amplitude);
            var hd2 = this as HistoData<short>;
            if (hd2 != null)
                return Pix.convert<int, T>(hd2.amplitude);
            var hd3 = this as HistoData<byte>;
            if (hd3 != null)
                return Pix.convert<int, T>(hd3.amplitude);
            var hd4 = this as HistoData<int>;
            if (hd4 != null)
                return Pix.convert<int, T>(hd4.amplitude);
            var hd5 = this as HistoData<float>;
            if (hd5 != null)
                return Pix.convert<double, T>(hd5.amplitude);
            var hd6 = this as HistoData<double>;
            if (hd6 != null)
                return Pix.convert<double, T>(hd6.amplitude);
            var hd7 = this as HistoData<sbyte>;
            if (hd7 != null)
                return Pix.convert<int, T>(hd7.amplitude);
            var hd8 = this as HistoData<uint>;
            if (hd8 != null)
                return Pix.convert<uint, T>(hd8.amplitude);

            // Reached only for a pixel type outside the eight handled above.
            throw new NotSupportedException("HistoData: amplitude! " + GetType().ToString());
        }

        /// <summary>
        /// Each typed histogram supplies its own hover text for the given unit.
        /// </summary>
        public abstract string hoverValPosText(Unit unit);
        public abstract int count { get; set; }
    }

    /// <summary>
    /// Captures histocounts of a pixel channel
    /// </summary>
    /// <typeparam name="TPix"></typeparam>
    public partial class HistoData<TPix> : HistoData where TPix : struct
    {
        /// <summary>
        /// Minimum value of the histogram
        /// </summary>
        public TPix min;

        /// <summary>
        /// Maximum value of the histogram
        /// </summary>
        public TPix max;

        /// <summary>
        /// Captures histocounts of a pixel channel
        /// </summary>
        /// <param name="minInit"></param>
        /// <param name="maxInit"></param>
        /// <param name="countInit"></param>
        public HistoData(TPix minInit, TPix maxInit, int countInit)
        {
            // min and max are stored exactly as given. Nothing here checks that minInit is not
            // greater than maxInit.
            min = minInit;
            max = maxInit;
            count = countInit;
        }

        /// <summary>
        /// Middle of min and max
        /// </summary>
        public TPix avg => Pix.convert<double, TPix>((Pix.convert<TPix, double>(min) + Pix.convert<TPix, double>(max)) / 2);

        /// <summary>
        /// Width of the span of values from min to max, both included: one step of the pixel type
        /// more than max - min, so a bucket of a single value is not of width 0. Float and double
        /// step by 1 as the integer types do; their Epsilon would make a single-value bucket (the
        /// maximum always has its own) so dense that every other column of the histogram is 0.
        /// </summary>
        public TPix amplitude => Pix.add(Pix.subt(max, min), typeof(TPix) == typeof(double) || typeof(TPix) == typeof(float) ? Pix.convert<int, TPix>(1) : Pix.epsilon<TPix>());

        #region overrides

        public override int count { get; set; }

        public override string hoverValPosText(Unit unit)
        {
            if (Pix.compare(min, max) == 0)
                return $"{Pix.toString(min, unit)}: {count}";
            return $"{Pix.toString(min, unit)} .. {Pix.toString(max, unit)}: {count}";
        }

        #endregion
    }

}
