/*
 * Represents one frame: device metadata (firmware version, three temperatures, a frame counter, a
 * raw and a local timestamp) plus an ordered array of Channel objects holding per-pixel data. No
 * method assigns the frame's fields after construction. Transforming methods build a new channel
 * array and pass it with this frame to the copy constructor, which copies all metadata. Static
 * helpers combine several frames position by position, optionally filtered by each channel's
 * sequenceCounter, after a FrameRef check. toFrameC marshals to unmanaged structs for the native
 * serializer behind serializeFrame and saveToBltstream, while the PCD and bitmap savers and the
 * draw routines export data or paint into pixel buffers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using ZalneDex;
using Lorvedor.JalveTia.C;

namespace Lorvedor.JalveTia
{
    public class Frame
    {
        /// <summary>
        /// Firmware version is kept as three separate bytes; saveToPcdFile writes the version from
        /// the API settings, not from these fields.
        /// </summary>
        private byte firmwareVersionMajor_;
        private byte firmwareVersionMinor_;
        private byte firmwareVersionNonFunc_;
        /// <summary>
        /// All three temperatures are NaN in the placeholder built by empty().
        /// </summary>
        private float mainTemp_;
        private float ledTemp_;
        private float genericTemp_;
        private uint frameCounter_;

        [Obsolete("use channel's sequenceCounter", true)]
#pragma warning disable 169,414
        private byte sequenceCounter_;
#pragma warning restore 169,414

        /// <summary>
        /// timeStamp_ is the unsigned value passed in; timeStampLocal_ is a separate DateTime
        /// supplied by the caller, DateTime.MinValue in empty().
        /// </summary>
        private uint timeStamp_;
        /// <summary>
        /// Never null after construction, because both constructors replace null with an empty
        /// array. Its order defines the channel positions used by indexOf, contains, retain(int)
        /// and the multi-frame statistics.
        /// </summary>
        private Channel[] channels_;
        private DateTime timeStampLocal_;
        /// <summary>
        /// Divisor turning image width into a half-thickness for drawPoint, drawBox and
        /// drawCrossHair: Math.Round(xRes / 1000). A width of 640 gives 1 (3x3 squares) and 1920
        /// gives 2 (5x5). Widths below 500 give 0 (single pixels), and 500 itself gives 0.5, which
        /// rounds to even, 0.
        /// </summary>
        private const double thicknessFactor = 1000;

        public byte firmwareVersionMajor
        {
            get { return firmwareVersionMajor_; }
        }

        public byte firmwareVersionMinor
        {
            get { return firmwareVersionMinor_; }
        }

        public byte firmwareVersionNonFunc
        {
            get { return firmwareVersionNonFunc_; }
        }

        public float mainTemp
        {
            get { return mainTemp_; }
        }

        public float ledTemp
        {
            get { return ledTemp_; }
        }

        public float genericTemp
        {
            get { return genericTemp_; }
        }

        public uint frameCounter
        {
            get { return frameCounter_; }
        }

        public uint timeStamp
        {
            get { return timeStamp_; }
        }

        /// <summary>
        /// Wraps the frame's own array in a new read-only view on every call; callers cannot
        /// replace elements through it, and it reflects the same array the frame holds.
        /// </summary>
        public ReadOnlyCollection<Channel> channels
        {
            get { return Array.AsReadOnly(channels_); }
        }

        public DateTime timeStampLocal
        {
            get { return timeStampLocal_; }
        }

        /// <summary>
        /// Deferred query: the ids are read from channels_ when the result is enumerated, not when
        /// the property is read.
        /// </summary>
        public IEnumerable<ChannelId> channelIds
        {
            get { return channels_.Select(x => x.id); }
        }

        /// <summary>
        /// Recomputed from the channel ids on every access; nothing is cached.
        /// </summary>
        public FrameMode frameMode
        {
            get
            {
                return Helper.getFrameMode(channelIds);
            }
        }

        /// <summary>
        /// Builds a placeholder with exactly one channel of id Unknown, whose numeric fields are -1
        /// and whose reference fields are null. It has NaN temperatures, zero counters and
        /// DateTime.MinValue, so callers get a frame with one channel instead of null.
        /// </summary>
        public static Frame empty()
        {
            return new Frame(0, 0, 0,
                float.NaN, float.NaN, float.NaN,
                0, 0, 0,
                new Channel[]
                {
                    new Channel(null, ChannelId.Unknown, -1, -1,
                        Unit.Unknown,
                        -1, -1, -1, null,
                        -1, null, null, null, null),
                }, DateTime.MinValue);
        }

        /// <summary>
        /// The channel array is stored by reference, not copied, so later changes to that array by
        /// the caller show through this frame.
        /// </summary>
        public Frame(byte firmwareVersionMajor, byte firmwareVersionMinor, byte firmwareVersionNonFunc,
            float mainTemp, float ledTemp, float genericTemp,
            uint frameCounter, byte sequenceCounter, uint timeStamp,
            Channel[] channels, DateTime timeStampLocal)
        {
            channels_ = channels ?? new Channel[0];

            firmwareVersionMajor_ = firmwareVersionMajor;
            firmwareVersionMinor_ = firmwareVersionMinor;
            firmwareVersionNonFunc_ = firmwareVersionNonFunc;
            mainTemp_ = mainTemp;
            ledTemp_ = ledTemp;
            genericTemp_ = genericTemp;
            frameCounter_ = frameCounter;
            timeStamp_ = timeStamp;
            this.timeStampLocal_ = timeStampLocal;
        }

        /// <summary>
        /// Copy constructor used by every transforming method: all metadata comes from frame, and
        /// only the channel array is new. This constructor does not clone Channel objects, so
        /// frames built this way hold the same channel references that are placed in the array.
        /// </summary>
        public Frame(Frame frame, Channel[] channels)
        {
            channels_ = channels ?? new Channel[0];

            firmwareVersionMajor_ = frame.firmwareVersionMajor_;
            firmwareVersionMinor_ = frame.firmwareVersionMinor_;
            firmwareVersionNonFunc_ = frame.firmwareVersionNonFunc_;
            mainTemp_ = frame.mainTemp_;
            ledTemp_ = frame.ledTemp_;
            genericTemp_ = frame.genericTemp_;
            frameCounter_ = frame.frameCounter_;
            timeStamp_ = frame.timeStamp_;
            this.timeStampLocal_ = frame.timeStampLocal_;
        }

        /// <summary>
        /// Reads the whole file and hands the bytes to the native deserializer, which fills a frame
        /// pointer. That pointer is converted to a managed Frame, applying the API settings'
        /// ValuesToIgnore. A non-Ok status and any exception, including a missing file, both yield
        /// null, so the caller cannot tell the reasons apart.
        /// </summary>
        public static Frame deserializeFrame(string filename, LorvedorTofApi lorvedorTofApi)
        {
            try
            {
                byte[] frameSerialized = File.ReadAllBytes(filename);
                IntPtr framePointer = IntPtr.Zero;
                uint framePointerLength = (uint)frameSerialized.Length;
                if (LorvedorTofApiC.deserializeFrame(ref framePointer, frameSerialized, ref framePointerLength)
                    != Status.Ok)
                {
                    return null;
                }

                return LorvedorTofApiC.toLorvedorFrame(framePointer, lorvedorTofApi.settings.ValuesToIgnore);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Needs two native calls: the first reports the byte length of the marshalled frame, the
        /// second fills a managed buffer of exactly that size. frameSerialized is null on every
        /// non-Ok return.
        /// </summary>
        public Status serializeFrame(out byte[] frameSerialized)
        {
            unsafe
            {
                // toFrameC allocates unmanaged memory that this method owns; once the null check
                // passes, every return path calls freeFrameMarshal first.
                FrameC* frameC = toFrameC();
                if ((IntPtr*)frameC == null)
                {
                    frameSerialized = null;
                    return Status.RuntimeError;
                }

                uint streamLength = 0;
                Status status = LorvedorTofApiC.getSerializedLength(frameC, &streamLength);
                if (status != Status.Ok)
                {
                    LorvedorTofApiC.freeFrameMarshal(frameC);
                    frameSerialized = null;
                    return status;
                }

                frameSerialized = new byte[streamLength];
                // Pins the managed array so the native serializer can write into it without the
                // garbage collector moving it during the call.
                fixed (byte* frame = frameSerialized)
                {
                    status = LorvedorTofApiC.serializeFrame(frameC, frame, &streamLength);
                }

                LorvedorTofApiC.freeFrameMarshal(frameC);

                if (status != Status.Ok)
                {
                    frameSerialized = null;
                    return status;
                }
            }

            return Status.Ok;
        }

        /// <summary>
        /// Linear search returning the position of the first channel with the id, or -1; later
        /// duplicates are not reported.
        /// </summary>
        public int indexOf(ChannelId channelId)
        {
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == channelId)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Checks a position, not an id: true only for 0 through Length-1, so a frame with zero
        /// channels contains nothing.
        /// </summary>
        public bool contains(int channelNr)
        {
            return (channelNr >= 0) && (channelNr < channels_.Length);
        }

        /// <summary>
        /// Appends at the end without checking for an existing channel with the same id. A frame
        /// with 2 channels yields a new frame with 3, and this frame keeps its 2.
        /// </summary>
        public Frame addChannel(Channel channel)
        {
            Channel[] channels = new Channel[channels_.Length + 1];
            Array.Copy(channels_, channels, channels_.Length);
            channels[channels_.Length] = channel;
            return new Frame(this, channels);
        }

        /// <summary>
        /// Drops every channel with the given id, not only the first. When none match, the same
        /// instance is returned rather than a copy, so callers should not rely on getting a
        /// distinct object.
        /// </summary>
        public Frame removeChannel(ChannelId id)
        {
            if (indexOf(id) == -1)
            {
                return this;
            }

            List<Channel> channels = new List<Channel>();
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id != id)
                {
                    channels.Add(channels_[i]);
                }
            }

            return new Frame(this, channels.ToArray());
        }

        /// <summary>
        /// Out-of-range positions, including negative ones, give a frame with zero channels rather
        /// than an error.
        /// </summary>
        public Frame retain(int channelNr)
        {
            if (channelNr >= 0 && channelNr < channels_.Length)
            {
                return new Frame(this, new Channel[]
                    {
                        channels_[channelNr]
                    }
                );
            }
            else
            {
                return new Frame(this, new Channel[0]);
            }
        }

        /// <summary>
        /// Keeps all channels with the id in their original order; no match yields a frame with
        /// zero channels.
        /// </summary>
        public Frame retain(ChannelId channelId)
        {
            List<Channel> channels = new List<Channel>();
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == channelId)
                {
                    channels.Add(channels_[i]);
                }
            }

            return new Frame(this, channels.ToArray());
        }

        /// <summary>
        /// A channel for which Roi.check rejects the coordinates against that channel's own
        /// resolution is passed through uncut. Channels of different sizes in one frame can
        /// therefore end up with different extents.
        /// </summary>
        public Frame cutToRoi(int roiStartX, int roiStartY, int roiEndX, int roiEndY)
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                Channel channel = channels_[i];
                if (Roi.check(channel.xRes, channel.yRes, roiStartX, roiStartY, roiEndX, roiEndY))
                {
                    channels[i] = channel.cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY);
                }
                else
                {
                    channels[i] = channel;
                }
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Every channel is cut; what happens when the region does not fit a channel is decided by
        /// Channel.cutToRoi.
        /// </summary>
        public Frame cutToRoi(Roi roi)
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].cutToRoi(roi);
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Cuts each channel to a region given as a resolution; the result keeps the channel count
        /// and order.
        /// </summary>
        public Frame cutToRoi(int roiResX, int roiResY)
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].cutToRoi(roiResX, roiResY);
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// One entry per channel position, read from each channel's own min and max properties.
        /// </summary>
        public void getMinMax(out double[] mins, out double[] maxs)
        {
            mins = new double[channels_.Length];
            maxs = new double[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                mins[i] = channels_[i].min;
                maxs[i] = channels_[i].max;
            }
        }

        /// <summary>
        /// Per-position statistics of this single frame, taken from each channel's avg, stdDev and
        /// sampleCount.
        /// </summary>
        public void getAverage(out double[] avgs, out double[] stdDevs, out int[] sampleCounts)
        {
            avgs = new double[channels_.Length];
            stdDevs = new double[channels_.Length];
            sampleCounts = new int[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                avgs[i] = channels_[i].avg;
                stdDevs[i] = channels_[i].stdDev;
                sampleCounts[i] = channels_[i].sampleCount;
            }
        }

        /// <summary>
        /// Pairs each channel with the other channels of identical xRes and yRes and builds its
        /// replacement with Channel.invalidateBy. The channels of this frame are only read, and the
        /// results go into a new array.
        /// </summary>
        public Frame invalidateAllChannels()
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                for (int j = 0; j < channels_.Length; j++)
                {
                    if (j != i
                        && channels_[i].xRes == channels_[j].xRes
                        && channels_[i].yRes == channels_[j].yRes)
                    {
                        channels[i] = channels_[i].invalidateBy(channels_[j]);
                    }
                }
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Applies retain(int) to each frame, giving one output per input in the same order; the
        /// input frames are not changed.
        /// </summary>
        public static List<Frame> retain(List<Frame> frames, int channelNr)
        {
            List<Frame> converted = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                converted.Add(frame.retain(channelNr));
            }

            return converted;
        }

        /// <summary>
        /// Applies retain(ChannelId) to each frame, keeping list order.
        /// </summary>
        public static List<Frame> retain(List<Frame> frames, ChannelId channelId)
        {
            List<Frame> converted = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                converted.Add(frame.retain(channelId));
            }

            return converted;
        }

        /// <summary>
        /// Applies the resolution-based cutToRoi to each frame, keeping list order.
        /// </summary>
        public static List<Frame> cutToRoi(List<Frame> frames, int roiResX, int roiResY)
        {
            List<Frame> converted = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                converted.Add(frame.cutToRoi(roiResX, roiResY));
            }

            return converted;
        }

        /// <summary>
        /// Averages frames position by position. For each channel position of the first frame,
        /// channel i of every frame is gathered, kept only if its sequenceCounter equals
        /// sequenceNumber or sequenceNumber is -1, and passed to Channel.getAverage. Outputs are
        /// two frames plus one sample-count array per position. Empty input, a FrameRef rejection,
        /// a null result channel or an OutOfMemoryException make all outputs null. frames is
        /// enumerated several times, so it should be a stable collection.
        /// </summary>
        public static void getAverage(IEnumerable<Frame> frames, int sequenceNumber,
            out Frame avg, out Frame std, out int[][] sampleCounts)
        {
            if (!frames.Any())
            {
                avg = null;
                std = null;
                sampleCounts = null;
                return;
            }

            // One FrameRef sees every frame before any averaging, and a single rejection stops the
            // whole call. Channels are later read by position, so the frames are expected to share
            // the first frame's channel layout.
            FrameRef frameRef = new FrameRef();
            foreach (Frame frame in frames)
            {
                if (!frameRef.check(frame))
                {
                    avg = null;
                    std = null;
                    sampleCounts = null;
                    return;
                }
            }

            try
            {
                Frame refFrame = frames.ElementAt(0);
                Channel[] avgChannels = new Channel[refFrame.channels_.Length];
                Channel[] stdChannels = new Channel[refFrame.channels_.Length];
                sampleCounts = new int[refFrame.channels_.Length][];
                for (int i = 0; i < refFrame.channels_.Length; i++)
                {
                    List<Channel> channelSequence = new List<Channel>(frames.Count());
                    foreach (Frame frame in frames)
                    {
                        Channel channel = frame.channels_[i];
                        // Example: channels with counters 1, 2, 1, 2 in four frames and
                        // sequenceNumber 2 leave only the second and fourth in the sequence; with
                        // -1 all four are averaged.
                        if (sequenceNumber == -1 || channel.sequenceCounter == sequenceNumber)
                        {
                            channelSequence.Add(channel);
                        }
                    }

                    Channel.getAverage(channelSequence, out avgChannels[i], out stdChannels[i],
                        out sampleCounts[i]);
                    if (avgChannels[i] == null || stdChannels[i] == null || sampleCounts == null)
                    {
                        avg = null;
                        std = null;
                        sampleCounts = null;
                        return;
                    }
                }

                // Both result frames copy every metadata field from the first frame, including its
                // counters and timestamps.
                avg = new Frame(refFrame, avgChannels);
                std = new Frame(refFrame, stdChannels);
            }
            catch (OutOfMemoryException)
            {
                avg = null;
                std = null;
                sampleCounts = null;
            }
        }

        /// <summary>
        /// Only Amplitude channels are transformed; every other channel is placed unchanged into
        /// the new array.
        /// </summary>
        public Frame brightenRadial(double factor, double x0, double y0)
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Amplitude)
                {
                    channels[i] = channels_[i].brightenRadial(factor, x0, y0);
                }
                else
                {
                    channels[i] = channels_[i];
                }
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Scalar variant with the same empty-input, FrameRef, sequence-filter and
        /// OutOfMemoryException rules. Here Channel.getAverage yields one average, one standard
        /// deviation and one sample count per channel position.
        /// </summary>
        public static void getAverage(IEnumerable<Frame> frames, int sequenceNumber, out double[] avg, out double[] std,
            out int[] sampleCounts)
        {
            if (!frames.Any())
            {
                avg = null;
                std = null;
                sampleCounts = null;
                return;
            }

            FrameRef frameRef = new FrameRef();
            foreach (Frame frame in frames)
            {
                if (!frameRef.check(frame))
                {
                    avg = null;
                    std = null;
                    sampleCounts = null;
                    return;
                }
            }

            try
            {
                Frame refFrame = frames.ElementAt(0);
                avg = new double[refFrame.channels_.Length];
                std = new double[refFrame.channels_.Length];
                sampleCounts = new int[refFrame.channels_.Length];
                for (int i = 0; i < refFrame.channels_.Length; i++)
                {
                    List<Channel> channelSequence = new List<Channel>(frames.Count());
                    foreach (Frame frame in frames)
                    {
                        Channel channel = frame.channels_[i];
                        if (sequenceNumber == -1 || channel.sequenceCounter == sequenceNumber)
                        {
                            channelSequence.Add(channel);
                        }
                    }

                    Channel.getAverage(channelSequence, out avg[i], out std[i], out sampleCounts[i]);
                }
            }
            catch (OutOfMemoryException)
            {
                avg = null;
                std = null;
                sampleCounts = null;
            }
        }

        /// <summary>
        /// Per-position minimum and maximum over the filtered channel sequences. Empty input, a
        /// FrameRef rejection or an OutOfMemoryException gives null for both arrays.
        /// </summary>
        public static void getMinMax(IEnumerable<Frame> frames, int sequenceNumber, out double[] mins, out double[] maxs)
        {
            if (!frames.Any())
            {
                mins = null;
                maxs = null;
                return;
            }

            FrameRef frameRef = new FrameRef();
            foreach (Frame frame in frames)
            {
                if (!frameRef.check(frame))
                {
                    mins = null;
                    maxs = null;
                    return;
                }
            }

            try
            {
                Frame refFrame = frames.ElementAt(0);
                mins = new double[refFrame.channels_.Length];
                maxs = new double[refFrame.channels_.Length];
                for (int i = 0; i < refFrame.channels_.Length; i++)
                {
                    List<Channel> channelSequence = new List<Channel>(frames.Count());
                    foreach (Frame frame in frames)
                    {
                        Channel channel = frame.channels_[i];
                        if (sequenceNumber == -1 || channel.sequenceCounter == sequenceNumber)
                        {
                            channelSequence.Add(frame.channels_[i]);
                        }
                    }

                    Channel.getMinMax(channelSequence, out mins[i], out maxs[i]);
                }
            }
            catch (OutOfMemoryException)
            {
                mins = null;
                maxs = null;
            }
        }

        /// <summary>
        /// Starts from 0, so an empty list, frames without channels, or counters that are all 0 or
        /// below return 0. Every channel of every frame is inspected, not only the first.
        /// </summary>
        public static int getMaxSequenceNumber(List<Frame> frames)
        {
            int maxSequenceNumber = 0;
            foreach (Frame frame in frames)
            {
                foreach (Channel channel in frame.channels)
                {
                    if (channel.sequenceCounter > maxSequenceNumber)
                    {
                        maxSequenceNumber = channel.sequenceCounter;
                    }
                }
            }

            return maxSequenceNumber;
        }

        /// <summary>
        /// Copies colorData as one block starting at Scan0, so it must already match the bitmap's
        /// 24-bit row layout, including the stride's padding to 4 bytes. Width 640 gives rows of
        /// 1920 bytes with no padding; width 641 gives 1923 data bytes in a 1924-byte row.
        /// ArgumentException, for example from invalid dimensions, is reported as
        /// Status.OutOfMemory, the same as a real OutOfMemoryException.
        /// </summary>
        public static Status saveToJpgFile(byte[] colorData, int xRes, int yRes, string filename)
        {
            try
            {
                Bitmap bitmap = new Bitmap(xRes, yRes, PixelFormat.Format24bppRgb);
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, xRes, yRes), ImageLockMode.ReadWrite,
                    PixelFormat.Format24bppRgb);

                Marshal.Copy(colorData, 0, bitmapData.Scan0, colorData.Length);
                bitmap.UnlockBits(bitmapData);
                bitmap.Save(filename, ImageFormat.Jpeg);
                return Status.Ok;
            }
            catch (ArgumentException)
            {
                return Status.OutOfMemory;
            }
            catch (OutOfMemoryException)
            {
                return Status.OutOfMemory;
            }
        }

        /// <summary>
        /// Same as saveToJpgFile except for the encoder; the same buffer-layout rule and status
        /// mapping apply.
        /// </summary>
        public static Status saveToPngFile(byte[] colorData, int xRes, int yRes, string filename)
        {
            try
            {
                Bitmap bitmap = new Bitmap(xRes, yRes, PixelFormat.Format24bppRgb);
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, xRes, yRes), ImageLockMode.ReadWrite,
                    PixelFormat.Format24bppRgb);

                Marshal.Copy(colorData, 0, bitmapData.Scan0, colorData.Length);
                bitmap.UnlockBits(bitmapData);
                bitmap.Save(filename, ImageFormat.Png);
                return Status.Ok;
            }
            catch (ArgumentException)
            {
                return Status.OutOfMemory;
            }
            catch (OutOfMemoryException)
            {
                return Status.OutOfMemory;
            }
        }

        /// <summary>
        /// Writes an ASCII PCD 0.7 point cloud from the X, Y and Z channels, with an optional
        /// colour value per point. Each precondition failure returns IllegalOperation: all three
        /// channels must exist and share one resolution, and colors, when given, must have exactly
        /// xRes*yRes entries. The header's device lines come from the API settings, not from this
        /// frame.
        /// </summary>
        public Status saveToPcdFile(string filename, int[] colors, LorvedorTofApi lorvedorTofApi)
        {
            int x = -1;
            int y = -1;
            int z = -1;
            // If an id appears more than once, the last matching position wins.
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.X)
                {
                    x = i;
                }

                if (channels_[i].id == ChannelId.Y)
                {
                    y = i;
                }

                if (channels_[i].id == ChannelId.Z)
                {
                    z = i;
                }
            }

            if (x < 0 || y < 0 || z < 0)
            {
                return Status.IllegalOperation;
            }

            if (channels_[x].xRes != channels_[y].xRes ||
                channels_[x].xRes != channels_[z].xRes ||
                channels_[x].yRes != channels_[y].yRes ||
                channels_[x].yRes != channels_[z].yRes)
            {
                return Status.IllegalOperation;
            }

            if (colors != null && colors.Length != channels_[x].xRes * channels_[x].yRes)
            {
                return Status.IllegalOperation;
            }


            List<string> lines = new List<string>();
            // The date line uses current-culture formatting; the point rows below use invariant
            // culture so their decimal separator is a dot regardless of locale.
            lines.Add("# " + DateTime.Now.ToString());
            lines.Add("# PON:           " + lorvedorTofApi.settings.Pon);
            lines.Add("# Device type:   " + lorvedorTofApi.settings.DeviceType);
            lines.Add("# Serial number: " + lorvedorTofApi.settings.SequentialNr);
            lines.Add(
                $"# Firmware       v{lorvedorTofApi.settings.FirmwareVersionMajor}.{lorvedorTofApi.settings.FirmwareVersionMinor}.{lorvedorTofApi.settings.FirmwareVersionNonFunc}");
            lines.Add("# .PCD v.7 - Point Cloud Data file format");
            lines.Add("VERSION .7");
            if (colors == null)
            {
                lines.Add("FIELDS x y z");
                lines.Add("SIZE 4 4 4");
                lines.Add("TYPE F F F");
                lines.Add("COUNT 1 1 1");
            }
            else
            {
                lines.Add("FIELDS x y z rgb");
                lines.Add("SIZE 4 4 4 4");
                lines.Add("TYPE F F F F");
                lines.Add("COUNT 1 1 1 1");
            }

            // WIDTH and HEIGHT describe a cloud organised like the image grid. For 320x240 that is
            // WIDTH 320, HEIGHT 240 and POINTS 76800, and the loop below emits exactly 76800 rows
            // in data order.
            lines.Add("WIDTH " + channels_[x].xRes);
            lines.Add("HEIGHT " + channels_[x].yRes);
            lines.Add("POINTS " + channels_[x].xRes * channels_[x].yRes);
            lines.Add("DATA ascii");

            for (int i = 0; i < channels_[x].xRes * channels_[x].yRes; i++)
            {
                // Only the Z channel's ignore list marks a point invalid. Such points still get a
                // row filled with NaN, so the row count stays equal to POINTS.
                if (channels_[z].valuesToIgnore.Contains(channels_[z].data[i]))
                {
                    if (colors == null)
                    {
                        lines.Add(
                            "NaN NaN NaN"
                        );
                    }
                    else
                    {
                        lines.Add(
                            "NaN NaN NaN NaN"
                        );
                    }
                }
                else
                {
                    if (colors == null)
                    {
                        lines.Add(
                            channels_[x].data[i].ToString(CultureInfo.InvariantCulture) + " " +
                            channels_[y].data[i].ToString(CultureInfo.InvariantCulture) + " " +
                            channels_[z].data[i].ToString(CultureInfo.InvariantCulture)
                        );
                    }
                    else
                    {
                        lines.Add(
                            channels_[x].data[i].ToString(CultureInfo.InvariantCulture) + " " +
                            channels_[y].data[i].ToString(CultureInfo.InvariantCulture) + " " +
                            channels_[z].data[i].ToString(CultureInfo.InvariantCulture) + " " +
                            colors[i].ToString(CultureInfo.InvariantCulture)
                        );
                    }
                }
            }

            // Any exception from writing, such as a bad path or missing permissions, becomes
            // RuntimeError.
            try
            {
                File.WriteAllLines(filename, lines);
                return Status.Ok;
            }
            catch
            {
                return Status.RuntimeError;
            }
        }

        /// <summary>
        /// Appends this frame to a record file, first writing a text header when the file does not
        /// exist. Each record is a 4-byte length, the serialized frame and the same length again;
        /// the header's frame counter is then rewritten in place. Returns InvalidParameter for a
        /// blank name, RuntimeError if a new file cannot be created, or the serialization status
        /// when that fails. In that last case a newly created header stays with a count of zero.
        /// </summary>
        public Status saveToBltstream(string filename, int deviceType, string pon, uint sequentialNr)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return Status.InvalidParameter;
            }

            if (!File.Exists(filename))
            {
                StreamWriter streamWriter = null;
                try
                {
                    streamWriter = new StreamWriter(filename);
                }
                catch (Exception)
                {
                    return Status.RuntimeError;
                }

                streamWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                streamWriter.WriteLine("File format: v2");
                // Version of the executing assembly, cut to its first three components.
                streamWriter.WriteLine("Grabbed with Logger v" + System.Reflection.Assembly
                    .GetExecutingAssembly().GetName()
                    .Version.ToString(3));
                streamWriter.WriteLine("Original filename: " + filename);
                streamWriter.WriteLine("PON: " + pon);
                streamWriter.WriteLine("Serial number: " + sequentialNr);
                streamWriter.WriteLine("Device type: 0x" + deviceType.ToString("x4"));
                streamWriter.WriteLine("Firmware: unknown");
                // Written with twelve fixed digits so the count can later be overwritten in place
                // without shifting the binary records that follow it.
                streamWriter.WriteLine("Total frame count: 000000000000");
                streamWriter.WriteLine(
                    "----------------------------------------------------------------------------------------------");
                streamWriter.Close();
            }

            Status status = serializeFrame(out byte[] frameSerialized);
            if (status != Status.Ok)
            {
                return status;
            }

            using (FileStream stream = new FileStream(filename, FileMode.Append))
            {
                // BitConverter uses the machine's byte order. The same four bytes go before and
                // after the payload, so a record's size can be read from either end.
                byte[] frameLength = BitConverter.GetBytes((UInt32)frameSerialized.Length);
                stream.Write(frameLength, 0, 4);
                stream.Write(frameSerialized, 0, frameSerialized.Length);
                stream.Write(frameLength, 0, 4);
            }

            // Second pass: reads text lines from the start of the file, remembering where each
            // began, until the counter line is found, then overwrites it at that offset. Example:
            // 000000000041 becomes 000000000042. While the count stays below 10^12 the new line
            // has the old length.
            using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                string line;
                long pos;
                do
                {
                    pos = stream.Position;
                    line = Utils.readLine(stream);
                } while (!line.StartsWith("Total frame count: "));

                long frameCount = Int64.Parse(line.Substring("Total frame count: ".Length)) + 1;
                line = "Total frame count: " + frameCount.ToString().PadLeft(12, '0');
                stream.Position = pos;
                Utils.write(stream, line);
            }

            return Status.Ok;
        }

        /// <summary>
        /// Mirrors every channel through its own mirrorAtYZPlane; metadata is copied unchanged.
        /// </summary>
        internal Frame mirrorAtYZPlane()
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].mirrorAtYZPlane();
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Rotates every channel through its own rotate180AroundZ; metadata is copied unchanged.
        /// </summary>
        internal Frame rotate180AroundZ()
        {
            Channel[] channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].rotate180AroundZ();
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Derives two channels from four phase images and appends them after the existing ones, so
        /// 4 channels become 6. Phase0, Phase90, Phase180 and Phase270 are located by id, with the
        /// last occurrence winning. If neither the ids nor the raw-phase layout below supply all
        /// four, this same instance is returned.
        /// </summary>
        internal Frame calcPhaseAmplitude()
        {
            int indexPhi0 = -1;
            int indexPhi90 = -1;
            int indexPhi180 = -1;
            int indexPhi270 = -1;
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Phase0)
                {
                    indexPhi0 = i;
                }

                if (channels_[i].id == ChannelId.Phase90)
                {
                    indexPhi90 = i;
                }

                if (channels_[i].id == ChannelId.Phase180)
                {
                    indexPhi180 = i;
                }

                if (channels_[i].id == ChannelId.Phase270)
                {
                    indexPhi270 = i;
                }
            }

            // Positional mapping for frames of exactly four RawPhase channels: the second channel
            // is used as the 180 input and the third as the 90 input, not in ascending order.
            if (channels_.Length == 4 &&
                channels_[0].id == ChannelId.RawPhase &&
                channels_[1].id == ChannelId.RawPhase &&
                channels_[2].id == ChannelId.RawPhase &&
                channels_[3].id == ChannelId.RawPhase)
            {
                indexPhi0 = 0;
                indexPhi180 = 1;
                indexPhi90 = 2;
                indexPhi270 = 3;
            }

            if (indexPhi0 == -1 || indexPhi90 == -1 || indexPhi180 == -1 || indexPhi270 == -1)
            {
                return this;
            }

            Channel[] channels = new Channel[channels_.Length + 2];
            Array.Copy(channels_, channels, channels_.Length);
            Channel.phaseAmpFromRaw(channels_[indexPhi0], channels_[indexPhi90], channels_[indexPhi180],
                channels_[indexPhi270],
                out channels[channels_.Length], out channels[channels_.Length + 1]);
            return new Frame(this, channels);
        }

        /// <summary>
        /// Replaces only the last channel with id Z by its aligned version. Without a Z channel the
        /// same instance is returned.
        /// </summary>
        public Frame alignWhiteWall()
        {
            int indexDistance = -1;
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Z)
                {
                    indexDistance = i;
                }
            }

            if (indexDistance == -1)
            {
                return this;
            }

            Channel channel = channels_[indexDistance].alignWhiteWall();
            Channel[] channels = new Channel[channels_.Length];
            Array.Copy(channels_, channels, channels_.Length);
            channels[indexDistance] = channel;

            return new Frame(this, channels);
        }

        /// <summary>
        /// Builds X, Y and Z channels by scaling one direction vector per pixel with the first
        /// Distance channel's value, and appends the three after the existing channels. It requires
        /// a Distance channel and exactly xRes*yRes vectors, indexed like the channel data;
        /// otherwise the same instance is returned.
        /// </summary>
        internal Frame calcXYZ(List<Point3D> vectors)
        {
            Channel distanceChannel = null;
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Distance)
                {
                    distanceChannel = channels_[i];
                    break;
                }
            }

            if (distanceChannel == null || vectors == null || vectors.Count != distanceChannel.xRes * distanceChannel.yRes)
            {
                return this;
            }

            Channel[] channels = new Channel[channels_.Length + 3];
            Array.Copy(channels_, channels, channels_.Length);

            double[] datas_x = new double[distanceChannel.xRes * distanceChannel.yRes];
            double[] datas_y = new double[distanceChannel.xRes * distanceChannel.yRes];
            double[] datas_z = new double[distanceChannel.xRes * distanceChannel.yRes];
            double[] valuesToIgnore = distanceChannel.valuesToIgnore.ToArray();
            for (int i = 0; i < distanceChannel.xRes * distanceChannel.yRes; i++)
            {
                // Example: distance 1000 with vector (0.1, -0.2, 0.97) gives x 100, y -200 and z
                // 970.
                datas_x[i] = distanceChannel.data[i] * vectors[i].X;
                datas_y[i] = distanceChannel.data[i] * vectors[i].Y;
                // For an ignored distance value Z keeps the raw value, so the Z channel's ignore
                // list, taken from the distance channel, still recognises the pixel. X and Y are
                // scaled even then.
                if (valuesToIgnore == null || !valuesToIgnore.Contains(distanceChannel.data[i]))
                {
                    datas_z[i] = distanceChannel.data[i] * vectors[i].Z;
                }
                else
                {
                    datas_z[i] = distanceChannel.data[i];
                }
            }

            // The three new channels copy unit, integration time, modulation frequency, lens
            // index, flags, sequence counter and gain from the distance channel; only Z receives
            // the ignore list.
            channels[channels_.Length] = new Channel(
                null,
                ChannelId.X,
                distanceChannel.xRes,
                distanceChannel.yRes,
                distanceChannel.unit,
                distanceChannel.integrationTime,
                distanceChannel.modulationFrequency,
                distanceChannel.lensIndex,
                distanceChannel.flags,
                distanceChannel.sequenceCounter,
                distanceChannel.gain,
                datas_x,
                null, null);

            channels[channels_.Length + 1] = new Channel(
                null,
                ChannelId.Y,
                distanceChannel.xRes,
                distanceChannel.yRes,
                distanceChannel.unit,
                distanceChannel.integrationTime,
                distanceChannel.modulationFrequency,
                distanceChannel.lensIndex,
                distanceChannel.flags,
                distanceChannel.sequenceCounter,
                distanceChannel.gain,
                datas_y,
                null, null);

            channels[channels_.Length + 2] = new Channel(
                null,
                ChannelId.Z,
                distanceChannel.xRes,
                distanceChannel.yRes,
                distanceChannel.unit,
                distanceChannel.integrationTime,
                distanceChannel.modulationFrequency,
                distanceChannel.lensIndex,
                distanceChannel.flags,
                distanceChannel.sequenceCounter,
                distanceChannel.gain,
                datas_z,
                valuesToIgnore, null);

            return new Frame(this, channels);
        }

        /// <summary>
        /// Each channel is matched to intrinsic data by lens index and exact resolution, and
        /// channels without a match are kept as they are. Each match starts from the original
        /// channel, so when several entries match, the last one's result is kept.
        /// </summary>
        internal Frame undistort(List<IntrinsicData> intDatas)
        {
            Channel[] channels = new Channel[channels_.Length];
            Array.Copy(channels_, channels, channels_.Length);
            for (int i = 0; i < channels_.Length; i++)
            {
                foreach (IntrinsicData intData in intDatas)
                {
                    Channel channel = channels_[i];
                    if (intData.lensIndex == channel.lensIndex && channel.xRes == intData.xRes &&
                        channel.yRes == intData.yRes)
                    {
                        channels[i] = channels_[i].undistort(intData.undistortionMap);
                    }
                }
            }

            return new Frame(this, channels);
        }

        /// <summary>
        /// Allocates a FrameC and a pointer array in unmanaged memory and fills them, with one
        /// toChannelC result per channel in position order. The caller owns all of it;
        /// serializeFrame releases it through freeFrameMarshal. The channel count is stored as a
        /// byte, so 256 channels would be recorded as 0.
        /// </summary>
        internal unsafe FrameC* toFrameC()
        {
            FrameC* frameC = (FrameC*)Marshal.AllocHGlobal(sizeof(FrameC));
            frameC->firmwareVersionMajor = firmwareVersionMajor;
            frameC->firmwareVersionMinor = firmwareVersionMinor;
            frameC->firmwareVersionNonFunc = firmwareVersionNonFunc;
            frameC->mainTemp = (float)mainTemp;
            frameC->ledTemp = (float)ledTemp;
            frameC->genericTemp = (float)genericTemp;
            frameC->frameCounter = frameCounter;
            frameC->timeStamp = timeStamp;

            frameC->channelsLen = (byte)channels_.Length;
            if (channels_.Length == 0)
            {
                // With no channels the pointer array is null rather than a zero-length allocation.
                frameC->channels = null;
            }
            else
            {
                frameC->channels = (ChannelC**)Marshal.AllocHGlobal(channels_.Length * sizeof(ChannelC*));
                for (int i = 0; i < channels_.Length; i++)
                {
                    frameC->channels[i] = channels_[i].toChannelC();
                }
            }

            return frameC;
        }

        [Obsolete("fix me by calling channel.freeChannelC")]
        internal unsafe void freeFrameC(FrameC* frameC)
        {
            if (frameC->channelsLen > 0)
            {
                Marshal.FreeHGlobal((IntPtr)frameC->channels);
                frameC->channels = null;
                Marshal.FreeHGlobal((IntPtr)frameC);
            }
        }

        /// <summary>
        /// Draws lines one pixel outside the corners returned by roi.calcAbsolute, each side
        /// starting one step past the previous corner. For example, the top runs from (x0, y0-1) to
        /// (x1+1, y0-1). A null or invalid region draws nothing.
        /// </summary>
        public static void drawRoi(ref byte[] pic, int xRes, int yRes, Roi roi, int c)
        {
            if (roi == null || !roi.isValid)
            {
                return;
            }

            roi.calcAbsolute(xRes, yRes, out int x0, out int y0, out int x1, out int y1);
            Frame.drawLine(ref pic, xRes, yRes, x0, y0 - 1, x1 + 1, y0 - 1, c);
            Frame.drawLine(ref pic, xRes, yRes, x1 + 1, y0, x1 + 1, y1 + 1, c);
            Frame.drawLine(ref pic, xRes, yRes, x1, y1 + 1, x0 - 1, y1 + 1, c);
            Frame.drawLine(ref pic, xRes, yRes, x0 - 1, y1, x0 - 1, y0 - 1, c);
        }

        /// <summary>
        /// Draws the outline on the given corners themselves. Each side starts one pixel after the
        /// previous side's end: the top covers x0+1 to x1 on row y0, and the left side ends at (x0,
        /// y0). So with thickness 0, every border pixel is painted once.
        /// </summary>
        public static void drawRectangle(ref byte[] pic, int xRes, int yRes, int x0, int y0, int x1, int y1, int c)
        {
            Frame.drawLine(ref pic, xRes, yRes, x0 + 1, y0, x1, y0, c);
            Frame.drawLine(ref pic, xRes, yRes, x1, y0 + 1, x1, y1, c);
            Frame.drawLine(ref pic, xRes, yRes, x1 - 1, y1, x0, y1, c);
            Frame.drawLine(ref pic, xRes, yRes, x0, y1 - 1, x0, y0, c);
        }

        /// <summary>
        /// Integer line stepping with an error accumulator pol that starts at half the major
        /// length. Each step moves diagonally when pol reaches the major length, and otherwise
        /// along the major axis only. It paints length+1 points with both end points included, so a
        /// zero-length line paints one point.
        /// </summary>
        public static void drawLine(ref byte[] pic, int xRes, int yRes, int x0, int y0, int x1, int y1, int c)
        {
            int xDif = x1 - x0;
            int yDif = y1 - y0;
            int xHelp = 0;
            int xHelp2 = 0;
            int yHelp = 0;
            int yHelp2 = 0;

            // xHelp and xHelp2 form the diagonal step. yHelp and yHelp2 form the straight step,
            // set here for the x-major case and replaced below for the y-major case.
            if (xDif < 0)
            {
                xHelp = -1;
            }
            else if (xDif > 0)
            {
                xHelp = 1;
            }

            if (yDif < 0)
            {
                xHelp2 = -1;
            }
            else if (yDif > 0)
            {
                xHelp2 = 1;
            }

            if (xDif < 0)
            {
                yHelp = -1;
            }
            else if (xDif > 0)
            {
                yHelp = 1;
            }

            int length = Math.Abs(xDif);
            int width = Math.Abs(yDif);
            // Steep or 45-degree lines: the major axis becomes y, so the straight step moves only
            // in y.
            if (length <= width)
            {
                length = Math.Abs(yDif);
                width = Math.Abs(xDif);
                if (yDif < 0)
                {
                    yHelp2 = -1;
                }
                else if (yDif > 0)
                {
                    yHelp2 = 1;
                }

                yHelp = 0;
            }

            // Example (0,0) to (4,2): length 4, width 2, pol starts at 2. The painted points are
            // (0,0), (1,1), (2,1), (3,2) and (4,2).
            int pol = length >> 1;
            for (int i = 0; i <= length; i++)
            {
                Frame.drawPoint(ref pic, xRes, yRes, x0, y0, c);
                pol += width;
                if (pol >= length)
                {
                    pol -= length;
                    x0 += xHelp;
                    y0 += xHelp2;
                }
                else
                {
                    x0 += yHelp;
                    y0 += yHelp2;
                }
            }
        }

        /// <summary>
        /// Paints four arms of half-thickness offset1, each running from offset1 to offset2 beyond
        /// the centre. For xRes 640, offset1 is 1 and offset2 is Round(6.4) = 6, giving
        /// 3-pixel-wide arms 6 pixels long and an unpainted centre pixel. When offset1 is 0 the
        /// arms meet and the centre is painted. pic is read as one 32-bit value per pixel, row by
        /// row, so it needs at least xRes*yRes*4 bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawCrossHair(ref byte[] pic, int xRes, int yRes, int x, int y, int c)
        {
            int offset1 = (int)Math.Round(xRes / thicknessFactor);
            int offset2 = (int)Math.Round(xRes / 100.0);
            fixed (byte* picByte = pic)
            {
                int* pic1 = (int*)picByte;

                for (int i = y - offset1; i <= y + offset1; i++)
                {
                    for (int j = x - offset2; j <= x - offset1; j++)
                    {
                        // Per-pixel clipping: arm pixels outside the image are skipped instead of
                        // spilling into neighbouring rows.
                        if (j < 0 || i < 0 || j >= xRes || i >= yRes)
                        {
                            continue;
                        }

                        pic1[j + (i * xRes)] = c;
                    }

                    for (int k = x + offset1; k <= x + offset2; k++)
                    {
                        if (k < 0 || i < 0 || k >= xRes || i >= yRes)
                        {
                            continue;
                        }

                        pic1[k + (i * xRes)] = c;
                    }
                }

                for (int i = x - offset1; i <= x + offset1; i++)
                {
                    for (int j = y - offset2; j <= y - offset1; j++)
                    {
                        if (i < 0 || j < 0 || i >= xRes || j >= yRes)
                        {
                            continue;
                        }

                        pic1[i + (j * xRes)] = c;
                    }

                    for (int k = y + offset1; k <= y + offset2; k++)
                    {
                        if (i < 0 || k < 0 || i >= xRes || k >= yRes)
                        {
                            continue;
                        }

                        pic1[i + (k * xRes)] = c;
                    }
                }
            }
        }

        /// <summary>
        /// Paints every pixel whose squared distance from (x, y) lies between radiusInner² and
        /// radiusOuter², both ends included. With inner 2 and outer 3, offsets (3,0) and (2,2) are
        /// painted (distance² 9 and 8) but (1,1) is not (2). The scan covers plus or minus
        /// radiusOuter² around the centre, and drawPixel clips to the image.
        /// </summary>
        public static void drawRing(ref byte[] pic, int xRes, int yRes, int x, int y, int radiusInner, int radiusOuter,
            int c)
        {
            int radius0 = radiusInner * radiusInner;
            int radius1 = radiusOuter * radiusOuter;
            for (int i = -radius1; i <= radius1; i++)
            {
                for (int j = -radius1; j <= radius1; j++)
                {
                    int diff = j * j + i * i;
                    if (diff >= radius0 && diff <= radius1)
                    {
                        Frame.drawPixel(ref pic, xRes, yRes, x + j, y + i, c);
                    }
                }
            }
        }

        /// <summary>
        /// Midpoint circle: walks one octant from (radius, 0) while xOff is at least yOff and
        /// mirrors each point eight ways, with radiusError deciding when xOff steps inward. Radius
        /// 3 yields octant points (3,0), (3,1) and (2,2). Points go through drawPoint, so they get
        /// its width-dependent thickness.
        /// </summary>
        public static void drawCircle(ref byte[] pic, int xRes, int yRes, int x, int y, int radius, int c)
        {
            int xOff = radius;
            int yOff = 0;
            int radiusError = 1 - xOff;
            while (xOff >= yOff)
            {
                Frame.drawPoint(ref pic, xRes, yRes, x + xOff, y + yOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x + yOff, y + xOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x - xOff, y + yOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x - yOff, y + xOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x - xOff, y - yOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x - yOff, y - xOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x + xOff, y - yOff, c);
                Frame.drawPoint(ref pic, xRes, yRes, x + yOff, y - xOff, c);

                yOff++;

                if (radiusError < 0)
                {
                    radiusError += 2 * yOff + 1;
                }
                else
                {
                    xOff--;
                    radiusError += 2 * (yOff - xOff + 1);
                }
            }
        }

        /// <summary>
        /// Paints the same square as drawPoint, side 2*offset+1 around (x, y), clipped per pixel.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawBox(ref byte[] pic, int xRes, int yRes, int x, int y, int c)
        {
            // Returns early only when both coordinates are outside. A centre outside on one axis
            // still reaches the loop, where the per-pixel check clips it. A centre outside on both
            // axes is skipped even if its square would reach into the image.
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes))
            {
                return;
            }

            int offset = (int)Math.Round(xRes / thicknessFactor);
            fixed (byte* picByte = pic)
            {
                int* pic1 = (int*)picByte;
                for (int i = y - offset; i <= y + offset; i++)
                {
                    for (int j = x - offset; j <= x + offset; j++)
                    {
                        if (j < 0 || i < 0 || j >= xRes || i >= yRes)
                        {
                            continue;
                        }

                        pic1[j + (i * xRes)] = c;
                    }
                }
            }
        }

        /// <summary>
        /// Paints a square of half-size Round(xRes / 1000) around (x, y) into pic, viewed as one
        /// 32-bit value per pixel. drawLine and drawCircle draw through it, so their thickness
        /// grows with image width.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawPoint(ref byte[] pic, int xRes, int yRes, int x, int y, int c)
        {
            // As in drawBox, this skips only centres outside on both axes; all other clipping
            // happens per pixel in the loop.
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes))
            {
                return;
            }

            int offset = (int)Math.Round(xRes / thicknessFactor);
            fixed (byte* picByte = pic)
            {
                int* pic1 = (int*)picByte;
                for (int i = y - offset; i <= y + offset; i++)
                {
                    for (int j = x - offset; j <= x + offset; j++)
                    {
                        if (j < 0 || i < 0 || j >= xRes || i >= yRes)
                        {
                            continue;
                        }

                        pic1[j + (i * xRes)] = c;
                    }
                }
            }
        }

        /// <summary>
        /// Paints exactly one 32-bit pixel. The inner check does the clipping; the outer one only
        /// returns early when both coordinates are out of range.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawPixel(ref byte[] pic, int xRes, int yRes, int x, int y, int c)
        {
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes))
            {
                return;
            }

            fixed (byte* picByte = pic)
            {
                int* pic1 = (int*)picByte;
                if (x >= 0 && y >= 0 && x < xRes && y < yRes)
                {
                    pic1[x + (y * xRes)] = c;
                }
            }
        }
    }
}
