/*
 * Base for user controls shown inside an IModuleHost. The API, its settings and the master
 * settings come from the host on each read and are null when there is no host. The protected
 * constructor mirrors the host's Activated and Deactivated events into
 * moduleSettings.WindowIsActive, so a derived class must assign moduleSettings before the host
 * raises either event. The parameterless constructor leaves moduleHost null and hooks no events.
 */
using System.Windows;
using System.Windows.Controls;
using JalveTia;

namespace Lorvedor.PluginFramework
{
    public abstract class Module : UserControl
    {
        public readonly IModuleHost moduleHost;

        public LorvedorTofApi lorvedorTofApi { get { return moduleHost != null ? moduleHost.lorvedorTofApi : null; } }

        public LorvedorTofApiSettings lorvedorTofApiSettings
        {
            // Only moduleHost is null-checked. A host whose lorvedorTofApi is null makes this
            // getter throw.
            get { return moduleHost != null ? moduleHost.lorvedorTofApi.lorvedorTofApiSettings : null; }
        }

        public ModuleSettings moduleSettings { get; protected set; }
        public MasterSettings masterSettings { get { return moduleHost != null ? moduleHost.masterSettings : null; } }

        protected abstract void module_Loaded(object sender, RoutedEventArgs e);
        public abstract void module_Closing();

        public Module()
        {
        }

        protected Module(IModuleHost moduleHost)
        {
            this.moduleHost = moduleHost;

            Loaded += module_Loaded_;

            moduleHost.Activated += (e, o) =>
                {
                    moduleSettings.WindowIsActive = true;
                };

            moduleHost.Deactivated += (e, o) =>
                {
                    moduleSettings.WindowIsActive = false;
                };
        }

        /// <summary>
        /// Closing is left to the host. Plugin's closeModule is empty unless overridden, so a
        /// module hosted by a plain Plugin stays open.
        /// </summary>
        public void close()
        {
            moduleHost.closeModule(this);
        }

        private void module_Loaded_(object sender, RoutedEventArgs e)
        {
            module_Loaded(sender, e);
        }
    }
}
