/*
 * Per-plugin-type settings that a Plugin window uses as its binding source. Window state and
 * bounds are persistent and follow the same Normal-state rule as MasterSettings, with a default X
 * of 420. The API, its settings and the master settings are read from the host on each access and
 * marked not persistent. WindowTitle and WindowIsActive raise change through setNotPersistent. The
 * persistent values are saved under the plugin type name plus ".bltset" in
 * MasterSettings.appDataFolder, so MasterSettings.deleteFromAppData() also removes these files.
 */
using System.Collections.Generic;
using System.Windows;
using Lorvedor.Settings;
using JalveTia;

namespace Lorvedor.PluginFramework
{
    public class PluginSettings : Lorvedor.Settings.Settings
    {
        private IPluginHost pluginHost_;

        [Persistent]
        public WindowState WindowState
        {
            get { return windowState.targetVal; }
            set { windowState.setTarget(value); }
        }
        [Persistent]
        public double PosX
        {
            get { return posX.targetVal; }
            set
            {
                // Same rule as in MasterSettings: bounds change while the window's source state
                // is Normal, and from init in any state.
                if (windowState.sourceVal == WindowState.Normal || !posX.isInitialized)
                    posX.setTarget(value);
            }
        }
        [Persistent]
        public double PosY
        {
            get { return posY.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !posY.isInitialized)
                    posY.setTarget(value);
            }
        }
        [Persistent]
        public double Width
        {
            get { return width.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !width.isInitialized)
                    width.setTarget(value);
            }
        }
        [Persistent]
        public double Height
        {
            get { return height.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !height.isInitialized)
                    height.setTarget(value);
            }
        }

        public readonly SettingPlain<WindowState> windowState = new SettingPlain<WindowState>(WindowState.Normal);
        public readonly SettingPlain<double> posX = new SettingPlain<double>(420);
        public readonly SettingPlain<double> posY = new SettingPlain<double>(20);
        public readonly SettingPlain<double> width = new SettingPlain<double>(400);
        public readonly SettingPlain<double> height = new SettingPlain<double>(600);

        protected LorvedorTofApi lorvedorTofApi_;
        protected LorvedorTofApiSettings lorvedorTofApiSettings_;

        protected MasterSettings masterSettings_;
        /// <summary>
        /// Starts false, unlike ModuleSettings where it starts true. It turns true on the window's
        /// first Activated event.
        /// </summary>
        protected bool windowIsActive_;

        /// <summary>
        /// "Plugin" unless a derived class sets another title. The window shows it joined with the
        /// instance id.
        /// </summary>
        protected string windowTitle_ = "Plugin";


        /// <summary>
        /// pluginType becomes the base typeName and so the file name. A plugin type name equal to
        /// the master settings' typeName would share its file.
        /// </summary>
        public PluginSettings(IPluginHost pluginHost, string pluginType)
        : base(pluginType)
        {
            pluginHost_ = pluginHost;
        }

        [NotPersistent]
        public string WindowTitle
        {
            get { return windowTitle_; }
            set { setNotPersistent(ref windowTitle_, value); }
        }

        [NotPersistent]
        public LorvedorTofApi LorvedorTofApi { get { return pluginHost_.lorvedorTofApi; } }

        [NotPersistent]
        public LorvedorTofApiSettings LorvedorTofApiSettings { get { return pluginHost_.lorvedorTofApiSettings; } }

        /// <summary>
        /// Needed by the window title binding path "MasterSettings.InstanceId".
        /// </summary>
        [NotPersistent]
        public MasterSettings MasterSettings { get { return pluginHost_.masterSettings; } }

        [NotPersistent]
        public bool WindowIsActive
        {
            get { return windowIsActive_; }
            set { setNotPersistent(ref windowIsActive_, value); }
        }


        public void saveToAppData()
        {
            // Called from the Plugin closing handler on each close, so the file always holds the
            // bounds the window had when it was last closed.
            save((Dictionary<string, object>)getPersistentDic(), System.IO.Path.Combine(MasterSettings.appDataFolder, typeName + ".bltset"));
        }
    }
}
