using Lorvedor.JalveTia.RO;
using System;

namespace Lorvedor.JalveTia
{
    public class UndistortionMap
    {
        //Note that the Map is per lens Index..  not stream Index.
        public readonly ushort[] xyMap;

        /// <summary>
        /// Only the map is stored; lensIndex and the resolution are not kept.
        /// </summary>
        public UndistortionMap(int lensIndex, int xRes, int yRes, ushort[] xyMap)
        {
            this.xyMap = xyMap;
        }
    }
}
