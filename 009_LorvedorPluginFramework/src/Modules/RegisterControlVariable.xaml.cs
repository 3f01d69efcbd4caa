/*
 * Lets the user pick a register denotation and its initial value through data-bound settings. A
 * change to the denotation triggers a range check of the initial value, but only if the denotation
 * resolves to a register. When the API's register configs change, the denotation itself is
 * revalidated. The API hook is added on Loaded and removed on Closing, while the local settings
 * hook is added in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

using Lorvedor.Settings;
using JalveTia;


namespace Lorvedor.PluginFramework.Modules {
    /// <summary>
    /// Interaktionslogik for RegisterControlVariable.xaml
    /// </summary>
    public partial class RegisterControlVariable : Module {
        /// <summary>
        /// Casts the base settings to the type that the constructor assigns.
        /// </summary>
        new public RegisterControlVariableSettings moduleSettings { get { return (RegisterControlVariableSettings)base.moduleSettings; } }

        public RegisterControlVariable(IModuleHost moduleHost, Dictionary<string, object> dicParent) : base(moduleHost) {
            InitializeComponent();
            base.moduleSettings = new RegisterControlVariableSettings(moduleHost, this.GetType().Name);
            DataContext = moduleSettings;
            // The hook is added only after init, so the handler does not run for the initial
            // values.
            moduleSettings.init(dicParent);
            moduleSettings.hookSettingChanged(localSettingChangedHandler);
            comboRegisterSelection.setSource(lorvedorTofApi.lorvedorTofApiSettings);
        }

        public void localSettingChangedHandler(string key, object value) {
            if(key == "RegisterDenotation") {
                // check if its a valid register
                if(lorvedorTofApi.tryNewRegister(moduleSettings.registerDenotation.sourceVal) != null) {
                    // The range check depends on the register, so it is skipped while the
                    // denotation is invalid.
                    moduleSettings.valueInit.revalidate();      // trigger range-check for initial value
                }
            } 
        }

        private void lorvedorTofApiSettingChangedHandler(string key, object value) {
            if(key == nameof(lorvedorTofApi.lorvedorTofApiSettings.RegisterConfigs)) {
                // A changed config list can make a denotation become valid or invalid.
                moduleSettings.registerDenotation.revalidate();
            }
        }

        protected override void module_Loaded(object sender, RoutedEventArgs e) {
            // This hook is paired with the unhook in module_Closing.
            lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
        }

        public override void module_Closing() {
            lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
        }

        // (+) clone the module
        private void bttnSweepPlus_Click(object sender, RoutedEventArgs e) {
            moduleHost.cloneModule(this);
        }

        // (-) close the module
        private void bttnSweepMinus_Click(object sender, RoutedEventArgs e) {
            moduleHost.closeModule(this);
        }
    }
}
