using JalveTia.Classes;
using System.Collections.Generic;

namespace JalveTia.Interfaces
{
  /// <summary>
  /// Interface representing the integration of register configs into the composing assembly (to be aggregated inside Device class probably).
  /// </summary>
  public interface IRegisterExtesionHolder
  {
    /// <summary>
    /// Adds the given register configs to the holder.
    /// </summary>
    void addRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs);
    /// <summary>
    /// Takes the given register configs out again. It is the counterpart of addRegisterConfigs.
    /// </summary>
    void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs);
  }
}
