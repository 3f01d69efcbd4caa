/*
 * Frame is an immutable record of one sensor frame: board readings, counters, timestamps, an array
 * of channels and an array of metadata. Channel operations such as add, remove, retain, ROI cuts,
 * offsets, calibration and mirroring each build a fresh channel array and wrap it with the copy
 * constructor, which carries over every scalar field and the metadata array reference; no method
 * here writes into a frame's own channel array. Static overloads apply the same operations to
 * frame sequences, and also average them, take min/max and test for overflow. Frames persist
 * through the API's serialize/deserialize calls, as PNG, as ASCII PCD, or appended to a stream
 * file whose text header holds a frame count that is rewritten in place after every append. The
 * drawing helpers at the end write an int colour c into a row-major pixel array indexed x + y *
 * xRes.
 */
using JalveTia.C;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Media.Media3D;
using static ZalneDex.Utils;

namespace JalveTia.Classes
{
    /// <summary>
    /// Every field is readonly, so a frame never changes after construction. Frames derived through
    /// the copy constructor hold references to the same Channel objects and the same metadata array
    /// as their source.
    /// </summary>
    public class Frame
    {
        // LORVEDOR board parameters (not parsed by color+lorvedor mipi driver)
        public readonly byte firmwareVersionMajor;
        public readonly byte firmwareVersionMinor;
        public readonly byte firmwareVersionNonFunc;
        /// <summary>
        /// The temperatures are NaN in Frame.empty. Nothing in this class reads them after
        /// construction.
        /// </summary>
        public readonly float mainTemp;
        public readonly float ledTemp;
        public readonly float genericTemp;

        // LORVEDOR image parameters (parsed by color+lorvedor mipi driver)
        public readonly uint frameCounter;
        public readonly uint timeStamp;
        /// <summary>
        /// Both constructors replace a null channel array with an empty one, so channels_ is never
        /// null. metadata_ is stored exactly as passed and may be null.
        /// </summary>
        private readonly Channel[] channels_;
        private readonly Metadata[] metadata_;
        public readonly DateTime timeStampLocal;

        /// <summary>
        /// Because channels_ is never null after construction, this always returns the array
        /// length. The null check only matters for the metadata counterpart below.
        /// </summary>
        public int channelsCount { get { return (channels_ != null ? channels_.Length : 0); } }
        /// <summary>
        /// Array.AsReadOnly wraps the live array without copying it. On a null metadata array the
        /// metadata property throws, while metadataCount returns 0.
        /// </summary>
        public ReadOnlyCollection<Channel> channels { get { return Array.AsReadOnly(channels_); } }
        public int metadataCount { get { return (metadata_ != null ? metadata_.Length : 0); } }
        public ReadOnlyCollection<Metadata> metadata { get { return Array.AsReadOnly(metadata_); } }
        public List<string> channelStrings
        {
            get
            {
                // The list is built again on every get. Each entry is "#" plus the index, ": " and
                // the id's string form, so a frame with two channels yields two entries starting
                // "#0: " and "#1: ".
                var list = new List<string>();
                for (int i = 0; i < channelsCount; i++)
                {
                    list.Add("#" + i + ": " + channels_[i].id);
                }
                return list;
            }
        }
        /// <summary>
        /// The query is lazy: ids are read from channels_ when the caller enumerates, not when the
        /// property is read.
        /// </summary>
        public IEnumerable<ChannelId> channelIds => channels_.Select(x => x.id);

        #region Points3D member
        /// <summary>
        /// Cache for the point list. It stays null until a get finds X, Y and Z channels, and is
        /// then kept for the frame's lifetime.
        /// </summary>
        List<Point3D> points_ = null;
        public List<Point3D> points
        {
            get
            {
                // The points are built once. Later gets return the same list, even though the
                // caller can modify it.
                if (points_ == null)
                {
                    var X = getChannel(ChannelId.X);
                    var Y = getChannel(ChannelId.Y);
                    var Z = getChannel(ChannelId.Z);
                    // A missing coordinate channel returns null without filling the cache, so each
                    // later get searches again.
                    if (X == null || Y == null || Z == null)
                    {
                        return null;
                    }
                    points_ = new List<Point3D>();
                    // The loop runs to Z's pixel count and uses the same index into X and Y, so X
                    // and Y need at least as many pixels as Z.
                    for (int i = 0; i < Z.pixelCount; i++)
                    {
                        // Only the case where all three channels are Channel<ushort> produces
                        // points. Any other combination, for example a float X channel, throws on
                        // the first pixel with the three pixel types in the message.
                        if (X is Channel<ushort>)
                        {
                            if (Y is Channel<ushort>)
                            {
                                if (Z is Channel<ushort>)
                                {
                                    points_.Add(new Point3D(((Channel<ushort>)X).data[i], ((Channel<ushort>)Y).data[i], ((Channel<ushort>)Z).data[i]));
                                    continue;
                                }
                            }
                        }
                        throw new Exception(string.Format("Frame: points: invalid format {0} {1} {2}", X.pxType, Y.pxType, Z.pxType));
                    }
                }
                // A Z channel with zero pixels leaves an empty cached list. That is reported as
                // null, and every later get reports null as well.
                return (points_.Count == 0) ? null : points_;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A new instance is built on each access. It has zero counters, NaN temperatures,
        /// DateTime.MinValue and one placeholder byte channel with an Unknown id and -1 sizes.
        /// channelsCount is therefore 1, not 0. The averaging methods return it when they fail.
        /// </summary>
        public static Frame empty => new Frame(0, 0, 0, float.NaN, float.NaN, float.NaN, 0, 0, new Channel<byte>[]
        { new Channel<byte>(null, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null, null, DataFormat.Unknown, null, null, null, null) }, new Metadata[0], DateTime.MinValue);
        /// <summary>
        /// Main constructor. The arrays are stored by reference, not copied, so the caller must not
        /// change them afterwards.
        /// </summary>
        public Frame(byte firmwareVersionMajor, byte firmwareVersionMinor, byte firmwareVersionNonFunc, float mainTemp, float ledTemp, float genericTemp,
            uint frameCounter, uint timeStamp, Channel[] channels, Metadata[] metadata, DateTime timeStampLocal)
        {
            if (channels == null) { channels = new Channel[0]; }
            this.firmwareVersionMajor = firmwareVersionMajor;
            this.firmwareVersionMinor = firmwareVersionMinor;
            this.firmwareVersionNonFunc = firmwareVersionNonFunc;
            this.mainTemp = mainTemp;
            this.ledTemp = ledTemp;
            this.genericTemp = genericTemp;
            this.frameCounter = frameCounter;
            this.timeStamp = timeStamp;
            this.channels_ = channels;
            this.metadata_ = metadata;
            this.timeStampLocal = timeStampLocal;
        }
        /// <summary>
        /// Copy constructor that replaces only the channels. All scalars and the metadata array
        /// reference come from frame, so frame must not be null, and both frames share one metadata
        /// array.
        /// </summary>
        public Frame(Frame frame, Channel[] channels)
        {
            if (channels == null) { channels = new Channel[0]; }
            this.firmwareVersionMajor = frame.firmwareVersionMajor;
            this.firmwareVersionMinor = frame.firmwareVersionMinor;
            this.firmwareVersionNonFunc = frame.firmwareVersionNonFunc;
            this.mainTemp = frame.mainTemp;
            this.ledTemp = frame.ledTemp;
            this.genericTemp = frame.genericTemp;
            this.frameCounter = frame.frameCounter;
            this.timeStamp = frame.timeStamp;
            this.channels_ = channels;
            this.metadata_ = frame.metadata_;
            this.timeStampLocal = frame.timeStampLocal;
        }
        #endregion

        /// <summary>
        /// Linear scan that returns the first index whose id matches. With duplicate ids, later
        /// channels of that id are never found here, and no match gives -1.
        /// </summary>
        public int indexOf(ChannelId channelId)
        {
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == channelId) { return i; }
            }
            return -1;
        }
        /// <summary>
        /// Only checks that the index is in bounds, not which channel sits there.
        /// </summary>
        public bool contains(int channelNr)
        {
            return (channelNr >= 0) && (channelNr < channels_.Length);
        }
        public bool contains(ChannelId channelId)
        {
            return channels_.Any(x => x.id == channelId);
        }
        /// <summary>
        /// Returns the first channel with the id, or null. This goes through indexOf, so the same
        /// first-match rule applies.
        /// </summary>
        public Channel getChannel(ChannelId id)
        {
            int ind = indexOf(id);
            return (ind == -1) ? null : channels_[ind];
        }
        /// <summary>
        /// The result is all three channels or three nulls, never a partial tuple.
        /// </summary>
        public (Channel, Channel, Channel) getChannelsXYZ()
        {
            Channel x = getChannel(ChannelId.X);
            Channel y = getChannel(ChannelId.Y);
            Channel z = getChannel(ChannelId.Z);
            if (x == null || y == null || z == null) { return (null, null, null); }
            return (x, y, z);
        }
        /// <summary>
        /// Appends without checking the channel, so null or a duplicate id is accepted. Three
        /// channels become a new array of four, with the new channel at index 3.
        /// </summary>
        public Frame addChannel(Channel channel)
        {
            var channels = new Channel[channels_.Length + 1];
            Array.Copy(channels_, channels, channels_.Length);
            channels[channels_.Length] = channel;
            return new Frame(this, channels);
        }
        /// <summary>
        /// If the id is absent, the same instance is returned. Otherwise every channel with that id
        /// is dropped, not only the first, and the order of the rest is kept.
        /// </summary>
        public Frame removeChannel(ChannelId id)
        {
            if (indexOf(id) == -1) { return this; }
            var chList = new List<Channel>();
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id != id)
                {
                    chList.Add(channels_[i]);
                }
            }
            return new Frame(this, chList.ToArray());
        }
        /// <summary>
        /// An out-of-range index gives a frame with zero channels instead of throwing, and the
        /// scalar fields are kept.
        /// </summary>
        public Frame retainChannel(int channelNr)
        {
            if ((channelNr >= 0) && (channelNr < channels_.Length))
            {
                return new Frame(this, new Channel[] { channels_[channelNr] });
            }
            else { return new Frame(this, new Channel[] { }); }
        }
        /// <summary>
        /// Keeps every channel with the id, in its original order. If none match, the result is a
        /// frame with zero channels.
        /// </summary>
        public Frame retainChannel(ChannelId channelId)
        {
            var chList = new List<Channel>();
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == channelId)
                {
                    chList.Add(channels_[i]);
                }
            }
            return new Frame(this, chList.ToArray());
        }
        /// <summary>
        /// -1 means no filter and returns this instance. Any other value keeps only channels whose
        /// sequenceCounter equals it.
        /// </summary>
        public Frame retainSequence(int sequenceCounter)
        {
            if (sequenceCounter == -1) { return this; }
            var chList = new List<Channel>();
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].sequenceCounter == sequenceCounter)
                {
                    chList.Add(channels_[i]);
                }
            }
            return new Frame(this, chList.ToArray());
        }
        /// <summary>
        /// Each channel is tested on its own with Roi.check against its own resolution. Channels
        /// that fail are kept uncut, so the result can mix cut and uncut resolutions. Channel count
        /// and order are preserved.
        /// </summary>
        public Frame cutToRoi(int roiStartX, int roiStartY, int roiEndX, int roiEndY)
        {
            var chList = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                var ch = channels_[i];
                if (Roi.check(ch.xRes, ch.yRes, roiStartX, roiStartY, roiEndX, roiEndY))
                {
                    chList[i] = ch.cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY);
                }
                else
                {
                    chList[i] = ch;
                }
            }
            return new Frame(this, chList);
        }
        /// <summary>
        /// There is no check here: each channel's own cutToRoi decides how the relative ROI applies
        /// to its resolution.
        /// </summary>
        public Frame cutToRoi(Roi roi)
        {
            var chList = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                chList[i] = channels_[i].cutToRoi(roi);
            }
            return new Frame(this, chList);
        }
        /// <summary>
        /// Each channel is cut to the given ROI resolution by its own cutToRoi. Channel order is
        /// kept.
        /// </summary>
        public Frame cutToRoi(int roiResX, int roiResY)
        {
            var chList = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                chList[i] = channels_[i].cutToRoi(roiResX, roiResY);
            }
            return new Frame(this, chList);
        }
        /// <summary>
        /// The list overloads return one frame per input, in input order. frames.Count() only sizes
        /// the list.
        /// </summary>
        public static List<Frame> cutToRoi(List<Frame> frames, int roiResX, int roiResY)
        {
            var list = new List<Frame>(frames.Count());
            foreach (var frame in frames)
            {
                list.Add(frame.cutToRoi(roiResX, roiResY));
            }
            return list;
        }
        public static List<Frame> cutToRoi(List<Frame> frames, Roi roi)
        {
            var list = new List<Frame>(frames.Count());
            foreach (var frame in frames)
            {
                list.Add(frame.cutToRoi(roi));
            }
            return list;
        }
        public static List<Frame> cutToRoi(List<Frame> frames, int roiStartX, int roiStartY, int roiEndX, int roiEndY)
        {
            var list = new List<Frame>(frames.Count());
            foreach (var frame in frames)
            {
                list.Add(frame.cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY));
            }
            return list;
        }

        /// <summary>
        /// Stops at the first frame containing the id. An empty sequence gives false.
        /// </summary>
        public static bool hasChannel(IEnumerable<Frame> frames, ChannelId channelId)
        {
            foreach (Frame frame in frames)
            {
                if (frame.contains(channelId)) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Always returns as many frames as it receives. Frames where channelNr is out of range
        /// come back with zero channels.
        /// </summary>
        public static List<Frame> retainChannel(IEnumerable<Frame> frames, int channelNr)
        {
            var list = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                list.Add(frame.retainChannel(channelNr));
            }
            return list;
        }
        public static List<Frame> retainSequence(IEnumerable<Frame> frames, int sequenceCounter)
        {
            // With -1 the result is a new list holding the same frame instances. No frame is
            // rebuilt.
            if (sequenceCounter == -1) { return frames.ToList(); }
            var list = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                list.Add(frame.retainSequence(sequenceCounter));
            }
            return list;
        }
        /// <summary>
        /// Unlike the index overload, frames without the id are skipped, so the result can be
        /// shorter than the input or empty.
        /// </summary>
        public static List<Frame> retainChannel(IEnumerable<Frame> frames, ChannelId channelId)
        {
            var list = new List<Frame>(frames.Count());
            foreach (Frame frame in frames)
            {
                if (frame.contains(channelId))
                {
                    list.Add(frame.retainChannel(channelId));
                }
            }
            return list;
        }
        
        /// <summary>
        /// True if any channel reports a dead line.
        /// </summary>
        private bool hasDeadLine()
        {
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].hasDeadLine)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True as soon as one frame contains a channel with a dead line. An empty sequence gives
        /// false.
        /// </summary>
        public static bool hasDeadLine(IEnumerable<Frame> frames)
        {
            foreach (var frame in frames)
            {
                if (frame.hasDeadLine())
                {
                    return true;
                }
            }
            return false;
        }
        public static bool hasOverflow(IEnumerable<Frame> frames, double? range = null)
        {
            // The default range is the unambiguousRange of the first channel of the first frame,
            // whatever that channel's id. An empty sequence throws from ElementAt. If range is
            // still null afterwards, the test below never reports overflow.
            if (range == null) { range = frames.ElementAt(0).channels[0].unambiguousRange; }
            // Check values
            List<Frame> list;
            // One kind of channel is chosen for all frames, in the priority Distance, then Phase,
            // then RawPhase, based on whether any frame has it. Frames lacking the chosen id drop
            // out of the list.
            if (hasChannel(frames, ChannelId.Distance)) { list = retainChannel(frames, ChannelId.Distance); }
            else if (hasChannel(frames, ChannelId.Phase)) { list = retainChannel(frames, ChannelId.Phase); }
            else if (hasChannel(frames, ChannelId.RawPhase)) { list = retainChannel(frames, ChannelId.RawPhase); }
            else { throw new InvalidDataException("Frame.hasOverflow called on a channel without Distance, Phase or RawPhase channel!"); }

            // The minimum and maximum are taken per channel across all remaining frames. The
            // spread is tested against half the range: with range 7.5, values from 0.2 to 4.1 give
            // 3.9, which exceeds 3.75, so the result is true.
            getMinMax(list, out var mins, out var maxs);
            // Guards against a first retained frame that has no channels.
            if (mins.Length == 0) { return false; }
            for (int i = 0; i < mins.Length; i++)
            {
                // check overflow wrt UAR from interface, or wrt UAR/2 from roundtrip distance calculation
                if (maxs[i] - mins[i] > range / 2 && range != null) { return true; }
            }
            return false;
        }
        /// <summary>
        /// Drops the frames that overflow on their own, as hasOverflow tells for each one alone.
        /// </summary>
        public static List<Frame> removeOverflow(IEnumerable<Frame> frames, double? range = null)
        {
            // Each frame goes through the full default-range and channel selection on its own. A
            // frame with none of the Distance, Phase or RawPhase channels makes the whole call
            // throw.
            return frames.Where(frame => !hasOverflow(new[] { frame }, range)).ToList();
        }
        /// <summary>
        /// Each frame must satisfy the single-channel rule of the instance method, otherwise this
        /// throws partway through.
        /// </summary>
        public static List<Frame> addOffsetModulo(IEnumerable<Frame> frames, double? range = null)
        {
            var list = new List<Frame>();
            foreach (Frame frame in frames)
            {
                list.Add(frame.addOffsetModulo(range));
            }
            return list;
        }

        /// <summary>
        /// Only the channel at chInd is replaced, by its addMetadata result. The other channels and
        /// the frame-level metadata array are shared with this frame.
        /// </summary>
        public Frame addMetaData(int chInd, Metadata metadata)
        {
            if (chInd < 0 || chInd > channels_.Length - 1) { throw new IndexOutOfRangeException("Frame: addMetaData: index is " + chInd + ", but only " + channels_.Length + " channles!"); }
            var channels = new Channel[channels_.Length];
            Array.Copy(channels_, channels, channels_.Length);
            channels[chInd] = channels_[chInd].addMetadata(metadata);
            return new Frame(this, channels);
        }

        /// <summary>
        /// Per-pixel averaging. For each channel index of the first frame, the channel at that
        /// index is collected from every frame and passed to Channel.average, which yields the
        /// averaged channel plus per-pixel std and sct arrays. For 10 frames with 2 channels, std
        /// and sct each hold 2 arrays. No frames, a failed FrameRef.check or running out of memory
        /// give Frame.empty with empty outputs.
        /// </summary>
        public static Frame average(IEnumerable<Frame> frames, out double[][] std, out int[][] sct)
        {
            try
            {
                std = new double[0][];
                sct = new int[0][];
                if (!frames.Any() || !FrameRef.check(frames)) { return Frame.empty; }
                Frame f0 = frames.ElementAt(0);
                // A first frame with zero channels is returned itself, not Frame.empty, with empty
                // std and sct.
                if (f0.channels_.Length == 0) { return f0; }
                var avgCh = new Channel[f0.channels_.Length];
                std = new double[f0.channels_.Length][];
                sct = new int[f0.channels_.Length][];
                for (int i = 0; i < f0.channels_.Length; i++)
                {
                    var list = new List<Channel>(frames.Count());
                    foreach (var frame in frames)
                    {
                        list.Add(frame.channels_[i]);
                    }
                    Channel.average(list, out avgCh[i], out std[i], out sct[i]);
                    // An empty sct for any one channel discards the whole result: the outputs are
                    // cleared and Frame.empty is returned.
                    if (sct[i].Length == 0)
                    {
                        std = new double[0][];
                        sct = new int[0][];
                        return Frame.empty;
                    }
                }
                return new Frame(f0, avgCh);
            }
            catch (OutOfMemoryException)
            {
                std = new double[0][];
                sct = new int[0][];
                return Frame.empty;
            }
        }
        /// <summary>
        /// Collapses each channel to a 1x1 Float64 channel holding its avg, and returns the
        /// channel's std and sct as one scalar each. The valid range and the values to ignore are
        /// carried over from the original channel. A frame with no channels returns itself with
        /// empty arrays.
        /// </summary>
        public Frame average(out double[] std, out int[] sct)
        {
            try
            {
                if (channels_.Length == 0)
                {
                    std = new double[0];
                    sct = new int[0];
                    return this;
                }
                var avgCh = new Channel[channels_.Length];
                std = new double[channels_.Length];
                sct = new int[channels_.Length];
                for (int i = 0; i < channels_.Length; i++)
                {
                    var orig = channels_[i];
                    avgCh[i] = new Channel<double>
                        (orig, ChannelId.Unknown, 1, 1, Unit.Unknown, -1, -1, -1, null,
                        -1, null, new double[] { orig.avg }, DataFormat.Float64, orig.getValidRange<double>(), orig.getValuesToIgnore<double>());
                    std[i] = orig.std;
                    sct[i] = orig.sct;
                }
                return new Frame(this, avgCh);
            }
            catch (OutOfMemoryException)
            {
                std = new double[0];
                sct = new int[0];
                return Frame.empty;
            }
        }
        /// <summary>
        /// Scalar averaging over frames. For each channel index, one accumulator from the first
        /// frame's channel is fed the matching channel of every frame, then yields one mean, std
        /// and sct. Each result channel is 1x1 Float64. Unlike the per-pixel overload, a
        /// zero-channel first frame gives Frame.empty here.
        /// </summary>
        public static Frame average(IEnumerable<Frame> frames, out double[] std, out int[] sct)
        {
            try
            {
                std = new double[0];
                sct = new int[0];
                if (!frames.Any() || !FrameRef.check(frames)) { return Frame.empty; }
                Frame f0 = frames.ElementAt(0);
                if (f0.channels_.Length == 0) { return Frame.empty; }
                var avgCh = new Channel[f0.channels_.Length];
                std = new double[f0.channels_.Length];
                sct = new int[f0.channels_.Length];
                for (int i = 0; i < f0.channels_.Length; i++)
                {
                    var orig = f0.channels[i];
                    var calc = orig.initAvgStdCalc<double>();
                    foreach (Frame frame in frames)
                    {
                        calc.add(frame.channels_[i]);
                    }

                    calc.getResult(out double mean, out std[i], out sct[i]);
                    avgCh[i] = new Channel<double>(orig, ChannelId.Unknown, 1, 1, Unit.Unknown, -1, -1, -1, null,
                        -1, null, new double[] { mean }, DataFormat.Float64, orig.getValidRange<double>(), orig.getValuesToIgnore<double>());
                        
                }
                return new Frame(f0, avgCh);
            }
            catch (OutOfMemoryException)
            {
                std = new double[0];
                sct = new int[0];
                return Frame.empty;
            }
        }
        /// <summary>
        /// Reads each channel's minD and maxD into arrays indexed like the channels. If allocation
        /// fails, both outputs are null.
        /// </summary>
        public void getMinMax(out double[] mins, out double[] maxs)
        {
            try
            {
                mins = new double[channels_.Length];
                maxs = new double[channels_.Length];
                for (int i = 0; i < channels_.Length; i++)
                {
                    var ch = this.channels[i];
                    mins[i] = ch.minD;
                    maxs[i] = ch.maxD;
                }
            }
            catch (OutOfMemoryException)
            {
                mins = maxs = null;
            }
        }
        /// <summary>
        /// The first frame fixes the channel count, so an empty sequence throws from ElementAt.
        /// Each channel collects one min and one max per frame, then takes the min of the mins and
        /// the max of the maxs. Per-frame minima of 1.0 and 0.5 give 0.5.
        /// </summary>
        public static void getMinMax(IEnumerable<Frame> frames, out double[] mins, out double[] maxs)
        {
            FrameRef frameRef = new FrameRef();
            int channelCount = frames.ElementAt(0).channels_.Length;
            List<double>[] tmpMins = new List<double>[channelCount];
            List<double>[] tmpMaxs = new List<double>[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                tmpMins[i] = new List<double>();
                tmpMaxs[i] = new List<double>();
            }
            foreach (Frame frame in frames)
            {
                frameRef.check(frame);
                frame.getMinMax(out var min, out var max);
                for (int i = 0; i < channelCount; i++)
                {
                    tmpMins[i].Add(min[i]);
                    tmpMaxs[i].Add(max[i]);
                }
            }
            mins = new double[channelCount];
            maxs = new double[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                mins[i] = tmpMins[i].Min();
                maxs[i] = tmpMaxs[i].Max();
            }
        }
        
        /// <summary>
        /// Returns null for an invalid ROI or a Flags channel. Pixel text is produced only when the
        /// absolute ROI collapses to a single row or a single column in at least one axis. For X, Y
        /// or Z channels with all three present, a second line with the combined point is appended.
        /// </summary>
        public string getPixelInfo(Channel channel, int mousePosX_, int mousePosY_, Roi roi)
        {
            if (!roi.isValid) { return null; }
            if (channel.id == ChannelId.Flags) { return null; }

            roi.calcAbsolute(channel.xRes, channel.yRes,
                out int roiStartX, out int roiStartY, out int roiEndX, out int roiEndY);
            // Example: absolute x 10..10 with y 5..20 passes, while x 10..12 with y 5..20 returns
            // null.
            if (roiStartX != roiEndX && roiStartY != roiEndY) { return null; }
            if (channel.id == ChannelId.X || channel.id == ChannelId.Y || channel.id == ChannelId.Z)
            {
                Channel x = null, y = null, z = null;
                // Without a break, a frame holding duplicate X, Y or Z channels uses the last one
                // of each.
                foreach (Channel ch in channels_)
                {
                    if (ch.id == ChannelId.X) { x = ch; }
                    else if (ch.id == ChannelId.Y) { y = ch; }
                    else if (ch.id == ChannelId.Z) { z = ch; }
                }
                if (x == null || y == null || z == null)
                {
                    return channel.getPixelInfo(mousePosX_, mousePosY_, roiStartX, roiStartY);
                }
                else
                {
                    return channel.getPixelInfo(mousePosX_, mousePosY_, roiStartX, roiStartY) + nl
                        + x.getPixelInfo(y, z, mousePosX_, mousePosY_, roiStartX, roiStartY);
                }
            }
            else
            {
                return channel.getPixelInfo(mousePosX_, mousePosY_, roiStartX, roiStartY);
            }
        }

        #region Save Frames data
        /// <summary>
        /// The maximum starts at 0, so no frames, no channels or only negative counters all give 0.
        /// </summary>
        public static int getMaxSequenceCounter(List<Frame> frames)
        {
            int maxSeq = 0;
            foreach (var frame in frames)
            {
                foreach (Channel channel in frame.channels)
                {
                    if (channel.sequenceCounter > maxSeq) { maxSeq = channel.sequenceCounter; }
                }
            }
            return maxSeq;
        }
        /// <summary>
        /// Delegates to the API's native serializer. Any status other than Ok becomes an exception
        /// whose message contains the status.
        /// </summary>
        public byte[] serialize()
        {
            var status = LorvedorTofApiC.serializeFrame(this, out Byte[] frameSerialized);
            if(status != Status.Ok) { throw new Exception(string.Format("Error in BTAserializeFrame: {0}", status)); }
            return frameSerialized;
        }
        /// <summary>
        /// WriteAllBytes creates the file or overwrites it completely.
        /// </summary>
        public void serialize(string filename)
        {
            byte[] frameSerialized = serialize();
            File.WriteAllBytes(filename, frameSerialized);
        }
        public static Frame deserialize(String filename)
        {
            return deserialize(File.ReadAllBytes(filename));
        }
        /// <summary>
        /// The frame comes back from the API's native deserializer. Any status other than Ok
        /// throws, so a returned frame always comes from an Ok status.
        /// </summary>
        public static Frame deserialize(byte[] frameSerialized)
        {
            var status = LorvedorTofApiC.deserializeFrame(frameSerialized, out Frame frame);
            if(status != Status.Ok) { throw new Exception(string.Format("Error in BTAdeserializeFrame: {0}", status)); }
            return frame;
        }

        /// <summary>
        /// colorData is copied byte for byte from the start of the locked bitmap, so it must
        /// already be laid out with the bitmap's stride. For Format24bppRgb each row is rounded up
        /// to a multiple of four bytes, and GDI+ keeps the bytes in B, G, R order. Width 640 gives
        /// 1920 bytes per row, which is already aligned. ArgumentException and OutOfMemoryException
        /// are both reported as Status.OutOfMemory.
        /// </summary>
        public static Status saveToPngFile(byte[] colorData, int xRes, int yRes, string filename)
        {
            try
            {
                var bitmap = new Bitmap(xRes, yRes, PixelFormat.Format24bppRgb);
                var bm_data = bitmap.LockBits(new Rectangle(0, 0, xRes, yRes),
                    ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                Marshal.Copy(colorData, 0, bm_data.Scan0, colorData.Length);
                bitmap.UnlockBits(bm_data);
                bitmap.Save(filename, ImageFormat.Png);
            }
            catch (ArgumentException) { return Status.OutOfMemory; }
            catch (OutOfMemoryException) { return Status.OutOfMemory; }
            return Status.Ok;
        }
        /// <summary>
        /// Writes an ordered ASCII PCD file. X, Y and Z must exist and share one resolution,
        /// otherwise IllegalOperation is returned. If there are duplicates, the last X, Y or Z
        /// channel found is used. pon, deviceType, sequentialNr and fwVersion appear only in the
        /// leading '#' comment lines.
        /// </summary>
        public Status saveToPcdFile(string filename, string pon, string deviceType, string sequentialNr, string fwVersion)
        {
            // find x,y,z,rgb channels
            int xCh = -1, yCh = -1, zCh = -1, rgbCh = -1;
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.X) { xCh = i; }
                if (channels_[i].id == ChannelId.Y) { yCh = i; }
                if (channels_[i].id == ChannelId.Z) { zCh = i; }
            }
            if (xCh < 0 || yCh < 0 || zCh < 0) { return Status.IllegalOperation; }
            if (channels_[xCh].xRes != channels_[yCh].xRes || channels_[xCh].xRes != channels_[zCh].xRes
                || channels_[xCh].yRes != channels_[yCh].yRes || channels_[xCh].yRes != channels_[zCh].yRes)
            { return Status.IllegalOperation; }
            rgbCh = -1;
            for (int i = 0; i < channels_.Length; i++)
            {
                // The first Color channel whose resolution matches X adds the rgb field. Otherwise
                // the file has x, y and z only.
                if(channels_[i].id == ChannelId.Color
                    && channels_[xCh].xRes == channels_[i].xRes && channels_[xCh].yRes == channels_[i].yRes)
                {
                    rgbCh = i;
                    break;
                }
            }
            var fileString = new List<string>();
            // DateTime.Now is formatted with the current culture, unlike the point values, which
            // use the invariant culture.
            fileString.Add("# " + DateTime.Now.ToString());
            fileString.Add("# PON:           " + pon);
            fileString.Add("# Device type:   " + deviceType);
            fileString.Add("# Serial number: " + sequentialNr);
            fileString.Add("# Firmware       v" + fwVersion);
            fileString.Add("# .PCD v.7 - Point Cloud Data file format");
            // These lines form the PCD v0.7 header: SIZE 4 and TYPE F declare each field as a
            // 4-byte float, and COUNT 1 gives one value per field.
            fileString.Add("VERSION .7");
            if (rgbCh == -1)
            {
                fileString.Add("FIELDS x y z");
                fileString.Add("SIZE 4 4 4");
                fileString.Add("TYPE F F F");
                fileString.Add("COUNT 1 1 1");
            }
            else
            {
                fileString.Add("FIELDS x y z rgb");
                fileString.Add("SIZE 4 4 4 4");
                fileString.Add("TYPE F F F F");
                fileString.Add("COUNT 1 1 1 1");
            }
            fileString.Add("WIDTH " + channels_[xCh].xRes);
            fileString.Add("HEIGHT " + channels_[xCh].yRes);
            // POINTS is the full width times height, for example 224 x 172 = 38528. Invalid pixels
            // are still written, as NaN rows, so the row count always matches.
            fileString.Add("POINTS " + channels_[xCh].xRes * channels_[xCh].yRes);
            fileString.Add("DATA ascii");
            for (int i = 0; i < channels_[xCh].xRes * channels_[xCh].yRes; i++)
            {
                // Only Z decides validity: a pixel invalid in Z is written as all NaN even when X,
                // Y or colour hold values.
                if (!channels_[zCh].isInvalidPixel(i))
                {
                    if (rgbCh == -1)
                    {
                    // The invariant culture keeps '.' as the decimal separator, so the file reads
                    // the same under any locale.
                    fileString.Add(channels_[xCh].pixelToString(i, CultureInfo.InvariantCulture)
                                + " " + channels_[yCh].pixelToString(i, CultureInfo.InvariantCulture)
                                + " " + channels_[zCh].pixelToString(i, CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        fileString.Add(channels_[xCh].pixelToString(i, CultureInfo.InvariantCulture)
                                    + " " + channels_[yCh].pixelToString(i, CultureInfo.InvariantCulture)
                                    + " " + channels_[zCh].pixelToString(i, CultureInfo.InvariantCulture)
                                    + " " + channels_[rgbCh].pixelToString(i, CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    if (rgbCh == -1)
                    {
                        fileString.Add("NaN NaN NaN");
                    }
                    else
                    {
                        fileString.Add("NaN NaN NaN NaN");
                    }
                }
            }
            // Any exception during the write, such as a bad path or missing permission, is caught
            // and reported as RuntimeError instead of being thrown.
            try
            {
                File.WriteAllLines(filename, fileString);
                return Status.Ok;
            }
            catch
            {
                return Status.RuntimeError;
            }
        }
        public void saveToBltstream(string filename, int deviceType, string pon, int sequentialNr)
        {
            // A null, empty or whitespace-only filename throws before the file is touched.
            if (string.IsNullOrWhiteSpace(filename)) { throw new Exception("Not a valid filename: '" + filename + "'"); }
            // The header is written only when the file does not exist yet, so later calls append
            // to the existing header.
            writeBltstreamHeader(filename, deviceType, pon, sequentialNr);
            byte[] frameSerialized = serialize();
            using (var fsFrame = new FileStream(filename, FileMode.Append))
            {
                // Each record is a 4-byte uint length in machine byte order, the serialized frame,
                // then the same length again, so the length appears at both ends of every record.
                fsFrame.Write(BitConverter.GetBytes((uint)frameSerialized.Length), 0, 4);
                fsFrame.Write(frameSerialized, 0, frameSerialized.Length);
                fsFrame.Write(BitConverter.GetBytes((uint)frameSerialized.Length), 0, 4);
            }
            // The file is reopened from the start to find the header line with the frame count.
            using (var fileWriter = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                long pos;
                string line;
                do
                {
                    // The start of each line is remembered so that the count line can be
                    // overwritten in place once it is found.
                    pos = fileWriter.Position;
                    line = readLine(fileWriter);
                } while (!line.StartsWith("Total frame count: "));
                // The digits after the prefix are parsed and one is added. "000000000004" becomes
                // 5.
                long total = long.Parse(line.Substring("Total frame count: ".Length)) + 1;
                // Padding to 12 digits keeps the line at the same length as the header's
                // "000000000000", so overwriting it does not shift the frame bytes that follow.
                line = "Total frame count: " + total.ToString().PadLeft(12, '0');
                fileWriter.Position = pos;
                write(fileWriter, line);
            }
        }
        /// <summary>
        /// Same record layout as the single-frame version, but every frame goes into one append
        /// stream and the count rises by frames.Count(). frames is enumerated twice, so both passes
        /// must yield the same frames.
        /// </summary>
        public static void saveToBltstream(IEnumerable<Frame> frames, string filename, int deviceType, string pon, int sequentialNr)
        {
            if (string.IsNullOrWhiteSpace(filename)) { throw new Exception("Not a valid filename: '" + filename + "'"); }
            writeBltstreamHeader(filename, deviceType, pon, sequentialNr);
            using (var fsFrame = new FileStream(filename, FileMode.Append))
            {
                foreach (Frame frame in frames)
                {
                    byte[] frameSerialized = frame.serialize();
                    fsFrame.Write(BitConverter.GetBytes((uint)frameSerialized.Length), 0, 4);
                    fsFrame.Write(frameSerialized, 0, frameSerialized.Length);
                    fsFrame.Write(BitConverter.GetBytes((uint)frameSerialized.Length), 0, 4);
                }
            }
            using (var fileWriter = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite))
            {
                long pos;
                string line;
                do
                {
                    pos = fileWriter.Position;
                    line = readLine(fileWriter);
                } while (!line.StartsWith("Total frame count: "));
                long total = long.Parse(line.Substring("Total frame count: ".Length)) + frames.Count();
                line = "Total frame count: " + total.ToString().PadLeft(12, '0');
                fileWriter.Position = pos;
                write(fileWriter, line);
            }
        }
        /// <summary>
        /// A new file gets a text header of ten lines: a timestamp, format version 2, the executing
        /// assembly version in three parts, the filename, pon, serial number, the device type as
        /// four hex digits, firmware, a zero count padded to 12 digits and a dashed separator line.
        /// An existing file is left untouched, and its header is not checked here.
        /// </summary>
        private static void writeBltstreamHeader(string filename, int deviceType, string pon, int sequentialNr)
        {
            if (!File.Exists(filename))
            {
                var fs = new StreamWriter(filename);
                fs.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                fs.WriteLine("File format: v" + 2);
                fs.WriteLine("Grabbed with Logger v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3));
                fs.WriteLine("Original filename: " + filename);
                fs.WriteLine("PON: " + pon);
                fs.WriteLine("Serial number: " + sequentialNr);
                fs.WriteLine("Device type: 0x" + deviceType.ToString("x4"));
                fs.WriteLine("Firmware: unknown");
                fs.WriteLine("Total frame count: " + "000000000000");
                fs.WriteLine("----------------------------------------------------------------------------------------------");
                fs.Close();
            }
        }
        #endregion

        #region Apply Frames
        /// <summary>
        /// Each channel is mirrored by its own mirrorAtYZPlane. Channel order and count are kept.
        /// </summary>
        internal Frame mirrorAtYZPlane()
        {
            var channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].mirrorAtYZPlane();
            }
            return new Frame(this, channels);
        }
        /// <summary>
        /// Each channel is rotated by its own rotate180AroundZ. Channel order and count are kept.
        /// </summary>
        internal Frame rotate180AroundZ()
        {
            var channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].rotate180AroundZ();
            }
            return new Frame(this, channels);
        }
        internal Frame calcPhaseAmplitude()
        {
            // find raw phase channels
            int phase0 = -1, phase90 = -1, phase180 = -1, phase270 = -1;
            // The four phase channels are found by id. With duplicates, the last one of each id
            // wins.
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Phase0) { phase0 = i; }
                if (channels_[i].id == ChannelId.Phase90) { phase90 = i; }
                if (channels_[i].id == ChannelId.Phase180) { phase180 = i; }
                if (channels_[i].id == ChannelId.Phase270) { phase270 = i; }
            }
            // A frame made of exactly four RawPhase channels is read by position, with the order
            // 0, 180, 90, 270. This overrides any ids found above.
            if (channels_.Length == 4
                && channels_[0].id == ChannelId.RawPhase && channels_[1].id == ChannelId.RawPhase
                && channels_[2].id == ChannelId.RawPhase && channels_[3].id == ChannelId.RawPhase)
            {
                phase0 = 0;
                phase180 = 1;
                phase90 = 2;
                phase270 = 3;
            }
            // If any of the four phases is missing, the frame is returned unchanged.
            if (phase0 == -1 || phase90 == -1 || phase180 == -1 || phase270 == -1) { return this; }

            Channel.phaseAmpFromRaw(channels_[phase0], channels_[phase90], channels_[phase180], channels_[phase270],
                out var phase, out var amplitude, out var flags);
            // Phase, amplitude and flags are appended after the original channels, which stay in
            // place. Four raw channels become seven.
            Channel[] channels = new Channel[channels_.Length + 3];
            Array.Copy(channels_, channels, channels_.Length);
            channels[channels_.Length] = phase;
            channels[channels_.Length + 1] = amplitude;
            channels[channels_.Length + 2] = flags;
            return new Frame(this, channels);
        }
        internal Frame addOffsetDistance(double offset)
        {
            // An offset of zero or NaN returns this instance without building anything.
            if(offset == 0 || double.IsNaN(offset)) { return this; }
            var channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                // Only Distance channels are shifted. Every other channel is passed through
                // unchanged.
                if (channels_[i].id == ChannelId.Distance)
                {
                    channels[i] = channels_[i].addOffset(offset);
                }
                else
                {
                    channels[i] = channels_[i];
                }
            }
            return new Frame(this, channels.ToArray());
        }
        public Frame addOffset(double[] offsets)
        {
            // There must be exactly one offset per channel. offsets[i] goes to channel i, so the
            // order follows channels_.
            if (offsets.Length != channels_.Length) { throw new ArgumentException("Provide as many offsets as channels!"); }
            var channels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                channels[i] = channels_[i].addOffset(offsets[i]);
            }
            return new Frame(this, channels.ToArray());
        }
        public Frame addOffsetModulo(double? range = null)
        {
            // The frame must hold exactly one channel, and it must be Distance, Phase or RawPhase,
            // so the loop below runs exactly once.
            if (channels.Count != 1 || (channels[0].id != ChannelId.Distance && channels[0].id != ChannelId.Phase && channels[0].id != ChannelId.RawPhase))
            {
                throw new ArgumentException("Provide only one distance channel!");
            }
            var newChannels = new Channel[channels_.Length];
            for (int i = 0; i < channels_.Length; i++)
            {
                newChannels[i] = channels_[i].addOffsetModulo(range);
            }
            return new Frame(this, newChannels.ToArray());
        }

        public Frame calcXYZ(IEnumerable<IntrinsicData> intDatas, Func<IntrinsicData, List<Vector3D>> createVectors)
        {
            // A null createVectors or a missing Distance channel returns this instance unchanged.
            if (createVectors == null) { return this; }
            var channels = new List<Channel>(channels_);
            var dist = getChannel(ChannelId.Distance);
            if (dist == null) { return this; }
            // Every intrinsic data set that matches the distance channel through ChannelRef.check
            // appends its own X/Y/Z result. Two matching sets therefore append two groups, and the
            // original channels are kept.
            foreach (var intData in intDatas.ToArray())
            {
                if (ChannelRef.check(dist, intData))
                {
                    channels.AddRange(dist.calcXYZ(intData.getVectors(createVectors)));
                }
            }
            return new Frame(this, channels.ToArray());
        }
        /// <summary>
        /// Applies the first matching X channel's extrinsic transform to X, Y and Z. The resolution
        /// comes from X, and Y and Z are indexed with the same pixel index. If any of the three is
        /// missing, this instance is returned unchanged.
        /// </summary>
        public Frame applyExtrinsicCalib(IEnumerable<ExtrinsicData> extDatas)
        {
            // get channels with x,y,z
            var x = getChannel(ChannelId.X);
            var y = getChannel(ChannelId.Y);
            var z = getChannel(ChannelId.Z);
            if (x == null || y == null || z == null) { return this; }
            // get x,y,z data
            int xRes = x.xRes, yRes = x.yRes;
            var srcX = x.getData<double>();
            var srcY = y.getData<double>();
            var srcZ = z.getData<double>();
            var validZ = z.getValidRange<double>();

            // apply
            double[] destX = new double[xRes * yRes];
            double[] destY = new double[xRes * yRes];
            double[] destZ = new double[xRes * yRes];
            bool applied = false;
            foreach (var extData in extDatas.ToArray())
            {
                // rotTrlMatInv is read as a row-major 3x4 matrix: x' = t0·x + t1·y + t2·z + t3,
                // and so on. An identity matrix with t3 = 10 shifts every valid x by 10.
                var t = extData.rotTrlMatInv;
                // Every matching set writes into the same destination arrays from the untouched
                // source, so when several match, the last one wins.
                if (ChannelRef.check(x, extData))
                {
                    applied = true;
                    //rotate and translate point cloud
                    for (int i = 0; i < xRes * yRes; i++)
                    {
                        // Only pixels whose Z lies in Z's valid range are transformed. The rest
                        // are copied as they are, so invalid markers survive.
                        if (validZ.spans(srcZ[i]))
                        {
                            destX[i] = t[0] * srcX[i] + t[1] * srcY[i] + t[2] * srcZ[i] + t[3];
                            destY[i] = t[4] * srcX[i] + t[5] * srcY[i] + t[6] * srcZ[i] + t[7];
                            destZ[i] = t[8] * srcX[i] + t[9] * srcY[i] + t[10] * srcZ[i] + t[11];
                        }
                        else { destX[i] = srcX[i]; destY[i] = srcY[i]; destZ[i] = srcZ[i]; }
                    }
                }
            }

            // If no extrinsic set matched, this instance is returned and the destination arrays
            // are discarded.
            if (!applied) { return this; }
            // create new frame
            var cnls = new List<Channel>();
            foreach (var cnl in channels)
            {
                // The X, Y and Z channels are rebuilt as Float64 from the originals with the
                // transformed data and an empty metadata array. All other channels are reused.
                if (cnl.id == ChannelId.X)
                {
                    cnls.Add(new Channel<double>(cnl, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null,
                        -1, null, destX, DataFormat.Float64, null, null, null, new Metadata[0]));
                }
                else if (cnl.id == ChannelId.Y)
                {
                    cnls.Add(new Channel<double>(cnl, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null,
                        -1, null, destY, DataFormat.Float64, null, null, null, new Metadata[0]));
                }
                else if (cnl.id == ChannelId.Z)
                {
                    cnls.Add(new Channel<double>(cnl, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null,
                        -1, null, destZ, DataFormat.Float64, null, null, null, new Metadata[0]));
                }
                else
                {
                    cnls.Add(cnl);
                }
            }
            return new Frame(this, cnls.ToArray());
        }
        /// <summary>
        /// The last Z channel found is replaced by its alignWhiteWall result. Without a Z channel,
        /// this instance is returned.
        /// </summary>
        public Frame alignWhiteWall()
        {
            // find Z channel
            int chZ = -1;
            for (int i = 0; i < channels_.Length; i++)
            {
                if (channels_[i].id == ChannelId.Z) { chZ = i; }
            }
            if (chZ == -1) { return this; }
            var cnl = channels_[chZ].alignWhiteWall();
            // replace original frame with modified frame
            var cnlNew = new Channel[channels_.Length];
            Array.Copy(channels_, cnlNew, channels_.Length);
            cnlNew[chZ] = cnl;
            return new Frame(this, cnlNew);
        }
        /// <summary>
        /// Each channel is matched against every intrinsic set with the same lensIndex and
        /// resolution. Each match undistorts the original channel, so with several matches the last
        /// one wins. Unmatched channels are kept.
        /// </summary>
        internal Frame undistort(List<IntrinsicData> intDatas)
        {
            var cnlNew = new Channel[channels_.Length];
            Array.Copy(channels_, cnlNew, channels_.Length);
            for (int i = 0; i < channels_.Length; i++)
            {
                foreach (var intData in intDatas)
                {
                    var cnl = channels_[i];
                    if (intData.lensIndex == cnl.lensIndex && cnl.xRes == intData.xRes && cnl.yRes == intData.yRes)
                    {
                        cnlNew[i] = cnl.undistort(intData.undistortionMap);
                    }
                }
            }
            // replace original frame with modified frame
            return new Frame(this, cnlNew);
        }

        #endregion
        public override int GetHashCode()
        {
            // uint + uint + long is summed as a long. Frames that are Equal have the same three
            // values and so the same hash.
            return (frameCounter + timeStamp + timeStampLocal.Ticks).GetHashCode();
        }
        /// <summary>
        /// Equality uses only the counter and the two timestamps. A frame made with the copy
        /// constructor is therefore Equal to its source even when the channels differ.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Frame;
            // A non-Frame argument falls back to object.Equals, which is reference equality. It is
            // false for null and for other types.
            if (other == null) { return base.Equals(obj); }
            return (frameCounter == other.frameCounter
                && timeStamp == other.timeStamp
                && timeStampLocal == other.timeStampLocal);
        }

        #region static functions for drawing/signalling in pic
        // this static function is (code-wise) here used for drawing in colors
        // but it might also be used for drawing in grayvalues!
        public static void drawRoi(ref int[] pic, int xRes, int yRes, Roi roi, int c)
        {
            // The border is drawn one pixel outside the absolute ROI, so the ROI's own pixels are
            // not painted. For an absolute x range 10..20, the vertical sides fall on columns 9
            // and 21. A null or invalid ROI draws nothing.
            if (roi != null && roi.isValid)
            {
                roi.calcAbsolute(xRes, yRes, out int x0, out int y0, out int x1, out int y1);

                drawLine(ref pic, xRes, yRes, x0, y0 - 1, x1 + 1, y0 - 1, c);
                drawLine(ref pic, xRes, yRes, x1 + 1, y0, x1 + 1, y1 + 1, c);
                drawLine(ref pic, xRes, yRes, x1, y1 + 1, x0 - 1, y1 + 1, c);
                drawLine(ref pic, xRes, yRes, x0 - 1, y1, x0 - 1, y0 - 1, c);
            }
        }

        /// <summary>
        /// The rectangle is drawn on the given corners themselves. Each side starts one step past
        /// its own corner, so the four sides together close the outline.
        /// </summary>
        public static void drawRectangle(ref int[] pic, int xRes, int yRes, int x0, int y0, int x1, int y1, int c)
        {
            drawLine(ref pic, xRes, yRes, x0 + 1, y0, x1, y0, c);
            drawLine(ref pic, xRes, yRes, x1, y0 + 1, x1, y1, c);
            drawLine(ref pic, xRes, yRes, x1 - 1, y1, x0, y1, c);
            drawLine(ref pic, xRes, yRes, x0, y1 - 1, x0, y0, c);
        }
        /// <summary>
        /// Integer line stepping. len is the longer axis and len2 the shorter one. Each step adds
        /// len2 to threshold, which starts at len/2; once threshold reaches len, a diagonal step is
        /// taken, otherwise only the major axis advances. The line has len + 1 points, both ends
        /// included, and each point is a drawPoint block.
        /// </summary>
        public static void drawLine(ref int[] pic, int xRes, int yRes, int x0, int y0, int x1, int y1, int c)
        {
            // adapted from Bresenham
            int dx = x1 - x0, dy = y1 - y0;
            int xstep = 0, ystep = 0, tmpx = 0, tmpy = 0;
            if (dx < 0) { xstep = -1; }
            else if (dx > 0) { xstep = 1; }
            if (dy < 0) { ystep = -1; }
            else if (dy > 0) { ystep = 1; }
            if (dx < 0) { tmpx = -1; }
            else if (dx > 0) { tmpx = 1; }

            int len = Math.Abs(dx);
            int len2 = Math.Abs(dy);
            // A steep line, or one with equal axis lengths, swaps the axes: the single-axis step
            // then moves along y instead of x.
            if (len <= len2) { len = Math.Abs(dy); len2 = Math.Abs(dx); if (dy < 0) { tmpy = -1; } else if (dy > 0) { tmpy = 1; } tmpx = 0; }

            // Trace from (0,0) to (4,2): len 4, len2 2, threshold 2. The points drawn are (0,0),
            // (1,1), (2,1), (3,2) and (4,2). A zero-length line draws one point.
            int threshold = len >> 1;
            for (int i = 0; i <= len; i++)
            {
                drawPoint(ref pic, xRes, yRes, x0, y0, c);
                threshold += len2;
                if (threshold >= len) { threshold -= len; x0 += xstep; y0 += ystep; }
                else { x0 += tmpx; y0 += tmpy; }
            }
        }

        /// <summary>
        /// A centre outside the image draws nothing. thick = Round(xRes/1000) and size =
        /// Round(xRes/100); with xRes 640 these are 1 and 6. The horizontal arms cover rows
        /// y-1..y+1 and columns x-6..x-2 and x+2..x+6, leaving a gap around the centre. Math.Round
        /// rounds halves to even, so xRes 500 gives thick 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawCrossHair(ref int[] pic, int xRes, int yRes, int x, int y, int c)
        {
            if ((x < 0 || y < 0) || (x >= xRes || y >= yRes)) { return; }
            const double sizeFac = thicknessFactor;
            int thick = (int)Math.Round(xRes / sizeFac);
            int size = (int)Math.Round(xRes / 100.0);
            // fixed pins the array so the garbage collector cannot move it while the raw pointer
            // writes into it. Every write is bounds-checked, so arms that cross the edge are
            // clipped pixel by pixel.
            fixed (int* intDataPtr = pic)
            {
                int* intData = intDataPtr;
                for (int i = (y - thick); i <= y + thick; i++)
                {
                    for (int j = (x - size); j <= x - 1 - thick; j++)
                    {
                        if (j >= 0 && i >= 0 && j < xRes && i < yRes) { intData[j + i * xRes] = c; }
                    }
                    for (int j = (x + 1 + thick); j <= x + size; j++)
                    {
                        if (j >= 0 && i >= 0 && j < xRes && i < yRes) { intData[j + i * xRes] = c; }
                    }
                }
                for (int i = (x - thick); i <= x + thick; i++)
                {
                    for (int j = (y - size); j <= y - 1 - thick; j++)
                    {
                        if (i >= 0 && j >= 0 && i < xRes && j < yRes) { intData[i + j * xRes] = c; }
                    }
                    for (int j = (y + 1 + thick); j <= y + size; j++)
                    {
                        if (i >= 0 && j >= 0 && i < xRes && j < yRes) { intData[i + j * xRes] = c; }
                    }
                }
            }
        }
        /// <summary>
        /// Fills every pixel whose squared distance from the centre lies between radiusInner² and
        /// radiusOuter², both inclusive. With inner 2 and outer 3, offset (3,0) gives 9 and (2,2)
        /// gives 8, so both are drawn, while (1,1) gives 2 and is skipped.
        /// </summary>
        public static void drawRing(ref int[] pic, int xRes, int yRes, int x, int y, int radiusInner, int radiusOuter, int c)
        {
            int radiusInner2 = radiusInner * radiusInner;
            int radiusOuter2 = radiusOuter * radiusOuter;
            for (int i = -radiusOuter; i <= radiusOuter; i++)
            {
                for (int j = -radiusOuter; j <= radiusOuter; j++)
                {
                    int len2 = j * j + i * i;
                    if (len2 >= radiusInner2 && len2 <= radiusOuter2)
                    {
                        drawPixel(ref pic, xRes, yRes, x + j, y + i, c);
                    }
                }
            }
        }
        /// <summary>
        /// Midpoint circle: one point is computed per step in the first octant and mirrored into
        /// all eight. p is the decision value; when it is non-negative, dx shrinks. The loop stops
        /// once dy passes dx. Points are drawPoint blocks, so larger images get thicker circles.
        /// </summary>
        public static void drawCircle(ref int[] pic, int xRes, int yRes, int x, int y, int radius, int c)
        {
            // Bresenham!
            int dx = radius, dy = 0;
            int p = 1 - dx;
            while (dx >= dy)
            {
                drawPoint(ref pic, xRes, yRes, x + dx, y + dy, c);
                drawPoint(ref pic, xRes, yRes, x + dy, y + dx, c);
                drawPoint(ref pic, xRes, yRes, x - dx, y + dy, c);
                drawPoint(ref pic, xRes, yRes, x - dy, y + dx, c);
                drawPoint(ref pic, xRes, yRes, x - dx, y - dy, c);
                drawPoint(ref pic, xRes, yRes, x - dy, y - dx, c);
                drawPoint(ref pic, xRes, yRes, x + dx, y - dy, c);
                drawPoint(ref pic, xRes, yRes, x + dy, y - dx, c);
                dy++;
                if (p < 0)
                {
                    p += 2 * dy + 1;
                }
                else
                {
                    dx--;
                    p += 2 * (dy - dx + 1);
                }
            }
        }
        /// <summary>
        /// The two diagonals have half-length radius/√2, so their ends lie on a circle of that
        /// radius. The int casts truncate: with x = 50 and radius 10, the ends are (int)42.93 = 42
        /// and (int)57.07 = 57.
        /// </summary>
        public static void drawXMark(ref int[] pic, int xRes, int yRes, int x, int y, int radius, int c)
        {
            drawLine(ref pic, xRes, yRes, (int)(x - radius / Math.Sqrt(2)), (int)(y - radius / Math.Sqrt(2))
                , (int)(x + radius / Math.Sqrt(2)), (int)(y + radius / Math.Sqrt(2)), c);
            drawLine(ref pic, xRes, yRes, (int)(x - radius / Math.Sqrt(2)), (int)(y + radius / Math.Sqrt(2))
                , (int)(x + radius / Math.Sqrt(2)), (int)(y - radius / Math.Sqrt(2)), c);
        }
        /// <summary>
        /// Fills a square of side 2·size + 1 around the centre, where size = Round(xRes/1000).
        /// Every pixel is bounds-checked, so the square is clipped at the image edges.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawBox(ref int[] pic, int xRes, int yRes, int x, int y, int c)
        {
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes)) { return; }
            const double sizeFac = thicknessFactor;
            int size = (int)Math.Round(xRes / sizeFac);
            fixed (int* intDataPtr = pic)
            {
                int* intData = intDataPtr;
                for (int i = (y - size); i <= y + size; i++)
                {
                    for (int j = (x - size); j <= x + size; j++)
                    {
                        if (j >= 0 && i >= 0 && j < xRes && i < yRes) { intData[j + i * xRes] = c; }
                    }
                }
            }
        }
        /// <summary>
        /// Fills the same kind of square block as drawBox. With xRes 640, size rounds to 1 and
        /// gives a 3x3 block; with xRes 320, 0.32 rounds to 0 and gives a single pixel. Line and
        /// circle thickness therefore scales with image width.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawPoint(ref int[] pic, int xRes, int yRes, int x, int y, int c)
        {
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes)) { return; }
            const double sizeFac = thicknessFactor;
            int size = (int)Math.Round(xRes / sizeFac);
            fixed (int* intDataPtr = pic)
            {
                int* intData = intDataPtr;
                for (int i = (y - size); i <= y + size; i++)
                {
                    for (int j = (x - size); j <= x + size; j++)
                    {
                        if (j >= 0 && i >= 0 && j < xRes && i < yRes) { intData[j + i * xRes] = c; }
                    }
                }
            }
        }
        /// <summary>
        /// Writes exactly one pixel, and only when both coordinates lie inside the image.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void drawPixel(ref int[] pic, int xRes, int yRes, int x, int y, int c)
        {
            if ((x < 0 || x >= xRes) && (y < 0 || y >= yRes)) { return; }
            fixed (int* intDataPtr = pic)
            {
                int* intData = intDataPtr;
                if (x >= 0 && y >= 0 && x < xRes && y < yRes) { intData[x + y * xRes] = c; }
            }
        }
        /// <summary>
        /// The divisor shared by drawCrossHair, drawBox and drawPoint to scale their size with the
        /// image width.
        /// </summary>
        private const double thicknessFactor = 1000.0;
        #endregion
    }
}
