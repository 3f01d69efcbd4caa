using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Interop;
using System.Windows.Documents;
using JalveTia.C;
using JalveTia.Classes;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using Point = System.Windows.Point;

namespace JalveTia.StaticClasses
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// UnitLess and any unlisted unit both give an empty label, so callers can append the
        /// result without checking for a suffix.
        /// </summary>
        public static string toStr(this Unit unit)
        {
            switch (unit)
            {
                case Unit.Meter:
                    return "m";
                case Unit.Millimeter:
                    return "mm";
                case Unit.UnitLess:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The value is taken as already in percent and is not multiplied by 100. G3 keeps three
        /// significant digits, so 12.345 gives "12.3%". NaN gives an empty string rather than
        /// "NaN%".
        /// </summary>
        public static string percString(this double value) => double.IsNaN(value) ? "" : value.ToString("G3", CultureInfo.CurrentCulture) + "%";

        /// <summary>
        /// rounds a <see cref="DateTime"/> object to the nearest whole second
        /// </summary>
        /// <param name="dateTime">The DateTime object to round</param>
        /// <returns>A rounded DateTime</returns>
        public static DateTime round(this DateTime dateTime)
        {
            TimeSpan roundTo = TimeSpan.FromSeconds(1);
            var delta = roundTo.Ticks;
            // With one second as delta (10,000,000 ticks), halfDelta is 5,000,000. Ticks ending in
            // 7,500,000 give (12,500,000 % 10,000,000) = 2,500,000, so 2,500,000 is added and the
            // time rounds up. Ticks ending in 3,000,000 give 8,000,000, so 3,000,000 is removed
            // and it rounds down. An exact half second rounds up.
            var halfDelta = (delta + 1) >> 1;
            return dateTime.AddTicks(halfDelta - ((dateTime.Ticks + halfDelta) % delta));
        }

        public static TimeSpan roundSec(this TimeSpan span, int nDigits = 0) => TimeSpan.FromSeconds(Math.Round(span.TotalSeconds, nDigits));

        /// <summary>
        /// Zero counts as the non-negative side, so a point on an axis matches any point with
        /// non-negative coordinates there. Z is ignored.
        /// </summary>
        public static bool sameQuadrant(this System.Windows.Media.Media3D.Point3D a, System.Windows.Media.Media3D.Point3D b) =>
            ((a.X >= 0) == (b.X >= 0)) && ((a.Y >= 0) == (b.Y >= 0));

        public static bool sameQuadrant(this System.Windows.Media.Media3D.Point3D a, PointF b) =>
            ((a.X >= 0) == (b.X >= 0)) && ((a.Y >= 0) == (b.Y >= 0));

        public static Point toPoint(this System.Drawing.PointF p) => new Point(p.X, p.Y);

        public static PointF toPointF(this Point p) => new PointF((float)p.X, (float)p.Y);

        public static Point toPoint(this System.Drawing.PointF p, double xOff, double yOff) => new Point(p.X + xOff, p.Y + yOff);

        /// <summary>
        /// Valid means inside the half-open unit square [0,1) on both axes, so 1.0 itself is
        /// invalid.
        /// </summary>
        public static bool isValid(this Point point) => point.X >= 0 && point.X < 1 && point.Y >= 0 && point.Y < 1;

        public static Point trim(this Point point)
        {
            // Clamping to 0.9999999 instead of 1 keeps the result inside the half-open range that
            // isValid accepts.
            var x = Math.Min(0.9999999, Math.Max(0, point.X)); var y = Math.Min(0.9999999, Math.Max(0, point.Y));
            return new Point(x, y);
        }


        /// <summary>
        /// Matching is on the simple type name only, so any type whose Name equals one of these
        /// gets the same description. Nullable wrappers and all other types give "?".
        /// </summary>
        public static string getDescription(this Type type)
        {
            switch (type.Name)
            {
                case nameof(Byte):
                case nameof(SByte):
                case nameof(UInt16):
                case nameof(Int16):
                case nameof(UInt32):
                case nameof(Int32):
                case nameof(UInt64):
                case nameof(Int64):
                    return "number (integral, " + type.Name + ")";

                case nameof(Single):
                case nameof(Double):
                case nameof(Decimal):
                    return "number (real number, " + type.Name + ")";

                case nameof(Boolean):
                    return "bool (true, false)";

                case nameof(DateTime):
                    return "date and time (" + type.Name + ")";

                case nameof(Char):
                    return "character (" + type.Name + ")";

                case nameof(String):
                    return "text (" + type.Name + ")";

                default:
                    return "?";
            }
        }



        /// <summary>
        /// Lomuto partition scheme to order 'list' from 'start' to 'end'.
        /// List is partitioned into two parts with all values in the first being
        /// less than or equal to a randomly selected value in the second.
        /// </summary>
        /// <param name="list">The list to partition.</param>
        /// <param name="start">First list element index to consider (0 case first list element).</param>
        /// <param name="end">Last list element index to consider (Count-1 for the last list element).</param>
        /// <param name="rnd">An instance of <see cref="Random"/> to randomize the selected pivot (can be null in which case no randomization done.</param>
        /// <returns>The index of the partition i.e. the split point.</returns>
        private static int Partition<T>(this IList<T> list, int start, int end, Random? rnd = null) where T : IComparable<T>
        {
            // Random.Next has an exclusive upper bound, so end + 1 lets the pivot be any index
            // from start to end. Swapping it to end lets the rest of the scheme always use the
            // last slot as the pivot.
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            T pivot = list[end];
            int lidx = start;

            for (int i = start; i < end; i++)
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, lidx++);

            // This moves the pivot into its final sorted slot. Everything left of it compares less
            // than or equal to it.
            list.Swap(end, lidx++);
            return lidx - 1;
        }

        /// <summary>
        /// Gets the nth order statistic (n-th item in list if it where to be sorted ascendingly) of an unsorted list.
        /// Average case performance of O(N), worse case performance of O(N^2)
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="n">The zero-based n element.</param>
        /// <param name="rnd">An instance of <see cref="Random"/> to randomize the selected pivot (can be null in which case no randomization done.</param>
        /// <returns>The value of the n-th item if the list would be sorted.</returns>
        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random? rnd = null) where T : IComparable<T>
        {
            // The list is reordered in place. Callers that need the original order must pass a
            // copy.
            return NthOrderStatistic(list, n, 0, list.Count - 1, rnd);
        }

        private static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random? rnd) where T : IComparable<T>
        {
            // The loop narrows [start, end] to the side that holds n until a pivot lands exactly
            // on n. n must lie within 0 to Count - 1 for this to end.
            while (true)
            {
                var pivotIndex = list.Partition(start, end, rnd);
                if (pivotIndex == n)
                    return list[pivotIndex];

                if (n < pivotIndex)
                    end = pivotIndex - 1;
                else
                    start = pivotIndex + 1;
            }
        }

        public static void Swap<T>(this IList<T> list, int i, int j)
        {
            if (i == j) //This check is not required but Partition function may make many calls so its for perf reason
                return;

            T tmp = list[i];
            list[i] = list[j];
            list[j] = tmp;
        }

        /// <summary>
        /// Gets the list's median value in an efficient way (median value = the value at index (count-1)/2 if the list would be sorted,
        /// i.e. for an even number of values the lower of the two middle values is taken).
        /// </summary>
        public static T Median<T>(this IList<T> list) where T : IComparable<T>
        {
            /// average case complexity is O(N)
            /// worst case O(N^2) which the same probability to occur as quicksort's worse case.
            return NthOrderStatistic(list, (list.Count - 1) / 2);
        }
    }
}
