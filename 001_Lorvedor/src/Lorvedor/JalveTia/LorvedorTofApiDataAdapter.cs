/*
 * Lets frames be pushed in by the caller instead of read from a device. The constructor gives the
 * base an empty dictionary and then sets the device type. Connection and running state are fixed
 * at true. feed queues each non-null frame on a chain of task continuations, so statistics and
 * base processing run one frame at a time, in order, off the calling thread. The other device
 * operations do nothing and report NotSupported, or return null.
 */
namespace Lorvedor.JalveTia
{
    public class LorvedorTofApiDataAdapter : LorvedorTofApi
    {
        public LorvedorTofApiDataAdapter(int deviceType) : base(new System.Collections.Generic.Dictionary<string, object>())
        {
            // The device type is set after the base constructor has run, so the base was built
            // from an empty configuration.
            settings.DeviceType = deviceType;
        }

        /// <summary>
        /// No connection or run state is tracked; both properties always return true.
        /// </summary>
        public override bool isConnected => true;
        public override bool isRunning => true;

        /// <summary>
        /// This lock serialises updates to feedTail, so concurrent feed calls each append exactly
        /// one continuation.
        /// </summary>
        private readonly object feedLock = new object();
        /// <summary>
        /// The chain starts as an already-completed task, so the first fed frame is processed at
        /// once.
        /// </summary>
        private System.Threading.Tasks.Task feedTail = System.Threading.Tasks.Task.FromResult(0);

        public override void feed(Frame frame)
        {
            // Null frames are dropped without error. feed returns before the frame is processed.
            if (frame != null)
                lock (feedLock)
                    feedTail = feedTail.ContinueWith((_) =>
                    {
                        feedStatistics(frame);
                        base.feed(frame);
                    }, System.Threading.Tasks.TaskScheduler.Default);
        }

        public override C.Status setFrameMode(C.FrameMode frameMode)
        {
            return C.Status.NotSupported;
        }

        public override C.Status getFrameMode(out C.FrameMode frameMode)
        {
            // Out parameters must be assigned, so callers get CurrentConfig alongside the
            // NotSupported status.
            frameMode = C.FrameMode.CurrentConfig;
            return C.Status.NotSupported;
        }

        public override C.Status sendReset()
        {
            return C.Status.NotSupported;
        }

        public override C.Status getFrame(uint millisecondsTimeout)
        {
            return C.Status.NotSupported;
        }

        public override C.Status flashUpdate(Structs.FlashConfig flashUpdateConfig, ProgressReport progressReport)
        {
            return C.Status.NotSupported;
        }

        public override C.Status getLensParameters(
            out System.Collections.Generic.List<IntrinsicData> intData,
            out System.Collections.Generic.List<ExtrinsicData> extData)
        {
            intData = null;
            extData = null;
            return C.Status.NotSupported;
        }

        public override C.Status flashRead(ref Structs.FlashConfig flashUpdateConfig, ProgressReport progressReport)
        {
            return C.Status.NotSupported;
        }

        public override C.Status writeRegMapToNvm()
        {
            return C.Status.NotSupported;
        }

        public override C.Status restoreDefaultRegMap()
        {
            return C.Status.NotSupported;
        }

        public override C.Status fpnUpdate(string filename)
        {
            return C.Status.NotSupported;
        }

        public override C.Status fppnUpdate(string filename)
        {
            return C.Status.NotSupported;
        }

        public override C.Status wigglingUpdate(string filename)
        {
            return C.Status.NotSupported;
        }

        public override C.Status getDeviceTypesSupported(out System.Collections.Generic.List<int> supportedDeviceTypes)
        {
            supportedDeviceTypes = null;
            return C.Status.NotSupported;
        }

        public override C.Status getVersion(out string version, out string buildDateTime, out System.Collections.Generic.List<int> supportedDeviceTypes)
        {
            version = null;
            buildDateTime = null;
            supportedDeviceTypes = null;
            return C.Status.NotSupported;
        }

        public override Classes.DeviceInfo getDeviceInfo()
        {
            // This returns null rather than a status, so callers must check for null.
            return null;
        }

        public override C.Status startGrabbing(Structs.GrabbingConfig config)
        {
            return C.Status.NotSupported;
        }

        public override C.Status stopGrabbing()
        {
            return C.Status.NotSupported;
        }
    }
}
