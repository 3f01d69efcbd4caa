using System.Windows.Controls.Primitives;

namespace Lorvedor.PluginFramework
{
    /// <summary>
    /// The grid of Visualizer's register rows, one column wide. UniformGrid gives collapsed
    /// children no cell already, so it serves as it is.
    /// </summary>
    public class UniformGridWithOrientation : UniformGrid
    {
    }
}
