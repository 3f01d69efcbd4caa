/*
 * Settings for one module. API settings and master settings are forwarded from the host on each
 * read and marked not persistent. WindowIsActive starts true and raises change through
 * setNotPersistent. Module sets it when the host is activated or deactivated.
 */
using JalveTia;
using System.Windows;

namespace Lorvedor.PluginFramework
{
    public class ModuleSettings : Lorvedor.Settings.Settings
    {
        IModuleHost moduleHost_;
		

        public ModuleSettings(IModuleHost moduleHost, string typeName)
        : base(typeName)
        {
            moduleHost_ = moduleHost;
        }

        [Lorvedor.Settings.NotPersistent]
        public LorvedorTofApiSettings LorvedorTofApiSettings { get { return moduleHost_.lorvedorTofApiSettings; } }

        [Lorvedor.Settings.NotPersistent]
        public MasterSettings MasterSettings { get { return moduleHost_.masterSettings; } }

        protected LorvedorTofApiSettings lorvedorTofApiSettings_;

        protected MasterSettings masterSettings_;
        protected bool windowIsActive_ = true;


        [Lorvedor.Settings.NotPersistent]
        public bool WindowIsActive
        {
            get { return windowIsActive_; }
            set { setNotPersistent(ref windowIsActive_, value); }
        }
	}
}
