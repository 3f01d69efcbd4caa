using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using System.Collections.Generic;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// Common members of a *ModuleHost and *PluginHost accessed by *Plugin
    /// </summary>
    public interface IPluginHost
    {
        LorvedorTofApi lorvedorTofApi { get; }
        LorvedorTofApiSettings lorvedorTofApiSettings { get; }
        MasterSettings masterSettings { get; }

        void hookSettingChanged(SettingChangedDelegate settingChanged);
        void unhookSettingChanged(SettingChangedDelegate settingChanged);
        /// <summary>
        /// Errors are returned through the out list; includePlugins widens the check beyond the
        /// host to its plugins.
        /// </summary>
        bool hasError(out List<string> errors, bool includePlugins);
        /// <summary>
        /// Receives the plugin that is closing, so the host can react to it.
        /// </summary>
        void plugin_Closing(Plugin plugin);
        void showDeviceInfo();
        void showDeviceEthConfig();

        /// <summary>
        /// Invokes a *plugin
        /// </summary>
        object openPlugin(System.Type type, object lorvedorTofApi, Dictionary<string, object> dicParent);

        /// <summary>
        /// The currently selected roi
        /// </summary>
        Roi getSelectedRoi();
    }
}
