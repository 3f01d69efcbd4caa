using JalveTia.Classes;
using System.Windows;

namespace Lorvedor.PluginFramework.Interfaces
{
    /// <summary>
    /// dragRectStart reads mousePos, so set mousePos from the view before each drag call.
    /// </summary>
    public interface IRoiBearer
    {
        /// <summary>
        /// The roi known to the IRoiBearer
        /// </summary>
        Roi roi { get; set; }

        /// <summary>
        /// always in Pixel coordinates
        /// </summary>
        Point mousePos { get; set; }

        /// <summary>
        /// Must be called by the user when he starts dragging a roi by the mouse within the active IView.
        /// Uses view.mousePos.
        /// </summary>
        void dragRectStart();

        /// <summary>
        /// Must be called by the user when he releases the mouse button after dragging a roi within the active IView.
        /// </summary>
        void dragRectEnd();

        /// <summary>
        /// Helper function to inform PaintFilters of changes in roi
        /// </summary>
        Roi getDragRect();
    }
}
