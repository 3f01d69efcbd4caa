/*
 * Holds display state for a view in plain backing fields: borders, image size, popup offsets,
 * popup text and popup visibility, and three Visibility values. Each value is exposed by a
 * property marked NotPersistent whose setter goes through setNotPersistent of ModuleSettings.
 */
namespace Lorvedor.PluginFramework.Modules
{
    using System.Windows;
    using PluginFramework.Modules;
    using Lorvedor.Settings;
    /// <summary>
    /// BarsViewSettings class
    /// </summary>
    public class BarsViewSettings : ModuleSettings
    {
        /// <summary>
        /// Each field backs the property of the same name below; the getter returns the field and
        /// the setter passes it by ref to setNotPersistent.
        /// </summary>
        private Thickness borders_;
        private double imgWidth_;
        private double imgHeight_;

        private double popupHorizontalOffset_;
        private double popupVerticalOffset_;
        /// <summary>
        /// popupText_ starts null and popupVisible_ starts false until a setter runs.
        /// </summary>
        private string popupText_;
        private bool popupVisible_;

        /// <summary>
        /// Two of the three visibilities start Collapsed, while barsVisibility_ keeps the enum
        /// default Visibility.Visible, so before any setter runs only BarsVisibility reports
        /// visible.
        /// </summary>
        private Visibility dataTooBigVisibility_ = Visibility.Collapsed;
        private Visibility barsVisibility_;
        private Visibility selectionWarningVisibility_ = Visibility.Collapsed;

        /// <summary>
        /// The constructor only forwards the host and type name to ModuleSettings; all other state
        /// comes from the field initializers above.
        /// </summary>
        public BarsViewSettings(IModuleHost moduleHost, string typeName) : base(moduleHost, typeName) {}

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

        [NotPersistent]
        public Visibility DataTooBigVisibility
        {
            get { return dataTooBigVisibility_; }
            set { setNotPersistent(ref dataTooBigVisibility_, value); }
        }

        [NotPersistent]
        public Visibility BarsVisibility
        {
            get { return barsVisibility_; }
            set { setNotPersistent(ref barsVisibility_, value); }
        }

        [NotPersistent]
        public Visibility SelectionWarningVisibility {
            get { return selectionWarningVisibility_; }
            set { setNotPersistent(ref selectionWarningVisibility_, value); }
        }

        #endregion


    }
}
