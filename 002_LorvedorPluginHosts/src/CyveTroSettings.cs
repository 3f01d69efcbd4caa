/*
 * Holds the settings behind the main window's bindings, split into persisted values and UI-only
 * state. Each property marked Persistent reads targetVal from a public readonly Setting object and
 * writes through setTarget(value, false), so the Setting object, not the property, keeps the
 * value. Properties marked NotPersistent keep their value in a protected backing field, which is
 * passed by ref to setNotPersistent inherited from MasterSettings. The constructor hands the API
 * settings and a type name straight to the MasterSettings base.
 */
using JalveTia;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using System.Windows;
using System.Windows.Media;
using static ZalneDex.Utils;


namespace Lorvedor.PluginHosts {
  public class CyveTroSettings: MasterSettings {
    /// <summary>
    /// Backing field of PauseLog, declared ahead of the other UI fields; it starts false, so the
    /// log starts unpaused.
    /// </summary>
    protected bool pauseLog_ = false;

    /// <summary>
    /// Backing field of GrabbingActive; it starts false, in step with the initial "Start grabbing
    /// frames" button text.
    /// </summary>
    protected bool grabbingActive_ = false;

    #region Persistent (Settings-System)
    [Persistent()] public bool ConnectAtStartup {
      get { return connectAtStartup.targetVal; }
      set { connectAtStartup.setTarget(value, false); }
    }
    /// <summary>
    /// Each Setting object is built with its own field name through nameof, so renaming a field
    /// also renames the name it carries; this one starts from false, while discoveryEnabled and
    /// discoverExpanded are built with true.
    /// </summary>
    public readonly SettingPlain<bool> connectAtStartup = new SettingPlain<bool>(false, nameof(connectAtStartup));

    [Persistent()] public bool DiscoveryEnabled {
      get { return discoveryEnabled.targetVal; }
      set { discoveryEnabled.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> discoveryEnabled = new SettingPlain<bool>(true, nameof(discoveryEnabled));

    [Persistent()] public bool DiscoverExpanded {
      get { return discoverExpanded.targetVal; }
      set { discoverExpanded.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> discoverExpanded = new SettingPlain<bool>(true, nameof(discoverExpanded));

    [Persistent()] public bool BltstreamConnectExpanded {
      get { return bltstreamConnectExpanded.targetVal; }
      set { bltstreamConnectExpanded.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> bltstreamConnectExpanded = new SettingPlain<bool>(false, nameof(bltstreamConnectExpanded));

    [Persistent()] public bool ManualConfigExpanded {
      get { return manualConfigExpanded.targetVal; }
      set { manualConfigExpanded.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> manualConfigExpanded = new SettingPlain<bool>(false, nameof(manualConfigExpanded));

    [Persistent()] public bool ConfigSettingsExpanded {
      get { return configSettingsExpanded.targetVal; }
      set { configSettingsExpanded.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> configSettingsExpanded = new SettingPlain<bool>(false, nameof(configSettingsExpanded));

    [Persistent()] public bool GrabbingExpanded {
      get { return grabbingExpanded.targetVal; }
      set { grabbingExpanded.setTarget(value, false); }
    }
    public readonly SettingPlain<bool> grabbingExpanded = new SettingPlain<bool>(false, nameof(grabbingExpanded));

    [Persistent()] public string GrabbingFilename {
      get { return grabbingFilename.targetVal; }
      set { grabbingFilename.setTarget(value, false); }
    }
    /// <summary>
    /// Unlike the plain boolean settings, this string setting is built with null as its first
    /// argument, Validation.filenameValidation as its second and null for two more.
    /// </summary>
    public readonly SettingStringString grabbingFilename = new SettingStringString(null, Validation.filenameValidation, null, null, nameof(grabbingFilename));
    #endregion

    /// <summary>
    /// Adds no state of its own; in C# the field initializers above run before the base
    /// constructor, so every Setting object exists when MasterSettings is constructed.
    /// </summary>
    public CyveTroSettings(LorvedorTofApiSettings lorvedorTofApiSettings, string typeName): base(lorvedorTofApiSettings, typeName) {
    }

    #region NotPersistent (UI)
    protected Visibility troubleshootVisibility_ = Visibility.Collapsed;
    /// <summary>
    /// Starts Collapsed, so whatever binds to it stays hidden until code sets another Visibility.
    /// </summary>
    [NotPersistent()] public Visibility TroubleshootVisibility {
      get { return troubleshootVisibility_; }
      set { setNotPersistent(ref troubleshootVisibility_, value); }
    }

    protected bool discoveryButtonEnabled_ = true;
    [NotPersistent()] public bool DiscoveryButtonEnabled {
      get { return discoveryButtonEnabled_; }
      set { setNotPersistent(ref discoveryButtonEnabled_, value); }
    }

    /// <summary>
    /// These label and status texts are only initial strings, shown until some caller assigns new
    /// ones through the setters.
    /// </summary>
    protected string discoveryButtonText_ = "Start discovery";
    [NotPersistent()] public string DiscoveryButtonText {
      get { return discoveryButtonText_; }
      set { setNotPersistent(ref discoveryButtonText_, value); }
    }

    protected string discoveryStatusText_ = "No Device discovered";
    [NotPersistent()] public string DiscoveryStatusText {
      get { return discoveryStatusText_; }
      set { setNotPersistent(ref discoveryStatusText_, value); }
    }

    /// <summary>
    /// Starts at PingResult.NoResult with an empty PingMessage, so no ping outcome is shown before
    /// one is set.
    /// </summary>
    protected PingResult pingResult_ = PingResult.NoResult;
    [NotPersistent()] public PingResult PingResult {
      get { return pingResult_; }
      set { setNotPersistent(ref pingResult_, value); }
    }

    protected string pingMessage_ = "";
    [NotPersistent()] public string PingMessage {
      get { return pingMessage_; }
      set { setNotPersistent(ref pingMessage_, value); }
    }

    /// <summary>
    /// Brushes.Red is a shared frozen brush, so a different colour must be set by assigning another
    /// SolidColorBrush, not by changing this one.
    /// </summary>
    protected SolidColorBrush pingMessageColor_ = Brushes.Red;
    [NotPersistent()] public SolidColorBrush PingMessageColor {
      get { return pingMessageColor_; }
      set { setNotPersistent(ref pingMessageColor_, value); }
    }

    protected string logText_ = "";
    [NotPersistent()] public string LogText {
      get { return logText_; }
      set { setNotPersistent(ref logText_, value); }
    }

    protected string logTimeMessage_ = "Log";
    [NotPersistent()] public string LogTimeMessage {
      get { return logTimeMessage_; }
      set { setNotPersistent(ref logTimeMessage_, value); }
    }

    [NotPersistent()] public bool PauseLog {
      get { return pauseLog_; }
      set { setNotPersistent(ref pauseLog_, value); }
    }

    [NotPersistent()] public bool GrabbingActive {
      get { return grabbingActive_; }
      set { setNotPersistent(ref grabbingActive_, value); }
    }

    protected string grabbingBttnText_ = "Start grabbing frames";
    [NotPersistent()] public string GrabbingBttnText {
      get { return grabbingBttnText_; }
      set { setNotPersistent(ref grabbingBttnText_, value); }
    }

    /// <summary>
    /// Starts as "-/0" and is a plain string; this class does no parsing or checking of it.
    /// </summary>
    protected string streamPosInput_ = "-/0";
    [NotPersistent()] public string StreamPosInput {
      get { return streamPosInput_; }
      set { setNotPersistent(ref streamPosInput_, value); }
    }
    #endregion
  }
}
