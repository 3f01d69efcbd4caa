namespace Lorvedor.Plugins
{
    /// <summary>
    /// How the Model3d view draws the frame's points.
    /// </summary>
    public enum DrawingStyle
    {
        PointCloud
    }
}
