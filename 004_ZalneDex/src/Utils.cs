using System;
using System.Diagnostics;

namespace ZalneDex
{
  public static partial class Utils
  {
    public static readonly string nl = Environment.NewLine;
    public static readonly string nlnl = nl + nl;

    /// <summary>
    /// Stops in the debugger when one is attached; does nothing otherwise.
    /// </summary>
    public static void saveBreak()
    {
      if (Debugger.IsAttached)
        Debugger.Break();
    }

    public static void saveBreak(Exception ex)
    {
      Debug.WriteLine(ex);
      saveBreak();
    }
  }
}
