/*
 * Keeps the configuration of a 3D scene plugin as public readonly setting objects, each built in a
 * field initializer with its own name string. Each one is exposed through a [Persistent] property
 * whose getter returns the object's targetVal and whose setter hands the value to setTarget.
 * Properties over SettingNumberString and SettingEnumString fields are typed String, so numbers
 * and enum members pass through this surface as text. A second group of private fields holds
 * runtime values such as frame rates, scene positions and validity flags, exposed by
 * [NotPersistent] properties that write through the base class's setNotPersistent. The only logic
 * of its own is the validator lambda of the channel selection setting; everything else is left to
 * the PluginSettings base and the setting types.
 */
using System;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;


namespace Lorvedor.Plugins
{
    /// <summary>
    /// The setting fields are public but readonly, so other code can reach each setting object
    /// directly yet never replace it; every change to a value has to go through that object's own
    /// methods, such as setTarget.
    /// </summary>
    public class Model3dSettings : PluginSettings
    {

        /// <summary>
        /// The last constructor argument of every setting repeats the field name as a string
        /// literal; renaming the field or its property leaves that literal unchanged, so the two
        /// drift apart unless edited together.
        /// </summary>
        public readonly SettingPlain<bool> controlsExpanded = new SettingPlain<bool>(true, "controlsExpanded");

        // OpenGL scene movement
        public readonly SettingPlain<bool> openGlMovementEnabled = new SettingPlain<bool>(false, "openGlMovementEnabled");
        /// <summary>
        /// The six bound settings share the arguments float.NaN, float.NaN, -20000 and 20000, with
        /// null in the fifth position; because NaN compares unequal to every float, itself
        /// included, a NaN held by one of them cannot be detected with == and needs float.IsNaN.
        /// </summary>
        public readonly SettingNumberString<float> openGlMovementMinX = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMinX");
        public readonly SettingNumberString<float> openGlMovementMaxX = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMaxX");
        public readonly SettingNumberString<float> openGlMovementMinY = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMinY");
        public readonly SettingNumberString<float> openGlMovementMaxY = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMaxY");
        public readonly SettingNumberString<float> openGlMovementMinZ = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMinZ");
        public readonly SettingNumberString<float> openGlMovementMaxZ = new SettingNumberString<float>(float.NaN, float.NaN, -20000, 20000, null, "openGlMovementMaxZ");
        /// <summary>
        /// The three speed settings differ from the bound settings above only in the third
        /// argument, 1 instead of -20000; the rest of the argument list is the same.
        /// </summary>
        public readonly SettingNumberString<float> openGlMovementSpeedX = new SettingNumberString<float>(float.NaN, float.NaN, 1, 20000, null, "openGlMovementSpeedX");
        public readonly SettingNumberString<float> openGlMovementSpeedY = new SettingNumberString<float>(float.NaN, float.NaN, 1, 20000, null, "openGlMovementSpeedY");
        public readonly SettingNumberString<float> openGlMovementSpeedZ = new SettingNumberString<float>(float.NaN, float.NaN, 1, 20000, null, "openGlMovementSpeedZ");

        // filters
        public readonly SettingNumberString<int> sequenceNr = new SettingNumberString<int>(-1, -1, 0, 0xffff, null, "sequenceNr");
        /// <summary>
        /// C# allows casting any value of an enum's underlying type, so (DrawingStyle)(-1) is a
        /// legal value even if no member is declared with it; the member PointCloud is spelled with
        /// its namespace because inside this class the bare name DrawingStyle, in an expression,
        /// binds to the String property of that name. The sequenceNr setting just above gets -1
        /// twice, then 0 and 0xffff, which is 65535.
        /// </summary>
        public readonly SettingEnumString<DrawingStyle> drawingStyle = new SettingEnumString<DrawingStyle>(Lorvedor.Plugins.DrawingStyle.PointCloud, (DrawingStyle)(-1), null, null, "drawingStyle");
        /// <summary>
        /// The lambda passed as second argument checks a channel text and returns null when it
        /// accepts the text, or an error message when it does not; the setting is built with "#0: "
        /// as its first argument.
        /// </summary>
        public readonly SettingStringString channelSelection = new SettingStringString("#0: ", (ch) =>
        {
            // "White" is accepted before any parsing, so that exact text never reaches
            // splitChannelSelection; the comparison is case-sensitive, so "white" is still parsed.
            if (ch == "White")
                return null;
            // splitChannelSelection reports its result through two out parameters, an index in sel
            // and an identifier in channelId, and the check below reads both.
            Helper.splitChannelSelection(ch, out int sel, out JalveTia.C.ChannelId channelId);
            // Rejection needs both parts to fail at once: a negative index and an identifier equal
            // to -1. For example sel 0 with channelId -1 makes the condition false and null is
            // returned, and so does sel -1 with any identifier other than -1.
            if (sel < 0 && (int)channelId == -1)
                return "Not a valid channel identifier or index";
            else return null;
        }, null, null, "channelSelection");

        // expandable
        public readonly SettingNumberString<float> fovH = new SettingNumberString<float>(90, 90, 0, 180, null, "fovH");
        /// <summary>
        /// fovV is built with 60, 60 where fovH, just above, gets 90, 90; both share 0 and 180 as
        /// their next two arguments and null in the fifth.
        /// </summary>
        public readonly SettingNumberString<float> fovV = new SettingNumberString<float>(60, 60, 0, 180, null, "fovV");

        // expandable: color
        public readonly SettingEnumString<ColorPalette> colorPalette = new SettingEnumString<ColorPalette>(JalveTia.Enums.ColorPalette.Monochrome, JalveTia.Enums.ColorPalette.Monochrome, null, null, "colorPalette");
        /// <summary>
        /// colorMapOfInvalids is the only SettingPlain of string type, so its property passes the
        /// text through with no conversion, unlike the number and enum settings whose text is
        /// handled inside their setting types.
        /// </summary>
        public readonly SettingPlain<string> colorMapOfInvalids = new SettingPlain<string>("", "colorMapOfInvalids");
        /// <summary>
        /// Like drawingStyle, this pairs a declared member, Manual, with a -1 cast, and is
        /// qualified with its namespace because the bare name would bind to the String property of
        /// the same name; colorPalette, above, instead passes Monochrome in both positions.
        /// </summary>
        public readonly SettingEnumString<ColorMapAdaptionMode> colorMapAdaptionMode = new SettingEnumString<ColorMapAdaptionMode>(JalveTia.Classes.ColorMapAdaptionMode.Manual, (ColorMapAdaptionMode)(-1), null, null, "colorMapAdaptionMode");
        /// <summary>
        /// The two adaption settings are the only ones given a non-null fifth argument, "G5", which
        /// in .NET numeric formatting means general format with five significant digits; unlike the
        /// float settings, their first two arguments differ, 0 and double.NaN.
        /// </summary>
        public readonly SettingNumberString<double> colorMapAdaptionMin = new SettingNumberString<double>(0, double.NaN, -999999, 999999, "G5", "colorMapAdaptionMin");
        public readonly SettingNumberString<double> colorMapAdaptionMax = new SettingNumberString<double>(0, double.NaN, -999999, 999999, "G5", "colorMapAdaptionMax");

        // expandable: data
        public readonly SettingNumberString<int> frameBufferCount = new SettingNumberString<int>(1, 1, 1, 10, null, "frameBufferCount"); // limit kept ensure with gui elements min max
        /// <summary>
        /// alphaCamera and alphaCoordSys are byte settings, so their properties are typed byte: a
        /// constant outside 0 to 255 fails to compile, and an int variable needs an explicit cast
        /// before it can reach setTarget.
        /// </summary>
        public readonly SettingPlain<byte> alphaCamera = new SettingPlain<byte>(0, "alphaCamera");
        public readonly SettingPlain<byte> alphaCoordSys = new SettingPlain<byte>(0, "alphaCoordSys");

        // expandable: thresholds
        public readonly SettingPlain<bool> thresholdsEnabled = new SettingPlain<bool>(false, "thresholdsEnabled");
        /// <summary>
        /// The threshold settings come in Low and High pairs for amplitude, distance and x, y and
        /// z, all built with float.NaN twice and -100000 and 100000; nothing in this class links
        /// the pairs to thresholdsEnabled or checks that Low stays at or below High.
        /// </summary>
        public readonly SettingNumberString<float> ampThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "ampThreshLow");
        public readonly SettingNumberString<float> ampThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "ampThreshHigh");
        public readonly SettingNumberString<float> distThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "distThreshLow");
        public readonly SettingNumberString<float> distThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "distThreshHigh");
        public readonly SettingNumberString<float> xThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "xThreshLow");
        public readonly SettingNumberString<float> xThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "xThreshHigh");
        public readonly SettingNumberString<float> yThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "yThreshLow");
        public readonly SettingNumberString<float> yThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "yThreshHigh");
        public readonly SettingNumberString<float> zThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "zThreshLow");
        public readonly SettingNumberString<float> zThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "zThreshHigh");

        // expandable: assistance
        public readonly SettingNumberString<float> planeZ = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "planeZ");
        /// <summary>
        /// The assistance values planeZ, lineHY, lineHZ, lineVX and lineVZ follow the same argument
        /// pattern as the thresholds.
        /// </summary>
        public readonly SettingNumberString<float> lineHY = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "lineHY");
        public readonly SettingNumberString<float> lineHZ = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "lineHZ");
        public readonly SettingNumberString<float> lineVX = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "lineVX");
        public readonly SettingNumberString<float> lineVZ = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "lineVZ");

        // expandable: BoundingBox
        public readonly SettingPlain<bool> boundingBoxShow = new SettingPlain<bool>(false, "boundingBoxShow");
        /// <summary>
        /// The bounding box block holds width, height and depth, a position X, Y and Z, and a
        /// Low/High pair, all with the threshold argument pattern, so the size settings are given
        /// the same negative -100000 as the coordinates.
        /// </summary>
        public readonly SettingNumberString<float> boundingBoxWidth = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxWidth");
        public readonly SettingNumberString<float> boundingBoxHeight = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxHeight");
        public readonly SettingNumberString<float> boundingBoxDepth = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxDepth");
        public readonly SettingNumberString<float> boundingBoxX = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxX");
        public readonly SettingNumberString<float> boundingBoxY = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxY");
        public readonly SettingNumberString<float> boundingBoxZ = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxZ");
        public readonly SettingNumberString<float> boundingBoxThreshLow = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxThreshLow");
        public readonly SettingNumberString<float> boundingBoxThreshHigh = new SettingNumberString<float>(float.NaN, float.NaN, -100000, 100000, null, "boundingBoxThreshHigh");



        /// <summary>
        /// Of these five flags only navigationExpanded is built with true, matching
        /// controlsExpanded at the top; the other four get false.
        /// </summary>
        public readonly SettingPlain<bool> openGlMovementExpanded = new SettingPlain<bool>(false, "openGlMovementExpanded");
        public readonly SettingPlain<bool> thresholdsExpanded = new SettingPlain<bool>(false, "thresholdsExpanded");
        public readonly SettingPlain<bool> assistantsExpanded = new SettingPlain<bool>(false, "assistantsExpanded");
        public readonly SettingPlain<bool> boundingBoxExpanded = new SettingPlain<bool>(false, "boundingBoxExpanded");
        public readonly SettingPlain<bool> navigationExpanded = new SettingPlain<bool>(true, "navigationExpanded");

        // General Properties
        [Persistent]
        public bool ControlsExpanded
        {
            // The property stores nothing of its own: the value lives only in the setting object,
            // and the getter reads targetVal while the setter goes through setTarget.
            get { return controlsExpanded.targetVal; }
            set { controlsExpanded.setTarget(value); }
        }

        /// <summary>
        /// Every [Persistent] property here forwards to the field with the same name and a
        /// lower-case first letter; a new setting follows the same pairing of readonly field and
        /// forwarding property.
        /// </summary>
        [Persistent]
        public bool OpenGlMovementEnabled
        {
            get { return openGlMovementEnabled.targetVal; }
            set { openGlMovementEnabled.setTarget(value); }
        }

        // translation
        [Persistent]
        public String OpenGlMovementMinX
        {
            // For number settings the property is typed String, so a caller wanting a float has to
            // parse the text it reads, and setTarget receives whatever text is written, unparsed
            // by this property.
            get { return openGlMovementMinX.targetVal; }
            set { openGlMovementMinX.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementMaxX
        {
            get { return openGlMovementMaxX.targetVal; }
            set { openGlMovementMaxX.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementMinY
        {
            get { return openGlMovementMinY.targetVal; }
            set { openGlMovementMinY.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementMaxY
        {
            get { return openGlMovementMaxY.targetVal; }
            set { openGlMovementMaxY.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementMinZ
        {
            get { return openGlMovementMinZ.targetVal; }
            set { openGlMovementMinZ.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementMaxZ
        {
            get { return openGlMovementMaxZ.targetVal; }
            set { openGlMovementMaxZ.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementSpeedX
        {
            get { return openGlMovementSpeedX.targetVal; }
            set { openGlMovementSpeedX.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementSpeedY
        {
            get { return openGlMovementSpeedY.targetVal; }
            set { openGlMovementSpeedY.setTarget(value); }
        }
        [Persistent]
        public String OpenGlMovementSpeedZ
        {
            get { return openGlMovementSpeedZ.targetVal; }
            set { openGlMovementSpeedZ.setTarget(value); }
        }

        // frame sequence filter
        [Persistent]
        public String SequenceNr
        {
            // SequenceNr carries an int setting as text too; a value such as "70000" reaches
            // setTarget unchanged from this property, whatever the setting then does with its
            // 0xffff argument.
            get { return sequenceNr.targetVal; }
            set { sequenceNr.setTarget(value); }
        }

        [Persistent]
        public String DrawingStyle
        {
            // DrawingStyle passes enum text in both directions; mapping that text to a
            // DrawingStyle member happens inside the setting type, not here.
            get { return drawingStyle.targetVal; }
            set { drawingStyle.setTarget(value); }
        }

        // channel selection filter
        [Persistent]
        public String ChannelSelection
        {
            // The validator lambda on the field is the setting's own check; this property adds no
            // check of its own before calling setTarget.
            get { return channelSelection.targetVal; }
            set { channelSelection.setTarget(value); }
        }

        // control 3D-Camera
        [Persistent]
        public String FovH
        {
            get { return fovH.targetVal; }
            set { fovH.setTarget(value); }
        }

        [Persistent]
        public String FovV
        {
            get { return fovV.targetVal; }
            set { fovV.setTarget(value); }
        }

        // control color palette
        [Persistent]
        public String ColorPalette
        {
            get { return colorPalette.targetVal; }
            set { colorPalette.setTarget(value); }
        }
        [Persistent]
        public String ColorMapOfInvalids
        {
            get { return colorMapOfInvalids.targetVal; }
            set { colorMapOfInvalids.setTarget(value); }
        }
        [Persistent]
        public String ColorMapAdaptionMode
        {
            get { return colorMapAdaptionMode.targetVal; }
            set { colorMapAdaptionMode.setTarget(value); }
        }
        [Persistent]
        public String ColorMapAdaptionMin
        {
            get { return colorMapAdaptionMin.targetVal; }
            set { colorMapAdaptionMin.setTarget(value); }
        }
        [Persistent]
        public String ColorMapAdaptionMax
        {
            get { return colorMapAdaptionMax.targetVal; }
            set { colorMapAdaptionMax.setTarget(value); }
        }

        // data
        [Persistent]
        public String FrameBufferCount
        {
            // FrameBufferCount also travels as text; this class itself places no limit on what is
            // written here.
            get { return frameBufferCount.targetVal; }
            set { frameBufferCount.setTarget(value); }
        }
        [Persistent]
        public byte AlphaCamera
        {
            // AlphaCamera and AlphaCoordSys, with the bool flags, are the persistent properties
            // that keep their native type instead of text.
            get { return alphaCamera.targetVal; }
            set { alphaCamera.setTarget(value); }
        }
        [Persistent]
        public byte AlphaCoordSys
        {
            get { return alphaCoordSys.targetVal; }
            set { alphaCoordSys.setTarget(value); }
        }

        // thresholds
        [Persistent]
        public bool ThresholdsEnabled
        {
            // ThresholdsEnabled is written independently of the threshold pairs; changing it
            // leaves their values untouched in this class.
            get { return thresholdsEnabled.targetVal; }
            set { thresholdsEnabled.setTarget(value); }
        }
        [Persistent]
        public String AmpThreshLow
        {
            get { return ampThreshLow.targetVal; }
            set { ampThreshLow.setTarget(value); }
        }
        [Persistent]
        public String AmpThreshHigh
        {
            get { return ampThreshHigh.targetVal; }
            set { ampThreshHigh.setTarget(value); }
        }
        [Persistent]
        public String DistThreshLow
        {
            get { return distThreshLow.targetVal; }
            set { distThreshLow.setTarget(value); }
        }
        [Persistent]
        public String DistThreshHigh
        {
            get { return distThreshHigh.targetVal; }
            set { distThreshHigh.setTarget(value); }
        }
        [Persistent]
        public String XThreshLow
        {
            get { return xThreshLow.targetVal; }
            set { xThreshLow.setTarget(value); }
        }
        [Persistent]
        public String XThreshHigh
        {
            get { return xThreshHigh.targetVal; }
            set { xThreshHigh.setTarget(value); }
        }
        [Persistent]
        public String YThreshLow
        {
            get { return yThreshLow.targetVal; }
            set { yThreshLow.setTarget(value); }
        }
        [Persistent]
        public String YThreshHigh
        {
            get { return yThreshHigh.targetVal; }
            set { yThreshHigh.setTarget(value); }
        }
        [Persistent]
        public String ZThreshLow
        {
            get { return zThreshLow.targetVal; }
            set { zThreshLow.setTarget(value); }
        }
        [Persistent]
        public String ZThreshHigh
        {
            get { return zThreshHigh.targetVal; }
            set { zThreshHigh.setTarget(value); }
        }

        // assistance
        [Persistent]
        public String PlaneZ
        {
            get { return planeZ.targetVal; }
            set { planeZ.setTarget(value); }
        }
        [Persistent]
        public String LineHY
        {
            get { return lineHY.targetVal; }
            set { lineHY.setTarget(value); }
        }
        [Persistent]
        public String LineHZ
        {
            get { return lineHZ.targetVal; }
            set { lineHZ.setTarget(value); }
        }
        [Persistent]
        public String LineVX
        {
            get { return lineVX.targetVal; }
            set { lineVX.setTarget(value); }
        }
        [Persistent]
        public String LineVZ
        {
            get { return lineVZ.targetVal; }
            set { lineVZ.setTarget(value); }
        }

        // Bounding Box
        [Persistent]
        public bool BoundingBoxShow
        {
            // BoundingBoxShow, like ThresholdsEnabled, is a bool beside its group and changes none
            // of the box's size or position values here.
            get { return boundingBoxShow.targetVal; }
            set { boundingBoxShow.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxWidth
        {
            get { return boundingBoxWidth.targetVal; }
            set { boundingBoxWidth.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxHeight
        {
            get { return boundingBoxHeight.targetVal; }
            set { boundingBoxHeight.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxDepth
        {
            get { return boundingBoxDepth.targetVal; }
            set { boundingBoxDepth.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxX
        {
            get { return boundingBoxX.targetVal; }
            set { boundingBoxX.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxY
        {
            get { return boundingBoxY.targetVal; }
            set { boundingBoxY.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxZ
        {
            get { return boundingBoxZ.targetVal; }
            set { boundingBoxZ.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxThreshLow
        {
            get { return boundingBoxThreshLow.targetVal; }
            set { boundingBoxThreshLow.setTarget(value); }
        }
        [Persistent]
        public String BoundingBoxThreshHigh
        {
            get { return boundingBoxThreshHigh.targetVal; }
            set { boundingBoxThreshHigh.setTarget(value); }
        }


        [Persistent]
        public bool OpenGlMovementExpanded
        {
            get { return openGlMovementExpanded.targetVal; }
            set { openGlMovementExpanded.setTarget(value); }
        }
        [Persistent]
        public bool ThresholdsExpanded
        {
            get { return thresholdsExpanded.targetVal; }
            set { thresholdsExpanded.setTarget(value); }
        }
        [Persistent]
        public bool AssistantsExpanded
        {
            get { return assistantsExpanded.targetVal; }
            set { assistantsExpanded.setTarget(value); }
        }
        [Persistent]
        public bool BoundingBoxExpanded
        {
            get { return boundingBoxExpanded.targetVal; }
            set { boundingBoxExpanded.setTarget(value); }
        }
        [Persistent]
        public bool NavigationExpanded
        {
            get { return navigationExpanded.targetVal; }
            set { navigationExpanded.setTarget(value); }
        }



        // members (not persistent)
        private string warningMessageDisplay_ = "";
        /// <summary>
        /// The runtime fields start as empty strings or true and are not wrapped in setting
        /// objects, so they carry no name string and no targetVal.
        /// </summary>
        private bool sequenceFilterValid_ = true;
        private bool channelFilterValid_ = true;
        private string fpsCalc_ = "";
        private string fpsDrawn_ = "";
        private string openGlPosX_ = "";
        private string openGlPosY_ = "";
        private string openGlPosZ_ = "";
        private string openGlAngleX_ = "";
        private string openGlAngleY_ = "";
        private string boundingBoxMsg_ = "";


        /// <summary>
        /// The constructor only forwards pluginHost and typeName; because C# runs instance field
        /// initializers before the base constructor call, every setting object above already exists
        /// when the PluginSettings constructor runs.
        /// </summary>
        public Model3dSettings(IPluginHost pluginHost, string typeName) : base(pluginHost, typeName) { }


        /// <summary>
        /// Each [NotPersistent] setter passes its backing field by ref to setNotPersistent, so the
        /// base class performs the assignment; writing the field directly would skip whatever that
        /// method does besides assigning.
        /// </summary>
        [NotPersistent]
        public string WarningMessageDisplay
        {
            get { return warningMessageDisplay_; }
            set { setNotPersistent(ref warningMessageDisplay_, value); }
        }
        [NotPersistent]
        public bool SequenceFilterValid
        {
            // SequenceFilterValid and ChannelFilterValid start true, and nothing in this class
            // sets them false, so any other value comes only from callers.
            get { return sequenceFilterValid_; }
            set { setNotPersistent(ref sequenceFilterValid_, value); }
        }
        [NotPersistent]
        public bool ChannelFilterValid
        {
            get { return channelFilterValid_; }
            set { setNotPersistent(ref channelFilterValid_, value); }
        }
        [NotPersistent]
        public string FpsCalc
        {
            // The frame rate, position and angle values are strings, so callers format the numbers
            // before assigning them.
            get { return fpsCalc_; }
            set { setNotPersistent(ref fpsCalc_, value); }
        }
        [NotPersistent]
        public string FpsDrawn
        {
            get { return fpsDrawn_; }
            set { setNotPersistent(ref fpsDrawn_, value); }
        }
        [NotPersistent]
        public string OpenGlPosX
        {
            get { return openGlPosX_; }
            set { setNotPersistent(ref openGlPosX_, value); }
        }
        [NotPersistent]
        public string OpenGlPosY
        {
            get { return openGlPosY_; }
            set { setNotPersistent(ref openGlPosY_, value); }
        }
        [NotPersistent]
        public string OpenGlPosZ
        {
            get { return openGlPosZ_; }
            set { setNotPersistent(ref openGlPosZ_, value); }
        }
        [NotPersistent]
        public string OpenGlAngleX
        {
            get { return openGlAngleX_; }
            set { setNotPersistent(ref openGlAngleX_, value); }
        }
        [NotPersistent]
        public string OpenGlAngleY
        {
            get { return openGlAngleY_; }
            set { setNotPersistent(ref openGlAngleY_, value); }
        }

        [NotPersistent]
        public string BoundingBoxMsg
        {
            // BoundingBoxMsg, like WarningMessageDisplay, starts as an empty string and changes
            // only through its setter's call to setNotPersistent.
            get { return boundingBoxMsg_; }
            set { setNotPersistent(ref boundingBoxMsg_, value); }
        }

    }
}
