/*
 * Builds new pixel channels from existing ones: four raw phase samples become phase and amplitude,
 * several equal-sized channels are tiled into one image, an image is mirrored left-right or
 * rotated by 180 degrees, or pixels are gathered through an undistortion map. Most methods pick a
 * typed loop by testing the runtime type of data_ (undistort goes by element size), run it once
 * and then jump to a shared label or return that builds the result channel. Input pixel arrays are
 * only read, never written. The mirror and rotation methods negate values of X channels (and, for
 * rotation, Y channels) and pass each metadata entry through the matching transform, while
 * alignWhiteWall hands back the channel itself.
 */
using ZalneDex;
using JalveTia.C;
using static JalveTia.StaticClasses.Invalidation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalveTia.Classes {
  /// <summary>
  /// Generic implementation for a pixel channel.
  /// </summary>
  /// <typeparam name="TPix">Pixel data type</typeparam>
  public partial class Channel<TPix> : Channel where TPix : struct {
    /// <summary>
    /// Convert raw data to phase & amplitude.
    /// </summary>
    public static void phaseAmpFromRaw(Channel<TPix> phase0, Channel<TPix> phase90, Channel<TPix> phase180, Channel<TPix> phase270, out Channel<double> phase, out Channel<double> phaseAlt, out Channel<double> amp) {
      double phaseLength = 7494.81145d;
      if (phase0.modulationFrequency != 0) {
        // The frequency is divided by 1000 before the division. For example, 30000000 becomes
        // 30000, giving phaseLength = 149896229 / 30000 ≈ 4996.54.
        phaseLength = 149896229 / (phase0.modulationFrequency / 1000d);
      }

      // All three outputs are sized from phase0 alone, and the loops index the other three inputs
      // with the same indices. So phase90, phase180 and phase270 must hold at least as many
      // elements as phase0.data_. Any element no branch writes stays 0.
      double[] phaseData    = new double[phase0.xRes * phase0.yRes];
      double[] phaseAltData = new double[phase0.xRes * phase0.yRes];
      double[] ampData      = new double[phase0.xRes * phase0.yRes];

      // Branches are tried in order. The first whose array type matches and whose four arrays are
      // non-null runs, then jumps to finalize. The ushort, byte and int branches also require TPix
      // to be that type, while short, float, double, sbyte and uint check only data_. If no branch
      // runs, the outputs are built from all-zero arrays.
      if (phase0.data_ is ushort[] && typeof(TPix) == typeof(ushort)) {
        // Going through object lets a TPix[] be cast to a concrete array type. The other three
        // inputs are cast the same way, so each must hold phase0's element type.
        ushort[] data0 = (ushort[])(object)phase0.data_;
        ushort[] data90 = (ushort[])(object)phase90.data_;
        ushort[] data180 = (ushort[])(object)phase180.data_;
        ushort[] data270 = (ushort[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            // i_ and q_ are differences of opposite samples: s180 - s0 and s270 - s90. Casting the
            // first operand makes each subtraction happen in double.
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            // Atan2 returns (-π, π]. Adding π and scaling by phaseLength/2π maps this to (0,
            // phaseLength]. With i_=0 and q_=1, Atan2 is 0, giving phaseLength/2. With i_=1 and
            // q_=0, it is π/2, giving 0.75·phaseLength. Four equal samples give Atan2(0,0)=0, so
            // phase is phaseLength/2 and amplitude is 0.
            phaseData[i]    = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            // phaseAlt swaps the Atan2 arguments. For i_=1 and q_=0, Atan2(0,1)=0 gives
            // phaseLength/2, where phase gave 0.75·phaseLength. Only the ushort and short branches
            // fill phaseAltData; for every other element type it stays all zeros.
            phaseAltData[i] = (Math.Atan2(q_, i_) + Math.PI) * phaseLength / (2 * Math.PI);
            // Amplitude is the length of (i_, q_) in sample units and is not scaled by
            // phaseLength: i_=3 and q_=4 give 5.
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          // Jumping straight to finalize keeps the later type tests from running. If one of the
          // four arrays is null, control instead falls through to the next type test.
          goto finalize;
        }
      }
      // Unlike the ushort branch, this branch does not compare TPix, so only data_'s runtime type
      // decides.
      if (phase0.data_ is short[]) {
        short[] data0 = (short[])(object)phase0.data_;
        short[] data90 = (short[])(object)phase90.data_;
        short[] data180 = (short[])(object)phase180.data_;
        short[] data270 = (short[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i]    = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            phaseAltData[i] = (Math.Atan2(q_, i_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      // From this branch on, only phaseData and ampData are written.
      if (phase0.data_ is byte[] && typeof(TPix) == typeof(byte)) {
        byte[] data0 = (byte[])(object)phase0.data_;
        byte[] data90 = (byte[])(object)phase90.data_;
        byte[] data180 = (byte[])(object)phase180.data_;
        byte[] data270 = (byte[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      // The difference is taken in double, so extreme ints cannot overflow. For example,
      // 2147483647 - (-2147483648) gives 4294967295 exactly.
      if (phase0.data_ is int[] && typeof(TPix) == typeof(int)) {
        int[] data0 = (int[])(object)phase0.data_;
        int[] data90 = (int[])(object)phase90.data_;
        int[] data180 = (int[])(object)phase180.data_;
        int[] data270 = (int[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      if (phase0.data_ is float[]) {
        float[] data0 = (float[])(object)phase0.data_;
        float[] data90 = (float[])(object)phase90.data_;
        float[] data180 = (float[])(object)phase180.data_;
        float[] data270 = (float[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      if (phase0.data_ is double[]) {
        double[] data0 = (double[])(object)phase0.data_;
        double[] data90 = (double[])(object)phase90.data_;
        double[] data180 = (double[])(object)phase180.data_;
        double[] data270 = (double[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            // The inputs are already double, so no cast is needed for the subtraction.
            double i_ = data180[i] - data0[i];
            double q_ = data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      if (phase0.data_ is sbyte[]) {
        sbyte[] data0 = (sbyte[])(object)phase0.data_;
        sbyte[] data90 = (sbyte[])(object)phase90.data_;
        sbyte[] data180 = (sbyte[])(object)phase180.data_;
        sbyte[] data270 = (sbyte[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }
      if (phase0.data_ is uint[]) {
        uint[] data0 = (uint[])(object)phase0.data_;
        uint[] data90 = (uint[])(object)phase90.data_;
        uint[] data180 = (uint[])(object)phase180.data_;
        uint[] data270 = (uint[])(object)phase270.data_;

        if (data0 != null && data90 != null && data180 != null && data270 != null) {
          for (int i = 0; i < phase0.data_.Length; i++) {
            // Because the first operand is converted to double, uint samples 100 and 300 give -200
            // instead of a wrapped unsigned value.
            double i_ = (double)data180[i] - data0[i];
            double q_ = (double)data270[i] - data90[i];
            phaseData[i] = (Math.Atan2(i_, q_) + Math.PI) * phaseLength / (2 * Math.PI);            
            ampData[i] = Math.Sqrt(i_ * i_ + q_ * q_);
          }
          goto finalize;
        }
      }

    // Every branch and the fall-through reach this label. All three channels copy resolution,
    // integration time, modulation frequency, lens index, flags, sequence counter and gain from
    // phase0 only. They are marked UnitLess and Float64 with a full min/max range and empty double
    // and Reason arrays.
    finalize:
      phase    = new Channel<double>(null, ChannelId.Phase, phase0.xRes, phase0.yRes, Unit.UnitLess, phase0.integrationTime, phase0.modulationFrequency, phase0.lensIndex, phase0.flags, phase0.sequenceCounter, phase0.gain, phaseData,    DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Reason[0], null);
      // phaseAlt carries the same ChannelId.Phase as phase, so the id alone does not tell the two
      // apart.
      phaseAlt = new Channel<double>(null, ChannelId.Phase, phase0.xRes, phase0.yRes, Unit.UnitLess, phase0.integrationTime, phase0.modulationFrequency, phase0.lensIndex, phase0.flags, phase0.sequenceCounter, phase0.gain, phaseAltData, DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Reason[0], null);
      amp      = new Channel<double>(null, ChannelId.Amplitude, phase0.xRes, phase0.yRes, Unit.UnitLess, phase0.integrationTime, phase0.modulationFrequency, phase0.lensIndex, phase0.flags, phase0.sequenceCounter, phase0.gain, ampData,      DataFormat.Float64, MinMaxRange<double>.fullRange(), new double[0], new Reason[0], null);
    }

    /// <summary>
    /// Combines channels to a new one
    /// </summary>
    /// <param name="channels">Channels to combine</param>
    /// <param name="channelsPerRow">Number of channels placed side by side in one row</param>
    /// <returns>Combined channels</returns>
    public static Channel combine(IEnumerable<Channel<TPix>> channels, int channelsPerRow) {
      // A channelsPerRow larger than the channel count is rejected, so the first tile row is
      // always completely filled.
      if (channelsPerRow > channels.Count()) {
        throw new ArgumentException(string.Format("Invalid channelsPerRow: {0}, channels count: {1}", channelsPerRow, channels.Count()));
      }

      // A single channel is returned as the same instance. This happens before the compatibility
      // check, and its id is not changed to Custom01.
      if (channels.Count() == 1) {
        return channels.ElementAt(0);
      }

      // channelRef starts with Unknown id and unit, -1 numbers and null. Each channel is passed to
      // its check, and afterwards its xRes, yRes and pxType serve as the common tile size and
      // element type.
      ChannelRef channelRef = new ChannelRef(ChannelId.Unknown, Unit.Unknown, -1, -1, -1, -1, null);

      // just check if all channels are compatible
      foreach(Channel channel in channels) {
        // Any channel that fails the check aborts with ArgumentException before the combined array
        // is allocated.
        if (!channelRef.check(channel)) {
          throw new ArgumentException(string.Format("Channel {0} is not compatible to combine!", channel));
        }
      }

      // Example: five 320x240 channels with channelsPerRow 2 give combinedXRes 640 and rows =
      // ceil(5 / 2.0) = 3, so combinedYRes is 720. The double division lets Ceiling count the
      // partial last row, where integer division would give 2.
      int combinedXRes = channelRef.xRes * channelsPerRow;
      int rows         = (int)Math.Ceiling(channels.Count() / (double)channelsPerRow);
      int combinedYRes = channelRef.yRes * rows;

      try {
        // The array is created with channelRef.pxType. The cast to TPix[] in the returned channel
        // succeeds only when that type is TPix.
        Array combinedData = Array.CreateInstance(channelRef.pxType, combinedXRes * combinedYRes);
        // Buffer.BlockCopy takes offsets and counts in bytes, so each is scaled by the element
        // size. For ushort this is 2, and a 320-pixel scanline is 640 bytes.
        int   pxSize       = System.Runtime.InteropServices.Marshal.SizeOf(channelRef.pxType);
        int   Y            = 0;
        // Output is written scanline by scanline: for tile row r and scanline i, the i-th line of
        // each channel in that row is appended in turn. Y counts elements written so far, not
        // rows. The tiles after the last channel in the last row stay zero.
        for (int r = 0; r < rows; r++) {
          for (int i = 0; i < channelRef.yRes; i++) {
            for (int c = 0; c < channelsPerRow; c++) {
              if (c + r * channelsPerRow < channels.Count()) {
                // Tiles are taken in row-major order. With 2 per row, channel index 3 lands in
                // tile row 1, column 1.
                Channel<TPix> tmp = channels.ElementAt(c + r * channelsPerRow);
                // The source offset is the start of scanline i in bytes, and the destination
                // offset is Y elements in bytes. Example with ushort and xRes 320, scanline 2 of
                // tile c=1 in row 0: Y = 2·2·320 + 320 = 1600, so the copy starts at byte 3200.
                Buffer.BlockCopy(tmp.data_, pxSize * i * channelRef.xRes, combinedData, pxSize * Y, pxSize * channelRef.xRes);
              }
              // Y advances even for an empty tile slot, which keeps later scanlines aligned and
              // leaves that slot zero-filled.
              Y += channelRef.xRes;
            }
          }
        }

        // The result takes the first channel as template and gets ChannelId.Custom01 with unknown
        // unit and format.
        Channel<TPix> channel = channels.ElementAt(0);
        return new Channel<TPix>(channel, ChannelId.Custom01, combinedXRes, combinedYRes, Unit.Unknown, -1, -1, -1, null, -1, null, (TPix[])combinedData, DataFormat.Unknown, null, null, null, null);
      } catch (OutOfMemoryException) {
        // not enough memory to concat all channels, use only the first channel
        return channels.ElementAt(0);
      }
    }

    /// <summary>
    /// Returns a copy mirrored left-right: pixel (x, y) moves to (xRes-1-x, y). X channels also
    /// have their values negated; every other id only moves values. Unsupported element types throw
    /// NotSupportedException.
    /// </summary>
    public override Channel mirrorAtYZPlane() {
      Array data = Array.CreateInstance(pxType, xRes * yRes);

      // X data is accepted only as short, int, float, double or sbyte. ushort, byte or uint X data
      // reaches the throw below.
      if (this.id == ChannelId.X) {
        if (this.data_ is short[]) {
          short[] source = (short[])(object)this.data_;
          short[] target = (short[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              // Each iteration writes a pixel and its partner, so only half the width is looped;
              // an odd width's middle column is its own partner.
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                // Example with xRes 4: x=0 writes target[0] = -source[3] and target[3] =
                // -source[0]; x=1 writes target[1] = -source[2] and target[2] = -source[1]. The
                // (short) cast is needed because unary minus on a short yields an int.
                target[x + y * xRes] = (short)-source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = (short)-source[x + y * xRes];
              }
            }
            // The jump skips the remaining type tests, the throw and the whole non-X block.
            goto outerLoop;
          }
        }
        if (this.data_ is int[]) {
          int[] source = (int[])(object)this.data_;
          int[] target = (int[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = -source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = -source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is float[]) {
          float[] source = (float[])(object)this.data_;
          float[] target = (float[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = -source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = -source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is double[]) {
          double[] source = (double[])(object)this.data_;
          double[] target = (double[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = -source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = -source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is sbyte[]) {
          sbyte[] source = (sbyte[])(object)this.data_;
          sbyte[] target = (sbyte[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = (sbyte)-source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = (sbyte)-source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }

        // Reached when data_ matches none of the listed types. This includes a null data_, since
        // "is" is false for null.
        throw new NotSupportedException(Utils.prename(string.Format("pixel data format not supported: {0}", pxType), "mirrorAtYZPlane"));
      }

      {
        // I must be flipped
        if (this.data_ is ushort[]) {
          // For any id other than X, values are moved without a sign change, so unsigned types
          // such as ushort, byte and uint are accepted here too.
          ushort[] source = (ushort[])(object)this.data_;
          ushort[] target = (ushort[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is short[]) {
          short[] source = (short[])(object)this.data_;
          short[] target = (short[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is byte[]) {
          byte[] source = (byte[])(object)this.data_;
          byte[] target = (byte[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is int[]) {
          int[] source = (int[])(object)this.data_;
          int[] target = (int[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is float[]) {
          float[] source = (float[])(object)this.data_;
          float[] target = (float[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is double[]) {
          double[] source = (double[])(object)this.data_;
          double[] target = (double[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is sbyte[]) {
          sbyte[] source = (sbyte[])(object)this.data_;
          sbyte[] target = (sbyte[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        if (this.data_ is uint[]) {
          uint[] source = (uint[])(object)this.data_;
          uint[] target = (uint[])(object)data;

          if (source != null && target != null) {
            for (int y = 0; y < yRes; y++) {
              for (int x = 0; x < (xRes + 1) / 2; x++) {
                target[x + y * xRes] = source[xRes - 1 - x + y * xRes];
                target[xRes - 1 - x + y * xRes] = source[x + y * xRes];
              }
            }
            goto outerLoop;
          }
        }
        // Reached for ids other than X whose data_ is null or has an element type not listed
        // above.
        throw new NotSupportedException(Utils.prename(string.Format("pixel data format not supported: {0}", pxType), "mirrorAtYZPlane"));
      }

    // The metadata is mirrored into a new array, which the returned copy receives.
    outerLoop:
      var metadataNew = new Metadata[metadata_.Length];
      // metadataNew gets one entry per metadata_ entry, in the same order. Each entry comes from
      // that entry's own mirrorAtYZPlane, given the image width.
      for (int i = 0; i < metadata_.Length; i++) {
        metadataNew[i] = metadata_[i].mirrorAtYZPlane(xRes);
      }

      // The returned channel uses this as its template and receives the mirrored data and
      // metadata. The cast to TPix[] succeeds only when pxType is TPix.
      return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null, (TPix[])data, DataFormat.Unknown, null, null, null, metadataNew);
    }

    /// <summary>
    /// Reversing the flat index rotates the image: i = x + y·xRes maps to xRes·yRes-1-i =
    /// (xRes-1-x) + (yRes-1-y)·xRes, which flips both axes. X and Y channels also have their values
    /// negated; other ids only move values.
    /// </summary>
    public override Channel rotate180AroundZ() {
      Array data = Array.CreateInstance(pxType, xRes * yRes);

      // X and Y data is accepted only as short, int, float, double or sbyte. Other element types
      // reach the throw below.
      if (id == ChannelId.X || id == ChannelId.Y) {
        if (this.data_ is short[]) {
          short[] source = (short[])(object)this.data_;
          short[] target = (short[])(object)data;

          if (source != null && target != null) {
            // This swaps index i with its mirror xRes*yRes-1-i, so half the pixel count is enough.
            // For example, a 4x2 image swaps 0↔7, 1↔6, 2↔5 and 3↔4; a 3x3 image's middle pixel 4
            // is its own mirror.
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              // The (short) cast is needed because negating a short yields an int.
              target[i] = (short)-source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = (short)-source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is int[]) {
          int[] source = (int[])(object)this.data_;
          int[] target = (int[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = -source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = -source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is float[]) {
          float[] source = (float[])(object)this.data_;
          float[] target = (float[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = -source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = -source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is double[]) {
          double[] source = (double[])(object)this.data_;
          double[] target = (double[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = -source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = -source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is sbyte[]) {
          sbyte[] source = (sbyte[])(object)this.data_;
          sbyte[] target = (sbyte[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = (sbyte)-source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = (sbyte)-source[i];
            }
            goto outerLoop;
          }
        }

        // Reached for X or Y channels whose data_ is null or of an unlisted type.
        throw new NotSupportedException(Utils.prename(string.Format("pixel data format not supported: {0}", pxType), "rotate180AroundZ"));
      }

      {
        // I must be rotated
        if (this.data_ is ushort[]) {
          // For any id other than X or Y, values are moved unchanged, so unsigned element types
          // are accepted as well.
          ushort[] source = (ushort[])(object)this.data_;
          ushort[] target = (ushort[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is short[]) {
          short[] source = (short[])(object)this.data_;
          short[] target = (short[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is byte[]) {
          byte[] source = (byte[])(object)this.data_;
          byte[] target = (byte[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is int[]) {
          int[] source = (int[])(object)this.data_;
          int[] target = (int[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is float[]) {
          float[] source = (float[])(object)this.data_;
          float[] target = (float[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is double[]) {
          double[] source = (double[])(object)this.data_;
          double[] target = (double[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is sbyte[]) {
          sbyte[] source = (sbyte[])(object)this.data_;
          sbyte[] target = (sbyte[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }
        if (this.data_ is uint[]) {
          uint[] source = (uint[])(object)this.data_;
          uint[] target = (uint[])(object)data;

          if (source != null && target != null) {
            for (int i = 0; i < (xRes * yRes + 1) / 2; i++) {
              target[i] = source[xRes * yRes - 1 - i];
              target[xRes * yRes - 1 - i] = source[i];
            }
            goto outerLoop;
          }
        }

        // Reached for other ids whose data_ is null or has an unlisted element type.
        throw new NotSupportedException(Utils.prename(string.Format("pixel data format not supported: {0}", pxType), "rotate180AroundZ"));
      }

    outerLoop:
      var metadataNew = new Metadata[metadata_.Length];
      for (int i = 0; i < metadata_.Length; i++) {
        // Each metadata entry is rotated with both the width and the height, because the flip
        // covers both axes.
        metadataNew[i] = metadata_[i].rotate180AroundZ(xRes, yRes);
      }

      // Like the mirror, the result takes this as its template and receives the rotated data and
      // metadata.
      return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null, (TPix[])data, DataFormat.Unknown, null, null, null, metadataNew);
    }

    /// <summary>
    /// Returns the same instance without copying, so changes made through the result also affect
    /// this channel.
    /// </summary>
    public override Channel alignWhiteWall() {
      return this;
    }

    /// <summary>
    /// For each destination pixel i, xyMap holds the source x at index 2*i and the source y at
    /// index 2*i+1. The branch is picked by element size only, so arrays of the same width share
    /// one loop through a reinterpreting pointer.
    /// </summary>
    public override unsafe Channel undistort(UndistortionMap undistortionMap) {
      // srcType comes from data_'s runtime array, not from TPix. dst starts zero-filled, so any
      // destination pixel whose map entry is out of range stays 0.
      Type srcType = this.data_.GetType().GetElementType();
      TPix[] dst = new TPix[this.xRes * this.yRes];

      if (System.Runtime.InteropServices.Marshal.SizeOf(srcType) == 1) {
        fixed (byte* _src = (byte[])(object)this.data_, _dst = (byte[])(object)dst) {
          byte* p = _dst;
          for (int i = 0; i < this.xRes * this.yRes; i++) {
            ushort srcX = undistortionMap.xyMap[2 * i];
            ushort srcY = undistortionMap.xyMap[2 * i + 1];
            // The map values are ushort and never negative, so only the upper bounds need
            // checking.
            if (srcX < this.xRes && srcY < this.yRes) {
              // (_src + srcX)[srcY·xRes] reads _src[srcY·xRes + srcX]. For xRes 320 and source (5,
              // 2), that is index 645.
              p[i] = (byte)(_src + srcX)[srcY * this.xRes];
            }
          }
        }
      } else if (System.Runtime.InteropServices.Marshal.SizeOf(srcType) == 2) {
        fixed (ushort* _src = (ushort[])(object)this.data_, _dst = (ushort[])(object)dst) {
          ushort* p = _dst;

          // Yuv422 data is filled two destination pixels per step. Only the map entry of the even
          // pixel i is read, and its source x and y are rounded down to even values.
          if (this.dataFormat_ == DataFormat.Yuv422) {
            // row wise map yuv422 format. NOTE: this assume that the map is progressive only!
            for(int i = 0; i < this.xRes * this.yRes; i += 2) {
              // Example: a map entry of (7, 5) becomes val0X 6 and srcY 4. p[i] is then read from
              // row 4, column 6, and p[i+1] from row 5, column 7.
              ushort val0X = (ushort)(undistortionMap.xyMap[2 * i    ] / 2 * 2); // ensure even pixel X-index
              ushort srcY  = (ushort)(undistortionMap.xyMap[2 * i + 1] / 2 * 2);
              // Only the rounded x and y of the even pixel are checked before both reads. If the
              // check fails, both pixels of the pair stay 0.
              if (val0X < this.xRes && srcY < this.yRes) {
                p[i]     = (ushort)(_src + val0X)    [srcY       * this.xRes];
                p[i + 1] = (ushort)(_src + val0X + 1)[(srcY + 1) * this.xRes];
              }
            }
          } else {
            // Other 2-byte data uses one map entry per pixel, the same way as the 1-byte branch.
            for (int i = 0; i < this.xRes * this.yRes; i++) {
              ushort srcX = undistortionMap.xyMap[2 * i];
              ushort srcY = undistortionMap.xyMap[2 * i + 1];
              if (srcX < this.xRes && srcY < this.yRes) {
                p[i] = (ushort)(_src + srcX)[srcY * this.xRes];
              }
            }
          }
        }
      } else if (System.Runtime.InteropServices.Marshal.SizeOf(srcType) >= 4) {
        // A float or double array casts to no uint array, so 4- and 8-byte arrays (the latter,
        // for example, calcPhaseAmplitude's phase) are pinned and each pixel is copied as bytes.
        int size = System.Runtime.InteropServices.Marshal.SizeOf(srcType);
        // The GC must not move either array while raw byte pointers into them are used. Both
        // handles are released in the finally block, even if a copy throws.
        var pinSrc = System.Runtime.InteropServices.GCHandle.Alloc(this.data_, System.Runtime.InteropServices.GCHandleType.Pinned);
        var pinDst = System.Runtime.InteropServices.GCHandle.Alloc(dst, System.Runtime.InteropServices.GCHandleType.Pinned);
        try {
          byte* _src = (byte*)pinSrc.AddrOfPinnedObject();
          byte* p = (byte*)pinDst.AddrOfPinnedObject();
          for (int i = 0; i < this.xRes * this.yRes; i++) {
            ushort srcX = undistortionMap.xyMap[2 * i];
            ushort srcY = undistortionMap.xyMap[2 * i + 1];
            if (srcX < this.xRes && srcY < this.yRes) {
              // The pixel is copied as size raw bytes. Example: for double (size 8), xRes 320 and
              // source (5, 2), the read starts at byte (2·320 + 5)·8 = 5160 and lands at byte i·8
              // of dst.
              Buffer.MemoryCopy(_src + (srcY * this.xRes + srcX) * size, p + i * size, size, size);
            }
          }
        } finally {
          pinSrc.Free();
          pinDst.Free();
        }
      }

      // The result uses this as its template and receives dst. Pixels whose map entry pointed
      // outside the image, or whose element size matched no branch, stay 0.
      return new Channel<TPix>(this, ChannelId.Unknown, -1, -1, Unit.Unknown, -1, -1, -1, null, -1, null, dst, DataFormat.Unknown, null, null, null, null);
    }
  }
}
