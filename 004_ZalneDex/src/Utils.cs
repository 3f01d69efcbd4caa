using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalneDex
{
  public static partial class Utils
  {
    public static readonly string nl = Environment.NewLine;
    public static readonly string nlnl = nl + nl;

    /// <summary>
    /// Stops in the debugger when one is attached; does nothing otherwise.
    /// </summary>
    public static void saveBreak()
    {
      if (Debugger.IsAttached)
        Debugger.Break();
    }

    public static void saveBreak(Exception ex)
    {
      Debug.WriteLine(ex);
      saveBreak();
    }

    #region enums

    /// <summary>
    /// The text of the member's [Description], else its name. A value that names no member gives
    /// its number, e.g. "300".
    /// </summary>
    public static string enumToString<T>(this T value) where T : Enum
    {
      string name = Enum.GetName(value.GetType(), value);
      if (name == null)
        return value.ToString();
      var description = value.GetType().GetField(name).GetCustomAttribute<DescriptionAttribute>();
      return description?.Description ?? name;
    }

    /// <summary>
    /// The reverse of enumToString: matches a [Description] or a member name (both ignoring case),
    /// else parses the text as Enum.Parse does. Text that matches nothing throws.
    /// </summary>
    public static T stringToEnum<T>(string text) where T : Enum
    {
      foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
      {
        var description = field.GetCustomAttribute<DescriptionAttribute>();
        if (description != null && string.Equals(description.Description, text, StringComparison.OrdinalIgnoreCase))
          return (T)field.GetValue(null);
      }
      return (T)Enum.Parse(typeof(T), text, true);
    }

    #endregion

    #region numbers and lists

    /// <summary>
    /// Reads a decimal number, or a hex number with a "0x" prefix, e.g. "0x1F" gives 31. Text that
    /// is no number, or does not fit T, throws.
    /// </summary>
    public static T parseNumber<T>(string number)
    {
      number = number.Trim();
      if (number.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        return (T)Convert.ChangeType(ulong.Parse(number.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture), typeof(T), CultureInfo.InvariantCulture);
      return (T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// True when both hold the same items the same number of times, in any order.
    /// </summary>
    public static bool areEqualIgnoreOrder<T>(this IEnumerable<T> list1, IEnumerable<T> list2)
    {
      if (list1 == null || list2 == null)
        return list1 == null && list2 == null;
      var counts = new Dictionary<T, int>();
      int count1 = 0;
      foreach (T item in list1)
      {
        counts.TryGetValue(item, out int n);
        counts[item] = n + 1;
        count1++;
      }
      int count2 = 0;
      foreach (T item in list2)
      {
        if (!counts.TryGetValue(item, out int n) || n == 0)
          return false;
        counts[item] = n - 1;
        count2++;
      }
      return count1 == count2;
    }

    /// <summary>
    /// The first item that matches the regex, or null. With strip the matched part is cut out, so
    /// "ProgramMode=Expert" with "ProgramMode=" gives "Expert".
    /// </summary>
    public static string getFirstMatch(this List<string> list, string regex, bool strip)
    {
      foreach (string item in list)
      {
        var match = Regex.Match(item, regex);
        if (match.Success)
          return strip ? item.Remove(match.Index, match.Length) : item;
      }
      return null;
    }

    #endregion

    #region pixels

    public static byte clampByte(int value)
    {
      return (byte)(value < 0 ? 0 : value > 0xff ? 0xff : value);
    }

    /// <summary>
    /// 0xRRGGBB into its bytes.
    /// </summary>
    public static void splitRgb24(int rgb, out byte r, out byte g, out byte b)
    {
      r = (byte)(rgb >> 16);
      g = (byte)(rgb >> 8);
      b = (byte)rgb;
    }

    /// <summary>
    /// RGB565 (red in the top 5 bits) into bytes; the top bits are repeated below, so 0x1f gives
    /// 0xff, as in Helper's RGB565 tables.
    /// </summary>
    public static void splitRgb565(ushort rgb, out byte r, out byte g, out byte b)
    {
      r = (byte)((rgb & 0xF800) >> 8 | (rgb & 0xF800) >> 13);
      g = (byte)((rgb & 0x7E0) >> 3 | (rgb & 0x7E0) >> 9);
      b = (byte)((rgb & 0x1f) << 3 | (rgb & 0x1f) >> 2);
    }

    /// <summary>
    /// A YUV422 pair: the first word (Y1 high byte, U low byte) in the upper 16 bits, the second
    /// (Y2, V) in the lower 16 bits.
    /// </summary>
    public static void splitYuv422(int yuyv, out byte luma1, out byte luma2, out byte cb, out byte cr)
    {
      luma1 = (byte)(yuyv >> 24);
      cb = (byte)(yuyv >> 16);
      luma2 = (byte)(yuyv >> 8);
      cr = (byte)yuyv;
    }

    public static string rgbToString(int r, int g, int b)
    {
      return $"RGB({r}, {g}, {b})";
    }

    public static string yuvToString(int luma, int cb, int cr)
    {
      return $"YCbCr({luma}, {cb}, {cr})";
    }

    /// <summary>
    /// p1 at (0,0), p2 at (1,0), p3 at (0,1), p4 at (1,1); dx and dy in [0,1].
    /// </summary>
    public static double interpolateBilinear(double p1, double p2, double p3, double p4, double dx, double dy)
    {
      return (p1 * (1 - dx) + p2 * dx) * (1 - dy) + (p3 * (1 - dx) + p4 * dx) * dy;
    }

    #endregion

    #region messages

    /// <summary>
    /// Puts the method name in front of the message: "toGray8: cannot convert from jpeg". Without a
    /// name, the calling method's name is used.
    /// </summary>
    public static string prename(this string msg, [CallerMemberName] string method = "")
    {
      return method + ": " + msg;
    }

    /// <summary>
    /// The calling method's name.
    /// </summary>
    public static string myname([CallerMemberName] string name = "")
    {
      return name;
    }

    public static void beep(int frequencyHz, int durationMs)
    {
      Console.Beep(frequencyHz, durationMs);
    }

    #endregion

    #region files

    /// <summary>
    /// Reads one line from the stream's position up to and including '\n', returned without the
    /// line end; null at the end of the stream.
    /// </summary>
    public static string readLine(FileStream fs)
    {
      var bytes = new List<byte>();
      int b;
      while ((b = fs.ReadByte()) >= 0)
      {
        if (b == '\n')
          break;
        bytes.Add((byte)b);
      }
      if (b < 0 && bytes.Count == 0)
        return null;
      if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
        bytes.RemoveAt(bytes.Count - 1);
      return Encoding.UTF8.GetString(bytes.ToArray());
    }

    /// <summary>
    /// Writes the text (UTF-8, no line end) at the stream's position.
    /// </summary>
    public static void write(FileStream fs, string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      fs.Write(bytes, 0, bytes.Length);
    }

    #endregion

    #region assemblies

    /// <summary>
    /// The link time the PE header of the assembly's file holds, in local time.
    /// </summary>
    public static DateTime retrieveLinkerTimestamp(this Assembly assembly)
    {
      const int peHeaderOffset = 60;
      const int linkerTimestampOffset = 8;
      var buffer = new byte[2048];
      using (var stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read))
        stream.Read(buffer, 0, buffer.Length);
      int peHeader = BitConverter.ToInt32(buffer, peHeaderOffset);
      uint secondsSince1970 = BitConverter.ToUInt32(buffer, peHeader + linkerTimestampOffset);
      return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(secondsSince1970).ToLocalTime();
    }

    /// <summary>
    /// The name and version of the assembly that holds the type, e.g. "ZalneDex v1.0.0.0".
    /// </summary>
    public static string getNameAndVersion(this Type type)
    {
      var name = type.Assembly.GetName();
      return name.Name + " v" + name.Version;
    }

    #endregion
  }
}
