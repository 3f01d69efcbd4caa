/*
 * Declares what a module can reach through its host: the shared API object and its settings,
 * master settings, setting-change hooks, activation events, closing or cloning a module, device
 * dialogs and opening plugins.
 */
using Lorvedor.Settings;
using JalveTia;
using System.Collections.Generic;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// Common members of a ModuleHost accessed by Module
    /// </summary>
    public interface IModuleHost
    {
        LorvedorTofApi lorvedorTofApi { get; }
        LorvedorTofApiSettings lorvedorTofApiSettings { get; }
        MasterSettings masterSettings { get; }

        /// <summary>
        /// Pairs with unhookSettingChanged, which takes the same delegate type.
        /// </summary>
        void hookSettingChanged(SettingChangedDelegate settingChanged);
        void unhookSettingChanged(SettingChangedDelegate settingChanged);
        event System.EventHandler Activated;
        event System.EventHandler Deactivated;
        /// <summary>
        /// Takes the Module instance the host should act on.
        /// </summary>
        void closeModule(Module module);
        void cloneModule(Module module);
        void showDeviceInfo();
        void showDeviceEthConfig();

        /// <summary>
        /// Invokes a module plugin
        /// </summary>
        object openPlugin(System.Type type, object lorvedorTofApi, Dictionary<string, object> dicParent);
    }
}
