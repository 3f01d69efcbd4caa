/*
 * Collects samples for one channel and reports their mean and population standard deviation. The
 * constructor uses the channel id to choose the storage: three per-colour byte lists for the Color
 * channel, or one list of plain values otherwise. The add overloads fill these lists, getAverage
 * reads them, and getStdDev takes that average back to measure spread around it. For colour, each
 * value is split into R, G and B bytes, each part is handled on its own, and the three results are
 * packed back into one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalneDex;

namespace Lorvedor.JalveTia {

  public class AvgStdDevCalc {
    private readonly C.ChannelId id_;
    /// <summary>
    /// Exact values to drop from non-colour input; null means nothing is dropped.
    /// </summary>
    private readonly double[] valuesToIgnore_;
    private readonly List<double>
      data_,
      dataR_,
      dataG_,
      dataB_;

    /// <summary>
    /// Only the lists that match the channel are created, so the other lists stay null for the life
    /// of the object.
    /// </summary>
    public AvgStdDevCalc(C.ChannelId id, double[] valuesToIgnore) {
      id_ = id;
      valuesToIgnore_ = valuesToIgnore;
      if (id_ == C.ChannelId.Color) {
        dataR_ = new List<double>();
        dataG_ = new List<double>();
        dataB_ = new List<double>();
      }
      else {
        data_ = new List<double>();
      }
    }

    public void add(double v) {
      if (id_ == C.ChannelId.Color) {
        if (dataR_.Count == int.MaxValue) {
          // cannot add more samples
          return;
        }
        // Colour samples are split into bytes as they are, with no NaN or ignore-list filtering.
        Utils.toRgb(v, out byte r, out byte g, out byte b);
        dataR_.Add(r);
        dataG_.Add(g);
        dataB_.Add(b);
      }
      else {
        if (data_.Count == int.MaxValue) {
          // cannot add more samples
          return;
        }
        // Example: adding 2, 4, NaN and 6 with ignore list {6} stores only 2 and 4.
        if (!double.IsNaN(v))
          if ((valuesToIgnore_ == null) || !valuesToIgnore_.Contains(v))
            data_.Add(v);
      }
    }

    public void add(IEnumerable<double> vs) {
      if (id_ == C.ChannelId.Color) {
        // The whole batch is refused if it would push the count past int.MaxValue; nothing from it
        // is added.
        if (int.MaxValue - dataR_.Count < vs.Count()) {
          // cannot add more samples
          return;
        }
        foreach (var v in vs) {
          Utils.toRgb(v, out byte r, out byte g, out byte b);
          dataR_.Add(r);
          dataG_.Add(g);
          dataB_.Add(b);
        }
      }
      else {
        if (int.MaxValue - data_.Count < vs.Count()) {
          // cannot add more samples
          return;
        }
        foreach (var v in vs) {
          if (!double.IsNaN(v))
            if ((valuesToIgnore_ == null) || !valuesToIgnore_.Contains(v))
              data_.Add(v);
        }
      }
    }

    public void getResult(out double avg, out double stdDev, out int sampleCount) {
      avg = getAverage(out sampleCount);
      stdDev = getStdDev(avg);
    }

    public double getAverage() {
      return getAverage(out int _);
    }

    /// <summary>
    /// Returns NaN with sampleCount 0 when there is no data.
    /// </summary>
    public double getAverage(out int sampleCount) {
      if (id_ == C.ChannelId.Color) {
        if (dataR_.Count != dataG_.Count || dataR_.Count != dataB_.Count)
          throw new Exception("AvgStdCalc: getResult: sample count mismatch");
        sampleCount = dataR_.Count;
        if (sampleCount == 0)
          return double.NaN;
        var rAvg = dataR_.Average();
        var gAvg = dataG_.Average();
        var bAvg = dataB_.Average();
        // Each channel mean is cut down to a byte by the cast, not rounded. For example, R samples
        // 10 and 11 average to 10.5 and are stored as 10.
        Utils.toRgb24((byte)rAvg, (byte)gAvg, (byte)bAvg, out double v);
        return v;
      }
      else {
        sampleCount = data_.Count;
        if (sampleCount == 0)
          return double.NaN;
        return data_.Average();
      }
    }

    /// <summary>
    /// The divisor is the sample count, not count minus one. Example: data 2 and 4 with avg 3 gives
    /// sqrt((1+1)/2) = 1.
    /// </summary>
    public double getStdDev(double avg) {
      if (id_ == C.ChannelId.Color) {
        int sampleCount = dataR_.Count;
        if (sampleCount == 0)
          return double.NaN;
        // The packed average is split back into bytes, so each channel's spread is measured around
        // its truncated byte mean.
        Utils.toRgb(avg, out byte avgTempR, out byte avgTempG, out byte avgTempB);
        double sumR = dataR_.Sum(val => (val - avgTempR) * (val - avgTempR));
        double sumG = dataG_.Sum(val => (val - avgTempG) * (val - avgTempG));
        double sumB = dataB_.Sum(val => (val - avgTempB) * (val - avgTempB));
        var stdDevR = Math.Sqrt(sumR / sampleCount);
        var stdDevG = Math.Sqrt(sumG / sampleCount);
        var stdDevB = Math.Sqrt(sumB / sampleCount);
        Utils.toRgb24((byte)stdDevR, (byte)stdDevG, (byte)stdDevB, out double v);
        return v;
      }
      else {
        int sampleCount = data_.Count;
        if (sampleCount == 0)
          return double.NaN;
        return Math.Sqrt(data_.Sum(val => (val - avg) * (val - avg)) / sampleCount);
      }
    }
  }
}
