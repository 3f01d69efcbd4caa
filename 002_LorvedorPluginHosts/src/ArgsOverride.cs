/*
 * Holds one shared, initially empty list of argument strings, internal to this assembly.
 */
using System.Collections.Generic;


namespace Lorvedor.PluginHosts {
  static class ArgsOverride {
    internal static readonly List<string> argsOverride = new List<string>(new string[] { });
  }
}
