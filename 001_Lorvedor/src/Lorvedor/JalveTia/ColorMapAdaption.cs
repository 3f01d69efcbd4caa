/*
 * Keeps the lower and upper limits of a color map and adapts them to incoming channels according
 * to the selected mode. Callers pass each channel to feed: Auto copies its limits at once, Smooth
 * queues them with a timestamp, and Manual leaves the limits alone. calcMinMax then averages the
 * queued samples that are still inside the time window. The changed property lets a consumer poll
 * whether to redraw. All mutable state is guarded by a lock on the ticks_ queue.
 */
using Lorvedor.JalveTia.C;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Lorvedor.JalveTia
{
    /// <summary>Adaptions of color map limits.</summary>
    [Serializable]
    public class ColorMapAdaption : INotifyPropertyChanged
    {
        /// <summary>Modes of limit adaption.</summary>
        public enum Mode
        {
            /// <summary>Smooth new min and max values over configured time window.</summary>
            Smooth = 0,
            /// <summary>Attach automatically to min and max of new frame.</summary>
            Auto = 1,
            /// <summary>Use manually specified min and max values.</summary>
            Manual = 2,
            /// <summary>Set min and max once to the values of the first frame and then use them manually.</summary>
            Once = 3,
            /// <summary>Set min and max once to the values in the first Roi and then use them manually.</summary>
            OnceRoi = 4
        }

        /// <summary>Is called when one of the properties changes.</summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only the OnceRoi switch uses this, and setRoi assigns it without taking the lock.
        /// </summary>
        [NonSerialized]
        private Roi roi_ = null;
        /// <summary>
        /// Latched by the property setters and by reset; only reading changed clears it.
        /// </summary>
        [NonSerialized]
        private bool changesMade_ = false;
        /// <summary>Mode of limit adaption.</summary>
        private Mode mode_ = 0;
        public Mode mode
        {
            get
            {
                lock (ticks_)
                    return this.mode_;
            }
            set
            {
                lock (ticks_)
                {
                    // Clearing the queues first keeps samples gathered under the previous mode out
                    // of later averages.
                    reset();
                    // Once and OnceRoi always differ from the stored mode, so choosing them always
                    // marks a change.
                    changesMade_ |= value != mode_;
                    if (value == Mode.Once)
                    {
                        // Once and OnceRoi are never stored; they copy the current limits, if a
                        // channel was fed, and fall back to Manual.
                        mode_ = Mode.Manual;
                        if (channel_ != null)
                        {
                            min = channel_.min;
                            max = channel_.max;
                        }
                    }
                    else if (value == Mode.OnceRoi)
                    {
                        // This goes through the property setter. The Monitor lock is reentrant, so
                        // it runs reset again and raises "mode" once more before the outer call
                        // raises it too.
                        mode = Mode.Manual;
                        if (channel_ != null)
                        {
                            // The limits come from the last fed channel cut to the current roi_,
                            // not from the whole frame.
                            var ch = channel_.cutToRoi(roi_);
                            min = ch.min;
                            max = ch.max;
                        }
                    }
                    else
                        this.mode_ = value;
                }
                // Raised after the lock is released, unlike the min and max notifications.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("mode"));
            }
        }

        /// <summary>Duration in seconds of smoothing interval, if mode == Mode.Smooth.</summary>
        private double windowLengthSmoothSeconds_;
        public double windowLengthSmoothSeconds
        {
            get
            {
                return windowLengthSmoothSeconds_;
            }
            set
            {
                // The window is never shorter than 0.1 s, so the smoothing window is never zero or
                // negative.
                windowLengthSmoothSeconds_ = Math.Max(0.1, value);
            }
        }

        /// <summary>Last channel.</summary>
        [NonSerialized]
        private Channel channel_;

        /// <summary>Minimum.</summary>
        private double min_;
        public double min
        {
            get
            {
                lock (ticks_)
                    return this.min_;
            }
            set
            {
                lock (ticks_)
                {
                    // The flag is ORed in, so writing an equal value does not clear a change that
                    // is still pending.
                    changesMade_ |= min_ != value;
                    min_ = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("min"));
                }
            }
        }

        /// <summary>Maximum.</summary>
        private double max_;
        public double max
        {
            get
            {
                lock (ticks_)
                    return this.max_;
            }
            set
            {
                lock (ticks_)
                {
                    changesMade_ |= max_ != value;
                    max_ = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("max"));
                }
            }
        }

        /// <summary>Changes made or time passed?</summary>
        public bool changed
        {
            get
            {
                lock (ticks_)
                {
                    // Reading has a side effect: a latched change is reported once and then
                    // cleared.
                    if (changesMade_)
                    {
                        changesMade_ = false;
                        return true;
                    }
                    // In Smooth mode every read returns true while samples remain, so the consumer
                    // keeps calling calcMinMax as old samples age out.
                    return mode_ == Mode.Smooth && ticks_.Count > 0;
                }
            }
        }

        /// <summary>Queue of minima.</summary>
        private Queue<double> mins_ = new Queue<double>();
        /// <summary>Queue of maxima.</summary>
        private Queue<double> maxs_ = new Queue<double>();
        /// <summary>Queue of ticks.</summary>
        private Queue<long> ticks_ = new Queue<long>();

        /// <summary>Standard constructor.</summary>
        public ColorMapAdaption()
        {
            // Field initializers have already created ticks_, so the setters can lock. Setting max
            // from 0 to 2500 latches changesMade_.
            min = 0;
            max = 2500;
            windowLengthSmoothSeconds_ = 30;
        }

        /// <summary>Reset queues and smoothed values.</summary>
        public void reset()
        {
            lock (ticks_)
            {
                // Clearing a non-empty queue counts as a change, so the consumer picks up the
                // switch away from smoothed values.
                changesMade_ |= ticks_.Count != 0;
                mins_.Clear();
                maxs_.Clear();
                ticks_.Clear();
            }
        }

        /// <summary>Sets new roi if needed.</summary>
        public void setRoi(Roi roi)
        {
            roi_ = roi;
        }

        /// <summary>Calculates and returns smoothed minimum and maximum.</summary>
        public Tuple<double, double> calcMinMax()
        {
            lock (ticks_)
            {
                if (mode_ == Mode.Smooth && ticks_.Count > 0)
                {
                    // DateTime ticks are 100 ns each: 30 s gives 30 * 1000 * 10000 = 300,000,000
                    // ticks.
                    var oldest = System.DateTime.Now.Ticks - (long)(windowLengthSmoothSeconds_ * 1000 * 10000);
                    // At least one sample always survives, so the limits never fall back to values
                    // that were never fed.
                    while (ticks_.Count > 1 && ticks_.First() < oldest)
                    {
                        mins_.Dequeue();
                        maxs_.Dequeue();
                        ticks_.Dequeue();
                    }
                    // A lone sample is used as it is; if it is stale it is then dropped, so the
                    // queue empties and changed stops reporting time passing.
                    if (ticks_.Count == 1)
                    {
                        min_ = mins_.First();
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("min"));
                        max_ = maxs_.First();
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("max"));
                        if (ticks_.First() < oldest)
                        {
                            mins_.Dequeue();
                            maxs_.Dequeue();
                            ticks_.Dequeue();
                        }
                    }
                    else
                    {
                        // Math.Round rounds half to even: mins 10 and 11 average 10.5, which gives
                        // 10.
                        min_ = Math.Round(mins_.Average());
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("min"));
                        // If both averages round to 10, max becomes 10.001, so max always stays
                        // above min.
                        max_ = Math.Max(Math.Round(maxs_.Average()), min_ + 0.001);
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("max"));
                    }
                }
                // In every other mode, or with an empty queue, the stored limits are returned
                // unchanged.
                return new Tuple<double, double>(min_, max_);
            }
        }

        /// <summary>Feed new channel.</summary>
        public void feed(Channel channel)
        {
            lock (ticks_)
            {
                // Color channels never touch the limits or replace the remembered channel.
                if (channel.id == ChannelId.Color)
                    return;
                // This is false for the first channel fed, so the first feed never triggers a
                // reset.
                var channelChanged = channel_ != null && channel.id != channel_.id;
                channel_ = channel;
                if (mode_ == Mode.Auto)
                {
                    min = channel_.min;
                    max = channel_.max;
                }
                else if (mode_ == Mode.Smooth)
                {
                    // Switching channel ids drops samples from the old channel so that different
                    // channels are not averaged together.
                    if (channelChanged)
                        reset();
                    // A NaN limit would make the averages NaN, so such frames are skipped.
                    if (!double.IsNaN(channel_.min) && !double.IsNaN(channel_.max))
                    {
                        var tk = System.DateTime.Now.Ticks;
                        mins_.Enqueue(channel_.min);
                        maxs_.Enqueue(channel_.max);
                        ticks_.Enqueue(tk);
                        var oldest = System.DateTime.Now.Ticks - (long)(windowLengthSmoothSeconds_ * 1000 * 10000);
                        // The sample just queued has the newest tick and is never removed here.
                        while (ticks_.Count > 1 && ticks_.First() < oldest)
                        {
                            mins_.Dequeue();
                            maxs_.Dequeue();
                            ticks_.Dequeue();
                        }
                    }
                }
            }
        }
    }
}
