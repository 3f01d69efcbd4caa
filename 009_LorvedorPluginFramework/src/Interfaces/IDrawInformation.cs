/*
 * Read-only drawing options a view reads when painting: colour palette, colour-map range, the
 * colour used for invalid values, and the two fit flags.
 */
using ZalneDex;
using Lorvedor.JalveTia;
using System.Drawing.Drawing2D;
using System.Xml.Serialization;

namespace Lorvedor.PluginFramework.Interfaces
{
    public interface IDrawInformation
    {
        JalveTia.Enums.ColorPalette colorPalette { get; }
        System.Tuple<double, double> colorMapMinMax { get; }
        string colorMapOfInvalids { get; }
        bool enlargeToFit { get; }
        bool shrinkToFit { get; }
    }
}
