using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Linq;
using JalveTia.C;
using JalveTia.StaticClasses;

namespace JalveTia.Classes
{
  /// <summary>
  /// Implementation of ColorMapAdaption
  /// </summary>
  /// <remarks>
  /// This class exists to encapsulate the properties of the ColorMap in order to facilitate storage in application Settings.
  /// </remarks>
  [Serializable]
  public class ColorMapAdaption<TPix> : ColorMapAdaption, ISerializable
    where TPix : struct
  {
    /// <summary>
    /// Region used only by the OnceRoi mode to cut the channel before taking its min and max.
    /// </summary>
    private Roi roi_ = default;
    /// <summary>
    /// mins_, maxs_ and ticks_ are parallel queues: the same index is one fed frame, so they are
    /// always enqueued, dequeued and cleared together.
    /// </summary>
    private Queue<TPix> mins_ = new Queue<TPix>();
    private Queue<TPix> maxs_ = new Queue<TPix>();
    /// <summary>
    /// ticks_ also serves as the lock object for all mutable state in this class.
    /// </summary>
    private Queue<long> ticks_ = new Queue<long>();
    private bool changesMade_ = false;
    private ColorMapAdaptionMode mode_;
    private double windowLengthSmoothSeconds_;
    private TPix min_;
    private TPix max_;
    private Channel channel_ = null;
    /// <summary>
    /// Starts at construction time, so the first calcMinMax call always recalculates.
    /// </summary>
    private DateTime timeMinMaxCalculationDue_ = DateTime.Now;

    /// <summary>
    /// Triggered whenever a property value is changed.
    /// </summary>
    public override event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ColorMapAdaption()
    {
      min = Pix.zero<TPix>();
      // max starts one epsilon above min so the initial range is never empty.
      max = Pix.epsilon<TPix>();
      windowLengthSmoothSeconds_ = 5;
    }

    /// <summary>
    /// Method for ISerializable.
    /// </summary>
    /// <param name="info">Serialization helper class.</param>
    /// <param name="context">Information about the source or destination of the serialization stream.</param>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // Only mode, min and max are persisted; the smoothing history, window length, channel and
      // region start fresh after loading.
      info.AddValue("mode", mode_);
      info.AddValue("min", min_);
      info.AddValue("max", max_);
    }

    /// <summary>
    /// Constructor for ISerializable.
    /// </summary>
    /// <param name="info">Serialization helper class.</param>
    /// <param name="context">Information about the source or destination of the serialization stream.</param>
    public ColorMapAdaption(SerializationInfo info, StreamingContext context)
    {
      mode_ = (ColorMapAdaptionMode)info.GetValue("mode", typeof(ColorMapAdaptionMode));
      min_ = (TPix)info.GetValue("min", typeof(TPix));
      max_ = (TPix)info.GetValue("max", typeof(TPix));
      windowLengthSmoothSeconds_ = 5;
      // Forces the first read of changed to report true, so a loaded range gets applied once.
      changesMade_ = true;
    }

    /// <summary>
    /// The display mode for the current Image.
    /// </summary>
    public override ColorMapAdaptionMode mode
    {
      get
      {
        lock (ticks_)
        {
          return mode_;
        }
      }

      set
      {
        lock (ticks_)
        {
          // Any mode change discards the smoothing history, since samples gathered under another
          // mode should not feed an average.
          reset();
          changesMade_ |= value != mode_;
          // Once and OnceRoi are never stored: they take a single min/max snapshot and then leave
          // the mode as Manual.
          if (value == ColorMapAdaptionMode.Once)
          {
            mode_ = ColorMapAdaptionMode.Manual;
            // Requires a channel to have been fed; a null channel_ here throws. An empty result
            // falls back to default(TPix).
            min = channel_.min<TPix>() ?? default;
            max = channel_.max<TPix>() ?? default;
          }
          else if (value == ColorMapAdaptionMode.OnceRoi)
          {
            // Goes through the property setter recursively; the lock is re-entrant on the same
            // thread, so this does not deadlock.
            mode = ColorMapAdaptionMode.Manual;
            Channel channelTmp = channel_.cutToRoi(roi_);
            min = channelTmp.min<TPix>() ?? default;
            max = channelTmp.max<TPix>() ?? default;
          }
          else
          {
            mode_ = value;
          }
        }

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(mode)));
      }
    }

    /// <summary>
    /// This function is for implementing abstract class method.
    /// </summary>
    public override Type pxType => typeof(TPix);

    /// <summary>
    /// Window length to apply when filtering minimum and maximum color
    /// values for smooth discplay.<br/><br/>Provides a minimum filter length of 0.1s and does not allow negative numbers.
    /// </summary>
    public double windowLengthSmoothSeconds
    {
      get => windowLengthSmoothSeconds_;

      set
      {
        // Values below 0.1 s, including negatives, are clamped to 0.1 s.
        windowLengthSmoothSeconds_ = Math.Max(0.1, value);
      }
    }

    /// <summary>
    /// The minimum color value to display.
    /// </summary>
    public TPix min
    {
      get
      {
        lock (ticks_)
        {
          return min_;
        }
      }

      set
      {
        lock (ticks_)
        {
          // The boxed casts compare the concrete pixel type without a generic equality constraint;
          // a pixel type not listed sets min_ without flagging a change.
          switch (value)
          {
            case ushort pix:
              changesMade_ |= ((ushort)(object)min_ != pix);
              break;
            case short pix:
              changesMade_ |= ((short)(object)min_ != pix);
              break;
            case byte pix:
              changesMade_ |= ((byte)(object)min_ != pix);
              break;
            case int pix:
              changesMade_ |= ((int)(object)min_ != pix);
              break;
            case float pix:
              changesMade_ |= ((float)(object)min_ != pix);
              break;
            case double pix:
              changesMade_ |= ((double)(object)min_ != pix);
              break;
            case sbyte pix:
              changesMade_ |= ((sbyte)(object)min_ != pix);
              break;
            case uint pix:
              changesMade_ |= ((uint)(object)min_ != pix);
              break;
          }

          min_ = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(min)));
        }
      }
    }

    /// <summary>
    /// The maximum color value to display.
    /// </summary>
    public TPix max
    {
      get
      {
        lock (ticks_)
        {
          return max_;
        }
      }

      set
      {
        lock (ticks_)
        {
          switch (value)
          {
            case ushort pix:
              changesMade_ |= ((ushort)(object)max_ != pix);
              break;
            case short pix:
              changesMade_ |= ((short)(object)max_ != pix);
              break;
            case byte pix:
              changesMade_ |= ((byte)(object)max_ != pix);
              break;
            case int pix:
              changesMade_ |= ((int)(object)max_ != pix);
              break;
            case float pix:
              changesMade_ |= ((float)(object)max_ != pix);
              break;
            case double pix:
              changesMade_ |= ((double)(object)max_ != pix);
              break;
            case sbyte pix:
              changesMade_ |= ((sbyte)(object)max_ != pix);
              break;
            case uint pix:
              changesMade_ |= ((uint)(object)max_ != pix);
              break;
          }

          max_ = value;
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(max)));
        }
      }
    }

    /// <summary>
    /// Returns true if changes were made. This clears "changesMade".
    /// </summary>
    public override bool changed
    {
      get
      {
        // Reading this clears the flag, so only the first caller after a change sees true; it is
        // read without taking the lock.
        if (changesMade_)
        {
          changesMade_ = false;
          return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Resets the internal state (min/max history).
    /// </summary>
    public override void reset()
    {
      lock (ticks_)
      {
        // Clearing a non-empty history counts as a change because the smoothed range may now
        // differ.
        changesMade_ |= ticks_.Count != 0;

        mins_.Clear();
        maxs_.Clear();
        ticks_.Clear();
      }
    }

    /// <summary>
    /// Sets a region of intrest.
    /// </summary>
    /// <param name="roi">to find minimum and maximum color values.</param>
    public override void setRoi(Roi roi)
    {
      roi_ = roi;
    }

    /// <summary>
    /// Calculates minimum and maximum color values for a channel, as specified by ColorMapAdaptionMode.
    /// </summary>
    public override MinMaxRange calcMinMax()
    {
      if (channel_?.id == ChannelId.Color)
      {
        // no adaption for color
        return null;
      }

      // Between recalculations the cached range is returned but still flagged as changed, so
      // consumers keep redrawing with it.
      if (DateTime.Now < timeMinMaxCalculationDue_)
      {
        // every 1/3 of a second we re-calculate min and max of the channel
        changesMade_ = true;
        return new MinMaxRange<TPix>(min_, max_);
      }

      // 1000 / 3 is integer division, giving 333 ms.
      timeMinMaxCalculationDue_ = DateTime.Now.Add(TimeSpan.FromMilliseconds(1000 / 3));

      lock (ticks_)
      {
        if (mode_ == ColorMapAdaptionMode.AutoSmooth && ticks_.Count > 0)
        {
          // A single sample is used as is; averaging is skipped.
          if (ticks_.Count == 1)
          {
            TPix min = mins_.First();
            TPix max = maxs_.First();

            if (Pix.compare(min_, min) != 0 || Pix.compare(max_, max) != 0)
            {
              min_ = min;
              PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(min)));

              max_ = maxs_.First();
              PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(max)));
            }
          }
          else
          {
            TPix min = Pix.average(mins_);
            TPix max = Pix.average(maxs_);

            if (Pix.compare(min_, min) != 0 || Pix.compare(max_, max) != 0)
            {
              if ((object)min is double minDouble)
              {
                // rounding to the same precision for min and max: fewer toogles of black-white regions through change of mapping
                min = (TPix)(object)Math.Round(minDouble, 2);
              }

              if ((object)min is float minFloat)
              {
                min = (TPix)(object)(float)Math.Round(minFloat, 2);
              }

              if ((object)max is double maxDouble)
              {
                // rounding to the same precision for min and max: fewer toogles of black-white regions through change of mapping
                max = (TPix)(object)Math.Round(maxDouble, 2);
              }

              if ((object)max is float maxFloat)
              {
                // rounding to the same precision for min and max: fewer toogles of black-white regions through change of mapping
                max = (TPix)(object)(float)Math.Round(maxFloat, 2);
              }

              // If rounding makes min equal max, max is raised by one epsilon so the range never
              // has zero width; e.g. 1.004 and 1.001 both round to 1.00.
              if (Pix.compare(min, max) == 0)
              {
                max = Pix.add(max, Pix.epsilon<TPix>());
              }

              min_ = min;
              PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(min)));

              max_ = max;
              PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(max)));
            }
          }

          long now = DateTime.Now.Ticks;
          // For example, a 5 s window keeps samples newer than now minus 50,000,000 ticks.
          long ticksMin = now - (long)(windowLengthSmoothSeconds_ * 1000 * TimeSpan.TicksPerMillisecond);

          // remove stale entries
          while (ticks_.Count > 1 && ticks_.First() < ticksMin)
          {
            mins_.Dequeue();
            maxs_.Dequeue();
            ticks_.Dequeue();
            changesMade_ = true;
          }
        }

        return new MinMaxRange<TPix>(min_, max_);
      }
    }

    /// <summary>
    /// Feeds a Channel to this ColorMapAdaption class for a new frame from the sensor.
    /// </summary>
    /// <param name="channel">The Channel to feed.</param>
    public ColorMapAdaption feed(Channel channel)
    {
      // A changed pixel type cannot be stored in this generic instance, so a new instance for that
      // type is created and fed; callers must use the returned object.
      if (channel.pxType != pxType)
      {
        // in case of changed pixel type re-make ourselves first
        return ColorMapAdaption.feed(create(channel.pxType), channel);
      }

      lock (ticks_)
      {
        // ignored
        if (channel.id == ChannelId.Color)
        {
          return this;
        }

        ChannelId? previousId = channel_?.id;
        channel_ = channel;

        if (mode_ == ColorMapAdaptionMode.Auto)
        {
          // In Auto the range follows every frame directly through the setters, which also flag
          // changes.
          min = channel_.min<TPix>() ?? default;
          max = channel_.max<TPix>() ?? default;
        }
        else if (mode_ == ColorMapAdaptionMode.AutoSmooth)
        {
          // A switch to another channel makes the old history incomparable, so it is cleared
          // first.
          if (channel.id != previousId)
          {
            reset();
          }

          TPix? min = channel_.min<TPix>();
          TPix? max = channel_.max<TPix>();

          // Frames without a min or max add no sample, keeping the three queues aligned.
          if (min != null && max != null)
          {
            long now = DateTime.Now.Ticks;

            mins_.Enqueue(min.Value);
            maxs_.Enqueue(max.Value);
            ticks_.Enqueue(now);
          }
        }
      }

      return this;
    }
  }
}
