using System;

using JalveTia.C;
using JalveTia.Classes;

namespace JalveTia.StaticClasses
{
    /// <summary>
    /// Per device type and channel: the range of valid pixel values, the values outside it that
    /// mark a pixel as invalid, the reason for each such value, and the colour for each reason.
    /// </summary>
    public static class Invalidation
    {
        /// <summary>
        /// Why a pixel is invalid. The value indexes the array of getColors.
        /// </summary>
        public enum Reason
        {
            Underexposed,
            Overexposed,
            Unreliable,
            Flagged
        }

        /// <summary>
        /// Range of valid values. The table holds raw integer codes, so channels with no entry,
        /// and float or double (scaled) data, keep all values but the type's minimum.
        /// </summary>
        internal static MinMaxRange getValidRange(DeviceType deviceType, ChannelId channelId, Type type)
        {
            getInvalids(deviceType, channelId, out double min, out double max, out _, out _);
            if (double.IsNaN(min) || type == typeof(float) || type == typeof(double))
                return MinMaxRange.fullRangeExceptMin(type);
            return MinMaxRange.create(type, min, max);
        }

        /// <summary>
        /// Values outside the valid range that mark an invalid pixel, as an array of the given type.
        /// </summary>
        internal static Array getValuesToIgnore(DeviceType deviceType, ChannelId channelId, Type type)
        {
            getInvalids(deviceType, channelId, out _, out _, out double[] values, out _);
            return values.convertTo(type);
        }

        /// <summary>
        /// The reason of each value of getValuesToIgnore, in the same order.
        /// </summary>
        internal static Reason[] getReasons(DeviceType deviceType, ChannelId channelId)
        {
            getInvalids(deviceType, channelId, out _, out _, out _, out Reason[] reasons);
            return reasons;
        }

        /// <summary>
        /// Rgb24 colour of each reason. "preset:RedGreenBlue" gives coloured markers, "Black"
        /// black for every reason, any other value, null too, the grey scale.
        /// </summary>
        public static int[] getColors(string colorMapOfInvalids)
        {
            if (colorMapOfInvalids == "preset:RedGreenBlue")
                return new[] { 0xff0000, 0x00ff00, 0x0000ff, 0x0000ff };
            if (colorMapOfInvalids == "Black")
                return new[] { 0x000000, 0x000000, 0x000000, 0x000000 };
            return new[] { 0xffffff, 0x000000, 0x808080, 0x808080 };
        }

        /// <summary>
        /// min is NaN where the channel has no range of its own.
        /// </summary>
        private static void getInvalids(DeviceType deviceType, ChannelId channelId, out double min, out double max, out double[] values, out Reason[] reasons)
        {
            min = double.NaN; max = double.NaN;
            values = new double[0]; reasons = new Reason[0];

            // Amplitude 65535 is invalid for every device type.
            if (channelId == ChannelId.Amplitude)
            {
                min = 0; max = 65534;
                values = new[] { 65535.0 }; reasons = new[] { Reason.Overexposed };
                return;
            }

            switch (deviceType)
            {
                // Types with Distance and Z
                case DeviceType.Argos3dP100:
                case DeviceType.Argos3dP310:
                case DeviceType.Argos3dP32x:
                case DeviceType.Argos3dP33x:
                case DeviceType.Sentis3dP510:
                case DeviceType.Sentis3dP509:
                case DeviceType.Sentis3dM100:
                case DeviceType.TimUpIrs1125:
                case DeviceType.Sentis3dM530:
                case DeviceType.Argos3dP321:
                    if (channelId == ChannelId.Distance)
                    {
                        min = 2; max = 65534;
                        values = new[] { 0.0, 1.0, 65535.0 };
                        reasons = new[] { Reason.Underexposed, Reason.Unreliable, Reason.Overexposed };
                    }
                    else if (channelId == ChannelId.Z)
                    {
                        min = 2; max = 32766;
                        values = new[] { 0.0, 32767.0, -1.0, 1.0 };
                        reasons = new[] { Reason.Underexposed, Reason.Overexposed, Reason.Overexposed, Reason.Unreliable };
                    }
                    break;

                // Types with Distance and DCS
                case DeviceType.TimUp19kS3Eth:
                case DeviceType.TimUp19kS3Usb:
                case DeviceType.EPC610TofModule:
                    if (channelId == ChannelId.Distance || channelId == ChannelId.Z)
                    {
                        min = 1; max = channelId == ChannelId.Z ? 32767 : 65535;
                        values = new[] { 0.0 }; reasons = new[] { Reason.Underexposed };
                    }
                    else if (channelId == ChannelId.Flags)
                    {
                        // Flag values 1 to 31 all mark a pixel invalid.
                        min = 0; max = 0;
                        values = new double[31]; reasons = new Reason[31];
                        for (int i = 0; i < 31; i++)
                        {
                            values[i] = i + 1;
                            reasons[i] = Reason.Flagged;
                        }
                    }
                    break;
            }
        }
    }
}
