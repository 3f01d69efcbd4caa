using System;
using System.Collections.Generic;

namespace ZalneDex
{
  /// <summary>
  /// Perceptually uniform colour maps with 256 entries of 0xRRGGBB, index 0 for the lowest value.
  /// Each map runs through a few key colours; the path between them is drawn in CIELAB and sampled
  /// at equal colour differences (CIE76), so equal value steps look like equal colour steps.
  /// </summary>
  public static class Colormaps
  {
    /// <summary>linear grey, black to white</summary>
    public static readonly int[] l1;

    /// <summary>rainbow, magenta red yellow green cyan blue</summary>
    public static readonly int[] r1;

    /// <summary>rainbow, red yellow green cyan blue</summary>
    public static readonly int[] r2;

    /// <summary>linear heat, black red yellow</summary>
    public static readonly int[] l4;

    /// <summary>isoluminant (lightness 70), cyan green orange</summary>
    public static readonly int[] i1;

    /// <summary>cyclic, magenta red yellow blue magenta; the last entry leads back to the first</summary>
    public static readonly int[] c1;

    /// <summary>linear black blue yellow white, for protanopic and deuteranopic viewers</summary>
    public static readonly int[] cbl1;

    /// <summary>linear black red cyan white, for tritanopic viewers</summary>
    public static readonly int[] cbtl2;

    static Colormaps()
    {
      l1 = build(false, lab(0x000000), lab(0xffffff));
      r2 = build(false, lab(0xff0000), lab(0xff8c00), lab(0xffe600), lab(0x33cc33), lab(0x00cccc), lab(0x1e78f0), lab(0x0000ff));
      r1 = build(false, lab(0xff00ff), lab(0xff0000), lab(0xff8c00), lab(0xffe600), lab(0x33cc33), lab(0x00cccc), lab(0x1e78f0), lab(0x0000ff));
      l4 = build(false, lab(0x000000), lab(0xff0000), lab(0xffff00));
      i1 = build(false, lch(70, 39, 200), lch(70, 39, 165), lch(70, 39, 130), lch(70, 39, 95), lch(70, 39, 60));
      c1 = build(true, lab(0xe040e0), lab(0xf03c28), lab(0xf0d22d), lab(0x2da591), lab(0x3264f0));
      cbl1 = build(false, lab(0x000000), lab(0x21368f), lab(0x7a7a8c), lab(0xc8b43c), lab(0xffffff));
      cbtl2 = build(false, lab(0x000000), lab(0xa02828), lab(0x8c8c8c), lab(0x55c8cd), lab(0xffffff));
    }

    /// <summary>
    /// Draws the path through the key colours and samples it at 256 equally spaced colour
    /// differences. A cyclic path closes back to the first key, which is not repeated at the end.
    /// </summary>
    private static int[] build(bool cyclic, params double[][] keys)
    {
      var path = new List<double[]>();
      int segments = cyclic ? keys.Length : keys.Length - 1;
      for (int k = 0; k < segments; k++)
      {
        for (int s = 0; s < 100; s++)
          path.Add(lerp(keys[k], keys[(k + 1) % keys.Length], s / 100.0));
      }
      path.Add(keys[cyclic ? 0 : keys.Length - 1]);

      var distance = new double[path.Count];
      for (int i = 1; i < path.Count; i++)
      {
        double dl = path[i][0] - path[i - 1][0];
        double da = path[i][1] - path[i - 1][1];
        double db = path[i][2] - path[i - 1][2];
        distance[i] = distance[i - 1] + Math.Sqrt(dl * dl + da * da + db * db);
      }

      var map = new int[256];
      int j = 0;
      for (int i = 0; i < 256; i++)
      {
        double d = distance[distance.Length - 1] * i / (cyclic ? 256.0 : 255.0);
        while (j < distance.Length - 2 && distance[j + 1] < d)
          j++;
        double t = distance[j + 1] > distance[j] ? (d - distance[j]) / (distance[j + 1] - distance[j]) : 0;
        map[i] = rgb(lerp(path[j], path[j + 1], Math.Min(1, t)));
      }
      return map;
    }

    private static double[] lerp(double[] a, double[] b, double t)
    {
      return new[] { a[0] + (b[0] - a[0]) * t, a[1] + (b[1] - a[1]) * t, a[2] + (b[2] - a[2]) * t };
    }

    /// <summary>
    /// CIELAB from lightness, chroma and hue in degrees.
    /// </summary>
    private static double[] lch(double l, double c, double hueDegrees)
    {
      double h = hueDegrees * Math.PI / 180;
      return new[] { l, c * Math.Cos(h), c * Math.Sin(h) };
    }

    // sRGB (D65) <-> CIELAB

    private const double xn = 0.95047, yn = 1.0, zn = 1.08883;
    private const double delta = 6.0 / 29.0;

    private static double[] lab(int rgb)
    {
      double r = toLinear((rgb >> 16 & 0xff) / 255.0);
      double g = toLinear((rgb >> 8 & 0xff) / 255.0);
      double b = toLinear((rgb & 0xff) / 255.0);
      double fx = f((0.4124564 * r + 0.3575761 * g + 0.1804375 * b) / xn);
      double fy = f((0.2126729 * r + 0.7151522 * g + 0.0721750 * b) / yn);
      double fz = f((0.0193339 * r + 0.1191920 * g + 0.9503041 * b) / zn);
      return new[] { 116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz) };
    }

    /// <summary>
    /// 0xRRGGBB of a CIELAB colour; channels outside the sRGB gamut are clipped.
    /// </summary>
    private static int rgb(double[] lab)
    {
      double fy = (lab[0] + 16) / 116;
      double x = xn * fInverse(fy + lab[1] / 500);
      double y = yn * fInverse(fy);
      double z = zn * fInverse(fy - lab[2] / 200);
      int r = toByte(3.2404542 * x - 1.5371385 * y - 0.4985314 * z);
      int g = toByte(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z);
      int b = toByte(0.0556434 * x - 0.2040259 * y + 1.0572252 * z);
      return r << 16 | g << 8 | b;
    }

    private static double f(double t)
    {
      return t > delta * delta * delta ? Math.Pow(t, 1.0 / 3.0) : t / (3 * delta * delta) + 4.0 / 29.0;
    }

    private static double fInverse(double t)
    {
      return t > delta ? t * t * t : 3 * delta * delta * (t - 4.0 / 29.0);
    }

    private static double toLinear(double c)
    {
      return c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
    }

    private static int toByte(double linear)
    {
      linear = Math.Max(0, Math.Min(1, linear));
      double c = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1 / 2.4) - 0.055;
      return (int)Math.Round(c * 255);
    }
  }
}
