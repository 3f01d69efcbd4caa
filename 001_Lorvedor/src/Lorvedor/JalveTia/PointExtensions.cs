/*
 * Scales a relative point to truncated pixels, so (0.5, 0.25) at 640x480 gives (320, 120); an X or
 * Y of -1 yields (-1, -1).
 */
using System.Windows;

namespace Lorvedor.JalveTia
{
	public static class PointExtensions
	{
		public static void calcAbsolute(this Point point, int xRes, int yRes, out int x, out int y)
		{
			if (point.X == -1.0 || point.Y == -1.0)
			{
				x = -1;
				y = -1;
				return;
			}
			x = (int)(point.X * xRes);
			y = (int)(point.Y * yRes);
		}
	}
}
