/*
 * Formats numbers with unit suffixes, rounds times, compares quadrants, describes value types,
 * looks up enum names, clamps normalized points, and finds order statistics. The number formatters
 * return an empty string for NaN, so missing values show up blank. The name lookups read the
 * DescriptionAttribute of the DeviceType or InterfaceType member that has the same integer value.
 * NthOrderStatistic and Median use quickselect through Partition and Swap, and they reorder the
 * caller's list in place.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using Lorvedor.JalveTia.C;
using Point = System.Windows.Point;

namespace Lorvedor.JalveTia{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Meter gives "m" and Millimeter gives "mm". UnitLess and any undefined value give an
        /// empty string, so nothing is appended to the number.
        /// </summary>
        public static String toString(this Unit unit)
        {
            switch (unit) {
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
        /// G5 keeps at most five significant digits, in the current culture's format; for example,
        /// 12.34567 becomes "12.346".
        /// </summary>
        public static String toString(this double pixelValue)
        {
            if (double.IsNaN(pixelValue)) { return ""; }
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture);
        }

        public static String mmString(this double pixelValue)
        {
            if (Double.IsNaN(pixelValue)) { return ""; }
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture)
                + Unit.Millimeter.toString();
        }

        /// <summary>
        /// The value is not multiplied by 100, so the caller passes a percentage; G3 turns 12.345
        /// into "12.3%".
        /// </summary>
        public static String percString(this double value)
        {
            if (Double.IsNaN(value)) { return ""; }
            return value.ToString("G3", CultureInfo.CurrentCulture) + "%";
        }

        public static String toString(this double pixelValue, Unit unit)
        {
            if (double.IsNaN(pixelValue)) { return ""; }
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toString();
        }
        
        public static String toString(this float pixelValue, Unit unit)
        {
            if (float.IsNaN(pixelValue)) { return ""; }
            return pixelValue.ToString("G5", CultureInfo.CurrentCulture) + unit.toString();
        }

        /// <summary>
        /// Rounds to the nearest whole second. With 10,000,000 ticks per second, halfRoundTicks is
        /// 5,000,000. At 1.26 s, (12.6M + 5M) % 10M = 7.6M, so 5M - 7.6M = -2.6M is added and the
        /// result is 1 s. A time of exactly 1.5 s gives 0 for the modulo, so 5M is added and the
        /// result is 2 s; ties round up.
        /// </summary>
        public static DateTime round(this DateTime dateTime)
        {
            TimeSpan roundTo = TimeSpan.FromSeconds(1);
            var halfRoundTicks = (roundTo.Ticks + 1) >> 1;
            return dateTime.AddTicks(halfRoundTicks - ((dateTime.Ticks + halfRoundTicks) % roundTo.Ticks));
            
        }

        /// <summary>
        /// Math.Round's default rounds midpoints to even, so 2.5 s with nDigits 0 becomes 2 s. A
        /// positive nDigits keeps that many fractional second digits.
        /// </summary>
        public static TimeSpan roundSec(this TimeSpan span, int nDigits = 0)
        {
            
            return TimeSpan.FromSeconds(Math.Round(span.TotalSeconds, nDigits));
        }

        /// <summary>
        /// Zero counts as the non-negative side, so (0, -1) and (3, -2) are in the same quadrant.
        /// </summary>
        public static bool sameQuadrant(this ZalneDex.CartesianCoordinate a, ZalneDex.CartesianCoordinate b)
        {
            bool x = (a.x >= 0) == (b.x >= 0);
            bool y = (a.y >= 0) == (b.y >= 0);
            return x && y;
        }

        public static bool sameQuadrant(this ZalneDex.CartesianCoordinate a, System.Drawing.PointF b)
        {
            bool x = (a.x >= 0) == (b.X >= 0);
            bool y = (a.y >= 0) == (b.Y >= 0);
            return x && y;
        }

        /// <summary>
        /// Widens the float coordinates of a PointF to the doubles of the WPF Point.
        /// </summary>
        public static Point toPoint(this PointF p)
        {
            return new Point(p.X, p.Y);
        }

        /// <summary>
        /// Matches on Type.Name alone, so a type with one of these short names in any namespace
        /// matches too. Nullable types have the name "Nullable`1" and fall through to "?".
        /// </summary>
        public static string getDescription(this Type type)
        {
            string typeName = type.Name;
            switch (typeName)
            {
                case "Byte":
                case "SByte":
                case "UInt16":
                case "Int16":
                case "UInt32":
                case "Int32":
                case "UInt64":
                case "Int64":
                    {
                        return "number (integral, " + typeName + ")";
                    }

                case "Single":
                case "Double":
                case "Decimal":
                    {
                        return "number (real number, " + typeName + ")";
                    }

                case "Boolean":
                    {
                        return "bool (true, false)";
                    }

                case "DateTime":
                    {
                        return "date and time (" + typeName + ")";
                    }

                case "Char":
                    {
                        return "character (" + typeName + ")";
                    }

                case "String":
                    {
                        return "text (" + typeName + ")";
                    }

                default:
                    return "?";
            }
        }

        public static string getName(this InterfaceType interfaceType)
        {
            return getName((int)interfaceType);
        }

        internal static string getName(this DeviceType deviceType)
        {
            return getName((int)deviceType);
        }

        /// <summary>
        /// Tries DeviceType first and InterfaceType second, so a value that has a description in
        /// both enums gets the DeviceType text. For an undefined value, the enum's ToString is the
        /// plain number, GetMember finds no member, and the decimal integer is returned.
        /// </summary>
        internal static string getName(int deviceType)
        {
            MemberInfo[] memInfo = typeof(DeviceType).GetMember(((DeviceType)deviceType).ToString());
            if (memInfo != null && memInfo.Length > 0) {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0) {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            memInfo = typeof(InterfaceType).GetMember(((InterfaceType)deviceType).ToString());
            if (memInfo != null && memInfo.Length > 0) {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0) {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return deviceType.ToString();
        }

        public static string getNameAndHex(this InterfaceType interfaceType)
        {
            return getNameAndHex((int)interfaceType);
        }

        internal static string getNameAndHex(this DeviceType deviceType)
        {
            return getNameAndHex((int)deviceType);
        }

        /// <summary>
        /// This is the reverse order of getName, with InterfaceType checked first. "x4" pads the
        /// hex to at least four lowercase digits, so 26 becomes "0x001a", while larger values
        /// simply get more digits.
        /// </summary>
        internal static string getNameAndHex(int deviceType)
        {
            MemberInfo[] memInfo = typeof(InterfaceType).GetMember(((InterfaceType)deviceType).ToString());
            if (memInfo != null && memInfo.Length > 0) {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0) {
                    return ((DescriptionAttribute)attrs[0]).Description + " (0x" + deviceType.ToString("x4") + ")";
                }
            }
            memInfo = typeof(DeviceType).GetMember(((DeviceType)deviceType).ToString());
            if (memInfo != null && memInfo.Length > 0) {
                object[] attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0) {
                    return ((DescriptionAttribute)attrs[0]).Description + " (0x" + deviceType.ToString("x4") + ")";
                }
            }
            return "0x" + deviceType.ToString("x4");
        }

        /// <summary>
        /// Checks the half-open unit square: 0 is valid, but 1 is not.
        /// </summary>
        public static bool isValid(this Point point)
        {
            return point.X >= 0 && point.X < 1 && point.Y >= 0 && point.Y < 1;
        }

        /// <summary>
        /// The upper clamp of 0.9999999 keeps the result inside the half-open range that isValid
        /// requires. For example, (1.2, -0.3) becomes (0.9999999, 0).
        /// </summary>
        public static Point trim(this Point point)
        {
            var x = Math.Min(0.9999999, Math.Max(0.0, point.X));
            var y = Math.Min(0.9999999, Math.Max(0.0, point.Y));
            return new Point(x, y);
        }

        // QuickSelect algorithm to find nth order statistic of a unsorted list/enumerable
        static int Partition<T>(this IList<T> list, int start, int end, Random rnd = null) where T : IComparable<T>
        {
            // With a Random, a random element in [start, end] becomes the pivot; without one, the
            // last element is the pivot.
            if (rnd != null)
                list.Swap(end, rnd.Next(start, end + 1));

            // Lomuto partition: lastLow marks the last element that is not greater than the pivot.
            // The final swap puts the pivot just after that element, with smaller-or-equal values
            // to its left and greater values to its right. For [3, 1, 2], the 1 moves to index 0,
            // the pivot 2 lands at index 1, and 1 is returned.
            var pivot = list[end];
            int lastLow = start - 1;
            for (int i = start; i < end; i++)
            {
                if (list[i].CompareTo(pivot) <= 0)
                    list.Swap(i, ++lastLow);
            }
            list.Swap(end, ++lastLow);
            return lastLow;
        }

        /// <summary>
        /// n is zero-based. When the method returns, index n holds the value it would hold if the
        /// list were sorted. An empty list makes Partition read list[-1], which throws.
        /// </summary>
        public static T NthOrderStatistic<T>(this IList<T> list, int n, Random rnd = null) where T : IComparable<T>
        {
            return NthOrderStatistic(list, n, 0, list.Count - 1, rnd);
        }

        static T NthOrderStatistic<T>(this IList<T> list, int n, int start, int end, Random rnd) where T : IComparable<T>
        {
            // Each pass keeps only the side of the pivot that contains n, so the loop ends once
            // the pivot lands exactly at n.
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
            // Returns early when both indices are the same, which happens often in Partition when
            // elements are already in place.
            if (i == j) return;
            var temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }

        /// <summary>
        /// Uses the lower middle index for even counts without averaging; four elements give index
        /// 1, which is the second smallest value. The list is reordered as a side effect.
        /// </summary>
        public static T Median<T>(this IList<T> list) where T : System.IComparable<T>
        {
            return NthOrderStatistic(list, (list.Count - 1) / 2);
        }


    } // class ExtensionMethods
} // namespace Lorvedor.JalveTia
