/*
 * Settings naming a register address and the values ValueInit, Fieldname, ValueStep and ValueMax,
 * plus a pause in seconds. Only the address gets a validator here, which asks LorvedorTofApi
 * whether the address is valid. Like the other module settings, each value backs a Persistent
 * target property and a Validated source property.
 */
using Lorvedor.JalveTia;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{
  public class RegisterControlVariableSettings : ModuleSettings
  {
    // INIT #################################################################

    public RegisterControlVariableSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings,
      LorvedorTofApi lorvedorTofApi)
    : base(pluginHostSettings, lorvedorTofApiSettings)
    {
      // Must be assigned before the address validator can run, since the lambda reads
      // lorvedorTofApi_ when it is called, not when it is created.
      lorvedorTofApi_ = lorvedorTofApi;

      registerAddress_.setValidation(nameof(RegisterAddress), (string addr) =>
      {
        return lorvedorTofApi_.isValid(addr);
      });

      // Runs after the validator is attached. The ModuleSettings constructor already called
      // collectProperties once before this body started, when no validator was set yet.
      collectProperties();
    } // RegisterControlVariableSettings

    // PROPERTIES ###########################################################
    [Persistent]
    public string RegisterAddress { get => registerAddress_.targetVal; set => registerAddress_.setTarget(value, nameof(RegisterAddress)); }
    [Validated]
    public string registerAddress { get => registerAddress_.sourceVal; set => registerAddress_.setSource(value, nameof(registerAddress)); }

    [Persistent]
    public string ValueInit { get => valueInit_.targetVal; set => valueInit_.setTarget(value, nameof(ValueInit)); }
    [Validated]
    public string valueInit { get => valueInit_.sourceVal; set => valueInit_.setSource(value, nameof(valueInit)); }

    [Persistent]
    public string Fieldname { get => fieldname_.targetVal; set => fieldname_.setTarget(value, nameof(Fieldname)); }
    [Validated]
    public string fieldname { get => fieldname_.sourceVal; set => fieldname_.setSource(value, nameof(fieldname)); }

    [Persistent]
    public string ValueStep { get => valueStep_.targetVal; set => valueStep_.setTarget(value, nameof(ValueStep)); }
    [Validated]
    public string valueStep { get => valueStep_.sourceVal; set => valueStep_.setSource(value, nameof(valueStep)); }

    [Persistent]
    public string ValueMax { get => valueMax_.targetVal; set => valueMax_.setTarget(value, nameof(ValueMax)); }
    [Validated]
    public string valueMax { get => valueMax_.sourceVal; set => valueMax_.setSource(value, nameof(valueMax)); }

    [Persistent]
    public string SecondsPause { get => secondsPause_.targetVal; set => secondsPause_.setTarget(value, nameof(SecondsPause)); }
    [Validated]
    public double secondsPause { get => secondsPause_.sourceVal; set => secondsPause_.setSource(value, nameof(secondsPause)); }
    // VARIABLES ############################################################

    private SettingStringString registerAddress_ = new SettingStringString("");
    private SettingStringString valueInit_ = new SettingStringString("");
    /// <summary>
    /// Address and start value start as empty strings, while field name, step and maximum start as
    /// null. Code reading the source values therefore sees two different kinds of unset value.
    /// </summary>
    private SettingStringString fieldname_ = new SettingStringString(null);
    private SettingStringString valueStep_ = new SettingStringString(null);
    private SettingStringString valueMax_ = new SettingStringString(null);
    /// <summary>
    /// The pause is exposed as the double secondsPause on the validated side and as the string
    /// SecondsPause on the persisted side.
    /// </summary>
    private SettingNumberString<double> secondsPause_ = new SettingNumberString<double>(0.0, 0.0, 0.0, 200);

    private LorvedorTofApi lorvedorTofApi_;

    // METHODS ##############################################################
  } // RegisterControlVariableSettings
} // Lorvedor.PluginFramework.Settings
