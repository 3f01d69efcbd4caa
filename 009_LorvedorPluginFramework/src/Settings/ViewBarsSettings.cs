/*
 * Display state for a bars view: three non-persisted Visibility values named for a data-too-big
 * notice, the bars and a selection warning, each raised through setNotPersistent. Nothing here is
 * persisted, so each new instance starts from the field defaults.
 */
using System.Windows;
using Lorvedor.JalveTia;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;

namespace Lorvedor.PluginFramework.Settings
{
  public class ViewBarsSettings : ModuleSettings
  {
    // INIT #################################################################

    public ViewBarsSettings(
      PluginHostSettings pluginHostSettings,
      LorvedorTofApiSettings lorvedorTofApiSettings)
      : base(pluginHostSettings, lorvedorTofApiSettings)
    {
      // The class attaches no validators, so collecting only picks up the inherited references and
      // these Visibility properties.
      collectProperties();
    } // ViewBarsSettings

    // PROPERTIES ###########################################################

    [NotPersistent]
    public Visibility DataTooBigVisibility { get => dataTooBigVisibility_; set => setNotPersistent(ref dataTooBigVisibility_, value, nameof(DataTooBigVisibility)); }
    [NotPersistent]
    public Visibility BarsVisibility { get => barsVisibility_; set => setNotPersistent(ref barsVisibility_, value, nameof(BarsVisibility)); }
    [NotPersistent]
    public Visibility SelectionWarningVisibility { get => selectionWarningVisibility_; set => setNotPersistent(ref selectionWarningVisibility_, value, nameof(SelectionWarningVisibility)); }

    // VARIABLES ############################################################


    private Visibility dataTooBigVisibility_ = Visibility.Collapsed;
    /// <summary>
    /// Left at the default of System.Windows.Visibility, which is Visible. The bars therefore show
    /// from the start while the other two values start Collapsed.
    /// </summary>
    private Visibility barsVisibility_;
    private Visibility selectionWarningVisibility_ = Visibility.Collapsed;

    // METHODS ##############################################################
  } // ViewBarsSettings
} // Lorvedor.PluginFramework.Settings
