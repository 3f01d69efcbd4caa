/*
 * Holds the visualizer plugin's settings, which come in two kinds. Values marked [Persistent] live
 * in SettingNumberString or SettingPlain objects. Each public property wraps one of those objects:
 * it reads the object's targetVal and writes through setTarget(value, false), so range, empty
 * marker and default belong to the setting object. Values marked [NotPersistent] sit in private
 * fields that the shown setters change only through setNotPersistent. Examples are temperatures,
 * frame rates, firmware text, brushes, visibilities and minimum size. Two nested lists of
 * ModuleSettings are created in the constructor and kept for the object's lifetime.
 */
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Media;
using JalveTia;
using JalveTia.Classes;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Runtime.CompilerServices;


namespace Lorvedor.Plugins
{
    public class VisualizerSettings : PluginSettings
    {
        /// <summary>
        /// The unset marker 0 lies below min 1, so it never clashes with a value the user can
        /// enter. The same holds for frameRate and modulationFrequency.
        /// </summary>
        public readonly SettingNumberString<int> integrationTime = new SettingNumberString<int>(min: 1, max: 99999, emptyRep: 0, defaultValue: 0, name: "integrationTime");

        /// <summary>
        /// Every [Persistent] property here follows one pattern: the getter returns targetVal and
        /// the setter passes the value straight to setTarget with false, so the property adds no
        /// checks of its own.
        /// </summary>
        [Persistent]
        public string IntegrationTime
        {
            get { return integrationTime.targetVal; }
            set { integrationTime.setTarget(value, false); }
        }

        public readonly SettingNumberString<float> frameRate = new SettingNumberString<float>(min: 0.001f, max: 99999.0f, emptyRep: 0f, defaultValue: 0f, name: "frameRate");

        [Persistent]
        public string FrameRate
        {
            get { return frameRate.targetVal; }
            set { frameRate.setTarget(value, false); }
        }

        /// <summary>
        /// The unset marker here is float.MinValue, not 0, because 0 lies inside the range -99999
        /// to 99999 and is a real offset. float.MinValue is far below -99999, so it never clashes
        /// with an entered value.
        /// </summary>
        public readonly SettingNumberString<float> distOffset = new SettingNumberString<float>(min: -99999f, max: 99999f, emptyRep: float.MinValue, defaultValue: float.MinValue, name: "distOffset");

        [Persistent]
        public string DistOffset
        {
            get { return distOffset.targetVal; }
            set { distOffset.setTarget(value, false); }
        }

        public readonly SettingNumberString<double> modulationFrequency = new SettingNumberString<double>(min: 1d, max: 99999d, emptyRep: 0d, defaultValue: 0d, name: "modulationFrequency");

        [Persistent]
        public string ModulationFrequency
        {
            get { return modulationFrequency.targetVal; }
            set { modulationFrequency.setTarget(value, false); }
        }

        /// <summary>
        /// Here 0 is a valid power within the range 0 to 100, so the unset marker is -1, one below
        /// min.
        /// </summary>
        public readonly SettingNumberString<int> illuminationPower = new SettingNumberString<int>(min: 0, max: 100, emptyRep: -1, defaultValue: -1, name: "illuminationPower");

        [Persistent]
        public string IlluminationPower
        {
            get { return illuminationPower.targetVal; }
            set { illuminationPower.setTarget(value, false); }
        }

        /// <summary>
        /// Unlike the numeric settings, this one is exposed as the Roi object itself rather than as
        /// a string, and it starts as Roi.none().
        /// </summary>
        public readonly SettingPlain<Roi> roi = new SettingPlain<Roi>(Roi.none(), "roi");

        [Persistent]
        public Roi Roi
        {
            get { return roi.targetVal; }
            set { roi.setTarget(value, false); }
        }

        /// <summary>
        /// This call passes its arguments by position, unlike the named calls above. Which of 10,
        /// 0, 1 and 200 becomes min, max, emptyRep or default follows the SettingNumberString
        /// constructor's parameter order, so check that order before changing any of them.
        /// </summary>
        public readonly SettingNumberString<int> slidingAverageCount = new SettingNumberString<int>(10, 0, 1, 200, null, "slidingAverageCount");
        [Persistent]
        public string SlidingAverageCount
        {
            get { return slidingAverageCount.targetVal; }
            set { slidingAverageCount.setTarget(value, false); }
        }


        /// <summary>
        /// A plain bool setting with default false, exposed as bool rather than string.
        /// </summary>
        public readonly SettingPlain<bool> controlsExpanded = new SettingPlain<bool>(false, "controlsExpanded");
        [Persistent]
        public bool ControlsExpanded
        {
            get { return controlsExpanded.targetVal; }
            set { controlsExpanded.setTarget(value, false); }
        }

        /// <summary>
        /// The two nested lists are get-only auto-properties, so this constructor is the only place
        /// they can be assigned. Both start empty and can never be replaced afterwards, only
        /// changed in place.
        /// </summary>
        public VisualizerSettings(IPluginHost pluginHost, string typeName) : base(pluginHost, typeName)
        {
            this.ViewHoldersSettings = new List<ModuleSettings>();
            this.RegisterAccessesSettings = new List<ModuleSettings>();
        }

        [Nested]
        public List<ModuleSettings> ViewHoldersSettings { get; }

        [Nested]
        public List<ModuleSettings> RegisterAccessesSettings { get; }

        /// <summary>
        /// Starts at 1000 by 820. Like every [NotPersistent] value below, a change goes through
        /// setNotPersistent with the backing field passed by ref.
        /// </summary>
        private double minWidth_ = 1000;
        [NotPersistent]
        public double MinWidth
        {
            get { return this.minWidth_; }
            set { this.setNotPersistent(ref this.minWidth_, value); }
        }

        private double minHeight_ = 820;
        [NotPersistent]
        public double MinHeight
        {
            get { return this.minHeight_; }
            set { this.setNotPersistent(ref this.minHeight_, value); }
        }

        /// <summary>
        /// Starts Collapsed and stays so until the setter is given another Visibility.
        /// AddViewVisibility does the same.
        /// </summary>
        private Visibility menuItemEvkConfigurationVisibility_ = Visibility.Collapsed;
        [NotPersistent]
        public Visibility MenuItemEvkConfigurationVisibility
        {
            get { return this.menuItemEvkConfigurationVisibility_; }
            set { this.setNotPersistent(ref this.menuItemEvkConfigurationVisibility_, value); }
        }

        /// <summary>
        /// Both brushes, this one and FpsProducedColor, start Transparent.
        /// </summary>
        private SolidColorBrush tempIllumColor_ = Brushes.Transparent;
        [NotPersistent]
        public SolidColorBrush TempIllumColor
        {
            get { return this.tempIllumColor_; }
            set { this.setNotPersistent(ref this.tempIllumColor_, value); }
        }

        private string videoModeButtonText_ = "Toggle video mode";
        [NotPersistent]
        public string VideoModeButtonText
        {
            get { return this.videoModeButtonText_; }
            set { this.setNotPersistent(ref this.videoModeButtonText_, value); }
        }

        /// <summary>
        /// The status strings start as the placeholder "N.a." until a setter replaces them.
        /// </summary>
        private string tempIllum_ = "N.a.";
        [NotPersistent]
        public string TempIllum
        {
            get { return this.tempIllum_; }
            set { this.setNotPersistent(ref this.tempIllum_, value); }
        }

        private string tempSensor_ = "N.a.";
        [NotPersistent]
        public string TempSensor
        {
            get { return this.tempSensor_; }
            set { this.setNotPersistent(ref this.tempSensor_, value); }
        }

        private string tempGeneric_ = "N.a.";
        [NotPersistent]
        public string TempGeneric
        {
            get { return this.tempGeneric_; }
            set { this.setNotPersistent(ref this.tempGeneric_, value); }
        }
        

        private SolidColorBrush fpsProducedColor_ = Brushes.Transparent;
        [NotPersistent]
        public SolidColorBrush FpsProducedColor
        {
            get { return this.fpsProducedColor_; }
            set { this.setNotPersistent(ref this.fpsProducedColor_, value); }
        }

        private string fpsProduced_ = "N.a.";
        [NotPersistent]
        public string FpsProduced
        {
            get { return this.fpsProduced_; }
            set { this.setNotPersistent(ref this.fpsProduced_, value); }
        }

        /// <summary>
        /// Has no initializer, so unlike the "N.a." strings around it, this tooltip starts null.
        /// </summary>
        private string fpsProducedToolTip_;
        [NotPersistent]
        public string FpsProducedToolTip
        {
            get { return this.fpsProducedToolTip_; }
            set { this.setNotPersistent(ref this.fpsProducedToolTip_, value); }
        }

        private string fpsReceived_ = "N.a.";
        [NotPersistent]
        public string FpsReceived
        {
            get { return this.fpsReceived_; }
            set { this.setNotPersistent(ref this.fpsReceived_, value); }
        }

        private string fwVersion_ = "N.a.";
        [NotPersistent]
        public string FwVersion
        {
            get { return this.fwVersion_; }
            set { this.setNotPersistent(ref this.fwVersion_, value); }
        }

        /// <summary>
        /// Starts as an empty string rather than "N.a.".
        /// </summary>
        private string saveBltstreamFilename_ = "";
        [NotPersistent]
        public string SaveBltstreamFilename
        {
            get { return this.saveBltstreamFilename_; }
            set { this.setNotPersistent(ref this.saveBltstreamFilename_, value); }
        }

        private Visibility addViewVisibility_ = Visibility.Collapsed;
        [NotPersistent]
        public Visibility AddViewVisibility
        {
            get { return this.addViewVisibility_; }
            set { this.setNotPersistent(ref this.addViewVisibility_, value); }
        }
    }
}
