/*
 * Top-level host settings: a persisted program mode starting at ProgramMode.Simple, plus nested
 * API settings and a list of per-plugin settings. The program mode lives in one setting object
 * that backs two properties. The Persistent capitalized one reads targetVal and the Validated
 * lower-case one reads sourceVal.
 */
using System.Collections.Generic;
using Lorvedor.JalveTia;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{
  public class PluginHostSettings : Lorvedor.Settings.Settings
  {
    // INIT #################################################################

    public PluginHostSettings()
    {
      collectProperties();
    } // PluginHostSettings

    // PROPERTIES ###########################################################

    [Persistent]
    public ProgramMode ProgramMode { get => programMode_.targetVal; set => programMode_.setTarget(value, nameof(ProgramMode)); }
    [Validated]
    public ProgramMode programMode { get => programMode_.sourceVal; set => programMode_.setSource(value, nameof(programMode)); }

    /// <summary>
    /// The nested children are assigned through setNotPersistent. lorvedorTofApiSettings_ starts
    /// null until something assigns it, while the plugin list starts as an empty list.
    /// </summary>
    [Nested]
    public LorvedorTofApiSettings LorvedorTofApiSettings { get => lorvedorTofApiSettings_; set => setNotPersistent(ref lorvedorTofApiSettings_, value, nameof(LorvedorTofApiSettings)); }
    [Nested]
    public List<PluginSettings> PluginsSettings { get => pluginsSettings_; set => setNotPersistent(ref pluginsSettings_, value, nameof(PluginsSettings)); }

    // VARIABLES ############################################################

    protected SettingPlain<ProgramMode> programMode_ = new SettingPlain<ProgramMode>(ProgramMode.Simple);
    protected LorvedorTofApiSettings lorvedorTofApiSettings_;
    protected List<PluginSettings> pluginsSettings_ = new List<PluginSettings>();
  } // PluginHostSettings
} // Lorvedor.PluginFramework.Settings
