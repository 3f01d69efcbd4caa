using JalveTia;
using JalveTia.Enums;
using JalveTia.Classes;

/// <summary>
/// Display options handed along with an image. The zoom and fit flags only change what is shown,
/// never the calibration.
/// </summary>
public class PaintInfo
{
    /// <summary>
    /// used for imageBuffer only
    /// </summary>
    public JalveTia.Enums.ColorPalette colorPalette;

    /// <summary>
    /// used for imageBuffer only
    /// </summary>
    public MinMaxRange minMaxRange;

    /// <summary>
    /// used for imageBuffer only
    /// </summary>
    public string colorMapOfInvalids;

    /// <summary>
    /// for show only, don't change calibration!
    /// </summary>
    public bool enlargeToFit = true;

    /// <summary>
    /// for show only, don't change calibration!
    /// </summary>
    public bool shrinkToFit = true;

    /// <summary>
    /// for show only, don't change calibration!
    /// </summary>
    public double zoom = 1;

    public Roi dragRect = Roi.none();
    public int mousePosX = -1;
    public int mousePosY = -1;

    public Roi roi = Roi.none();


    public PaintInfo()
    {
    }

    /// <summary>
    /// Only the range is set here. The palette keeps its enum default and colorMapOfInvalids stays
    /// null.
    /// </summary>
    public PaintInfo(MinMaxRange minMaxRange)
    {
        this.minMaxRange = minMaxRange;
    }
}
