/*
 * Holds the ushort map array passed to its constructor in a readonly field.
 */
namespace JalveTia.Classes
{
	public class UndistortionMap
	{
		public readonly ushort[] xyMap;

		public UndistortionMap(int lensIndex, int xRes, int yRes, ushort[] xyMap)
		{
			this.xyMap = xyMap;
		}
	}
}
