using System.Windows.Data;
using Lorvedor.Settings;

namespace Lorvedor.PluginHosts {
  /// <summary>
  /// Gives the opposite of a bool, so a control is enabled while a flag is not set (Discovery.xaml,
  /// key invertBool).
  /// </summary>
  [ValueConversion(typeof(bool), typeof(bool))]
  public class InvertBoolConverter : BoolToTConverter<bool> {
    public InvertBoolConverter() {
      TrueValue = false;
      FalseValue = true;
    }
  }
}
