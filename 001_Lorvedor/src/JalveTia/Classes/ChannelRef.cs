using JalveTia.C;
using System;
using System.Collections.Generic;

namespace JalveTia.Classes
{
    /// <summary>
    /// Checks whether the added data has changed or is the same as referenced with the first call.
    /// Detects differences in resolution and lens index, amongst others.
    /// </summary>
    public class ChannelRef
    {
        /// <summary>
        /// -1 in any of the int properties, Unknown in the enums and null in pxType mean "not yet
        /// fixed". The first check() call fills them from the data it is given.
        /// </summary>
        public ChannelId channelId { get; private set; }
        public Unit unit { get; private set; }
        public int yRes { get; private set; }
        public int xRes { get; private set; }
        public int sequenceCounter { get; private set; }
        public int lensIndex { get; private set; }
        public Type pxType { get; private set; }

        #region consutructors

        /// <summary>
        /// Uses given data as reference
        /// </summary>
        /// <param name="channel"></param>
        public ChannelRef(Channel channel)
        {
            // Every field is taken from the channel, so this reference is fully fixed from the
            // start. Only a zero lens index is turned into -1, so it stays open for a later
            // check().
            channelId = channel.id;
            unit = channel.unit;
            xRes = channel.xRes;
            yRes = channel.yRes;
            sequenceCounter = channel.sequenceCounter;
            // A lens index of 0 is never stored. It becomes -1, so the first non-zero index seen
            // in check() is adopted instead of being compared against 0.
            if (channel.lensIndex != 0)
                lensIndex = channel.lensIndex;
            else
                lensIndex = -1;   // to allow dynamic lens index change
            pxType = channel.pxType;
        }

        /// <summary>
        /// Uses given data as reference; -1 / null means unspecified!
        /// </summary>
        /// <param name="channelId"></param>
        /// <param name="unit"></param>
        /// <param name="xRes"></param>
        /// <param name="yRes"></param>
        /// <param name="sequenceCounter"></param>
        /// <param name="lensIndex"></param>
        /// <param name="pxType"></param>
        public ChannelRef(ChannelId channelId = ChannelId.Unknown, Unit unit = Unit.Unknown, int xRes = -1,
                          int yRes = -1, int sequenceCounter = -1, int lensIndex = -1, Type pxType = null)
        {
            // Defaults of -1, Unknown and null leave a field open. The first check() call adopts
            // that field's value from its input.
            this.channelId = channelId;
            this.unit = unit;
            this.xRes = xRes;
            this.yRes = yRes;
            this.sequenceCounter = sequenceCounter;
            // Same rule as in the channel constructor: 0 is stored as -1, so both constructors
            // keep a lens index of 0 open.
            if (lensIndex != 0)
                this.lensIndex = lensIndex;
            else
                this.lensIndex = -1;   // to allow dynamic lens index change
            this.pxType = pxType;
        }

        #endregion


        /// <summary>
        /// Resets reference data
        /// </summary>
        public void reset()
        {
            // Reopens every field, so the next check() call adopts all values again.
            channelId = ChannelId.Unknown;
            unit = Unit.Unknown;
            xRes = -1;
            yRes = -1;
            sequenceCounter = -1;
            lensIndex = -1;
            pxType = null;
        }

        /// <summary>
        /// Checks whether the Channel has changed. -1 / null  adopts the non changing channel values
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public bool check(Channel channel)
        {
            // Open fields are filled first, so the comparison below always succeeds for those
            // fields on the first call. Fields that were already set keep their value and are
            // compared.
            if (channelId == 0)
                channelId = channel.id;
            if (unit == Unit.Unknown)
                unit = channel.unit;
            if (xRes == -1)
                xRes = channel.xRes;
            if (yRes == -1)
                yRes = channel.yRes;
            if (sequenceCounter == -1)
                sequenceCounter = channel.sequenceCounter;
            // A zero lens index in the incoming data never fixes the reference. It is also
            // accepted against any stored index in the comparison below.
            if (channel.lensIndex != 0 && lensIndex == -1)
                lensIndex = channel.lensIndex;
            if (pxType == null)
                pxType = channel.pxType;

            // Every field must match, except that an incoming lens index of 0 passes regardless of
            // the stored value.
            return channel.id == channelId
                && channel.unit == unit
                && channel.xRes == xRes
                && channel.yRes == yRes
                && channel.sequenceCounter == sequenceCounter
                && (channel.lensIndex == 0 || channel.lensIndex == lensIndex)
                && channel.pxType == pxType;
        }

        /// <summary>
        /// Checks whether the IntrinsicData has changed. -1 / null  adopts the non changing channel values
        /// </summary>
        /// <param name="intData"></param>
        /// <returns></returns>
        public bool check(IntrinsicData intData)
        {
            // Intrinsic data carries only resolution and lens index, so only these fields can be
            // adopted or compared here. Channel id, unit, sequence counter and pixel type are left
            // untouched.
            if (xRes == -1)
                xRes = intData.xRes;
            if (yRes == -1)
                yRes = intData.yRes;
            if (intData.lensIndex != 0 && lensIndex == -1)
                lensIndex = intData.lensIndex;

            // Example: a reference of 640x480 with lens index 2 accepts intrinsic data of 640x480
            // with lens 2 or lens 0, and rejects lens 1 or 320x240.
            return intData.xRes == xRes
                && intData.yRes == yRes
                && (intData.lensIndex == 0 || intData.lensIndex == lensIndex);
        }

        /// <summary>
        /// Checks whether the ExtrinsicData has changed. -1 / null  adopts the non changing channel values
        /// </summary>
        /// <param name="extData"></param>
        /// <returns></returns>
        public bool check(ExtrinsicData extData)
        {
            // Only the lens index is adopted and compared. Extrinsic data shown here carries no
            // resolution.
            if (extData.lensIndex != 0 && lensIndex == -1)
                lensIndex = extData.lensIndex;

            return extData.lensIndex == 0 || extData.lensIndex == lensIndex;
        }

        public override string ToString()
        {
            // The pixel type name is shortened by removing "System.", so a pixel type of
            // System.UInt16 prints as UInt16.
            return "channelId " + channelId.ToString() + ", unit " + unit.ToString() + ", xRes " + xRes.ToString() + ", yRes " + yRes.ToString()
                 + ", sequenceCounter " + sequenceCounter.ToString() + ", lensIndex " + lensIndex.ToString() + ", pxType " + (pxType == null ? "null" : pxType.ToString().Replace("System.",""));
        }

        #region static methods

        /// <summary>
        /// Checks whether the channels have changed. Uses the first channel as reference
        /// </summary>
        /// <param name="channels"></param>
        /// <returns></returns>
        internal static bool check(IEnumerable<Channel> channels)
        {
            // A fresh reference with every field open is fixed by the first channel. Each later
            // channel is then compared against that first one.
            ChannelRef chnRef = new ChannelRef();
            // An empty sequence returns true, as does a single channel. The loop stops at the
            // first mismatch.
            foreach (Channel chn in channels)
            {
                if (!chnRef.check(chn))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Checks whether the Channel has changed. Uses channel as reference
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static bool check(Channel channel, IntrinsicData intData)
        {
            // The channel fixes all fields except a zero lens index. The intrinsic data is then
            // compared against resolution and lens index only.
            ChannelRef chnRef = new ChannelRef(channel);
            return chnRef.check(intData);
        }

        /// <summary>
        /// Checks whether the Channel has changed. Uses channel as reference
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public static bool check(Channel channel, ExtrinsicData extData)
        {
            // Only the lens index is compared. A zero lens index on either side lets the check
            // pass.
            ChannelRef chnRef = new ChannelRef(channel);
            return chnRef.check(extData);
        }

        #endregion
    }
}
