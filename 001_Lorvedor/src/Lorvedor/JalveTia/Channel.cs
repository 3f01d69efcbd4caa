using System;
using System.Collections.Generic;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Linq;
using ZalneDex;
using Lorvedor.JalveTia.C;
using Lorvedor.JalveTia.Enums;
using Lorvedor.JalveTia.Structs;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace Lorvedor.JalveTia
{
	/// <summary>
	/// Represents a channel, which holds a data item (e.g. distance, amplitude, etc.). A channel usually corresponds with an
	/// image (e.g. unmodified distance, noisy distance with high amplitude, etc.)
	/// </summary>
	/// <remarks>
	/// <see cref="Channel"/> is a read-only class. To modify, create a copy with modified properties.
	/// </remarks>
	[SuppressMessage("ReSharper", "NotAccessedField.Local")]
	public class Channel
	{
		#region constructors

		/// <summary>
		/// Provide parameter to override Channel parameter.
		/// </summary>
		/// <param name="channel">If specified, take all parameters which are not specified from this.</param>
		/// <param name="id">If specified, will override <see cref="id"/> parameter.</param>
		/// <param name="xRes">If specified, will override <see cref="xRes"/> parameter.</param>
		/// <param name="yRes">If specified, will override <see cref="yRes"/> parameter.</param>
		/// <param name="unit">If specified, will override <see cref="unit"/> parameter.</param>
		/// <param name="integrationTime">If specified, will override <see cref="integrationTime"/> parameter.</param>
		/// <param name="modulationFrequency">If specified, will override <see cref="modulationFrequency"/> parameter.</param>
		/// <param name="lensIndex">If specified, will override <see cref="lensIndex"/> parameter.</param>
		/// <param name="flags">If specified, will override <see cref="flags"/> parameter.</param>
		/// <param name="sequenceCounter">If specified, will override <see cref="sequenceCounter"/> parameter.</param>
		/// <param name="gain">If specified, will override <see cref="gain"/> parameter.</param>
		/// <param name="data">Alternative to <see cref="data"/>.<paramref name="data"/>. If null, the data of <paramref name="channel"/> will be used.</param>
		/// <param name="valuesToIgnore">If null, the <see cref="valuesToIgnore"/> of <paramref name="channel"/> will be used.</param>
		/// <param name="metadata">If specified, will override <see cref="metadata"/> parameter.</param>
		public Channel(
			Channel? channel,

			ChannelId id = ChannelId.Unknown,
			int xRes = -1,
			int yRes = -1,
			Unit unit = Unit.Unknown,
			int integrationTime = -1,
			int modulationFrequency = -1,
			int lensIndex = -1,
			uint? flags = null,
			int sequenceCounter = -1,
			uint? gain = null,
			double[]? data = null,
			double[]? valuesToIgnore = null,
			Metadata[]? metadata = null
		)
		{
			// Each parameter uses a sentinel (Unknown, -1 or null) to mean "take the value from
			// channel". Without a source channel it falls back to a fixed default, so these
			// sentinels can never be stored as explicit values.
			if (id != ChannelId.Unknown)
			{
				this.id = id;
			}
			else
			{
				this.id = channel?.id ?? ChannelId.Unknown;
			}
			if (xRes != -1)
			{
				this.xRes = xRes;
			}
			else
			{
				this.xRes = channel?.xRes ?? 0;
			}
			if (yRes != -1)
			{
				this.yRes = yRes;
			}
			else
			{
				this.yRes = channel?.yRes ?? 0;
			}
			if (unit != Unit.Unknown)
			{
				this.unit = unit;
			}
			else
			{
				// Unit.Unknown cannot be set through this constructor: it falls back to the source
				// unit, or to UnitLess when there is no source channel.
				this.unit = channel?.unit ?? Unit.UnitLess;
			}
			if (integrationTime != -1)
			{
				this.integrationTime = integrationTime;
			}
			else
			{
				this.integrationTime = channel?.integrationTime ?? 0;
			}
			if (modulationFrequency != -1)
			{
				this.modulationFrequency = modulationFrequency;
			}
			else
			{
				this.modulationFrequency = channel?.modulationFrequency ?? 0;
			}
			if (lensIndex != -1)
			{
				this.lensIndex = lensIndex;
			}
			else
			{
				this.lensIndex = channel?.lensIndex ?? 0;
			}
			if (flags != null)
			{
				this.flags = flags.Value;
			}
			else
			{
				this.flags = channel?.flags ?? 0;
			}
			if (sequenceCounter != -1)
			{
				this.sequenceCounter = sequenceCounter;
			}
			else
			{
				this.sequenceCounter = channel?.sequenceCounter ?? 0;
			}
			if (gain != null)
			{
				this.gain = gain.Value;
			}
			else
			{
				this.gain = channel?.gain ?? 0;
			}
			// New data resets all cached statistics to their "not computed" markers (NaN, and -1
			// for the count), so min, max, avg, stdDev and sampleCount are recomputed lazily. The
			// caches are copied only when the data array itself is inherited, because they are
			// valid only for that array.
			if (data != null)
			{
				data_ = data;
				min_ = double.NaN;
				max_ = double.NaN;
				avg_ = double.NaN;
				std_ = double.NaN;
				sampleCount_ = -1;
			}
			else if (channel != null)
			{
				data_ = channel.data_;
				min_ = channel.min_;
				max_ = channel.max_;
				avg_ = channel.avg_;
				std_ = channel.std_;
				sampleCount_ = channel.sampleCount_;
			}
			else
			{
				data_ = new double[0];
				min_ = double.NaN;
				max_ = double.NaN;
				avg_ = double.NaN;
				std_ = double.NaN;
				sampleCount_ = -1;
			}
			if (valuesToIgnore != null)
			{
				valuesToIgnore_ = valuesToIgnore;
			}
			else
			{
				valuesToIgnore_ = channel?.valuesToIgnore_ ?? new double[0];
			}
			if (metadata != null)
			{
				metadata_ = metadata;
			}
			else
			{
				metadata_ = channel?.metadata_ ?? new Metadata[0];
			}
			// ReSharper disable once UnusedVariable
			var dummy = data_; // check data_ until null exception
			// Every instance keeps xRes*yRes equal to the data length. A -1 argument means
			// "inherit from channel", so a caller who changes the resolution without passing new
			// data (or vice versa) ends up here and gets an exception.
			if (this.xRes * this.yRes != data_.Length)
			{
				throw new Exception("LorvedorChannel c'tor: resolution and data length don't match!");
			}
		}

		#endregion

		#region public members

		/// <summary>
		/// The kind of data held by the channel.
		/// </summary>
		public readonly ChannelId id;
		/// <summary>
		/// Horizontal channel resolution in px
		/// </summary>
		public readonly int xRes;
		/// <summary>
		/// Vertical channel resolution in px
		/// </summary>
		public readonly int yRes;
		/// <summary>
		/// The unit of the data (e.g. mm, secs, etc.). See <see cref="Unit"/>.
		/// </summary>
		public readonly Unit unit;
		/// <summary>
		/// This time ToF performed measurement integration on support of current measurement data in ns.
		/// </summary>
		public readonly int integrationTime;
		/// <summary>
		/// This value reports infrared light modulation frequency in millHz.
		/// </summary>
		public readonly int modulationFrequency;
		/// <summary>
		/// Lens index that relates to the lookup table that is used to calculate the distance to callibrated values. The <paramref name="lensIndex"/> corresponds to distance lookup tabel need to select specific lens.
		/// </summary>
		public readonly int lensIndex;
		/// <summary>
		/// 32 Flag bits that contain meta information about current measurement data. See <see cref="ChannelFlags"/>.
		/// </summary>
		public readonly uint flags;
		/// <summary>
		/// This value is increased with each measurement ToF core make.
		/// </summary>
		public readonly int sequenceCounter;
		/// <summary>
		/// Gain value of ToF illumination unit (depend where used).
		/// </summary>
		public readonly uint gain;
		/// <summary>
		/// The list of metadata attached to this channel.
		/// </summary>
		public ReadOnlyCollection<Metadata> metadata => Array.AsReadOnly(metadata_);

		/// <summary>
		/// The data of the channel. The number of items are <see cref="xRes"/>*<see cref="yRes"/>. The variable <see cref="id"/> specifies the kind of data. Often <see cref="NaN"/> is used to mark invalid data.
		/// Use <see cref="valuesToIgnore"/> to specify additional values witch are also invalid and shouldn't be taken into account when calculating <see cref="max"/>, <see cref="min"/>, <see cref="avg"/> and <see cref="stdDev"/>.
		/// </summary>
		public ReadOnlyCollection<double> data => Array.AsReadOnly(data_);

		/// <summary>
		/// The minimum value of <see cref="data"/>. Invalid values are ignored. Values <see cref="NaN"/> and in <see cref="valuesToIgnore"/> are ignored.
		/// </summary>
		public double min
		{
			get
			{
				lock (minMaxLock_)
				{
					// NaN marks the cached value as not yet computed. If every pixel is invalid
					// the result is NaN, so the full scan repeats on each access.
					if (double.IsNaN(min_))
					{
						// Both limits are filled in one pass under the same lock, so min and max
						// always come from the same computation.
						getMinMax(out min_, out max_);
					}
					return min_;
				}
			}
		}

		/// <summary>
		/// The maximum value of <see cref="data"/>. Invalid values are ignored. Values <see cref="NaN"/> and in <see cref="valuesToIgnore"/> are ignored.
		/// </summary>
		public double max
		{
			get
			{
				lock (minMaxLock_)
				{
					if (double.IsNaN(max_))
					{
						getMinMax(out min_, out max_);
					}
					return max_;
				}
			}
		}

		/// <summary>
		/// The average of <see cref="data"/>. Invalid values are ignored. Values <see cref="NaN"/> and in <see cref="valuesToIgnore"/> are ignored.
		/// </summary>
		public double avg
		{
			get
			{
				lock (avgStdDevSampleCountLock_)
				{
					if (double.IsNaN(avg_))
					{
						// avg, stdDev and sampleCount share one lock and one computation, so the
						// three values stay consistent with each other.
						getAverage(out avg_, out std_, out sampleCount_);
					}
					return avg_;
				}
			}
		}
		/// <summary>
		/// The StdDev of <see cref="data"/>. Invalid values are ignored. Values <see cref="NaN"/> and in <see cref="valuesToIgnore"/> are ignored.
		/// </summary>
		public double stdDev
		{
			get
			{
				lock (avgStdDevSampleCountLock_)
				{
					if (double.IsNaN(std_))
					{
						getAverage(out avg_, out std_, out sampleCount_);
					}
					return std_;
				}
			}
		}

		/// <summary>
		/// The number of valid values in <see cref="data"/>.
		/// </summary>
		public int sampleCount
		{
			get
			{
				lock (avgStdDevSampleCountLock_)
				{
					// -1 is the "not computed" marker here, because a count has no NaN.
					if (sampleCount_ == -1)
					{
						getAverage(out avg_, out std_, out sampleCount_);
					}
					return sampleCount_;
				}
			}
		}

		/// <summary>
		/// If set, values in <see cref="data"/> are ignored for the calculations of <see cref="max"/>, <see cref="min"/>,
		/// <see cref="avg"/> and <see cref="stdDev"/>. If <see cref="NaN"/> is is <see cref="valuesToIgnore"/> it is ignored
		/// plus all values which are <see cref="NaN"/> are ignored.
		/// </summary>
		public ReadOnlyCollection<double> valuesToIgnore => Array.AsReadOnly(valuesToIgnore_);

		#endregion

		#region private members

		private readonly double[] data_;
		private readonly object minMaxLock_ = new object();
		private readonly object avgStdDevSampleCountLock_ = new object();
		private readonly Metadata[] metadata_;
		private double min_;
		private double max_;
		private double avg_;
		private double std_;
		private int sampleCount_;
		private readonly double[] valuesToIgnore_;

		#endregion

		#region public methods
		/// <summary>
		/// Scales down a channel, resulting in a channel with size: xRes/step*yRes/step. If step<=1 returns the channel itself.
		/// </summary>
		/// <param name="step"></param>
		/// <returns></returns>
		public Channel scaleDown(int step)
		{
			// step <= 1 returns this instance without copying. Otherwise every step-th pixel is
			// kept, starting at (0,0). For example, xRes 10 with step 3 gives 3 columns from x =
			// 0, 3 and 6.
			if (step <= 1)
				return this;
			int newXRes = xRes / step;
			int newYRes = yRes / step;
			double[] dataNew = new double[newXRes * newYRes];
			for (int y = 0; y < newYRes; y++)
				for (int x = 0; x < newXRes; x++)
					dataNew[x + y * newXRes] = data[x * step + y * step * xRes];
			Metadata[] metadataNew = new Metadata[metadata_.Length];
			for (int i = 0; i < metadata_.Length; i++)
				metadataNew[i] = metadata_[i].scaleDown(step);
			return new Channel(this, xRes: xRes / step, yRes: yRes / step, data: dataNew, metadata: metadataNew);
		}

		/// <summary>
		/// Return a copy of this channel with attached metadata.
		/// If a metadata item with the same id is already included, both items are attached.
		/// </summary>
		/// <param name="metadata"></param>
		/// <returns></returns>
		public Channel addMetadata(Metadata metadata)
		{
			// Duplicate ids are allowed; the new item is appended after the existing ones.
			var list = new List<Metadata>(this.metadata);
			list.Add(metadata);
			return new Channel(this, metadata: list.ToArray());
		}

		/// <summary>
		/// Removes metadata with a specific id. If multiple items with the same id are included, all will be removed.
		/// </summary>
		/// <param name="metadataId"></param>
		/// <returns></returns>
		public Channel removeMetadata(MetadataId metadataId)
		{
			List<Metadata> metadataList = new List<Metadata>();
			for (int i = 0; i < metadata_.Length; i++)
				if (metadata_[i].id != metadataId)
					metadataList.Add(metadata_[i]);
			return new Channel(this, metadata: metadataList.ToArray());
		}

		/// <summary>
		/// Removes all metadata.
		/// </summary>
		/// <returns></returns>
		public Channel removeAllMetadata()
		{
			return new Channel(this, metadata: new Metadata[0]);
		}

		/// <summary>
		/// Returns a cut-out of the channel reduced to the given ROI. If the specified coordinates are out of
		/// range, they will be reset to values valid.
		/// </summary>
		/// <param name="roiStartX">Horizontal ROI start position</param>
		/// <param name="roiStartY">Vertical ROI start position</param>
		/// <param name="roiEndX">Horizontal ROI end position</param>
		/// <param name="roiEndY">Vertical ROI end position</param>
		/// <returns>Channel with width roiEndX-roiStartX+1 and height roiEndY-roiStartY+1 or original channel</returns>
		public Channel cutToRoi(int roiStartX, int roiStartY, int roiEndX, int roiEndY)
		{
			try
			{
				// A request for the full image returns this instance without copying.
				if (roiStartX == 0 && roiStartY == 0 && roiEndX == xRes - 1 && roiEndY == yRes - 1)
					return this;
				// The start is clamped into the image first, and the end is then kept at or after
				// the start. For example, with xRes 10, a start of -3 and an end of 20 become 0
				// and 9.
				roiStartX = Math.Min(xRes - 1, Math.Max(0, roiStartX));
				roiStartY = Math.Min(yRes - 1, Math.Max(0, roiStartY));
				roiEndX = Math.Min(xRes - 1, Math.Max(roiStartX, roiEndX));
				roiEndY = Math.Min(yRes - 1, Math.Max(roiStartY, roiEndY));
				int xResNew = roiEndX - roiStartX + 1;
				int yResNew = roiEndY - roiStartY + 1;
				double[] dataNew = new double[xResNew * yResNew];
				int indexNew = 0;
				for (int y = roiStartY; y <= roiEndY; y++)
				{
					// BlockCopy offsets and lengths are in bytes, 8 per double, copying one ROI
					// row per iteration.
					Buffer.BlockCopy(data_, (roiStartX + y * xRes) * 8, dataNew, indexNew * 8, (roiEndX - roiStartX + 1) * 8);
					indexNew += roiEndX - roiStartX + 1;
				}

				return new Channel(this, xRes: xResNew, yRes: yResNew, data: dataNew);
			}
			catch (OutOfMemoryException)
			{
				// If memory runs out, the result is an empty 0x0 channel, not this channel.
				return new Channel(null);
			}
		}

		/// <summary>
		/// Returns a cut-out of the channel reduced to the given ROI.
		/// </summary>
		/// <param name="roi">Specifies the ROI. If this is null or invalid, the original channel will be returned.</param>
		/// <returns>Channel with width roi.EndX-roi.StartX+1 and height roi.EndY-roi.StartY+1 or original channel</returns>
		public Channel cutToRoi(Roi? roi)
		{
			// Relative ROI coordinates are converted to absolute pixels. An empty image or an
			// invalid ROI returns this channel unchanged.
			if (roi == null || !roi.isValid || xRes == 0 || yRes == 0)
				return this;
			roi.calcAbsolute(xRes, yRes, out int absStartX, out int absStartY, out int absEndX, out int absEndY);
			return cutToRoi(absStartX, absStartY, absEndX, absEndY);
		}

		/// <summary>
		/// Returns a cut-out of the central part of the channel with the given resolution. If the specified dimensions are out of
		/// range, they will be reset to values valid.
		/// </summary>
		/// <param name="roiResX">Horizontal ROI resolution</param>
		/// <param name="roiResY">Vertical ROI resolution</param>
		/// <returns>Channel with width roiResX and height roiResY or original channel</returns>
		public Channel cutToRoi(int roiResX, int roiResY)
		{
			// A size that is not strictly smaller than the image in both axes returns this channel
			// uncut.
			if (roiResX <= 0 || roiResX >= xRes || roiResY <= 0 || roiResY >= yRes || xRes == 0 || yRes == 0)
				return this;
			// The cut-out is centered, with odd margins rounded down. For example, xRes 10 and
			// roiResX 4 give columns 3..6.
			int roiStartX = (xRes - roiResX) / 2;
			int roiStartY = (yRes - roiResY) / 2;
			int roiEndX = (xRes - roiResX) / 2 + roiResX - 1;
			int roiEndY = (yRes - roiResY) / 2 + roiResY - 1;
			return cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY);
		}

		/// <summary>
		/// Pixels whose value in the other channel is one of that channel's valuesToIgnore become
		/// NaN here; all other pixels keep this channel's value. Both channels must have the same
		/// pixel count.
		/// </summary>
		internal Channel invalidateBy(Channel channel)
		{
			double[] dataNew = new double[xRes * yRes];
			double[] valuesToIgnore = channel.valuesToIgnore_;
			double[] data = channel.data_;
			// With nothing to ignore there is nothing to invalidate, so this channel is returned
			// as is.
			if (valuesToIgnore.Length == 0)
				return this;
			for (int i = 0; i < xRes * yRes; i++)
			{
				if (valuesToIgnore.Contains(data[i]))
					dataNew[i] = double.NaN;
				else
					dataNew[i] = data_[i];
			}
			return new Channel(this, data: dataNew);
		}

		/// <summary>
		/// Divides the data of all pixels by a specified value. The new channel has the same properties as the original channel.
		/// </summary>
		/// <param name="divisor"></param>
		/// <returns>The processed channel.</returns>
		public Channel divideBy(double divisor)
		{
			double[] dataNew = new double[data_.Length];
			for (int i = 0; i < data_.Length; i++)
				dataNew[i] = data_[i] / divisor;
			return new Channel(this, data: dataNew);
		}
		/// <summary>
		/// Applies a lower pixel threshold to the channel. All pixels below the threshold will be set to 0.
		/// </summary>
		/// <param name="threshold"></param>
		/// <returns>The cut channel.</returns>
		public Channel applyThresholdLow(double threshold)
		{
			double[] dataNew = new double[data_.Length];
			for (int i = 0; i < data_.Length; i++)
				dataNew[i] = (this.data[i] < threshold) ? 0 : data_[i];
			return new Channel(this, data: dataNew);
		}

		/// <summary>
		/// Applies an absolute operation to each pixel of the channel.
		/// </summary>
		/// <returns>The cut channel.</returns>
		public Channel abs()
		{
			double[] dataNew = new double[data_.Length];
			for (int i = 0; i < data_.Length; i++)
				dataNew[i] = Math.Abs(data_[i]);
			return new Channel(this, data: dataNew);
		}

		private void getAverage(out double avg, out double stdDev, out int sampleCount)
		{
			// The calculator receives the channel id and the ignore list, so the same rules apply
			// as for the cross-channel overloads.
			var calc = new AvgStdDevCalc(id, valuesToIgnore_);
			calc.add(data_);
			calc.getResult(out avg, out stdDev, out sampleCount);
		}

		private void getMinMax(out double min, out double max)
		{
			if (this.id == ChannelId.Color)
			{
				// For Color, each pixel is split into three bytes and the limits are taken per
				// component. The resulting min and max are repacked values, so they need not match
				// any real pixel.
				byte min1 = 255;
				byte max1 = 0;
				byte min2 = 255;
				byte max2 = 0;
				byte min3 = 255;
				byte max3 = 0;
				for (int i = 0; i < (xRes * yRes); i++)
				{
					Utils.toRgb(data_[i], out byte b1, out byte b2, out byte b3);
					if (b1 > max1) max1 = b1;
					if (b1 < min1) min1 = b1;
					if (b2 > max2) max2 = b2;
					if (b2 < min2) min2 = b2;
					if (b3 > max3) max3 = b3;
					if (b3 < min3) min3 = b3;
				}
				// A component minimum still at 255 is treated as "no data", so an image where one
				// component is 255 everywhere also reports NaN.
				if (min1 == 255 || min2 == 255 || min3 == 255)
				{
					min = max = double.NaN;
					return;
				}
				Utils.toRgb24(min1, min2, min3, out min);
				Utils.toRgb24(max1, max2, max3, out max);
			}
			else
			{
				// int sentinels are used instead of infinities. NaN pixels fail both comparisons,
				// so a channel with only NaN or ignored values keeps the sentinels and reports
				// NaN.
				min = int.MaxValue;
				max = int.MinValue;
				for (int i = 0; i < (xRes * yRes); i++)
				{
					if (!valuesToIgnore_.Contains(data_[i]))
					{
						if (data_[i] > max)
							max = data_[i];
						if (data_[i] < min)
							min = data_[i];
					}
				}
				if (min == int.MaxValue || max == int.MinValue) // special case if there are only NaN values
					min = max = double.NaN;
			}
		}

		/// <summary>
		/// Returns a radially corrected channel. If <paramref name="a"/> equals 1, the channel is returned.
		/// </summary>
		/// <param name="a">The max gain is defined as 1/(a-1), if a is 0, the gain is also zero.</param>
		/// <param name="x0">Shifts the center point, 0: left, 0.5: middle, 1: right.</param>
		/// <param name="y0">Shifts the center point, 0: top, 0.5: middle, 1: bottom.</param>
		/// <returns></returns>
		public Channel brightenRadial(double a, double x0, double y0)
		{
			// a == 1 would divide by zero below, so the channel is returned unchanged.
			if (a == 1)
				return this;
			// x0 and y0 come in as fractions of the image and are converted to pixel coordinates.
			// For example, 0.5 with xRes 101 gives 50.
			x0 *= xRes - 1;
			y0 *= yRes - 1;
			// alpha scales the correction relative to half the width and height. The gain at a
			// pixel is 1 + (x-x0)^2(y-y0)^2/alpha, so pixels on the center row or column through
			// (x0, y0) keep their value.
			double alpha = 1.0 / (a - 1) * (xRes / 2) * (xRes / 2) * (yRes / 2) * (yRes / 2);
			double[] dataNew = new double[data_.Length];
			for (int y = 0; y < yRes; y++)
				for (int x = 0; x < xRes; x++)
					dataNew[x + y * xRes] = data_[x + y * xRes] * (alpha + (x - x0) * (x - x0) * (y - y0) * (y - y0)) / alpha;
			return new Channel(this, data: dataNew);
		}

		/// <summary>
		/// Extracts the values <paramref name="avg"/>, <paramref name="stdDev"/> and <paramref name="sampleCount"/> from a channel list. The channel doesn't have to contain all channels of the same image snapshot, but
		/// the list must be of the same channel of the same type. 
		/// </summary>
		/// <param name="channels">A list of type IEnumerable.</param>
		/// <param name="avg">Return value: arithmetic average of all data items. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <param name="stdDev">Return value: standard deviation of all data items. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <param name="sampleCount">Return value: The number of valid samples, used for <paramref name="avg"/> and <paramref name="stdDev"/>.</param>
		/// <returns></returns>
		public static void getAverage(IEnumerable<Channel>? channels, out double avg, out double stdDev, out int sampleCount)
		{
			try
			{
				// With no channels, sampleCount is -1 rather than 0, so callers can tell "no
				// input" from "no valid samples".
				if (channels == null || channels.Count() == 0)
				{
					avg = double.NaN;
					stdDev = double.NaN;
					sampleCount = -1;
					return;
				}
				Channel firstChannel = channels.First();
				foreach (Channel channel in channels)
				{
					// All channels are checked before any computation, so mismatched input never
					// yields a partial result.
					if (channel.xRes != firstChannel.xRes || channel.yRes != firstChannel.yRes || channel.id != firstChannel.id)
					{
						avg = double.NaN;
						stdDev = double.NaN;
						sampleCount = -1;
						return; // early out: not all channels in the list have the same type or resolution
					}
				}
				// The ignore list of the first channel is applied to every channel.
				var calc = new AvgStdDevCalc(firstChannel.id, firstChannel.valuesToIgnore_);
				foreach (Channel channel in channels)
					calc.add(channel.data);
				calc.getResult(out avg, out stdDev, out sampleCount);
			}
			catch (OutOfMemoryException)
			{
				avg = double.NaN;
				stdDev = double.NaN;
				sampleCount = -1;
			}
		}

		/// <summary>
		/// Extracts the value <paramref name="avg"/> and <paramref name="std"/> from a channel list. The channel doesn't have to contain all channels of the same image snapshot,
		/// but the list must be of the same channel of the same type.
		/// </summary>
		/// <param name="channels">A list of type IEnumerable.</param>
		/// <param name="avg">Return value: arithmetic average of all pixels. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <param name="std">Return value: standard deviation of all pixels. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <param name="sampleCounts">Return value: The number of valid samples per pixel, used for <paramref name="avg"/> and <paramref name="std"/>.</param>
		/// <returns></returns>
		public static void getAverage(IEnumerable<Channel>? channels, out Channel? avg, out Channel? std, out int[]? sampleCounts)
		{
			if (channels == null || channels.Count() == 0)
			{
				avg = null;
				std = null;
				sampleCounts = null;
				return;
			}
			try
			{
				Channel firstChannel = channels.First();
				foreach (Channel channel in channels)
				{
					if (channel.xRes != firstChannel.xRes || channel.yRes != firstChannel.yRes || channel.id != firstChannel.id)
					{
						avg = null;
						std = null;
						sampleCounts = null;
						return; // early out: not all channels in the list have the same type or resolution
					}
				}
				int numValues = firstChannel.xRes * firstChannel.yRes;
				double[] avgData = new double[numValues];
				double[] stdData = new double[numValues];
				sampleCounts = new int[numValues];
				// There is one calculator per pixel position, so the results are per-pixel
				// statistics across the channels, not across the image.
				var calcs = new AvgStdDevCalc[numValues];
				for (int i = 0; i < numValues; i++)
				{
					calcs[i] = new AvgStdDevCalc(firstChannel.id, firstChannel.valuesToIgnore_);
				}
				foreach (Channel channel in channels)
				{
					for (int i = 0; i < numValues; i++)
					{
						calcs[i].add(channel.data_[i]);
					}
				}
				for (int i = 0; i < numValues; i++)
				{
					calcs[i].getResult(out avgData[i], out stdData[i], out sampleCounts[i]);
				}
				// The result channels inherit the first channel's properties and metadata.
				avg = new Channel(firstChannel, data: avgData);
				std = new Channel(firstChannel, data: stdData);
			}
			catch (OutOfMemoryException)
			{
				avg = null;
				std = null;
				sampleCounts = null;
			}
		}

		/// <summary>
		/// Extracts the values <paramref name="min"/> and <paramref name="max"/> from a channel list. The channel doesn't have to contain all channels of the same image snapshot, but
		/// the list must be of the same channel id.
		/// </summary>
		/// <param name="channels">A list of type IEnumerable.</param>
		/// <param name="min">Return value: minimum value of all data items. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <param name="max">Return value: maximum value of all data items. Values NaN and the values of valuesToIgnore are ignored.</param>
		/// <returns></returns>
		public static void getMinMax(IEnumerable<Channel>? channels, out double min, out double max)
		{
			try
			{
				if (channels == null || channels.Count() == 0)
				{
					min = max = double.NaN;
					return;
				}
				Channel firstChannel = channels.First();
				foreach (Channel channel in channels)
				{
					if (channel.id != firstChannel.id)
					{
						min = max = double.NaN;
						return;
					}
				}
				if (firstChannel.id == ChannelId.Color)
				{
					byte min1 = 255;
					byte max1 = 0;
					byte min2 = 255;
					byte max2 = 0;
					byte min3 = 255;
					byte max3 = 0;
					foreach (Channel channel in channels)
					{
						// Color channels are combined through each channel's own minimum and
						// maximum, split into components.
						Utils.toRgb(channel.min, out byte b1, out byte b2, out byte b3);
						Utils.toRgb(channel.max, out byte c1, out byte c2, out byte c3);
						if (b1 < min1) min1 = b1;
						if (c1 > max1) max1 = c1;
						if (b2 < min2) min2 = b2;
						if (c2 > max2) max2 = c2;
						if (b3 < min3) min3 = b3;
						if (c3 > max3) max3 = c3;
					}
					if (min1 == 255 || min2 == 255 || min3 == 255)
					{
						min = max = double.NaN;
						return;
					}
					Utils.toRgb24(min1, min2, min3, out min);
					Utils.toRgb24(max1, max2, max3, out max);
				}
				else
				{
					// Non-color channels are combined from their cached limits, so each channel is
					// scanned at most once.
					min = double.MaxValue;
					max = double.MinValue;
					foreach (Channel channel in channels)
					{
						if (channel.min < min)
							min = channel.min;
						if (channel.max > max)
							max = channel.max;
					}
					// A channel whose limits are NaN never passes either comparison. If every
					// channel is like that, min stays at its sentinel and the result is NaN.
					if (min == double.MaxValue) // special case if there are only NaN values
						min = max = double.NaN;
				}
			}
			catch (OutOfMemoryException)
			{
				min = double.NaN;
				max = double.NaN;
			}
		}

		/// <summary>
		/// True if at least one pixel is zero, else false.
		/// </summary>
		public bool hasZero
		{
			get
			{
				for (int i = 0; i < data.Count; i++)
					if (data[i] == 0)
						return true;
				return false;
			}
		}

		/// <summary>
		/// True if all values of at least one horizontal line are zero, else false.
		/// </summary>
		public bool hasZeroLine
		{
			get
			{
				for (int y = 0; y < yRes; y++)
				{
					bool allZero = true;
					for (int x = 0; x < xRes; x++)
					{
						if (data[x + y * xRes] != 0)
						{
							allZero = false;
							break;
						}
					}
					if (allZero)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Creates a dummy data array with a value gradient, where (0,0) is at the upper right and (<paramref name="xRes"/>-1,<paramref name="yRes"/>-1) is at the bottom left. Metadata is not created.
		/// </summary>
		/// <param name="xRes">Resolution in px</param>
		/// <param name="yRes">Resolution in px</param>
		/// <param name="id">The <see cref="id"/> of the channel is set to this value.</param>
		/// <param name="max">Maximum value placed in one of the corners</param>
		/// <returns></returns>
		public static Channel createScale(int xRes, int yRes, ChannelId id, double max = 1.0)
		{
			double[] data = new double[xRes * yRes];
			// The gradient runs along the longer axis. For example, xRes 4 with max 1 gives the
			// columns 0, 0.25, 0.5 and 0.75.
			if (xRes > yRes)
			{
				double color = 0;
				for (int x = 0; x < xRes; x++)
				{
					for (int y = 0; y < yRes; y++)
						data[x + y * xRes] = color;
					color += max / xRes;
				}
			}
			else
			{
				// On the vertical branch the top row holds max and each row below drops by
				// max/yRes.
				double color = max;
				for (int y = 0; y < yRes; y++)
				{
					for (int x = 0; x < xRes; x++)
						data[x + y * xRes] = color;
					color -= max / yRes;
				}
			}
			return new Channel(null, id: id, xRes: xRes, yRes: yRes, unit: Unit.UnitLess, integrationTime: 0, modulationFrequency: 0, lensIndex: 0, flags: 0, sequenceCounter: 0, gain: 0, data: data);
		}

		/// <summary>
		/// Creates an evenly colored dummy data array, without value gradient. Metadata is not created.
		/// </summary>
		/// <param name="xRes">Resolution in px</param>
		/// <param name="yRes">Resolution in px</param>
		/// <param name="id">The <see cref="id"/> of the channel is set to this value.</param>
		/// <returns></returns>
		public static Channel createScale2d(int xRes, int yRes, ChannelId id)
		{
			double[] data = new double[xRes * yRes];
			if (xRes > yRes)
			{
				//horizontal
				double red = 0;
				double green = 0;
				double blue = 0;
				for (int x = 0; x < xRes / 2; x++)
				{
					green = 0;
					for (int y = 0; y < yRes; y++)
					{
						// Components are packed as red*65536 + green*256 + blue, the same 0xRRGGBB
						// layout that calcColorData reads for Rgb24.
						data[x + y * xRes] = red * 65536 + green * 256 + blue;
						green += 255 / yRes;
					}
					red += 255 / xRes * 2;
				}
				red = 255;
				for (int x = xRes / 2; x < xRes; x++)
				{
					green = 0;
					for (int y = 0; y < yRes; y++)
					{
						data[x + y * xRes] = red * 65536 + green * 256 + blue;
						green += 255 / yRes;
					}
					blue += 255 / xRes * 2;
				}
			}
			else
			{
				//vertical
				double red = 255;
				double green = 255;
				double blue = 255;
				for (int y = 0; y < yRes / 2; y++)
				{
					green = 255;
					for (int x = 0; x < xRes; x++)
					{
						data[x + y * xRes] = red * 65536 + green * 256 + blue;
						green -= 255 / xRes;
					}
					red -= 255 / yRes * 2;
				}
				red = 0;
				for (int y = yRes / 2; y < yRes; y++)
				{
					green = 255;
					for (int x = 0; x < xRes; x++)
					{
						data[x + y * xRes] = red * 65536 + green * 256 + blue;
						green -= 255 / xRes;
					}
					blue -= 255 / yRes * 2;
				}
			}
			return new Channel(null, id: id, xRes: xRes, yRes: yRes, unit: Unit.UnitLess, integrationTime: 0, modulationFrequency: 0, lensIndex: 0, flags: 0, sequenceCounter: 0, gain: 0, data: data);
		}

		/// <summary>
		/// Generates data to build a histogram in pixel data format. Each disjunct range x defined by <paramref name="colorMap"/> test if <code>(colorMap[x].value &lt;= pixel.value &lt; colorMap[x+1].value)</code>
		/// is generated exact one disjunct pixel. The range beetween <paramref name="rangeMin"/> and <paramref name="rangeMax"/> is split equally.
		/// <code>(rangeMax-rangeMin)/(dataXRes-colorMap.Length-1)</code>
		/// </summary>
		/// <remarks>
		/// ATTENTION: RangeMin and RangeMax are not absolute borders to the resulting color scala.
		/// </remarks>
		/// <param name="colorPalette">Defines the color used to build the histogram.</param>
		/// <param name="rangeMin">Becomes the minimum value of the distance axes of the histogram.</param>
		/// <param name="rangeMax">Becomes the maximum value of the distance axes of the histogram.</param>
		/// <param name="colorMap">Defines some distant values of the histogram.</param>
		/// <param name="dataHisto">Returns plot data of the histogram.</param>
		/// <param name="dataXRes">The specified value sets the absolute size in pixels of the channel in X dimension. There will be X horizontal pixels per dataYRes. May be manipulated by the function. Value should be above 2.</param>
		/// <param name="dataYRes">The height in pixels of the channel in Y dimension. There will be dataYRes vertical pixels per dataXRes. Value should be above 2.</param>
		/// <returns></returns>
		public byte[]? calcHistogramm(ColorPalette colorPalette, double rangeMin, double rangeMax, ColorValuePair[]? colorMap, out HistoData[]? dataHisto, ref int dataXRes, int dataYRes)
		{
			if (id == ChannelId.Color)
			{
				dataHisto = null;
				return null;
			}

			//#region test for valid input variables
			if (dataXRes < 2 || dataYRes < 2)
			{
				dataHisto = null;
				return null;
			}

			if (double.IsNaN(rangeMin) || double.IsNaN(rangeMax) || rangeMin >= rangeMax)
			{
				dataHisto = null;
				return null;
			}
			//#endregion

			//#region create the X scale
			//#region create the color-value-mapping-matrix
			int beginRange;
			ColorValuePair[] pixelDataMatrix;
			if (colorMap == null)
			{
				pixelDataMatrix = new ColorValuePair[2];
				pixelDataMatrix[0] = new ColorValuePair { value = double.MinValue, r = 255, g = 255, b = 255 };
				pixelDataMatrix[1] = new ColorValuePair { value = double.MaxValue, r = 0, g = 0, b = 0 };
				beginRange = 0;
			}
			else
			{
				pixelDataMatrix = new ColorValuePair[colorMap.Length + 3];
				Array.Copy(colorMap, pixelDataMatrix, colorMap.Length);
				// Special-value colors are cleared here, so calcColorData below cannot match them
				// and paints those columns through the palette instead.
				for (int k = 0; k < colorMap.Length; k++) // colors are overridden by data
				{
					pixelDataMatrix[k].r = 0;
					pixelDataMatrix[k].g = 0;
					pixelDataMatrix[k].b = 0;
				}
				// Matrix layout: the colorMap entries first, then a NaN entry, then MinValue
				// (white) and MaxValue (black). Only the first beginRange entries become fixed
				// histogram columns.
				pixelDataMatrix[colorMap.Length] = new ColorValuePair { value = double.NaN, r = 0, g = 0, b = 0 };
				pixelDataMatrix[colorMap.Length + 1] = new ColorValuePair { value = double.MinValue, r = 255, g = 255, b = 255 };
				pixelDataMatrix[colorMap.Length + 2] = new ColorValuePair { value = double.MaxValue, r = 0, g = 0, b = 0 };
				// The fixed columns are the colorMap values plus the NaN entry; binned data starts
				// right after them.
				beginRange = colorMap.Length + 1;
			}
			//#endregion

			//#region calculate dataXRes_
			// dataXRes == pixelDataMatrix.Lenght + data over the rangeMin and rangeMax based on dataXRes;
			int newDataXRange = (int)Math.Floor(rangeMax) - (int)Math.Ceiling(rangeMin) + 1;
			// The number of bins is capped at a quarter of the requested width and at one bin per
			// integer value in the range, plus the fixed columns. For example, dataXRes 400, no
			// colorMap and range 0..1000 give min(100, 0+1001) = 100, then 102 after the next
			// line.
			int newDataXRes = Math.Min(dataXRes / 4, beginRange + newDataXRange);
			newDataXRes += 2; // 1st black coloumnt and last 2 white coloumn for distance 0 and max not mapping to a plot pixel
			dataHisto = new HistoData[newDataXRes];
			int i = 0;
			for (; i < beginRange; i++)
			{
				dataHisto[i] = new HistoData(pixelDataMatrix[i].value, pixelDataMatrix[i].value, 0);
			}
			//#endregion

			//#region calculate dataHisto[i].min, dataHisto[i].max, dataHisto[i].count
			for (int n = 0; n < data_.Length; n++)
			{
				bool foundColorMatch = false;
				if (colorMap != null)
				{
					// An exact match with a colorMap value is counted in that value's fixed column
					// and never enters the range bins.
					for (i = 0; i < colorMap.Length; i++)
					{
						if (colorMap[i].value == data_[n])
						{
							dataHisto[i].count++;
							foundColorMatch = true;
							break;
						}
					}
					if (foundColorMatch)
						continue;
				}
				if (!double.IsNaN(data_[n]) && data_[n] >= rangeMin && data_[n] <= rangeMax)
				{
					// Maps a value in [rangeMin, rangeMax] to a bin after the fixed columns. For
					// example, with beginRange 0, newDataXRes 12, range 0..100 and value 50, the
					// index is 0 + (int)(11*50/100) = 5. A value equal to rangeMax lands in the
					// last column, newDataXRes-1.
					i = beginRange + (int)((newDataXRes - beginRange - 1) * (data_[n] - rangeMin) / (rangeMax - rangeMin));
					if (dataHisto[i] == null)
					{
						dataHisto[i] = new HistoData(data_[n], data_[n], 1);
					}
					else
					{
						dataHisto[i].count++;
						if (data_[n] < dataHisto[i].min)
							dataHisto[i].min = data_[n];
						if (data_[n] > dataHisto[i].max)
							dataHisto[i].max = data_[n];
					}
				}
			}
			//#endregion

			//#region calc dataHisto[i].min && dataHisto[i].max
			int maxPixelCount = 0;
			{
				//distance zero mapping to a 1.5 pixels wide and <colorCount> pixels high grey scale image not generated with this loop
				double newRangeMin = rangeMin;
				i = beginRange;
				for (; i < dataHisto.Length; i++)
				{
					// Each run of empty bins receives the span between the previous bin's max and
					// the next filled bin's min (or rangeMax), so the later per-bin division
					// always has a range to work with.
					if (dataHisto[i] == null)
					{
						double newRangeMax = rangeMax;
						int nextIndex = i + 1;
						for (; nextIndex < dataHisto.Length; nextIndex++)
						{
							if (dataHisto[nextIndex] != null)
							{
								newRangeMax = dataHisto[nextIndex].min;
								break;
							}
						}
						for (int j = i; j < nextIndex; j++)
						{
							dataHisto[j] = new HistoData(newRangeMin, newRangeMax, 0);
						}
						i = nextIndex;
						if (i < dataHisto.Length)
							newRangeMin = dataHisto[i].max;
					}
					else
					{
						newRangeMin = dataHisto[i].max;
					}
				}
				//#endregion // calculate dataHisto[i].min && dataHisto[i].max

				//#region calc dataYRes
				i = beginRange;
				for (; i < dataHisto.Length; i++)
				{
					// The count is divided by the integer width of the bin, so wide bins are not
					// drawn taller only because they cover more values. All of this is integer
					// division: a count of 5 over min 10.2 and max 12.9 gives 5/(12-10+1) = 1.
					if (dataHisto[i].count / ((int)dataHisto[i].max - (int)dataHisto[i].min + 1) > maxPixelCount)
						maxPixelCount = dataHisto[i].count / ((int)dataHisto[i].max - (int)dataHisto[i].min + 1);
				}
				if (maxPixelCount == 0)
				{
					// A result of 0 means no bin has any density; 1 keeps the later division
					// defined.
					maxPixelCount = 1; // avoid division by zero exception
				}
			}
			//#endregion

			dataXRes = newDataXRes;
			//#region create the resulting pixel matrix
			double[] newData = new double[dataXRes * dataYRes];
			i = 0;
			for (; i < dataHisto.Length; i++)
			{
				int pixelCount;
				// The column just before the range bins is drawn entirely with MinValue as a
				// separator, and it is skipped by the count-based drawing.
				if (i == beginRange - 1) // 1 black columns
				{
					for (int y = 0; y < dataYRes - 0; y++)
					{
						newData[i + y * dataXRes] = double.MinValue;
					}
					continue;
				}
				if (i < beginRange)
				{
					// Fixed columns are scaled by their share of all pixels, not by maxPixelCount.
					// A value that covers every pixel fills the full height.
					pixelCount = dataYRes * dataHisto[i].count / (xRes * yRes);
				}
				else
				{
					pixelCount = dataYRes * (dataHisto[i].count / ((int)dataHisto[i].max - (int)dataHisto[i].min + 1)) / maxPixelCount;
				}
				//#region set black points based on the value of pixelCount
				if (dataHisto[i].count > 0)
					pixelCount = Math.Max(pixelCount, 2);
				for (int j = 0; j < dataYRes - pixelCount; j++)
				{
					newData[i + j * dataXRes] = double.MinValue;
				}
				//#endregion

				//#region set white points based on the value of pixelCount
				if (pixelCount > 0)
				{
					// The two MaxValue pixels mark the top of each bar. The palette colors start
					// two rows below.
					newData[i + (dataYRes - pixelCount) * dataXRes] = double.MaxValue;
					newData[i + (dataYRes - pixelCount + 1) * dataXRes] = double.MaxValue;
				}
				//#endregion

				//#region write the colors in the matrix, based on the value of pixelCount
				for (int j = dataYRes - pixelCount + 2; j < dataYRes; j++)
				{
					newData[i + j * dataXRes] = (dataHisto[i].min + dataHisto[i].max) / 2;
				}
				//#endregion
			}
			// The -1 and null arguments inherit everything else from this channel. Id and unit
			// become Unknown and metadata is dropped, because the result is a picture, not
			// measurement data.
			var dataHistoChannel = new Channel(this, id: ChannelId.Unknown, xRes: dataXRes, yRes: dataYRes, unit: Unit.Unknown, integrationTime: -1, modulationFrequency: -1, lensIndex: -1, flags: null, sequenceCounter: -1, gain: null, data: newData, valuesToIgnore: null, metadata: new Metadata[0]);
			//#endregion // create the resulting pixel matrix
			//#endregion // create the color-value-mapping-matrix
			return dataHistoChannel.calcColorData(colorPalette, rangeMin, rangeMax, pixelDataMatrix);
		}

		/// <summary>
		/// Creates a <see cref="System.Drawing.Bitmap"/> object.
		/// </summary>
		/// <param name="colorPalette">Determines the way of coding the channel data into color. Only valid for LorvedorChannel.Type != Color.</param>
		/// <param name="rangeMin">Border to code the minimum values.</param>
		/// <param name="rangeMax">Border to code the maximum values.</param>
		/// <param name="colorMap">Array of color codes for special values. Use NaN for zero.</param>
		/// <returns></returns>
		public Bitmap? generateBmp(ColorPalette colorPalette, double rangeMin, double rangeMax,
			ColorValuePair[]? colorMap)
		{
			try
			{
				// A null color array means that color conversion failed, so no bitmap is created.
				byte[]? ba = calcColorData(colorPalette, rangeMin, rangeMax, colorMap);
				if (ba == null) return null;
				Bitmap bitmap = new Bitmap(xRes, yRes, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, xRes, yRes), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				// The copy assumes a stride of exactly 4*xRes bytes, which matches the layout
				// calcColorData produces.
				Marshal.Copy(ba, 0, bitmapData.Scan0, ba.Length);
				bitmap.UnlockBits(bitmapData);
				return bitmap;
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (OutOfMemoryException)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates a 32 bit color data array out of the image. The highest byte of the pixel data is unused and the other bytes code red, green, blue. 
		/// </summary>
		/// <param name="colorPalette">Sets the type of color scheme if channel is not a color channel.</param>
		/// <param name="rangeMin">Sets the minimum of the range of values you are converting for a non color channel.</param>
		/// <param name="rangeMax">Sets the absolute maximum of the range of values you are converting for a non color channel.</param>
		/// <param name="colorMap">Values in this color map are always mapped to specific colors (they are overridden the mapping with the channel range). NaN will not be mapped with this map. Can be null.</param>
		/// <returns></returns>
		public unsafe byte[]? calcColorData(ColorPalette colorPalette, double rangeMin, double rangeMax, ColorValuePair[]? colorMap)
		{
			try
			{
				byte[] data = new byte[4 * xRes * yRes];
				fixed (byte* bytes = data)
				fixed (double* channelData = data_)
				{
					// Each pixel is written as one int 0x00RRGGBB. Little-endian storage puts it
					// in memory as B, G, R and an unused byte, which is the layout of
					// Format32bppRgb.
					int* b = (int*)bytes;
					// Color data always goes through the id's standard palette, which is Rgb24 for
					// Color.
					if (id == ChannelId.Color)
						colorPalette = ColorPalette.Default;
					if (colorPalette == ColorPalette.Default)
						colorPalette = getStdColorPalette(id);
					if (colorPalette == ColorPalette.Rgb24)
					{
						// Rgb24 ignores the caller's range, so a packed 24-bit value passes
						// through unchanged.
						rangeMin = 0x000000;
						rangeMax = 0xffffff;
					}
					double* d = channelData;
					// The range is at least 1. For example, rangeMin 5 with rangeMax 5 or 3 gives
					// range 1, so the division below stays finite.
					double range = Math.Max(rangeMax, rangeMin + 1) - rangeMin; // rangeMax may neither be smaller nor equal to rangeMin (division by zero)
					for (int i = 0; i < (xRes * yRes); i++)
					{
						double v = *d++;
						if (double.IsNaN(v))
						{
							*b++ = 0;
							continue;
						}
						//#region test for pixel color defined in colorMap
						if (colorMap != null)
						{
							bool foundColorMatch = false;
							foreach (ColorValuePair pair in colorMap)
							{
								// Exact colorMap matches take precedence over the palette for that
								// value.
								if (pair.value == v)
								{
									*b++ = pair.r << 16 | pair.g << 8 | pair.b; // WIC format: BGR padded 
									foundColorMatch = true;
									break;
								}
							}
							if (foundColorMatch) continue;
						}
						//#endregion
						v = (v - rangeMin) / range;
						// Values outside [rangeMin, rangeMax] are clamped to the end colors.
						if (v < 0) v = 0;
						if (v > 1) v = 1;
						switch (colorPalette)
						{
							case ColorPalette.Monochrome:
								*b++ = (byte)(v * 255) << 16 | (byte)(v * 255) << 8 | (byte)(v * 255); // WIC format: BGR padded 
								break;
							case ColorPalette.Rgb24:
								*b++ = ((int)(v * 0xffffff) & 0x0ff0000)
									| ((int)(v * 0xffffff) & 0x00FF00)
									| ((int)(v * 0xffffff) & 0x0000ff); // WIC format: BGR padded 
								break;
							case ColorPalette.RedYellowGreenCyanBlue:
								{
									byte red, green, blue;
									if (v <= (1d / 3))
									{
										red = 255;
										green = (byte)(v * 255 / (1d / 3));
										blue = 0;
									}
									else if (v <= 0.5)
									{
										v -= 1d / 3;
										red = (byte)(255 - v * 255 / (1.0 / 6));
										green = 255;
										blue = 0;
									}
									else if (v <= 2d / 3)
									{
										v -= 0.5;
										red = 0;
										green = 255;
										blue = (byte)(v * 255 / (1.0 / 6));
									}
									else
									{
										v -= 2d / 3;
										red = 0;
										green = (byte)(255 - v * 255 / (1d / 3));
										blue = 255;
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.MagentaYellowGreenCyanBlue:
								{
									byte red, green, blue;
									if (v <= 0.25)
									{
										red = 255;
										green = (byte)(v * 255 * 4);
										blue = (byte)(255 - v * 255 * 4);
									}
									else if (v <= 0.5)
									{
										v -= 0.25;
										red = (byte)(255 - v * 255 * 4);
										green = 255;
										blue = 0;
									}
									else if (v <= 0.75)
									{
										v -= 0.5;
										red = 0;
										green = 255;
										blue = (byte)(v * 255 * 4);
									}
									else
									{
										v -= 0.75;
										red = 0;
										green = (byte)(255 - v * 255 * 4);
										blue = 255;
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.MagentaRedYellowGreenCyanBlue:
								{
									byte red, green, blue;
									if (v <= 0.2)
									{
										red = 255;
										green = 0;
										blue = (byte)(255 - v * 255 / 0.2);
									}
									else if (v <= 0.4)
									{
										v -= 0.2;
										red = 255;
										green = (byte)(v * 255 / 0.2);
										blue = 0;
									}
									else if (v <= 0.6)
									{
										v -= 0.4;
										red = (byte)(255 - v * 255 / 0.2);
										green = 255;
										blue = 0;
									}
									else if (v <= 0.8)
									{
										v -= 0.6;
										red = 0;
										green = 255;
										blue = (byte)(v * 255 / 0.2);
									}
									else
									{
										v -= 0.8;
										red = 0;
										green = (byte)(255 - v * 255 / 0.2);
										blue = 255;
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.WhiteMagentaYellowGreenCyanBlueBlack:
								{
									byte red, green, blue;
									if (v <= 1d / 6)
									{
										red = 255;
										green = (byte)(255 - v * 255 / (1d / 6));
										blue = 255;
									}
									else if (v <= 1d / 3)
									{
										v -= 1d / 6;
										red = 255;
										green = (byte)(v * 255 / (1d / 6));
										blue = (byte)(255 - v * 255 / (1d / 6));
									}
									else if (v <= 0.5)
									{
										v -= 1d / 3;
										red = (byte)(255 - v * 255 / (1d / 6));
										green = 255;
										blue = 0;
									}
									else if (v <= 2d / 3)
									{
										v -= 0.5;
										red = 0;
										green = 255;
										blue = (byte)(v * 255 / (1d / 6));
									}
									else if (v <= 5d / 6)
									{
										v -= 2d / 3;
										red = 0;
										green = (byte)(255 - v * 255 / (1d / 6));
										blue = 255;
									}
									else
									{
										v -= 5d / 6;
										red = 0;
										green = 0;
										blue = (byte)(255 - v * 255 / (1d / 6) * 8 / 10);
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.WhiteMagentaRedYellowGreenCyanBlueBlack:
								{
									byte red, green, blue;
									if (v <= 1d / 7)
									{
										red = 255;
										green = (byte)(255 - v * 255 / (1d / 7));
										blue = 255;
									}
									else if (v <= 2d / 7)
									{
										v -= 1d / 7;
										red = 255;
										green = 0;
										blue = (byte)(255 - v * 255 / (1d / 7));
									}
									else if (v <= 3d / 7)
									{
										v -= 2d / 7;
										red = 255;
										green = (byte)(v * 255 / (1d / 7));
										blue = 0;
									}
									else if (v <= 4d / 7)
									{
										v -= 3d / 7;
										red = (byte)(255 - v * 255 / (1d / 7));
										green = 255;
										blue = 0;
									}
									else if (v <= 5d / 7)
									{
										v -= 4d / 7;
										red = 0;
										green = 255;
										blue = (byte)(v * 255 / (1d / 7));
									}
									else if (v <= 6d / 7)
									{
										v -= 5d / 7;
										red = 0;
										green = (byte)(255 - v * 255 / (1d / 7));
										blue = 255;
									}
									else
									{
										v -= 6d / 7;
										red = 0;
										green = 0;
										blue = (byte)(255 - v * 255 / (1d / 7) * 7 / 10);
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.SaturationHueHueValue:
								{
									byte red, green, blue;
									if (v <= 1d / 16)
									{
										// The first sixteenth of the range raises saturation from
										// 0.2 on pink hue 340. The middle part sweeps hue from 340
										// down to 20. The last eighth darkens value from 1.0
										// toward 0.3.
										hsvToRgb(340.0, 0.2 + v * 0.8 / (1d / 8), 1.0, out red, out green, out blue);
									}
									else if (v <= 7d / 8)
									{
										v -= 1d / 16;
										hsvToRgb(340.0 - v * 320 / (13d / 16), 1.0, 1.0, out red, out green, out blue);
									}
									else
									{
										v -= 7d / 8;
										hsvToRgb(20.0, 1.0, 1.0 - v * 0.7 / (1d / 8), out red, out green, out blue);
									}
									*b++ = red << 16 | green << 8 | blue; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.RedOrangeGreen:
								{
									byte red, green;
									if (v <= 0.5)
									{
										red = 255;
										green = (byte)(v * 255 / 0.75);
									}
									else
									{
										v -= 0.5;
										red = (byte)(255 - v * 255 / 0.5);
										green = 170;
									}
									*b++ = red << 16 | green << 8 | 0; // WIC format: BGR padded 
								};
								break;
							case ColorPalette.GreenOrangeRed:
								{
									byte red, green;
									if (v <= 0.5)
									{
										red = (byte)(v * 255 / 0.5);
										green = 170;
									}
									else
									{
										v -= 0.5;
										red = 255;
										green = (byte)(170 - v * 255 / 0.75);
									}
									*b++ = red << 16 | green << 8 | 0; // WIC format: BGR padded 
								};
								break;
						}
					}
				}
				return data;
			}
			catch (OutOfMemoryException)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns a cut-out of the channels reduced to the given ROI.
		/// </summary>
		/// <param name="channels">Specifies the channels.</param>
		/// <param name="roiResX">Horizontal ROI resolution</param>
		/// <param name="roiResY">Vertical ROI resolution</param>
		/// <returns>the cut out channel</returns>
		public static List<Channel> cutToRoi(IEnumerable<Channel> channels, int roiResX, int roiResY)
		{
			// Count enumerates the sequence once to size the list, then again in the loop.
			List<Channel> result = new List<Channel>(channels.Count());
			foreach (Channel channel in channels)
				result.Add(channel.cutToRoi(roiResX, roiResY));
			return result;
		}

		/// <summary>
		/// Returns a cut-out of the channels reduced to the given ROI.
		/// </summary>
		/// <param name="channels">Specifies the channels.</param>
		/// <param name="roiStartX">Horizontal ROI start position</param>
		/// <param name="roiStartY">Vertical ROI start position</param>
		/// <param name="roiEndX">Horizontal ROI end position</param>
		/// <param name="roiEndY">Vertical ROI end position</param>
		/// <returns>the cut out channel</returns>
		public static List<Channel> cutToRoi(IEnumerable<Channel> channels, int roiStartX, int roiStartY, int roiEndX, int roiEndY)
		{
			List<Channel> result = new List<Channel>(channels.Count());
			foreach (Channel channel in channels)
				result.Add(channel.cutToRoi(roiStartX, roiStartY, roiEndX, roiEndY));
			return result;
		}

		private static void hsvToRgb(double hue, double saturation, double value, out byte r, out byte g, out byte b)
		{
			while (hue < 0) hue += 360;
			while (hue > 360) hue -= 360;
			// h selects one of six 60-degree sectors and f is the position inside it. For example,
			// hue 150 gives h 2 and f 0.5.
			int h = (Convert.ToInt32(Math.Floor(hue / 60))) % 6;
			double f = hue / 60 - Math.Floor(hue / 60);
			value *= 255;
			int v = Convert.ToInt32(value);
			int p = Convert.ToInt32(value * (1 - saturation));
			int q = Convert.ToInt32(value * (1 - f * saturation));
			int t = Convert.ToInt32(value * (1 - (1 - f) * saturation));
			if (h == 0)
			{
				r = (byte)v;
				g = (byte)t;
				b = (byte)p;
			}
			else if (h == 1)
			{
				r = (byte)q;
				g = (byte)v;
				b = (byte)p;
			}
			else if (h == 2)
			{
				r = (byte)p;
				g = (byte)v;
				b = (byte)t;
			}
			else if (h == 3)
			{
				r = (byte)p;
				g = (byte)q;
				b = (byte)v;
			}
			else if (h == 4)
			{
				r = (byte)t;
				g = (byte)p;
				b = (byte)v;
			}
			else
			{
				r = (byte)v;
				g = (byte)p;
				b = (byte)q;
			}
		}

		/// <summary>
		/// Returns the <see cref="ColorPalette"/> that is used to visualize a channel. The result depends on the channel id.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static ColorPalette getStdColorPalette(ChannelId id)
		{
			switch (id)
			{
				// Distance and coordinate-like ids use the rainbow palette. Color uses Rgb24.
				// Unknown returns Default, which calcColorData leaves unresolved and so writes no
				// pixels.
				case ChannelId.Distance:
				case ChannelId.X:
				case ChannelId.Y:
				case ChannelId.Z:
				case ChannelId.Phase:
				case ChannelId.Test:
					return ColorPalette.RedYellowGreenCyanBlue;
				case ChannelId.Unknown:
					return ColorPalette.Default;
				case ChannelId.Color:
					return ColorPalette.Rgb24;
				default:
					return ColorPalette.Monochrome;
			}
		}

		/// <summary>
		/// Creates a ne channel, which is mirrored at YZ plane.
		/// </summary>
		///
		/// <returns> the mirrored channel
		/// </returns>
		public Channel mirrorAtYZPlane()
		{
			double[] dataNew = new double[data_.Length];
			// Mirroring an X channel also negates its values, because the X coordinate changes
			// sign.
			if (id == ChannelId.X)
			{
				for (int y = 0; y < yRes; y++)
				{
					for (int x = 0; x < xRes / 2; x++)
					{
						dataNew[x + y * xRes] = -data_[xRes - 1 - x + y * xRes];
						dataNew[xRes - 1 - x + y * xRes] = -data_[x + y * xRes];
					}
				}
			}
			else
			{
				for (int y = 0; y < yRes; y++)
				{
					for (int x = 0; x < xRes / 2; x++)
					{
						dataNew[x + y * xRes] = data_[xRes - 1 - x + y * xRes];
						dataNew[xRes - 1 - x + y * xRes] = data_[x + y * xRes];
					}
				}
			}
			// Metadata is mirrored into a new array, which the new channel receives.
			Metadata[] metadataNew = new Metadata[metadata_.Length];
			for (int i = 0; i < metadata_.Length; i++)
				metadataNew[i] = metadata_[i].mirrorAtYZPlane(xRes);
			return new Channel(this, data: dataNew, metadata: metadataNew);
		}

		/// <summary>
		/// Creates a new channel, which is rotated 180° around Z
		/// </summary>
		/// <returns> the rotated channel
		/// </returns>
		public Channel rotate180AroundZ()
		{
			double[] dataNew = new double[data_.Length];
			// Reversing the flat index rotates the image by 180 degrees. X and Y values are
			// negated, because both coordinates change sign under this rotation.
			if (id == ChannelId.X || id == ChannelId.Y)
			{
				for (int i = 0; i < (xRes * yRes) / 2; i++)
				{
					dataNew[i] = -data_[xRes * yRes - 1 - i];
					dataNew[xRes * yRes - 1 - i] = -data_[i];
				}
			}
			else
			{
				for (int i = 0; i < (xRes * yRes) / 2; i++)
				{
					dataNew[i] = data_[xRes * yRes - 1 - i];
					dataNew[xRes * yRes - 1 - i] = data_[i];
				}
			}
			Metadata[] metadataNew = new Metadata[metadata_.Length];
			for (int i = 0; i < metadata_.Length; i++)
				metadataNew[i] = metadata_[i].rotate180AroundZ(xRes, yRes);
			return new Channel(this, data: dataNew, metadata: metadataNew);
		}
		#endregion

		#region public static methods

		/// <summary>
		/// This method uses code from the LORVEDOR reference implementation: lorvedorTofApiCapability.c
		/// </summary>
		/// <param name="phase"></param>
		/// <param name="phase0"></param>
		/// <param name="phase90"></param>
		/// <param name="phase180"></param>
		/// <param name="phase270"></param>
		public static void phaseAmpFromRaw(Channel phase0, Channel phase90, Channel phase180, Channel phase270, out Channel phase, out Channel amp)
		{
			double max1PerPeriod = 7494.81145;
			if (phase0.modulationFrequency != 0)
				max1PerPeriod = 149896229 / (phase0.modulationFrequency / 1000.0);
			// Both outputs take their size and all measurement properties from phase0. The other
			// three inputs must have at least as many pixels.
			phase = new Channel(null, id: ChannelId.Phase, xRes: phase0.xRes, yRes: phase0.yRes, unit: Unit.UnitLess, integrationTime: phase0.integrationTime, modulationFrequency: phase0.modulationFrequency, lensIndex: phase0.lensIndex, flags: phase0.flags, sequenceCounter: phase0.sequenceCounter, gain: phase0.gain, data: new double[phase0.xRes * phase0.yRes]);
			amp = new Channel(null, id: ChannelId.Amplitude, xRes: phase0.xRes, yRes: phase0.yRes, unit: Unit.UnitLess, integrationTime: phase0.integrationTime, modulationFrequency: phase0.modulationFrequency, lensIndex: phase0.lensIndex, flags: phase0.flags, sequenceCounter: phase0.sequenceCounter, gain: phase0.gain, data: new double[phase0.xRes * phase0.yRes]);
			for (int i = 0; i < phase0.data_.Length; i++)
			{
				double tmpAngle1 = phase180.data_[i] - phase0.data_[i];
				double tmpAngle2 = phase270.data_[i] - phase90.data_[i];
				// Atan2 returns -PI..PI. Adding PI shifts this to 0..2PI, which is then scaled
				// linearly to 0..max1PerPeriod. For example, an angle of 0 maps to half of
				// max1PerPeriod.
				phase.data_[i] = ((Math.Atan2(tmpAngle1, tmpAngle2) + Math.PI) * max1PerPeriod / (2 * Math.PI));
				// The amplitude is the length of the (phase180-phase0, phase270-phase90) vector.
				// For example, differences of 3 and 4 give 5.
				amp.data_[i] = Math.Sqrt(tmpAngle1 * tmpAngle1 + tmpAngle2 * tmpAngle2);
			}
		}

		#endregion

		#region private methods
		internal Channel alignWhiteWall()
		{
			// softalign, a sloppy work around to scatter problems
			// by using a white wall as a target 
			// clac offset
			double offSet = 0;

			// The offset is the mean of the four center pixels, so xRes and yRes must each be at
			// least 2.
			offSet += this.data_[(xRes / 2) + (yRes / 2) * xRes];
			offSet += this.data_[((xRes / 2) - 1) + (yRes / 2) * xRes];
			offSet += this.data_[(xRes / 2) + ((yRes / 2) - 1) * xRes];
			offSet += this.data_[((xRes / 2) - 1) + ((yRes / 2) - 1) * xRes];
			offSet /= 4;

			// recalc values
			double[] data = new double[xRes * yRes];
			// yAxsis values
			for (int x = 0; x < yRes; x++)
			{
				// Here x runs over rows and y over columns. xOffSet is the mean of the two center
				// columns in this row, and yOffSet the mean of the two center rows in this column.
				double xOffSet = (this.data_[(xRes / 2) + x * xRes] + this.data_[((xRes / 2) - 1) + x * xRes]) / 2;
				for (int y = 0; y < xRes; y++)
				{
					// xAxsis values shift data
					int index = y + x * xRes;
					double yOffSet = (this.data_[y + (yRes / 2) * xRes] + this.data_[y + ((yRes / 2) - 1) * xRes]) / 2;
					// The row and column offsets are each taken relative to the center value and
					// subtracted, along with the center value itself.
					data[index] = this.data_[index]
								- (yOffSet - offSet) - (xOffSet - offSet) - offSet;

					// Exact results of 1.0, 0.0 and -1.0 are nudged by 0.0001, because -1.0 is
					// treated as an error value.
					if (data[index] == 1.0)
						data[index] = 1.0001;
					if (data[index] == 0.0)
						data[index] = 0.0001;
					if (data[index] == -1.0)
						data[index] = -1.0001; // bugfix -1.0 = error
				}
			}
			return new Channel(this, data: data);
		}

		/// <summary>
		/// Undistorts the image based on a UndistortionMap.
		/// </summary>
		/// <param name="undistortionMap"></param>
		/// <returns></returns>
		internal Channel undistort(UndistortionMap undistortionMap)
		{
			double[] dataNew = new double[xRes * yRes];
			for (int i = 0; i < xRes * yRes; i++)
			{
				// Each output pixel takes the source pixel given by the map's x,y pair. Entries
				// outside the image leave the pixel at 0.
				ushort x = undistortionMap.xyMap[2 * i + 0];
				ushort y = undistortionMap.xyMap[2 * i + 1];
				if (x < xRes && y < yRes)
					dataNew[i] = data[x + y * xRes];
			}
			return new Channel(this, data: dataNew);
		}
		#endregion

		#region C interface

		internal unsafe ChannelC* toChannelC()
		{
			// The returned block and its data and metadata buffers are unmanaged. The caller owns
			// them until freeChannelC releases them.
			ChannelC* channelC = (ChannelC*)Marshal.AllocHGlobal(sizeof(ChannelC));
			(*channelC).id = id;
			(*channelC).xRes = (ushort)xRes;
			(*channelC).yRes = (ushort)yRes;
			(*channelC).dataFormat = DataFormat.Float64;
			(*channelC).unit = unit;
			(*channelC).integrationTime = (uint)integrationTime;
			(*channelC).modulationFrequency = (uint)modulationFrequency;
			(*channelC).lensIndex = (byte)lensIndex;
			(*channelC).flags = flags;
			(*channelC).sequenceCounter = (byte)sequenceCounter;
			(*channelC).gain = gain;
			(*channelC).dataLen = (uint)(data_.Length * sizeof(double));
			(*channelC).metadataLen = (uint)(metadata_.Length);
			// An empty channel is sent as a null data pointer with dataLen 0.
			if (data_.Length == 0)
				(*channelC).data = null;
			else
			{
				(*channelC).data = (byte*)Marshal.AllocHGlobal(data_.Length * sizeof(double));
				double* channelData = (double*)(*channelC).data;
				foreach (double d in data_)
					*channelData++ = d;
			}
			if (metadata_.Length == 0)
				(*channelC).metadata = null;
			else
			{
				(*channelC).metadata = (MetadataC**)Marshal.AllocHGlobal(metadata_.Length * sizeof(MetadataC*));
				for (int i = 0; i < metadata_.Length; i++)
					(*channelC).metadata[i] = metadata_[i].toMetadataC();
			}
			return channelC;
		}

		[Obsolete("fix me by calling channel.freeMetadataC")]
		internal unsafe void freeChannelC(ChannelC* channelC)
		{
			// Releases data, the metadata pointer array and the struct itself, in that order,
			// because the struct must still be readable while its fields are freed.
			Marshal.FreeHGlobal((IntPtr)(*channelC).data);
			(*channelC).data = null;
			Marshal.FreeHGlobal((IntPtr)(*channelC).metadata);
			(*channelC).metadata = null;
			Marshal.FreeHGlobal((IntPtr)channelC);
			channelC = null;
		}

		#endregion

		/// <summary>
		/// Attaches the class parameters before beeing evaluated by the line chart.
		/// </summary>
		public class HistoData
		{
			/// <summary>
			/// Defines the class min parameter.
			/// </summary>
			public double min;
			/// <summary>
			/// Defines the class max parameter.
			/// </summary>
			public double max;
			/// <summary>
			/// Defines the class count parameter.
			/// </summary>
			public int count;
			/// <summary>
			/// HistoData constructor.
			/// </summary>
			/// <param name="minInit">The value of the min class member.</param>
			/// <param name="maxInit">The value of the max class member.</param>
			/// <param name="countInit">The value of the count class member.</param>
			public HistoData(double minInit, double maxInit, int countInit)
			{
				min = minInit;
				// These fields are set by the histogram code and changed afterward, so they are
				// not read-only.
				max = maxInit;
				count = countInit;
			}
		}
	}
}
