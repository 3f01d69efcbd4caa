/*
 * Holds a view holder's settings: persistent options such as view type, sequence number, channel
 * selection, colour mapping, histogram, pause and fit or zoom flags, plus non-persistent display
 * values such as resolution, timestamps and frame rate. Each persistent property exposes a Setting
 * field through targetVal and setTarget, so bindings and code reach the same object. The
 * non-persistent properties keep plain backing fields, assign them through setNotPersistent, and
 * start at "N.a." or another default until they are set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.C;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using ZalneDex;

namespace Lorvedor.PluginFramework.Modules
{
/// <summary>
/// The string-typed persistent properties sit in front of SettingNumberString, SettingEnumString
/// and SettingStringString fields, whose targetVal is text. As a result, numbers and enum values
/// travel to and from the view as strings.
/// </summary>
public class ViewHolderSettings : ModuleSettings {

	#region Setters and Getters

	[Persistent]
	public string ViewType {
		get { return viewType.targetVal; }
		set { viewType.setTarget(value);  }
	}

	[Persistent]
	public string SequenceNr {
		get { return sequenceNr.targetVal; }
		set { sequenceNr.setTarget(value); }
	}

	[Persistent]
	public string ChannelSelection {
		get { return channelSelection.targetVal; }
		set { channelSelection.setTarget(value); }
	}

	/// <summary>
	/// Unlike the string-backed settings, this property and the bool ones pass the typed value
	/// straight through SettingPlain.
	/// </summary>
	[Persistent]
	public ColorPalette ColorPalette {
		get { return colorPalette.targetVal; }
		set { colorPalette.setTarget(value); }
	}


	[Persistent]
	public string ColorMapOfInvalids {
		get { return colorMapOfInvalids.targetVal; }
		set { colorMapOfInvalids.setTarget(value); }
	}

	[Persistent]
	public string ColorMapAdaptionMode {
		get { return colorMapAdaptionMode.targetVal; }
		set { colorMapAdaptionMode.setTarget(value); }
	}

	[Persistent]
	public string ColorMapAdaptionMin {
		get { return colorMapAdaptionMin.targetVal; }
		set { colorMapAdaptionMin.setTarget(value); }
	}

	[Persistent]
	public string ColorMapAdaptionMax {
		get { return colorMapAdaptionMax.targetVal; }
		set { colorMapAdaptionMax.setTarget(value); }
	}

	[Persistent]
	public bool ShowHistogram {
		get { return showHistogram.targetVal; }
		set { showHistogram.setTarget(value); }
	}

	[Persistent]
	public bool Pause {
		get { return pause.targetVal; }
		set { pause.setTarget(value); }
	}

	[Persistent]
	public bool OnlyShowRoi {
		get { return onlyShowRoi.targetVal; }
		set { onlyShowRoi.setTarget(value); }
	}

	[Persistent]
	public bool EnlargeToFit {
		get { return enlargeToFit.targetVal; }
		set { enlargeToFit.setTarget(value); }
	}

	[Persistent]
	public bool ShrinkToFit {
		get { return shrinkToFit.targetVal; }
		set { shrinkToFit.setTarget(value); }
	}

	[Persistent]
	public bool Zoom2x {
		get { return zoom2x.targetVal; }
		set { zoom2x.setTarget(value); }
	}

	[Persistent]
	public bool Zoom4x {
		get { return zoom4x.targetVal; }
		set { zoom4x.setTarget(value); }
	}

	/// <summary>
	/// From here on, each value is stored only in its backing field, which is handed to
	/// setNotPersistent by reference, so a new instance starts from the field initializer.
	/// </summary>
	[NotPersistent]
	public bool SequenceFilterValid {
		get { return sequenceFilterValid_; }
		set { setNotPersistent(ref sequenceFilterValid_, value); }
	}

	[NotPersistent]
	public bool ChannelFilterValid {
		get { return channelFilterValid_; }
		set { setNotPersistent(ref channelFilterValid_, value); }
	}

	[NotPersistent]
	public bool ScaleVisible {
		get { return scaleVisible_; }
		set { setNotPersistent(ref scaleVisible_, value); }
	}

	[NotPersistent]
	public string ChannelName {
		get { return channelName_; }
		set { setNotPersistent(ref channelName_, value); }
	}

	[NotPersistent]
	public string Resolution {
		get { return resolution_; }
		set { setNotPersistent(ref resolution_, value); }
	}

	[NotPersistent]
	public string IntegrationTime {
		get { return integrationTime_; }
		set { setNotPersistent(ref integrationTime_, value); }
	}

	[NotPersistent]
	public string ModulationFrequency {
		get { return modulationFrequency_; }
		set { setNotPersistent(ref modulationFrequency_, value); }
	}

	[NotPersistent]
	public string FrameCounter {
		get { return frameCounter_; }
		set { setNotPersistent(ref frameCounter_, value); }
	}

	[NotPersistent]
	public TimeSpan TimeStampBasis {
		get { return timeStampBasis_; }
		set { setNotPersistent(ref timeStampBasis_, value); }
	}

	[NotPersistent]
	public string TimeStamp {
		get { return timeStamp_; }
		set { setNotPersistent(ref timeStamp_, value); }
	}

	[NotPersistent]
	public string TimeStampToolTip {
		get { return timeStampToolTip_; }
		set { setNotPersistent(ref timeStampToolTip_, value); }
	}

	[NotPersistent]
	public string FpsDisplayed {
		get { return fpsDisplayed_; }
		set { setNotPersistent(ref fpsDisplayed_, value); }
	}

	[NotPersistent]
	public string Unit {
		get { return unit_; }
		set { setNotPersistent(ref unit_, value); }
	}

	[NotPersistent]
	public Thickness Borders {
		get { return borders_; }
		set { setNotPersistent(ref borders_, value); }
	}

	#endregion

	#region Fields

	/// <summary>
	/// Defaults to the simple class name of PixelsView, so renaming that class changes the default
	/// text.
	/// </summary>
	public readonly SettingPlain<string> viewType			= new SettingPlain<string>(typeof(PixelsView).Name);
	/// <summary>
	/// Built with -1 for the first two arguments and 0 and 255 for the last two, the same argument
	/// pattern as the other number settings here.
	/// </summary>
	public readonly SettingNumberString<int> sequenceNr		= new SettingNumberString<int>(-1, -1, 0, 255);
	/// <summary>
	/// Accepts a selection when either an index or a channel id can be split from it; an error text
	/// is returned only when the index is negative and the id is Invalid, and null means valid.
	/// </summary>
	public readonly SettingStringString channelSelection	= new SettingStringString("#0: Distance", ch => {
		int idx;
		ChannelId id;
		Helper.splitChannelSelection(ch, out idx, out id);
		if (idx < 0 && id == ChannelId.Invalid)
			return "Not a valid channel identifier or index";
		return null;
	});
	public readonly SettingPlain<ColorPalette> colorPalette	= new SettingPlain<ColorPalette>(ColorPalette.RedYellowGreenCyanBlue);
	/// <summary>
	/// Empty by default; it is plain string storage with no parsing or validation.
	/// </summary>
	public readonly SettingPlain<string> colorMapOfInvalids	= new SettingPlain<string>("");

	/// <summary>
	/// Defaults to Auto; the second argument is the out-of-range value -1 cast to the enum.
	/// </summary>
	public readonly SettingEnumString<ColorMapAdaptionMode> colorMapAdaptionMode
			= new SettingEnumString<ColorMapAdaptionMode>(JalveTia.Classes.ColorMapAdaptionMode.Auto, (ColorMapAdaptionMode)(-1));
	/// <summary>
	/// Min and max are built the same way: 0, then NaN, then limits of -999999 and 999999, and "G5"
	/// last, which as a .NET format shows five significant digits, for example 1234.5678 as 1234.6.
	/// </summary>
	public readonly SettingNumberString<double> colorMapAdaptionMin	= new SettingNumberString<double>(0, double.NaN, -999999, 999999, "G5");
	public readonly SettingNumberString<double> colorMapAdaptionMax	= new SettingNumberString<double>(0, double.NaN, -999999, 999999, "G5");
	public readonly SettingPlain<bool> showHistogram		= new SettingPlain<bool>(false);
	public readonly SettingPlain<bool> pause				= new SettingPlain<bool>(false);
	public readonly SettingPlain<bool> onlyShowRoi			= new SettingPlain<bool>(false);

	/// <summary>
	/// Both fit flags start on and both zoom flags start off; they are separate SettingPlain
	/// values, and nothing here ties them together.
	/// </summary>
	public readonly SettingPlain<bool> enlargeToFit			= new SettingPlain<bool>(true);
	public readonly SettingPlain<bool> shrinkToFit			= new SettingPlain<bool>(true);
	public readonly SettingPlain<bool> zoom2x				= new SettingPlain<bool>(false);
	public readonly SettingPlain<bool> zoom4x				= new SettingPlain<bool>(false);

	/// <summary>
	/// These start true, so a new instance reports valid filters and a visible scale until told
	/// otherwise.
	/// </summary>
	private bool sequenceFilterValid_ = true;
	private bool channelFilterValid_  = true;
	private bool scaleVisible_        = true;

	/// <summary>
	/// Display texts start as "N.a." until data has been assigned.
	/// </summary>
	private string channelName_		= "N.a.";
	private string resolution_		= "N.a.";
	private string integrationTime_ = "N.a.";
	private string modulationFrequency_ = "N.a.";

	private string frameCounter_	= "N.a.";
	private TimeSpan timeStampBasis_= TimeSpan.Zero;
	private string timeStamp_		= "N.a.";
	/// <summary>
	/// The tooltip starts with a descriptive text rather than "N.a.".
	/// </summary>
	private string timeStampToolTip_= "The timestamp of the shown frame";

	private string fpsDisplayed_	= "N.a.";
	private string unit_			= "N.a.";

	/// <summary>
	/// Zero thickness on all four sides.
	/// </summary>
	private Thickness borders_		= new Thickness(0);

	#endregion
	
	/// <summary>
	/// Passes host and type name straight to ModuleSettings; all defaults come from the field
	/// initializers above.
	/// </summary>
	public ViewHolderSettings(IModuleHost moduleHost, string typeName)
		: base(moduleHost, typeName) {
	}
}

}
