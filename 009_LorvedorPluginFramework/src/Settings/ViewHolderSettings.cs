/*
 * Settings for a view holder. It keeps persisted view choices (view type, sequence number,
 * channel, color palette, map options, histogram, pause, ROI-only and fit flags) and non-persisted
 * readouts such as channel name, resolution, frame counter and ROI. Each persisted value is one
 * setting object backing a Persistent target property and a Validated source property. Readouts go
 * through setNotPersistent and start as "N.a." until assigned. Only the channel selection carries
 * its own validator, given in its field initializer, so it exists before the ModuleSettings
 * constructor runs.
 */
using System.Windows;
using Lorvedor.JalveTia;
using Lorvedor.JalveTia.Enums;
using Lorvedor.PluginFramework.Modules;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{
  public class ViewHolderSettings : ModuleSettings
  {
    // INIT #################################################################

    public ViewHolderSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings)
      : base(pluginHostSettings, lorvedorTofApiSettings)
    {
      // Second collect for this instance. The base constructor already called collectProperties,
      // but the C# field initializers, including the channel validator, had run before that call.
      collectProperties();
    } // ViewHolderSettings

    // PROPERTIES ###########################################################

    [NotPersistent]
    public bool SequenceFilterValid { get => sequenceFilterValid_; set => setNotPersistent(ref sequenceFilterValid_, value, nameof(SequenceFilterValid)); }
    [NotPersistent]
    public bool ChannelFilterValid { get => channelFilterValid_; set => setNotPersistent(ref channelFilterValid_, value, nameof(ChannelFilterValid)); }
    [NotPersistent]
    public bool ScaleVisible { get => scaleVisible_; set => setNotPersistent(ref scaleVisible_, value, nameof(ScaleVisible)); }
    [NotPersistent]
    public string ChannelName { get => channelName_; set => setNotPersistent(ref channelName_, value, nameof(ChannelName)); }
    [NotPersistent]
    public string Resolution { get => resolution_; set => setNotPersistent(ref resolution_, value, nameof(Resolution)); }
    [NotPersistent]
    public string IntegrationTime { get => integrationTime_; set => setNotPersistent(ref integrationTime_, value, nameof(IntegrationTime)); }
    [NotPersistent]
    public string ModulationFrequency { get => modulationFrequency_; set => setNotPersistent(ref modulationFrequency_, value, nameof(ModulationFrequency)); }
    [NotPersistent]
    public string FrameCounter { get => frameCounter_; set => setNotPersistent(ref frameCounter_, value, nameof(FrameCounter)); }
    [NotPersistent]
    public string TimeStamp { get => timeStamp_; set => setNotPersistent(ref timeStamp_, value, nameof(TimeStamp)); }
    [NotPersistent]
    public string FpsDisplayed { get => fpsDisplayed_; set => setNotPersistent(ref fpsDisplayed_, value, nameof(FpsDisplayed)); }
    [NotPersistent]
    public string Unit { get => unit_; set => setNotPersistent(ref unit_, value, nameof(Unit)); }
    [NotPersistent]
    public Roi Roi { get => roi_; set => setNotPersistent(ref roi_, value, nameof(Roi)); }
    [NotPersistent]
    public Thickness Borders { get => borders_; set => setNotPersistent(ref borders_, value, nameof(Borders)); }

    /// <summary>
    /// ViewType and viewType are both strings over one SettingPlain. The default is the class name
    /// of ViewPixels, so renaming that class changes the default value.
    /// </summary>
    [Persistent]
    public string ViewType { get => viewType_.targetVal; set => viewType_.setTarget(value, nameof(ViewType)); }
    [Validated]
    public string viewType { get => viewType_.sourceVal; set => viewType_.setSource(value, nameof(viewType)); }

    /// <summary>
    /// SequenceNr is persisted as a string, while sequenceNr is the validated int, whose setting
    /// starts at -1.
    /// </summary>
    [Persistent]
    public string SequenceNr { get => sequenceNr_.targetVal; set => sequenceNr_.setTarget(value, nameof(SequenceNr)); }
    [Validated]
    public int sequenceNr { get => sequenceNr_.sourceVal; set => sequenceNr_.setSource(value, nameof(sequenceNr)); }

    /// <summary>
    /// Both sides are strings. The only check is the validator passed with the initial value "#0:
    /// Distance" in the field below.
    /// </summary>
    [Persistent]
    public string ChannelSelection { get => channelSelection_.targetVal; set => channelSelection_.setTarget(value, nameof(ChannelSelection)); }
    [Validated]
    public string channelSelection { get => channelSelection_.sourceVal; set => channelSelection_.setSource(value, nameof(channelSelection)); }

    /// <summary>
    /// colorPalette starts at default(ColorPalette), the zero value of that type.
    /// </summary>
    [Persistent]
    public ColorPalette ColorPalette { get => colorPalette_.targetVal; set => colorPalette_.setTarget(value, nameof(ColorPalette)); }
    [Validated]
    public ColorPalette colorPalette { get => colorPalette_.sourceVal; set => colorPalette_.setSource(value, nameof(colorPalette)); }

    [Persistent]
    public string ColorMapOfInvalids { get => colorMapOfInvalids_.targetVal; set => colorMapOfInvalids_.setTarget(value, nameof(ColorMapOfInvalids)); }
    [Validated]
    public string colorMapOfInvalids { get => colorMapOfInvalids_.sourceVal; set => colorMapOfInvalids_.setSource(value, nameof(colorMapOfInvalids)); }

    /// <summary>
    /// The initializer below creates a new ColorMapAdaption per instance, so two view holders do
    /// not start out sharing one adaption object.
    /// </summary>
    [Persistent]
    public ColorMapAdaption ColorMapAdaption { get => colorMapAdaption_.targetVal; set => colorMapAdaption_.setTarget(value, nameof(ColorMapAdaption)); }
    [Validated]
    public ColorMapAdaption colorMapAdaption { get => colorMapAdaption_.sourceVal; set => colorMapAdaption_.setSource(value, nameof(colorMapAdaption)); }

    [Persistent]
    public bool ShowHistogram { get => showHistogram_.targetVal; set => showHistogram_.setTarget(value, nameof(ShowHistogram)); }
    [Validated]
    public bool showHistogram { get => showHistogram_.sourceVal; set => showHistogram_.setSource(value, nameof(showHistogram)); }

    [Persistent]
    public bool Pause { get => pause_.targetVal; set => pause_.setTarget(value, nameof(Pause)); }
    [Validated]
    public bool pause { get => pause_.sourceVal; set => pause_.setSource(value, nameof(pause)); }

    [Persistent]
    public bool OnlyShowRoi { get => onlyShowRoi_.targetVal; set => onlyShowRoi_.setTarget(value, nameof(OnlyShowRoi)); }
    [Validated]
    public bool onlyShowRoi { get => onlyShowRoi_.sourceVal; set => onlyShowRoi_.setSource(value, nameof(onlyShowRoi)); }

    /// <summary>
    /// Enlarge and shrink to fit both start enabled, while histogram, pause and ROI-only start off.
    /// </summary>
    [Persistent]
    public bool EnlargeToFit { get => enlargeToFit_.targetVal; set => enlargeToFit_.setTarget(value, nameof(EnlargeToFit)); }
    [Validated]
    public bool enlargeToFit { get => enlargeToFit_.sourceVal; set => enlargeToFit_.setSource(value, nameof(enlargeToFit)); }

    [Persistent]
    public bool ShrinkToFit { get => shrinkToFit_.targetVal; set => shrinkToFit_.setTarget(value, nameof(ShrinkToFit)); }
    [Validated]
    public bool shrinkToFit { get => shrinkToFit_.sourceVal; set => shrinkToFit_.setSource(value, nameof(shrinkToFit)); }

    // VARIABLES ############################################################

    private SettingPlain<string> viewType_ = new SettingPlain<string>(typeof(ViewPixels).Name);
    private SettingNumberString<int> sequenceNr_ = new SettingNumberString<int>(-1, -1, 0, byte.MaxValue);
    private SettingStringString channelSelection_ =
      new SettingStringString(
        "#0: Distance",
        (string ch) =>
        {
          // The helper reports both an index and a channel id. Input is rejected only when both
          // fail, with i below zero and n equal to C.ChannelId.none. So a string that resolves by
          // index alone or by id alone returns null and passes.
          Helper.getChannelByIndexOrName(ch, out int i, out C.ChannelId n);
          if (i < 0 && n == C.ChannelId.none)
            return "Not a valid channel identifier or index";
          return null;
        }
        );
    private SettingPlain<ColorPalette> colorPalette_ = new SettingPlain<ColorPalette>(default);
    private SettingPlain<string> colorMapOfInvalids_ = new SettingPlain<string>("");
    private SettingPlain<ColorMapAdaption> colorMapAdaption_ = new SettingPlain<ColorMapAdaption>(new ColorMapAdaption());
    private SettingPlain<bool> showHistogram_ = new SettingPlain<bool>(false);
    private SettingPlain<bool> pause_ = new SettingPlain<bool>(false);
    private SettingPlain<bool> onlyShowRoi_ = new SettingPlain<bool>(false);
    private SettingPlain<bool> enlargeToFit_ = new SettingPlain<bool>(true);
    private SettingPlain<bool> shrinkToFit_ = new SettingPlain<bool>(true);

    /// <summary>
    /// The two filter-valid flags and the scale flag start true and are not saved, so each new
    /// instance starts with them true whatever was set before.
    /// </summary>
    private bool sequenceFilterValid_ = true;
    private bool channelFilterValid_ = true;
    private bool scaleVisible_ = true;
    /// <summary>
    /// All readout strings share the "N.a." text, so anything bound to them shows it until the
    /// owning code assigns real values.
    /// </summary>
    private string
      channelName_ = "N.a.",
      resolution_ = "N.a.",
      integrationTime_ = "N.a.",
      modulationFrequency_ = "N.a.",
      frameCounter_ = "N.a.",
      timeStamp_ = "N.a.",
      fpsDisplayed_ = "N.a.",
      unit_ = "N.a.";
    /// <summary>
    /// The ROI starts as Roi.none and Borders as a default Thickness, whose four sides are zero.
    /// </summary>
    private Roi roi_ = Roi.none;

    // METHODS ##############################################################

    private Thickness borders_;
  } // ViewHolderSettings
} // Lorvedor.PluginFramework.Settings
