/*
 * Keeps a register denotation, a register value, an auto-get interval and a hex flag in setting
 * objects exposed through properties marked Persistent. A RegisterConfig, a tooltip and an error
 * text are held in properties marked NotPersistent. The constructor takes lorvedorTofApi from the
 * host and installs validators, so the value is checked against the denotation it belongs to.
 */
using JalveTia;
using JalveTia.Classes;

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// RegisterAccessSettings class
    /// </summary>
    public class RegisterAccessSettings : ModuleSettings
    {
        public readonly Settings.SettingStringString registerDenotation = new Settings.SettingStringString();
        public readonly Settings.SettingStringString registerValue = new Settings.SettingStringString();
        public readonly Settings.SettingNumberString<double> autoGetInterval = new Settings.SettingNumberString<double>(0, 0, 0.001, 65535);
        public readonly Settings.SettingPlain<bool> getHexEnabled = new Settings.SettingPlain<bool>(false);

        private LorvedorTofApi lorvedorTofApi_;

        private RegisterConfig registerConfig_;
        private string registerValueToolTip_;
        /// <summary>
        /// The error text starts as an empty string, while the tooltip starts null.
        /// </summary>
        private string registerValueError_ = "";

        public RegisterAccessSettings(IModuleHost moduleHost, string typeName) : base(moduleHost, typeName) {
            // The API is read once here, and both validator lambdas use this field when they run.
            lorvedorTofApi_ = moduleHost.lorvedorTofApi;

            this.registerDenotation.setValidation(
            addr => {
                return lorvedorTofApi_.isValid(addr);
            });
            // Reads registerDenotation.sourceVal, not the targetVal that RegisterDenotation
            // returns. While the denotation has an error it returns null without calling the API,
            // so a value is only checked against a denotation that passed its own check.
            this.registerValue.setValidation(
            val => {
                if (!registerDenotation.hasError) {
                    return lorvedorTofApi_.isValid(registerDenotation.sourceVal, val);
                }
                return null;
            });
        }

        #region persistent properties

        /// <summary>
        /// Each persistent property reads targetVal and writes through setTarget on its setting
        /// object; registerDenotation and registerValue carry the validators installed above.
        /// </summary>
        [Settings.Persistent]
        public string RegisterDenotation {
            get { return this.registerDenotation.targetVal; }
            set { this.registerDenotation.setTarget(value); }
        }

        [Settings.Persistent]
        public string RegisterValue {
            get { return this.registerValue.targetVal; }
            set { this.registerValue.setTarget(value); }
        }

        [Settings.Persistent]
        public string AutoGetInterval {
            get { return this.autoGetInterval.targetVal; }
            set { this.autoGetInterval.setTarget(value); }
        }

        [Settings.Persistent]
        public bool GetHexEnabled {
            get { return this.getHexEnabled.targetVal; }
            set { this.getHexEnabled.setTarget(value); }
        }

        #endregion

        #region unpersistent properties

        [Settings.NotPersistent]
        public RegisterConfig RegisterConfig
        {
            get { return registerConfig_; }
            set { setNotPersistent(ref registerConfig_, value); }
        }

        [Settings.NotPersistent]
        public string RegisterValueToolTip
        {
            get { return registerValueToolTip_; }
            set { setNotPersistent(ref registerValueToolTip_, value); }
        }

        [Settings.NotPersistent]
        public string RegisterValueError
        {
            get { return registerValueError_; }
            set { setNotPersistent(ref registerValueError_, value); }
        }

        #endregion
    }
}
