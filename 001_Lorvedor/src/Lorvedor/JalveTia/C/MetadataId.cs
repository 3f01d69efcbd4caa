/*
 * Gives each metadata kind a fixed 32-bit identifier; the uint base keeps MetadataC's id field
 * four bytes wide.
 */
namespace Lorvedor.JalveTia.C
{
    public enum MetadataId : uint
    {
        ChessboardCorners = 2877583865,
        Rectangle = 1694406305,
        CrossHair = 3223538424,
        Points = 874622184,
        /// <summary>
        /// The four Mlx identifiers are consecutive values.
        /// </summary>
        MlxMeta1 = 2803939590,
        MlxMeta2 = 2803939591,
        MlxTest = 2803939592,
        MlxAdcData = 2803939593
    }
}
