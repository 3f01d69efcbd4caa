/*
 * Base for the per-module settings objects. It keeps the shared host settings and API settings it
 * is given and exposes them read-only and marked NotPersistent. It calls collectProperties once
 * both references are stored.
 */
using Lorvedor.JalveTia;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{

  public class ModuleSettings : Lorvedor.Settings.Settings
  {
    // INIT #################################################################

    public ModuleSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings)
    {
      pluginHostSettings_ = pluginHostSettings;
      lorvedorTofApiSettings_ = lorvedorTofApiSettings;

      // Runs after both references are assigned. Each derived constructor shown here calls
      // collectProperties again at the end of its own body, so a derived instance goes through it
      // twice.
      collectProperties();
    } // ModuleSettings

    // PROPERTIES ###########################################################
    [NotPersistent]
    public PluginHostSettings PluginHostSettings { get => pluginHostSettings_; }
    [NotPersistent]
    public LorvedorTofApiSettings LorvedorTofApiSettings { get => lorvedorTofApiSettings_; }
    // VARIABLES ############################################################
    protected readonly PluginHostSettings pluginHostSettings_;
    protected readonly LorvedorTofApiSettings lorvedorTofApiSettings_;

    // METHODS ##############################################################
  } // ModuleSettings
} // Lorvedor.PluginFramework.Settings
