/*
 * Exposes a region of interest, set from a Roi or from four coordinates.
 */
using System;

namespace Lorvedor.JalveTia.Interfaces
{
    public interface IRoiBearer
    {
        void setRoi(Roi roi);
        void setRoi(Double startX, double startY, double endX, double endY);
        Roi getRoi();
    }
}
