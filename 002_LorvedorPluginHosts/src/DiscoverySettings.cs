/*
 * Holds the discovery window's bound settings. Timeout (in seconds, scaled by the window to
 * milliseconds) and callback port are SettingNumberString values whose target strings are exposed
 * as persistent properties. InProgress is a flag that is not persisted, set when a scan starts and
 * cleared when it stops.
 */
using System.Net.NetworkInformation;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using JalveTia.Structs;

namespace Lorvedor.PluginHosts {
  public class DiscoverySettings : PluginSettings {
    private bool inProgress_;

    /// <summary>
    /// Persisted as the target string; the window reads timeout.sourceVal when starting a scan.
    /// </summary>
    [Persistent]
    public string Timeout {
      get { return timeout.targetVal; }
      set { timeout.setTarget(value, false); }
    }

    [Persistent]
    public string CallbackPort {
      get { return callbackPort.targetVal; }
      set { callbackPort.setTarget(value, false); }
    }

    public readonly SettingNumberString <double> timeout = new SettingNumberString <double>(5, 5, 0.01, 60, name: "timeout");

    /// <summary>
    /// The captured sourceVal is passed to generateGenericDiscoveryConfigs for every scan.
    /// </summary>
    public readonly SettingNumberString <ushort> callbackPort =
      new SettingNumberString <ushort>(0, 0, 1, ushort.MaxValue, name: "callbackPort");

    public DiscoverySettings(IPluginHost pluginHost, string typeName) : base(pluginHost, typeName) {
    }

    [NotPersistent]
    public bool InProgress {
      get { return inProgress_; }
      set { setNotPersistent(ref inProgress_, value); }
    }
  }
}
