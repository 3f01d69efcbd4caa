/*
 * Settings for a register address and value that LorvedorTofApi checks. It also holds a persisted
 * automatic-read interval and hex flag, plus non-persisted tooltip and error text. The address
 * validator asks the API whether the address is valid. The value validator depends on the
 * address's current state, so a value is only checked against an address that is set and
 * error-free.
 */
using System;
using Lorvedor.JalveTia;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{
  public class RegisterAccessSettings : ModuleSettings
  {
    // INIT #################################################################

    public RegisterAccessSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings,
      LorvedorTofApi lorvedorTofApi)
    : base(pluginHostSettings, lorvedorTofApiSettings)
    {
      // Stored before the validators are attached, because the address lambda reads
      // lorvedorTofApi_ each time it runs rather than when it is created.
      lorvedorTofApi_ = lorvedorTofApi;

      registerAddress_.setValidation(nameof(RegisterAddress), (string addr) =>
      {
        return lorvedorTofApi_.isValid(addr);
      });
      // Returning null, which the validators here use for no error, happens when the address
      // source is null or the address currently has an error. For example, with an address the API
      // rejects, any value gets no error from this check until the address is valid. Otherwise the
      // API checks the value against that address.
      registerValue_.setValidation(nameof(RegisterValue), (string val) =>
      {
        if (registerAddress_.sourceVal == null)
          return null;
        if (registerAddress_.hasError)
          return null;

        return lorvedorTofApi.isValid(registerAddress_.sourceVal, val);
      });

      collectProperties();
    } // RegisterAccessSettings

    // PROPERTIES ###########################################################

    [NotPersistent]
    public string RegisterValueToolTip { get => registerValueToolTip_; set => setNotPersistent(ref registerValueToolTip_, value, nameof(RegisterValueToolTip)); }
    [NotPersistent]
    public string RegisterValueError { get => registerValueError_; set => setNotPersistent(ref registerValueError_, value, nameof(RegisterValueError)); }

    [Persistent]
    public string RegisterAddress { get => registerAddress_.targetVal; set => registerAddress_.setTarget(value, nameof(RegisterAddress)); }
    [Validated]
    public string registerAddress { get => registerAddress_.sourceVal; set => registerAddress_.setSource(value, nameof(registerAddress)); }

    [Persistent]
    public string RegisterValue { get => registerValue_.targetVal; set => registerValue_.setTarget(value, nameof(RegisterValue)); }
    [Validated]
    public string registerValue { get => registerValue_.sourceVal; set => registerValue_.setSource(value, nameof(registerValue)); }

    [Persistent]
    public string AutoGetInterval { get => autoGetInterval_.targetVal; set => autoGetInterval_.setTarget(value, nameof(AutoGetInterval)); }
    [Validated]
    public double autoGetInterval { get => autoGetInterval_.sourceVal; set => autoGetInterval_.setSource(value, nameof(autoGetInterval)); }

    [Persistent]
    public bool GetHexEnabled { get => getHexEnabled_.targetVal; set => getHexEnabled_.setTarget(value, nameof(GetHexEnabled)); }
    [Validated]
    public bool getHexEnabled { get => getHexEnabled_.sourceVal; set => getHexEnabled_.setSource(value, nameof(getHexEnabled)); }

    // VARIABLES ############################################################

    private SettingStringString registerAddress_ = new SettingStringString("");
    private SettingStringString registerValue_ = new SettingStringString("");
    /// <summary>
    /// The interval's validated side, autoGetInterval, is a double, while its persisted side,
    /// AutoGetInterval, is a string.
    /// </summary>
    private SettingNumberString<double> autoGetInterval_ = new SettingNumberString<double>(0.0, 0.0, 0.001, UInt16.MaxValue);
    private SettingPlain<bool> getHexEnabled_ = new SettingPlain<bool>(false);

    /// <summary>
    /// The error text starts as an empty string and the tooltip starts null.
    /// </summary>
    private string registerValueError_ = "", registerValueToolTip_;
    private LorvedorTofApi lorvedorTofApi_;

    // METHODS ##############################################################

  } // RegisterAccessSettings
} // Lorvedor.PluginFramework.Settings
