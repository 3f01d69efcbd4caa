using ZalneDex;
using Lorvedor.Settings;
using JalveTia.Classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Frame = JalveTia.Classes.Frame;

namespace Lorvedor.PluginFramework.Modules
{
  public class HistogramViewSettings : ModuleSettings
  {
    double imgWidth_, imgHeight_;
    double popupHorizontalOffset_, popupVerticalOffset_;
    string popupText_;
    bool popupVisible_;

    public HistogramViewSettings(IModuleHost moduleHost, string typeName) :
      base(moduleHost, typeName)
    {
    } // HistogramViewSettings

    [NotPersistent]
    public double ImgWidth
    {
      get { return imgWidth_; }
      set { setNotPersistent(ref imgWidth_, value, "ImgWidth"); }
    } // ImgWidth

    [NotPersistent]
    public double ImgHeight
    {
      get { return imgHeight_; }
      set { setNotPersistent(ref imgHeight_, value, "ImgHeight"); }
    } // ImgHeight

    [NotPersistent]
    public double PopupHorizontalOffset
    {
      get { return popupHorizontalOffset_; }
      set { setNotPersistent(ref popupHorizontalOffset_, value, "PopupHorizontalOffset"); }
    } // PopupHorizontalOffset

    [NotPersistent]
    public double PopupVerticalOffset
    {
      get { return popupVerticalOffset_; }
      set { setNotPersistent(ref popupVerticalOffset_, value, "PopupVerticalOffset"); }
    } // PopupVerticalOffset

    [NotPersistent]
    public string PopupText
    {
      get { return popupText_; }
      set { setNotPersistent(ref popupText_, value, "PopupText"); }
    } // PopupText

    [NotPersistent]
    public bool PopupVisible
    {
      get { return popupVisible_; }
      set { setNotPersistent(ref popupVisible_, value, "PopupVisible"); }
    } // PopupVisible
  } // class HistogramViewSettings

  public class MenuSettings : ModuleSettings
  {
    public MenuSettings(IModuleHost moduleHost, string typeName) :
      base(moduleHost, typeName)
    {
    } // MenuSettings
  } // class MenuSettings

  /// <summary>
  /// Interaction logic for BarsView.xaml
  /// </summary>
  public partial class BarsView : Module, Interfaces.IView
  {
    /// <summary>
    /// Hides the base property and casts it. This relies on the constructor having assigned a
    /// BarsViewSettings.
    /// </summary>
    new public BarsViewSettings moduleSettings { get { return (BarsViewSettings)base.moduleSettings; } }
    int mousePosX_ = -1, mousePosY_ = -1;
    int xRes_ = 0, yRes_ = 0;
    int roiStartX_ = -1, roiStartY_ = -1, roiEndX_ = -1, roiEndY_ = -1;

    object maxsLock_ = new object(); // to protect data structure during update
    /// <summary>
    /// Reset to an empty array, under maxsLock_, whenever FrameMode, DeviceType or the channel id
    /// changes.
    /// </summary>
    Queue<double>[] maxs_ = new Queue<double>[0]; // collect max values of sums
    JalveTia.C.ChannelId channelIdLast_;

    public BarsView(IModuleHost moduleHost, Dictionary<string, object> dicParent) :
      base(moduleHost)
    {
      InitializeComponent();

      base.moduleSettings = new BarsViewSettings(moduleHost, GetType().Name);
      DataContext = moduleSettings;
      moduleSettings.init(dicParent);
    } // BarsView

    /// <summary>
    /// we are finished initializing so register to the settingchanged-event
    /// which is called when a member of the lorvedorTofApi_ has been changed.
    /// </summary>
    protected override void module_Loaded(object sender, RoutedEventArgs e)
    {
      lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
    } // module_Loaded

    /// <summary>
    /// called from base class when window is closed
    /// </summary>
    public override void module_Closing()
    {
      lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
    } // module_Closing

    /// <summary>
    /// this method is called each time a member in lorvedorTofApi_ has been changed.
    /// this module+view is only interested when FrameMode or DeviceType values has changed.
    /// these two values defines the behavior of this module+view.
    /// </summary>
    /// <param name="key">name of the member that has been changed</param>
    /// <param name="value">value of the member that has been changed</param>
    private void lorvedorTofApiSettingChangedHandler(string key, object value)
    {
      // Only these two keys invalidate the collected maxima. All other setting changes are
      // ignored.
      if ((key == "FrameMode") || (key == "DeviceType"))
      {
        lock (maxsLock_)
        {
          maxs_ = new Queue<double>[0];
        }
      }
    } // lorvedorTofApiSettingChangedHandler

    /// <summary>
    /// calculates and paints the bar view
    /// </summary>
    /// <param name="frame">frame with all channels (only in case the complete frame is needed, i.e. for 3d renderer)</param>
    /// <param name="channel">channel to use for rendering</param>
    /// <param name="paintInfo">includes all needed data to paint the bar view with given settings. In particular color palette and min max range.</param>
    public void paint(Frame frame, Channel channel, PaintInfo paintInfo)
    {
      // Clears the view for a missing frame or channel, a zero resolution, or a non-data channel.
      // The popup is hidden as well.
      if ((frame == null) || (channel == null) || (channel.xRes == 0) || (channel.yRes == 0) || (channel.id == JalveTia.C.ChannelId.None))
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          imgBars.Source = null;
        }));
        moduleSettings.DataTooBigVisibility = Visibility.Collapsed;
        moduleSettings.BarsVisibility = Visibility.Collapsed;
        moduleSettings.SelectionWarningVisibility = Visibility.Collapsed;
        moduleSettings.PopupVisible = false;
        return;
      }

      // With no paintInfo, a default is built from the channel's own min/max range.
      if (paintInfo == null)
        paintInfo = new PaintInfo(channel.initMinMaxRange());

      // Switching channels discards the maxima gathered for the previous channel.
      if (channel.id != channelIdLast_)
      {
        lock (maxsLock_)
        {
          maxs_ = new Queue<double>[0];
        }
        channelIdLast_ = channel.id;
      }

      mousePosX_ = paintInfo.mousePosX;
      mousePosY_ = paintInfo.mousePosY;

      // A negative roiStartX_ means there is no selection. In that case the whole channel is drawn
      // and no cut is made.
      int xResFull = channel.xRes;
      int yResFull = channel.yRes;
      paintInfo.roi.calcAbsolute(channel.xRes, channel.yRes, out roiStartX_, out roiStartY_, out roiEndX_, out roiEndY_);
      if (roiStartX_ >= 0)
      {
        channel = channel.cutToRoi(roiStartX_, roiStartY_, roiEndX_, roiEndY_);
      }

      int xRes = channel.xRes;
      int yRes = channel.yRes;

      // More than 3000 values, for example 60 × 60 = 3600, shows the "too many values" text
      // instead of bars.
      if (xRes * yRes > 3000)
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          imgBars.Source = null;
        }));
        moduleSettings.DataTooBigVisibility = Visibility.Visible;
        moduleSettings.BarsVisibility = Visibility.Collapsed;
        moduleSettings.SelectionWarningVisibility = Visibility.Collapsed;
        return;
      }

      int xResBars;
      int[] bars = channel.calcBars(paintInfo.colorPalette, paintInfo.minMaxRange, paintInfo.colorMapOfInvalids, out xResBars, 100);

      // Stores the resolution before the ROI cut. getPixelCoordinates divides by these values.
      xRes_ = xResFull;
      yRes_ = yResFull;

      string popupTextPos = null, popupTextValue = null;

      moduleSettings.DataTooBigVisibility = Visibility.Collapsed;
      moduleSettings.BarsVisibility = Visibility.Visible;
      moduleSettings.SelectionWarningVisibility = (roiStartX_ >= 0) ? Visibility.Visible : Visibility.Collapsed;

      Dispatcher.BeginInvoke(new Action(() =>
      {
        if (bars != null)
        {
          // The bitmap is reused unless its size differs from xResBars × 100. A new one is created
          // on the first frame or when the width changes.
          if ((imgBars.Source == null) || (((WriteableBitmap)imgBars.Source).Width != xResBars) || (((WriteableBitmap)imgBars.Source).Height != 100))
          {
            imgBars.Source = new WriteableBitmap(xResBars, 100, 96, 96, PixelFormats.Bgr32, null);
          }
          ((WriteableBitmap)imgBars.Source).WritePixels(new Int32Rect(0, 0, xResBars, 100), bars, (4 * xResBars), 0);
        }
      }));

      if ((popupTextPos != null) && (popupTextValue != null))
      {
        moduleSettings.PopupText = popupTextPos + Utils.nl + popupTextValue;
        if ((roiStartX_ >= 0) && (mousePosX_ >= 0))
        {
          if ((mousePosX_ >= roiStartX_) && (mousePosY_ >= roiStartY_) && (mousePosX_ <= roiEndX_) && (mousePosY_ <= roiEndY_))
          {
            moduleSettings.PopupHorizontalOffset = (((mousePosX_ - roiStartX_) + (mousePosY_ - roiStartY_) * xResBars) * moduleSettings.ImgWidth / (xResBars * yRes)) + 20;
            moduleSettings.PopupVerticalOffset = moduleSettings.ImgHeight - 20;
            moduleSettings.PopupVisible = true;
          }
          else
          {
            moduleSettings.PopupVisible = false;
          }
        }
        else
        {
          moduleSettings.PopupHorizontalOffset = (((mousePosX_) + (mousePosY_) * xResBars) * moduleSettings.ImgWidth / (xResBars * yRes)) + 20;
          moduleSettings.PopupVerticalOffset = moduleSettings.ImgHeight - 20;
          moduleSettings.PopupVisible = true;
        }
      }
      else
      {
        moduleSettings.PopupVisible = false;
      }
    } // paint

    public Point getPixelCoordinates(MouseEventArgs e)
    {
      // Returns (-1, -1) until a frame has been painted with a non-zero resolution.
      if ((xRes_ <= 0) || (yRes_ <= 0))
      {
        return new Point(-1, -1);
      }

      Point p = e.GetPosition(imgBars);
      // The horizontal mouse position selects a bar index in row-major order. Example: 4 × 3
      // values and p.X at 50% of ImgWidth gives floor(0.5 × 12) = 6, which is x = 2, y = 1.
      double offset = p.X / moduleSettings.ImgWidth;
      int xResSel, yResSel;

      if (roiStartX_ >= 0)
      {
        xResSel = roiEndX_ - roiStartX_ + 1;
        yResSel = roiEndY_ - roiStartY_ + 1;
        offset = Math.Floor(offset * xResSel * yResSel);
        int x = ((int)offset) % xResSel, y = ((int)offset) / xResSel;

        // The result is normalized to the resolution stored in xRes_ / yRes_, with the ROI start
        // added back.
        return new Point(((double)x + roiStartX_) / xRes_, (double)(y + roiStartY_) / yRes_);
      }

      offset = Math.Floor(offset * xRes_ * yRes_);
      int xx = ((int)offset) % xRes_, yy = ((int)offset) / xRes_;

      return new Point((double)xx / xRes_, (double)yy / yRes_);
    } // getPixelCoordinates

    /// <summary>
    /// Keeps the displayed size of the bars that the popup placement and getPixelCoordinates
    /// divide by.
    /// </summary>
    private void imgBars_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      moduleSettings.ImgWidth = e.NewSize.Width;
      moduleSettings.ImgHeight = e.NewSize.Height;
    } // imgBars_SizeChanged
  } // class BarsView
} // namespace Lorvedor.PluginFramework.Modules
