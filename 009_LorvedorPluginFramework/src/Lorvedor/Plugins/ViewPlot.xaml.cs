using System.Windows;
using System.Windows.Controls;

namespace Lorvedor.Plugins
{
    public partial class ViewPlot : UserControl
    {
    }
}
