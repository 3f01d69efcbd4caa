/*
 * Keeps a register denotation, an initial value, a field name, a step, a maximum and a pause in
 * seconds as setting objects exposed through properties marked Persistent, plus a RegisterConfig
 * property marked NotPersistent. Only the denotation gets a validator, installed in the
 * constructor with the host's lorvedorTofApi; the other five settings carry none here.
 */
using Lorvedor.PluginFramework.Modules;
using JalveTia;
using JalveTia.Classes;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// RegisterControlVariableSettings class
    /// </summary>
    public class RegisterControlVariableSettings : ModuleSettings
    {
        public readonly Settings.SettingStringString registerDenotation = new Settings.SettingStringString();
        public readonly Settings.SettingStringString valueInit = new Settings.SettingStringString();
        /// <summary>
        /// These three are built with an explicit null argument, while registerDenotation and
        /// valueInit use the parameterless constructor.
        /// </summary>
        public readonly Settings.SettingStringString fieldname = new Settings.SettingStringString(null);
        public readonly Settings.SettingStringString valueStep = new Settings.SettingStringString(null);
        public readonly Settings.SettingStringString valueMax = new Settings.SettingStringString(null);
        public readonly Settings.SettingNumberString<double> secondsPause = new Settings.SettingNumberString<double>(0, 0, 0, 1000000);


        private LorvedorTofApi lorvedorTofApi_;
        private RegisterConfig registerConfig_;

        public RegisterControlVariableSettings(IModuleHost moduleHost, string typeName) : base(moduleHost, typeName) {
            // The API is taken from the host once, and the validation lambda reads this field each
            // time it runs.
            lorvedorTofApi_ = moduleHost.lorvedorTofApi;
            registerDenotation.setValidation(addr => { return lorvedorTofApi_.isValid(addr); });
        }

        #region persistent properties

        /// <summary>
        /// Every property below reads targetVal and writes through setTarget, so all six are
        /// exposed as strings, including SecondsPause, whose setting object is a
        /// SettingNumberString&lt;double&gt;.
        /// </summary>
        [Settings.Persistent]
        public string RegisterDenotation {
            get { return this.registerDenotation.targetVal; }
            set { this.registerDenotation.setTarget(value); }
        }

        [Settings.Persistent]
        public string ValueInit {
            get { return this.valueInit.targetVal; }
            set { this.valueInit.setTarget(value); }
        }

        [Settings.Persistent]
        public string Fieldname {
            get { return this.fieldname.targetVal; }
            set { this.fieldname.setTarget(value); }
        }

        [Settings.Persistent]
        public string ValueStep {
            get { return this.valueStep.targetVal; }
            set { this.valueStep.setTarget(value); }
        }

        [Settings.Persistent]
        public string ValueMax {
            get { return this.valueMax.targetVal; }
            set { this.valueMax.setTarget(value); }
        }

        [Settings.Persistent]
        public string SecondsPause {
            get { return this.secondsPause.targetVal; }
            set { this.secondsPause.setTarget(value); }
        }
        #endregion

        #region unpersistent properties

        [Settings.NotPersistent]
        public RegisterConfig RegisterConfig
        {
            get { return registerConfig_; }
            set { setNotPersistent(ref registerConfig_, value); }
        }

        #endregion
    }
}
