/*
 * Names the available color mappings; values are implicit, so Default is 0, GreenOrangeRed is 10,
 * and inserting a member renumbers all later ones.
 */
namespace Lorvedor.JalveTia.Enums
{
    public enum ColorPalette
    {
        Default,
        Rgb24,
        Monochrome,
        RedYellowGreenCyanBlue,
        MagentaRedYellowGreenCyanBlue,
        MagentaYellowGreenCyanBlue,
        WhiteMagentaYellowGreenCyanBlueBlack,
        WhiteMagentaRedYellowGreenCyanBlueBlack,
        SaturationHueHueValue,
        RedOrangeGreen,
        GreenOrangeRed
    }
}
