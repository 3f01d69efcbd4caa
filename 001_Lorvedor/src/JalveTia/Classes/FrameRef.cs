/*
 * Records the channels of one frame as a reference and tests later frames against it, failing on a
 * different channel count or on any channel whose ChannelRef check fails.
 */
using JalveTia.Classes;
using System.Collections.Generic;
using System.Linq;

namespace JalveTia.Classes
{
    public class FrameRef
    {
        List<ChannelRef> channelRefs_;

        public FrameRef() { reset(); }
        public FrameRef(Frame frame)
        {
            channelRefs_ = frame.channels.Select(x => new ChannelRef(x)).ToList();
        }

        public void reset()
        {
            channelRefs_ = null;
        }
        /// <summary>
        /// Rebuilds the reference from this frame; the result of check is discarded.
        /// </summary>
        public void reset(Frame frame)
        {
            reset();
            check(frame);
        }

        public bool check(Frame frame)
        {
            // A null list is built from this frame, so the first check after reset compares the
            // frame with its own channels.
            if (channelRefs_ == null)
            {
                channelRefs_ = frame.channels.Select(x => new ChannelRef(x)).ToList();
            }

            if (channelRefs_.Count != frame.channelsCount) return false;

            for (int i = 0; i < channelRefs_.Count; ++i)
            {
                if (!channelRefs_[i].check(frame.channels[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Each frame is compared with the first one; an empty sequence returns true.
        /// </summary>
        internal static bool check(IEnumerable<Frame> frames)
        {
            FrameRef fr = new FrameRef();
            foreach(var f in frames)
            {
                if (!fr.check(f))
                    return false;
            }
            return true;
        }
    }
}
