using System.Windows;

namespace JalveTia.Classes
{
	public static class PointExtensions
	{
		/// <summary>
		/// Returns the absolute coordinates according to the given normalized coordinates and specified
		/// x and y size.
		/// </summary>
		/// <param name="point"></param>
		/// <param name="xRes">Resolution of frame in x-axis</param>
		/// <param name="yRes">Resolution of frame in y-axis</param>
		/// <param name="x"> output: x coordinate of normallized point.x</param>
		/// <param name="y"> output: y coordinate of normallized point.y</param>
		public static void calcAbsolute(this Point point, int xRes, int yRes, out int x, out int y)
		{
			// -1 on either axis marks a missing point and is passed through as -1 on both outputs.
			if (point.X == -1 || point.Y == -1)
			{
				x = y = -1;
				return;
			}

			// Truncates toward zero. Example: 0.5 with xRes 640 gives 320.
			x = (int)(point.X * xRes);
			y = (int)(point.Y * yRes);
		}
	}
}
