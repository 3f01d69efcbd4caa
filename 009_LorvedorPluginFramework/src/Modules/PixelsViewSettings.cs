/*
 * Holds the state PixelsView binds to and computes with: borders, image size and scale, scroll
 * viewer size, and popup offsets, text and visibility. Each value is a property marked
 * NotPersistent whose setter passes its field by ref to setNotPersistent.
 */
namespace Lorvedor.PluginFramework.Modules
{
    using System.Windows;
    using PluginFramework.Modules;
    using Lorvedor.Settings;

    /// <summary>
    /// PixelsViewSettings class
    /// </summary>
    public class PixelsViewSettings : ModuleSettings
    {
        private Thickness borders_;
        /// <summary>
        /// Start at 0 and are written by PixelsView.img_SizeChanged on the UI thread; paint and
        /// getPixelCoordinates divide by them.
        /// </summary>
        private double imgWidth_;
        private double imgHeight_;
        /// <summary>
        /// Starts at 1, the only zoom at which PixelsView applies fit-to-view, and is replaced with
        /// paintInfo.zoom on each paint that produces an image.
        /// </summary>
        private double imgScale_ = 1;
        /// <summary>
        /// Written by scrollViewer_SizeChanged and read by paint on the painter thread to center
        /// and clamp the popup.
        /// </summary>
        private double scrollViewerWidth_;
        private double scrollViewerHeight_;
        /// <summary>
        /// Written by paint: offsets are clamped between 0 and the viewer size minus 10, and the
        /// text may be null while PopupVisible is true.
        /// </summary>
        private double popupHorizontalOffset_;
        private double popupVerticalOffset_;
        private string popupText_;
        private bool popupVisible_;

        public PixelsViewSettings(IModuleHost moduleHost, string typeName) : base(moduleHost, typeName) {}

        #region Not Persistent properties

        [NotPersistent]
        public Thickness Borders
        {
            get { return borders_; }
            set { setNotPersistent(ref borders_, value); }
        }

        [NotPersistent]
        public double ImgWidth
        {
            get { return imgWidth_; }
            set { setNotPersistent(ref imgWidth_, value); }
        }

        [NotPersistent]
        public double ImgHeight
        {
            get { return imgHeight_; }
            set { setNotPersistent(ref imgHeight_, value); }
        }

        [NotPersistent]
        public double ImgScale {
            get { return imgScale_; }
            set { setNotPersistent(ref imgScale_, value); }
        }

        [NotPersistent]
        public double ScrollViewerWidth {
            get { return scrollViewerWidth_; }
            set { setNotPersistent(ref scrollViewerWidth_, value); }
        }

        [NotPersistent]
        public double ScrollViewerHeight {
            get { return scrollViewerHeight_; }
            set { setNotPersistent(ref scrollViewerHeight_, value); }
        }

        [NotPersistent]
        public double PopupHorizontalOffset
        {
            get { return popupHorizontalOffset_; }
            set { setNotPersistent(ref popupHorizontalOffset_, value); }
        }

        [NotPersistent]
        public double PopupVerticalOffset
        {
            get { return popupVerticalOffset_; }
            set { setNotPersistent(ref popupVerticalOffset_, value); }
        }

        [NotPersistent]
        public string PopupText
        {
            get { return popupText_; }
            set { setNotPersistent(ref popupText_, value); }
        }

        [NotPersistent]
        public bool PopupVisible
        {
            get { return popupVisible_; }
            set { setNotPersistent(ref popupVisible_, value); }
        }
        #endregion
    }
}
