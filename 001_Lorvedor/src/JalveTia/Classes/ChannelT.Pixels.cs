/*
 * Holds one image plane as a flat row-major TPix array, along with its valid range, the values to
 * ignore and their paired invalidation reasons, and metadata. The constructor takes each setting
 * from an explicit argument first, then from a source channel, then from a default, and then
 * checks lengths and that the data format fits TPix. Min/max and mean/std/count are computed on
 * first read under one lock and cached; they can also be carried over from a source channel that
 * already has them. Cropping and subsampling build new channels through the copy constructor, and
 * invalidation returns a clone; none of them changes this channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using ZalneDex;
using JalveTia.C;
using DataFormat = JalveTia.C.DataFormat;
using JalveTia.StaticClasses;

namespace JalveTia.Classes
{
  public partial class Channel<TPix> : Channel where TPix : struct
  {
    /// <summary>
    /// Guards the lazy statistic fields below, so each cache is filled once and concurrent readers
    /// see finished values.
    /// </summary>
    private readonly object calcLock_ = new object();
    /// <summary>
    /// Pixel (x, y) lives at index x + y * xRes. For Jpeg the length need not equal xRes * yRes.
    /// </summary>
    private readonly TPix[] data_;
    public readonly MinMaxRange<TPix> validRange;
    /// <summary>
    /// Matched index by index with reasonsToIgnore_; the constructor throws if the two lengths
    /// differ.
    /// </summary>
    public readonly TPix[] valuesToIgnore;
    private readonly Invalidation.Reason[] reasonsToIgnore_;
    private readonly DataFormat dataFormat_;
    private readonly Metadata[] metadata_;
    /// <summary>
    /// Null until computed by the min/max getters or copied from a source channel.
    /// </summary>
    private TPix? min_;
    private TPix? max_;
    private bool minMaxDone_;
    private double avg_;
    private double std_;
    /// <summary>
    /// -1 means avg_, std_ and sct_ are not computed yet; it is the only trigger the avg, std and
    /// sct getters check.
    /// </summary>
    private int sct_;

    /// <summary>
    /// Every optional argument left at its default is taken from channel, or from a built-in
    /// default when channel is null.
    /// </summary>
    public Channel(Channel channel, ChannelId id = ChannelId.Unknown, int xRes = -1, int yRes = -1, Unit unit = Unit.Unknown, int integrationTime = -1, int modulationFrequency = -1, int lensIndex = -1, uint? flags = null, int sequenceCounter = -1, uint? gain = null, TPix[] data = null, DataFormat dataFormat = DataFormat.Unknown, MinMaxRange<TPix> validRange = null, TPix[] valuesToIgnore = null, Invalidation.Reason[] reasonsToIgnore = null, Metadata[] metadata = null) : base(channel, id, xRes, yRes, unit, integrationTime, modulationFrequency, lensIndex, flags, sequenceCounter, gain)
    {
      // Statistics belong to a specific buffer, so they are reset whenever new data is passed in.
      // Only a source channel's own pixels bring its finished statistics along.
      if (data == null)
      {
        if (channel == null)
        {
          data_ = new TPix[0];
          min_ = null;
          max_ = null;
          minMaxDone_ = false;
          avg_ = 0.0;
          std_ = 0.0;
          sct_ = -1;
        }
        else
        {
          data_ = channel.getData<TPix>();
          // Statistics are copied only when the source has finished its min/max; otherwise this
          // channel computes them later on demand.
          if (channel.minMaxDone())
          {
            min_ = channel.getMin<TPix>();
            max_ = channel.getMax<TPix>();
            minMaxDone_ = true;
            avg_ = channel.avg;
            std_ = channel.std;
            sct_ = channel.sct;
          }
          else
          {
            min_ = null;
            max_ = null;
            minMaxDone_ = false;
            avg_ = 0.0;
            std_ = 0.0;
            sct_ = -1;
          }
        }
      }
      else
      {
        data_ = data;
        min_ = null;
        max_ = null;
        minMaxDone_ = false;
        avg_ = 0.0;
        std_ = 0.0;
        sct_ = -1;
      }
      // Unknown means inherit. With a source, the format is derived from the source's format and
      // TPix; without one it stays Unknown, which the check below accepts only for empty data.
      if (dataFormat == DataFormat.Unknown)
      {
        if (channel == null)
          dataFormat_ = DataFormat.Unknown;
        else
          dataFormat_ = typeToDataFormat(channel, typeof(TPix));
      }
      else
        dataFormat_ = dataFormat;
      if (validRange == null)
      {
        if (channel == null)
          this.validRange = new MinMaxRange<TPix>(Pix.minValuePlusOne<TPix>(), Pix.maxValue<TPix>());
        else
          this.validRange = channel.getValidRange<TPix>();
      }
      else
        this.validRange = validRange;
      if (valuesToIgnore == null)
      {
        if (channel == null)
          this.valuesToIgnore = new TPix[0];
        else
          this.valuesToIgnore = channel.getValuesToIgnore<TPix>();
      }
      else
        this.valuesToIgnore = valuesToIgnore;
      if (reasonsToIgnore == null)
      {
        if (channel == null)
          reasonsToIgnore_ = new Invalidation.Reason[0];
        else
          reasonsToIgnore_ = channel.reasonsToIgnore;
      }
      else
        reasonsToIgnore_ = reasonsToIgnore;
      if (metadata == null)
      {
        if (channel == null)
          metadata_ = new Metadata[0];
        else
          metadata_ = channel.metadata;
      }
      else
        metadata_ = metadata;
      // The checks run after all fields are set, so they see the final merged values from
      // arguments, source and defaults.
      if (data_ == null)
        throw new Exception("Channel c'tor: data_ is null!");
      // Jpeg is exempt because its byte count need not match the resolution.
      if (this.xRes * this.yRes != data_.Length && dataFormat_ != DataFormat.Jpeg)
        throw new Exception("Channel c'tor: resolution and data lengths don't match!");
      // Each value to ignore needs exactly one reason at the same index.
      if (this.valuesToIgnore.Length != reasonsToIgnore_.Length)
        throw new Exception("Channel c'tor: valuesToIgnore and reasonsToIgnore lengths don't match!");
      // Each format demands one storage type. For example, Rgb24 and the Yuv444 variants are
      // stored as one int per pixel, and Rgb565 and Yuv422 as one ushort. Formats not listed pass
      // without a check.
      bool formatMismatch;
      switch (dataFormat_)
      {
        case DataFormat.Unknown:
          formatMismatch = data_ != null && data_.Length != 0;
          break;
        case DataFormat.UInt8:
          formatMismatch = pxType != typeof (byte);
          break;
        case DataFormat.UInt16:
        case DataFormat.Rgb565:
        case DataFormat.Yuv422:
        case DataFormat.UInt16Mlx1C11U:
        case DataFormat.UInt16Mlx12U:
          formatMismatch = pxType != typeof (ushort);
          break;
        case DataFormat.UInt32:
          formatMismatch = pxType != typeof (uint);
          break;
        case DataFormat.SInt16:
        case DataFormat.UInt16Mlx1C11S:
        case DataFormat.UInt16Mlx12S:
          formatMismatch = pxType != typeof (short);
          break;
        case DataFormat.SInt32:
        case DataFormat.Rgb24:
        case DataFormat.Yuv444:
        case DataFormat.Yuv444UYV:
          formatMismatch = pxType != typeof (int);
          break;
        case DataFormat.Jpeg:
          formatMismatch = pxType != typeof (byte);
          break;
        case DataFormat.Float32:
          formatMismatch = pxType != typeof (float);
          break;
        case DataFormat.Float64:
          formatMismatch = pxType != typeof (double);
          break;
        default:
          formatMismatch = false;
          break;
      }
      if (formatMismatch)
        throw new Exception("Channel c'tor: dataFormat! " + dataFormat_ + " " + pxType);
    }

    public override DataFormat dataFormat => dataFormat_;

    /// <summary>
    /// Packed formats (Rgb565, Rgb24, Jpeg, Yuv422, Yuv444, Yuv444UYV) are kept from the source
    /// only if type is their storage type, and otherwise throw. Any other source format is dropped
    /// and the result is chosen from type alone, so a UInt16Mlx12U source read as ushort becomes
    /// plain UInt16.
    /// </summary>
    private static DataFormat typeToDataFormat(Channel channel, Type type)
    {
      if (channel.dataFormat == DataFormat.Rgb565 && type != typeof (ushort))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Rgb565)
        return DataFormat.Rgb565;
      if (channel.dataFormat == DataFormat.Rgb24 && type != typeof (int))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Rgb24)
        return DataFormat.Rgb24;
      if (channel.dataFormat == DataFormat.Jpeg && type != typeof (byte))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Jpeg)
        return DataFormat.Jpeg;
      if (channel.dataFormat == DataFormat.Yuv422 && type != typeof (ushort))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Yuv422)
        return DataFormat.Yuv422;
      if (channel.dataFormat == DataFormat.Yuv444 && type != typeof (int))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Yuv444)
        return DataFormat.Yuv444;
      if (channel.dataFormat == DataFormat.Yuv444UYV && type != typeof (int))
        throw new NotSupportedException($"Channel: getDataFormat<{type}> from dataFormat {channel.dataFormat}");
      if (channel.dataFormat == DataFormat.Yuv444UYV)
        return DataFormat.Yuv444UYV;
      if (type == typeof (ushort))
        return DataFormat.UInt16;
      if (type == typeof (short))
        return DataFormat.SInt16;
      if (type == typeof (byte))
        return DataFormat.UInt8;
      if (type == typeof (int))
        return DataFormat.SInt32;
      if (type == typeof (float))
        return DataFormat.Float32;
      if (type == typeof (double))
        return DataFormat.Float64;
      if (type == typeof (sbyte))
        return DataFormat.UInt8;
      if (type == typeof (uint))
        return DataFormat.UInt32;
      throw new NotSupportedException("Channel: typeToDataFormat! " + typeof (TPix)?.ToString());
    }

    /// <summary>
    /// Wraps the live buffer without copying, so callers can read pixels but not replace them.
    /// </summary>
    public ReadOnlyCollection<TPix> data => Array.AsReadOnly(data_);

    /// <summary>
    /// Pins the backing array so its address stays fixed for native code; the caller must Free the
    /// handle, or the array stays pinned.
    /// </summary>
    public GCHandle getDataHandle()
    {
      return GCHandle.Alloc(data_, GCHandleType.Pinned);
    }

    public override T getPixel<T>(int xy) => Pix.convert<TPix, T>(data_[xy]);

    public override T getPixel<T>(int x, int y) => Pix.convert<TPix, T>(data_[x + y * xRes]);

    /// <summary>
    /// Returns -1 for an in-range pixel. For an out-of-range one it returns that value's index in
    /// valuesToIgnore, or -1 if the value is not listed.
    /// </summary>
    public override int isValidPixel(int index) => !validRange.spans(data_[index]) ? Array.IndexOf(valuesToIgnore, data_[index]) : -1;

    public override bool isInvalidPixel(int index) => !validRange.spans(data_[index]);

    /// <summary>
    /// Truncates x and y to the top-left neighbour and blends the 2x2 block by the fractional
    /// parts. For example, (2.25, 3.5) reads pixels (2,3), (3,3), (2,4) and (3,4) with weights 0.25
    /// and 0.5. If any of the four is out of range, the result is 0. The caller must keep x below
    /// xRes - 1 and y below yRes - 1.
    /// </summary>
    public override double getPixelIntrpl(double x, double y)
    {
      var x0 = (int) x;
      var y0 = (int) y;
      if (isInvalidPixel(x0 + y0 * xRes))
        return 0.0;
      if (isInvalidPixel(x0 + 1 + y0 * xRes))
        return 0.0;
      if (isInvalidPixel(x0 + (y0 + 1) * xRes))
        return 0.0;
      if (isInvalidPixel(x0 + 1 + (y0 + 1) * xRes))
        return 0.0;
      double pixel1 = Pix.convert<TPix, double>(data_[x0 + y0 * xRes]);
      double pixel2 = Pix.convert<TPix, double>(data_[x0 + 1 + y0 * xRes]);
      double pixel3 = Pix.convert<TPix, double>(data_[x0 + (y0 + 1) * xRes]);
      double pixel4 = Pix.convert<TPix, double>(data_[x0 + 1 + (y0 + 1) * xRes]);
      return ZalneDex.Utils.interpolateBilinear(pixel1, pixel2, pixel3, pixel4, x - x0, y - y0);
    }

    public override MinMaxRange<T> getValidRange<T>() => validRange.convert<T>();

    public override T[] getValuesToIgnore<T>() => valuesToIgnore.Select(x => Pix.convert<TPix, T>(x)).ToArray();

    public override Invalidation.Reason[] reasonsToIgnore => reasonsToIgnore_;

    /// <summary>
    /// min and max share one computation: reading either one fills both caches while minMaxDone_ is
    /// false.
    /// </summary>
    public TPix? min
    {
      get
      {
        lock (calcLock_)
        {
          if (!minMaxDone_)
            getMinMax(out min_, out max_);
          return min_;
        }
      }
    }

    /// <summary>
    /// Converts the lazily computed minimum to T.
    /// </summary>
    public override T? getMin<T>() => Pix.convert<TPix, T>(min);

    public TPix? max
    {
      get
      {
        lock (calcLock_)
        {
          if (!minMaxDone_)
            getMinMax(out min_, out max_);
          return max_;
        }
      }
    }

    public override T? getMax<T>() => Pix.convert<TPix, T>(max);

    /// <summary>
    /// Reports whether min/max is already cached, without triggering the computation; the copy
    /// constructor uses this to decide whether to copy the cached values.
    /// </summary>
    public override bool minMaxDone() => minMaxDone_;

    /// <summary>
    /// avg, std and sct share one pass: the first read of any of them fills all three.
    /// </summary>
    public override double avg
    {
      get
      {
        lock (calcLock_)
        {
          if (sct_ == -1)
            getAvgStd(out avg_, out std_, out sct_);
          return avg_;
        }
      }
    }

    public override double std
    {
      get
      {
        lock (calcLock_)
        {
          if (sct_ == -1)
            getAvgStd(out avg_, out std_, out sct_);
          return std_;
        }
      }
    }

    public override int sct
    {
      get
      {
        lock (calcLock_)
        {
          if (sct_ == -1)
            getAvgStd(out avg_, out std_, out sct_);
          return sct_;
        }
      }
    }

    /// <summary>
    /// Derived from the resolution, not the buffer length, so for Jpeg it can differ from
    /// data.Count.
    /// </summary>
    public override int pixelCount => xRes * yRes;

    /// <summary>
    /// Marshal size of TPix; cutToRoi and invalidate scale byte offsets for Buffer.BlockCopy by
    /// this same size.
    /// </summary>
    public override int bytesPerPixel => Marshal.SizeOf(typeof (TPix));

    public override Type pxType => typeof (TPix);

    /// <summary>
    /// All ROI coordinates are inclusive. If any coordinate is -1, the ROI covers the whole frame,
    /// or it falls outside the frame, this channel is returned unchanged.
    /// </summary>
    public override Channel cutToRoi(int roiStartX, int roiStartY, int roiEndX, int roiEndY)
    {
      try
      {
        if (roiStartX == -1 || roiStartY == -1 || roiEndX == -1 || roiEndY == -1 || xRes == 0 || yRes == 0)
          return this;
        if (roiStartX == 0 && roiStartY == 0 && roiEndX == xRes - 1 && roiEndY == yRes - 1)
          return this;
        if (roiStartX < 0 || roiStartY < 0 || roiEndX >= xRes || roiEndY >= yRes)
          return this;
        // After the bound checks above, clamping only matters when an end is below its start; the
        // end then collapses to the start, giving a one-pixel-wide column or row.
        roiStartX = Math.Min(xRes, Math.Max(0, roiStartX));
        roiStartY = Math.Min(yRes, Math.Max(0, roiStartY));
        roiEndX = Math.Min(xRes, Math.Max(roiStartX, roiEndX));
        roiEndY = Math.Min(yRes, Math.Max(roiStartY, roiEndY));
        var roiWidth = roiEndX - roiStartX + 1;
        var roiHeight = roiEndY - roiStartY + 1;
        // CreateInstance with pxType yields a real TPix[], which makes the cast when building the
        // result valid.
        var destinationArray = Array.CreateInstance(pxType, roiWidth * roiHeight);
        var pixelSize = Marshal.SizeOf(pxType);
        var dstOffset = 0;
        for (var row = roiStartY; row <= roiEndY; ++row)
        {
          // Offsets are in bytes. For example, with ushort pixels, xRes 10 and ROI x 2..5, row 3
          // copies 8 bytes starting at byte 2 * (2 + 30) = 64.
          Buffer.BlockCopy(data_, pixelSize * (roiStartX + row * xRes), destinationArray, pixelSize * dstOffset, pixelSize * (roiEndX - roiStartX + 1));
          dstOffset += roiEndX - roiStartX + 1;
        }
        // The remaining settings, including format, valid range, values to ignore and metadata,
        // are inherited from this channel; statistics start uncomputed because new data is passed.
        return new Channel<TPix>(this, xRes: roiWidth, yRes: roiHeight, data: (TPix[]) destinationArray);
      }
      catch (OutOfMemoryException)
      {
        return this;
      }
    }

    public override Channel cutToRoi(Roi roi)
    {
      // A null or invalid ROI, or an empty frame, leaves the channel as is; otherwise the ROI is
      // turned into absolute pixel bounds for this resolution.
      if (roi?.isValid != true || xRes == 0 || yRes == 0)
        return this;
      roi.calcAbsolute(xRes, yRes, out var roiStartX, out var roiStartY, out var roiEndX, out var roiEndY);
      return cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY);
    }

    /// <summary>
    /// Crops a centred roiResX x roiResY window. For example, xRes 640 and roiResX 320 give x
    /// 160..479. Sizes not strictly smaller than the frame return this unchanged.
    /// </summary>
    public override Channel cutToRoi(int roiResX, int roiResY)
    {
      if (roiResX <= 0 || roiResX >= xRes || roiResY <= 0 || roiResY >= yRes || xRes == 0 || yRes == 0)
        return this;
      var roiStartX = (xRes - roiResX) / 2;
      var roiStartY = (yRes - roiResY) / 2;
      var roiEndX = (xRes - roiResX) / 2 + roiResX - 1;
      var roiEndY = (yRes - roiResY) / 2 + roiResY - 1;
      return cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY);
    }

    /// <summary>
    /// Works on a byte copy of the buffer and zeroes the inclusive rectangle from start to end,
    /// truncating the point coordinates to ints; the original pixels are untouched.
    /// </summary>
    public override Channel invalidate(Point start, Point end)
    {
      TPix[] destinationArray = new TPix[xRes * yRes];
      Buffer.BlockCopy(data_, 0, destinationArray, 0, Marshal.SizeOf(pxType) * data_.Length);
      // Only ushort, float, int and byte buffers are handled; any other pixel type throws.
      switch (destinationArray)
      {
        case ushort[] pixels:
          for (var y = (int) start.Y; y <= (int) end.Y; ++y)
          {
            for (var x = (int) start.X; x <= (int) end.X; ++x)
              pixels[x + y * xRes] = 0;
          }
          break;
        case float[] pixels:
          for (var y = (int) start.Y; y <= (int) end.Y; ++y)
          {
            for (var x = (int) start.X; x <= (int) end.X; ++x)
              pixels[x + y * xRes] = 0.0f;
          }
          break;
        case int[] pixels:
          for (var y = (int) start.Y; y <= (int) end.Y; ++y)
          {
            for (var x = (int) start.X; x <= (int) end.X; ++x)
              pixels[x + y * xRes] = 0;
          }
          break;
        case byte[] pixels:
          for (var y = (int) start.Y; y <= (int) end.Y; ++y)
          {
            for (var x = (int) start.X; x <= (int) end.X; ++x)
              pixels[x + y * xRes] = 0;
          }
          break;
        default:
          throw new Exception(ZalneDex.Utils.prename("invalidate: implement!", nameof (invalidate)));
      }
      // The clone gets the modified buffer, with ChannelId and dataFormat passed as Unknown.
      return clone(ChannelId.Unknown, dataFormat: DataFormat.Unknown, data: ((Array) destinationArray));
    }

    /// <summary>
    /// Point subsampling that keeps the top-left pixel of each step x step block, without
    /// averaging. A step of 1 or less returns this unchanged.
    /// </summary>
    public override Channel scaleDown(int step)
    {
      if (step <= 1)
        return this;
      // Integer division drops trailing pixels. For example, xRes 641 with step 2 gives 320
      // columns, and source column 640 is never read.
      var dstXRes = xRes / step;
      var dstYRes = yRes / step;
      // Each metadata entry is scaled by the same step so it stays consistent with the new
      // resolution.
      var metadata = new Metadata[metadata_.Length];
      for (var index = 0; index < metadata_.Length; ++index)
        metadata[index] = metadata_[index].scaleDown(step);
      switch (data_)
      {
        case ushort[] src:
        {
          var dst = new ushort[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          // The result inherits this channel's other settings; statistics are recomputed on demand
          // because new data is passed.
          return new Channel<ushort>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case short[] src:
        {
          var dst = new short[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<short>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case byte[] src:
        {
          var dst = new byte[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<byte>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case int[] src:
        {
          var dst = new int[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<int>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case float[] src:
        {
          var dst = new float[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<float>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case double[] src:
        {
          var dst = new double[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<double>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case sbyte[] src:
        {
          var dst = new sbyte[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<sbyte>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        case uint[] src:
        {
          var dst = new uint[dstXRes * dstYRes];
          for (var y = 0; y < dstYRes; ++y)
          {
            for (var x = 0; x < dstXRes; ++x)
              dst[x + y * dstXRes] = src[x * step + y * step * xRes];
          }
          return new Channel<uint>(this, xRes: dstXRes, yRes: dstYRes, data: dst, metadata: metadata);
        }
        default:
          // Pixel types outside the eight handled cases throw instead of returning an unscaled
          // channel.
          throw new NotSupportedException($"Channel: scaleDown! {data_.GetType()}");
      }
    }
  }
}
