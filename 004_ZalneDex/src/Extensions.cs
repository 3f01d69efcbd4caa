/*
 * Static extension methods that check the shape of identifier strings (serial numbers, part
 * numbers, MAC addresses, versions, sequential numbers, device types). They also split a full
 * serial number into its ten-character prefix and six-digit trailing number and join the two back,
 * parse decimal or "0x" hex text to int, and format keys, numbers and points as short strings. The
 * validators wrapped in try/catch return false when Regex.IsMatch throws, for example on null.
 * toSequentialNr and toPon call isLorvedorSnr first, and toSerialNumber calls isPon and
 * isSequentialNumber, so each conversion is gated by a validator. No state is shared between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace ZalneDex
{
  public static class Extensions
  {
    public static bool isJalrovikSnr(this string jalrovikSnr)
    {
      try
      {
        // Exactly thirteen digits and nothing else.
        return Regex.IsMatch(jalrovikSnr, @"^([0-9]{13})$");
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Prüft die Syntax der Gesamtartikelnummer: 15 Zeichen (Ziffern, Buchstaben, Bindestrich, Leerzeichen) gefolgt von 4 Ziffern
    /// </summary>
    public static bool isJalrovikGesamtArtikelnummer(this string jalrovikGesamtArtikelnummer)
    {
      // Fifteen characters from the class followed by four digits gives 19 characters in total,
      // which is the length splitGesamtArtikelNr requires.
      if (Regex.IsMatch(jalrovikGesamtArtikelnummer, @"^[0-9a-zA-Z-\s]{15}[0-9]{4}$"))
        return true;
      return false;
    }


    /// <summary>
    /// test if the format of the article nr matches the specification.
    /// </summary>
    /// <param name="jalrovikArticleNumber">format: ABC123456@abc123</param>
    /// <returns></returns>
    public static bool isJalrovikArtikelnummer(this string jalrovikArticleNumber)
    {
      // There is no end anchor, and "..+" needs at least two more characters of any kind.
      // "ABC123456@abc123" matches, but "ABC1234X" fails because only one character follows the
      // digits.
      if (Regex.IsMatch(jalrovikArticleNumber, @"^[A-Za-z]{3}[0-9]{4}..+"))
        return true;
      return false;
    }

    public static bool isMacAddr(this string macAddr)
    {
      try
      {
        // Six hex pairs with a colon or hyphen after each of the first five; separators may be
        // mixed, so "00:11-22:33:44:55" also matches.
        return Regex.IsMatch(macAddr, @"^(?:[0-9a-fA-F]{2}[:-]){5}[0-9a-fA-F]{2}$");
      }
      catch
      {
        return false;
      }
    }

    public static bool isMacAddr(this UInt64 macAddr)
    {
      try
      {
        // Rejects only zero and the 48-bit all-ones value; any other value passes, including ones
        // wider than 48 bits.
        return (macAddr != 0xffffffffffff) && (macAddr != 0);
      }
      catch
      {
        return false;
      }
    }

    public static bool isLorvedorSnr(this string lorvedorSnr)
    {
      try
      {
        // The pattern is unanchored, so a string that merely contains the pattern, such as one
        // with trailing text, also matches. toPon and toSequentialNr re-check the parts they
        // extract for this reason.
        return Regex.IsMatch(lorvedorSnr, @"[0-9]{3}-[0-9]{4}-[0-9]{1}-[0-9]{6}");
      }
      catch
      {
        return false;
      }
    }

    public static bool isVersion(this string version)
    {
      try
      {
        // An optional v or V, then three dot-separated groups of one to four digits, e.g.
        // "v1.20.300".
        return Regex.IsMatch(version, @"^[vV]?[0-9]{1,4}\.[0-9]{1,4}\.[0-9]{1,4}$");
      }
      catch
      {
        return false;
      }
    }

    public static bool isVersion(this List<int> version)
    {
      if (version == null)
        return false;
      // The list form allows only 0..999 per component, which is narrower than the four digits the
      // string form accepts.
      if (version.Count != 3)
        return false;
      for (int i = 0; i < 3; i++)
      {
        if (version[i] < 0)
          return false;
        if (version[i] > 999)
          return false;
      }
      return true;
    }

    /// <summary>
    /// Character filter is only 0-9 and -
    /// </summary>
    public static bool isPon(this string pon)
    {
      try
      {
        // For example "123-4567-8", ten characters, which is the prefix length toPon cuts.
        return Regex.IsMatch(pon, @"^[0-9]{3}-[0-9]{4}-[0-9]{1}$");
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Checks, whether the provided Sequential Number is valid or not. Valid only if the value is in the range [0...999999]
    /// </summary>
    public static bool isSequentialNumber(this string seqNr)
    {
      try
      {
        // Exactly six digits, so "000042" passes but "42" fails.
        return Regex.IsMatch(seqNr, @"^[0-9]{6}$");
      }
      catch
      {
        return false;
      }
    }

    public static bool isSequentialNumber(this int seqNr)
    {
      return ((seqNr >= 0) && (seqNr <= 999999));
    }

    public static bool isDeviceType(this string deviceType)
    {
      // toNumber returns -1 for unparsable text, and -1 fails the range check. So "0x10" (16)
      // passes and "15" fails.
      return deviceType.toNumber().isDeviceType();
    }

    public static bool isDeviceType(this int deviceType)
    {
      return ((deviceType > 15) && (deviceType <= 65535));
    }

    public static string toSequentialNrString(this string sysafenSerialNr)
    {
      // Yields null when toSequentialNr returns -1, because sequentialNrToString rejects
      // negatives.
      return toSequentialNr(sysafenSerialNr).sequentialNrToString();
    }

    /// <summary>
    /// Accepts a serial number in format 123-4567-8-123456 and tries to extract the Sequential Number that is after the third hyphen.
    /// </summary>
    /// <param name="sysafenSerialNr">This is the string to be examined, it has to contain a serial number in 123-4567-8-123456 format</param>
    /// <returns>If the serial number is syntactically correct, and the Sequential Number part is also correct, then it will return with the Sequential Number as int. otherwise returns with -1</returns>
    public static int toSequentialNr(this string sysafenSerialNr)
    {
      if (!sysafenSerialNr.isLorvedorSnr())
        return -1;

      try
      {
        // The fourth hyphen-separated field must be exactly six digits. "123-4567-8-1234567"
        // passes isLorvedorSnr unanchored, but "1234567" fails here and -1 is returned.
        string seqNr = sysafenSerialNr.Split('-')[3];
        if (seqNr.isSequentialNumber())
          return int.Parse(seqNr);
        else
          return -1;
      }
      catch
      {
        return -1;
      }
    }

    public static string toPon(this string sysafenSerialNumber)
    {
      if (!sysafenSerialNumber.isLorvedorSnr())
        return null;

      // "123-4567-8-123456" yields "123-4567-8". isPon re-checks it because the unanchored match
      // may not start at index 0.
      string pon = sysafenSerialNumber.Substring(0, 10);

      if (pon.isPon())
        return pon;
      return null;
    }

    public static int sequentialNumberToInt(this string seqNr)
    {
      if (!seqNr.isSequentialNumber())
        return -1;

      try
      {
        return int.Parse(seqNr);
      }
      catch
      {
        return -1;
      }
    }

    public static string sequentialNrToString(this int seqNr)
    {
      if (!seqNr.isSequentialNumber())
        return null;

      try
      {
        // D6 zero-pads to six digits, so 42 becomes "000042".
        return seqNr.ToString("D6");
      }
      catch
      {
        return null;
      }
    }

    public static string toSerialNumber(string pon, string sequentialNumber)
    {
      if (!pon.isPon())
        return null;
      if (!sequentialNumber.isSequentialNumber())
        return null;

      // "123-4567-8" and "000042" give "123-4567-8-000042".
      return pon + "-" + sequentialNumber;
    }

    public static string toSerialNumber(string pon, int sequentialNumber)
    {
      // An out-of-range int becomes a null string, which fails isSequentialNumber through its
      // catch, so the result is null.
      return toSerialNumber(pon, sequentialNrToString(sequentialNumber));
    }

    [Obsolete("use toNumber")]
    public static int toRegisterAddress(this string notation)
    {
      return notation.toNumber();
    }

    /// <summary>
    /// Text after the first colon is dropped, so "0x1F: status" yields 31. Only a lowercase "0x"
    /// prefix selects hex; "0X1F" goes to the decimal parse and returns -1.
    /// </summary>
    public static int toNumber(this string number)
    {
      // user defined info?
      number = number.Split(':')[0].Trim();

      // HEX?
      if (number.StartsWith("0x"))
      {
        // strip prefix
        number = number.Substring(2);

        // parse
        if (int.TryParse(number, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture, out int dWord))
          return dWord;

        // invalid hex number
        return -1;
      }

      // DEC?
      if (int.TryParse(number, out var dec))
        return dec;

      return -1;
    }

    public static void splitGesamtArtikelNr(string gesamtArtikelnummer, out string artikelnummer, out string anderungsartArtikel, out string betriebArtikel)
    {
      // On a wrong length, all three outputs are set to null so every out parameter is assigned.
      // Characters 10 to 14 are not copied to any output.
      if (gesamtArtikelnummer.Length != 19)
      {
        artikelnummer = null;
        anderungsartArtikel = null;
        betriebArtikel = null;
        return;
      }

      artikelnummer = gesamtArtikelnummer.Substring(0, 10);
      anderungsartArtikel = gesamtArtikelnummer.Substring(15, 1);
      betriebArtikel = gesamtArtikelnummer.Substring(16, 3);
    }

    /// <summary>
    /// Converts hotkey names to language specific values
    /// </summary>
    public static String toStr(this Key hotkey)
    {
      // Nine keys get fixed labels; every other key falls back to its enum name.
      switch (hotkey)
      {
        // https://docs.microsoft.com/en-us/dotnet/framework/wpf/advanced/keys-for-media-keyboards
        case Key.Space:
          return "Leertaste";
        case Key.Return:
          return "Enter";
        case Key.Back:
          return "Löschen";
        case Key.Insert:
          return "Einfügen";
        case Key.Home:
          return "Position1";
        case Key.Prior:
          return "BildAuf";
        case Key.Delete:
          return "Entfernen";
        case Key.End:
          return "Ende";
        case Key.Next:
          return "BildAb";

        default:
          return hotkey.ToString();
      }
    }

    public static string toStr(this double d, int width = 4)
    {
      // True only for zero (positive or negative), so zero prints as "0" right-aligned to width,
      // e.g. "   0" for width 4.
      if (Math.Abs(d) <= 0)
        return d.ToString(System.Globalization.CultureInfo.CurrentCulture).PadLeft(width).Substring(0, width);

      // G with the width gives at most that many significant digits. Exponent output such as
      // "1.235E+04" for 12345.6 is returned unpadded and untrimmed. Otherwise the text is padded
      // and cut to width, so 3.14159 gives "3.142" and then "3.14".
      string s = d.ToString("G" + width, System.Globalization.CultureInfo.CurrentCulture);
      return s.Contains("E") ? s : s.PadLeft(width).Substring(0, width);

    }

    public static string toStr(this float d, int width = 4)
    {
      if (Math.Abs(d) <= 0)
        return d.ToString(System.Globalization.CultureInfo.CurrentCulture).PadLeft(width).Substring(0, width);

      string s = d.ToString("G" + width, System.Globalization.CultureInfo.CurrentCulture);
      return s.Contains("E") ? s : s.PadLeft(width).Substring(0, width);
    }

    public static string toStr(this System.Drawing.PointF p, int width = 4)
    {
      // Semicolons separate the coordinates, keeping them distinct from a comma decimal separator
      // in cultures that use one.
      return "(" + toStr(p.X, width) + "; " + toStr(p.Y, width) + ")";
    }

    public static string toStr(this System.Windows.Point p, int width = 4)
    {
      return "(" + toStr(p.X, width) + "; " + toStr(p.Y, width) + ")";
    }

    public static string toStr(this Vector3D p, int width = 4)
    {
      return "(" + toStr(p.X, width) + "; " + toStr(p.Y, width) + "; " + toStr(p.Z, width) + ")";
    }
  }
}
