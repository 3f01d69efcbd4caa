/*
 * Collects pixel values and reports their average and standard deviation, and turns native
 * device-found callbacks into managed DeviceInfo events. AvgStdCalc receives values through
 * add(Channel) or add<T>, keeps the in-range ones in data_, and counts rejected ones only if they
 * were listed as values to ignore. getResult then reads the average and the std around it in one
 * locked step. data_ also serves as the lock for every read and write, so calls from several
 * threads go one at a time.
 */
using JalveTia.C;
using JalveTia.StaticClasses;
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace JalveTia.Classes
{
    public class DiscoveryInst
    {
        public nint discoveryHandle;

        /// <summary>
        /// Holding the receiver in a field keeps this delegate object reachable for as long as the
        /// DiscoveryInst itself.
        /// </summary>
        internal readonly LorvedorTofApiC.DeviceFoundExFunctionPointer discoveryDeviceFoundExReceiver;

        unsafe public DiscoveryInst(LorvedorTofApi.DeviceFound deviceFound)
        {
            // The native handle and userArg are ignored. The DeviceInfo is converted even when
            // deviceFound is null, and in that case nothing is invoked.
            discoveryDeviceFoundExReceiver = (nint handle, DeviceInfoC* deviceInfoC, void* userArg) =>
            {
                DeviceInfo di = LorvedorTofApiC.toDeviceInfo( deviceInfoC );
                deviceFound?.Invoke( di );
            };
        }
    }

    /// <summary>
    /// This non-generic base lets callers hold calculators of any pixel and result type behind one
    /// reference and pick the types per call.
    /// </summary>
    public abstract class AvgStdCalc
    {
        public abstract void add<T>(T value) where T : struct;
        public abstract void add(Channel channel);
        public abstract void getResult<T>(out T avg, out T std, out int sampleCount) where T : struct;
    }

    public partial class AvgStdCalc<TPix, TResult> : AvgStdCalc where TPix : struct where TResult : struct
    {
        readonly MinMaxRange<TPix> validRange_;
        readonly TPix[] valuesToIgnore_;
        /// <summary>
        /// The keys come only from valuesToIgnore. A rejected value that is not a key is dropped
        /// without being counted, so these counts cover the listed values only.
        /// </summary>
        readonly Dictionary<TPix, int> invalids_;
        /// <summary>
        /// This list also serves as the lock object for every public method.
        /// </summary>
        readonly List<TPix> data_;

        public AvgStdCalc(MinMaxRange<TPix> validRange, TPix[] valuesToIgnore)
        {
            validRange_ = validRange; valuesToIgnore_ = valuesToIgnore; invalids_ = new Dictionary<TPix, int>();
            // A duplicate in valuesToIgnore makes Dictionary.Add throw ArgumentException, so the
            // constructor fails.
            foreach (var value in valuesToIgnore_)
                invalids_.Add(value, 0);
            data_ = new List<TPix>();
        }

        public override void add(Channel channel)
        {
            lock (data_)
            {
                // If the whole channel might push the count past int.MaxValue, the channel is
                // skipped silently rather than added in part.
                if (data_.Count >= int.MaxValue - channel.pixelCount)
                    return;
                // Runtime type tests choose the branch, and casting through object lets the
                // generic fields be used as concrete types. A channel whose element type differs
                // from TPix matches no branch and ends in the NotSupportedException below.
                if ((data_ is List<ushort>) && (channel is Channel<ushort>) && (validRange_ is MinMaxRange<ushort>))
                {
                    var mydata = (List<ushort>)(object)data_;
                    var mychannel = (Channel<ushort>)(object)channel;
                    var myvalidRange = (MinMaxRange<ushort>)(object)validRange_;
                    var myinvalids = (Dictionary<ushort, int>)(object)invalids_;


                    // Each pixel that Pix.isInvalid rejects for the range only bumps its ignore
                    // counter, and every other pixel is appended as a sample.
                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<short>) && (channel is Channel<short>) && (validRange_ is MinMaxRange<short>))
                {
                    // This does the same filtering as the ushort branch, for short pixels.
                    var mydata = (List<short>)(object)data_;
                    var mychannel = (Channel<short>)(object)channel;
                    var myvalidRange = (MinMaxRange<short>)(object)validRange_;
                    var myinvalids = (Dictionary<short, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<byte>) && (channel is Channel<byte>) && (validRange_ is MinMaxRange<byte>))
                {
                    var mydata = (List<byte>)(object)data_;
                    var mychannel = (Channel<byte>)(object)channel;
                    var myvalidRange = (MinMaxRange<byte>)(object)validRange_;
                    var myinvalids = (Dictionary<byte, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<int>) && (channel is Channel<int>) && (validRange_ is MinMaxRange<int>))
                {
                    var mydata = (List<int>)(object)data_;
                    var mychannel = (Channel<int>)(object)channel;
                    var myvalidRange = (MinMaxRange<int>)(object)validRange_;
                    var myinvalids = (Dictionary<int, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<float>) && (channel is Channel<float>) && (validRange_ is MinMaxRange<float>))
                {
                    var mydata = (List<float>)(object)data_;
                    var mychannel = (Channel<float>)(object)channel;
                    var myvalidRange = (MinMaxRange<float>)(object)validRange_;
                    var myinvalids = (Dictionary<float, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<double>) && (channel is Channel<double>) && (validRange_ is MinMaxRange<double>))
                {
                    var mydata = (List<double>)(object)data_;
                    var mychannel = (Channel<double>)(object)channel;
                    var myvalidRange = (MinMaxRange<double>)(object)validRange_;
                    var myinvalids = (Dictionary<double, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<sbyte>) && (channel is Channel<sbyte>) && (validRange_ is MinMaxRange<sbyte>))
                {
                    var mydata = (List<sbyte>)(object)data_;
                    var mychannel = (Channel<sbyte>)(object)channel;
                    var myvalidRange = (MinMaxRange<sbyte>)(object)validRange_;
                    var myinvalids = (Dictionary<sbyte, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else if ((data_ is List<uint>) && (channel is Channel<uint>) && (validRange_ is MinMaxRange<uint>))
                {
                    // uint is the last type tested. Any other element type, such as long, reaches
                    // the final throw, and the exception releases the lock.
                    var mydata = (List<uint>)(object)data_;
                    var mychannel = (Channel<uint>)(object)channel;
                    var myvalidRange = (MinMaxRange<uint>)(object)validRange_;
                    var myinvalids = (Dictionary<uint, int>)(object)invalids_;

                    foreach (var val in mychannel.data)
                        if (Pix.isInvalid(val, myvalidRange))
                        {
                            if (myinvalids.ContainsKey(val))
                                myinvalids[val]++;
                        }
                        else
                            mydata.Add(val);
                }
                else throw new NotSupportedException("AvgStdCalc: addValue: " + data_.GetType()?.ToString());
            }
        }



        /// <summary>
        /// Adds one pixel value, filtered like the pixels of a channel in add(Channel). T must be
        /// TPix.
        /// </summary>
        public override void add<T>(T value)
        {
            // value must box to TPix. For example, passing an int to an AvgStdCalc<ushort, double>
            // throws even though the number would fit.
            if (!(value is TPix val))
                throw new NotSupportedException("AvgStdCalc: add: " + typeof(T)?.ToString());
            lock (data_)
            {
                // At int.MaxValue samples, further values are discarded silently.
                if (data_.Count == int.MaxValue)
                    return;
                // Unlike add(Channel), this filters with validRange_.spans directly instead of
                // Pix.isInvalid.
                if (!validRange_.spans(val))
                {
                    if (invalids_.ContainsKey(val))
                        invalids_[val]++;
                }
                else
                    data_.Add(val);
            }
        }

        /// <summary>
        /// Population standard deviation of the valid samples around avg, NaN without samples.
        /// </summary>
        public TResult getStd(TResult avg)
        {
            lock (data_)
            {
                // Only a double TResult is supported. Any other type leaves the lock and throws
                // below.
                if (typeof(TResult) == typeof(double))
                {
                    if (data_.Count == 0)
                        return (TResult)(object)double.NaN;
                    double a = (double)(object)avg, sum = 0;
                    foreach (var val in data_)
                    {
                        // For example, samples 1 and 3 with avg 2 give squared deviations 1 + 1 =
                        // 2, then 2 / 2 = 1 and sqrt 1 = 1. Dividing by Count rather than Count -
                        // 1 makes this the population form.
                        double d = Pix.convert<TPix, double>(val) - a;
                        sum += d * d;
                    }
                    return (TResult)(object)Math.Sqrt(sum / data_.Count);
                }
            }
            throw new Exception("AvgStdCalc: result type not supported: " + typeof(TResult)?.ToString());
        }

        public override void getResult<T>(out T avg, out T std, out int sct)
        {
            // T has to match TResult exactly, because the boxing casts below would fail for any
            // other type.
            if (typeof(T) != typeof(TResult))
                throw new InvalidCastException("This instance of AvgStdCalc can only compute the result as a " + typeof(TResult)?.ToString());
            // Holding the lock across both calls stops an add from slipping in between the average
            // and the std. The nested locks in getAvg and getStd re-enter the same monitor on this
            // thread.
            lock (data_)
            {
                avg = (T)(object) getAvg(out sct);
                // avg is cast back to TResult so getStd sees the same value that was just
                // returned.
                std = (T)(object) getStd((TResult)(object) avg);
            }
        }
        public void getResult(out TResult avg, out TResult std, out int sct) => getResult<TResult>(out avg, out std, out sct);

        /// <summary>
        /// The sample count is discarded.
        /// </summary>
        public TResult getAverage() => getAvg(out int x);
        public TResult getAvg(out int sampleCount)
        {
            lock (data_)
            {
                sampleCount = data_.Count;
                // With no valid samples, the result is the ignore value counted most often. For
                // example, counts {0: 5, 7: 2} give 0, and getStd then yields NaN. A strict >
                // keeps the first key met on ties, and an empty ignore list returns default(TPix)
                // converted.
                if (sampleCount == 0)
                {
                    var count = -1; var value = default(TPix);
                    foreach (var invalid in invalids_.Keys)
                        if (invalids_[invalid] > count)
                        {
                            count = invalids_[invalid];
                            value = invalid;
                        }
                    return Pix.convert<TPix, TResult>(value);
                }

                // Only a double result is averaged. Other result types throw, but only when there
                // is at least one valid sample.
                if (typeof(TResult) == typeof(double))
                    return (TResult)(object)Pix.averageD(data_);
            }
            throw new Exception("AvgStdCalc: result type not supported: " + typeof(TResult)?.ToString());
        }
    }
}
