using JalveTia.Classes;
using System.Windows;
using System.Windows.Input;

namespace Lorvedor.PluginFramework.Interfaces
{
    /// <summary>
    /// The view's layout follows the frames painted into it.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Draws source on the View. If source == null remove source from View.
        /// If source doesn't match View's layout, view is adjusted.
        /// </summary>
        void paint(Frame frame, Channel channel, PaintInfo paintInfo);

        /// <summary>
        /// Gives pixel coordinates, the form IRoiBearer.mousePos expects.
        /// </summary>
        Point getPixelCoordinates(MouseEventArgs e);
    }
}
