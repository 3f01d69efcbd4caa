/*
 * Settings for one plugin entry. It holds the host and API settings it was built with and a
 * persisted plugin type string. The type string passed to the constructor is only applied to the
 * validated pluginType during init, after the base class has handled the parent and own
 * dictionaries.
 */
using System.Collections.Generic;
using Lorvedor.JalveTia;
using Lorvedor.Settings;
using System.Reflection;

namespace Lorvedor.PluginFramework.Settings
{
  public class PluginSettings : Lorvedor.Settings.Settings
  {
    // INIT #################################################################

    public PluginSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings,
      string pluginType)
    {
      pluginHostSettings_ = pluginHostSettings;
      lorvedorTofApiSettings_ = lorvedorTofApiSettings;
      pluginTypeString_ = pluginType;

      collectProperties();
    } // PluginSettings

    // PROPERTIES ###########################################################

    [NotPersistent]
    public PluginHostSettings PluginHostSettings { get => pluginHostSettings_; }
    [NotPersistent]
    public LorvedorTofApiSettings LorvedorTofApiSettings { get => lorvedorTofApiSettings_; }

    [Persistent]
    public string PluginType { get => pluginType_.targetVal; set => pluginType_.setTarget(value, nameof(PluginType)); }
    [Validated]
    public string pluginType { get => pluginType_.sourceVal; set => pluginType_.setSource(value, nameof(pluginType)); }

    public override void init(
      Dictionary<string, object> dicParent,
      Dictionary<string, object> dicSettings)
    {
      // The base init runs first, so the assignment below comes after anything it loads. Once init
      // returns, pluginType's source value is the string given to the constructor.
      base.init(dicParent, dicSettings);
      pluginType = Assembly.GetCallingAssembly().GetName().Name;
      pluginType = pluginTypeString_;
    } // init

    // VARIABLES ############################################################

    protected readonly PluginHostSettings pluginHostSettings_;
    protected readonly LorvedorTofApiSettings lorvedorTofApiSettings_;
    /// <summary>
    /// The type setting starts with null. The constructor's string is held in pluginTypeString_
    /// until init applies it, so before init the plugin type is still that null start value.
    /// </summary>
    protected SettingPlain<string> pluginType_ = new SettingPlain<string>(null);

    // METHODS ##############################################################

    private string pluginTypeString_;
  } // PluginSettings
} // Lorvedor.PluginFramework.Settings
