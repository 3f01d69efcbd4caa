/*
 * Turns one channel of a frame into a Bgr32 picture and shows it in a WPF image. On each `paint`
 * call the code colours the channel data and draws any metadata shapes, the ROI and the drag
 * rectangle into the same byte array. In Expert mode it also draws a hover crosshair and builds
 * the hover text. All UI changes are then queued on the dispatcher: copying the bytes into a
 * reused `WriteableBitmap`, choosing between stretching and scrolling, and placing the hover
 * popup. `getPixelCoordinates` gives the mouse position as a fraction of the rendered image.
 * `ViewPixelsSettings` supplies the bound data context.
 */
using ZalneDex;
using Lorvedor.JalveTia;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C = Lorvedor.JalveTia.C;
using Color = System.Drawing.Color;
using Frame = Lorvedor.JalveTia.Frame;
using Point = System.Windows.Point;

#pragma warning disable CS4014

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// Draws pixels to a window.
    /// </summary>
    public partial class ViewPixels : Module, IView
    {
        #region Private fields

        /// <summary>
        /// Source of the drag rectangle, mouse position, ROI and window-active state on every
        /// paint; it is also cast to `Window` when the popup is shown.
        /// </summary>
        private readonly IVisualizer visualizer_;
        /// <summary>
        /// Read on every paint, so changes to palette, range or fit flags take effect on the next
        /// frame.
        /// </summary>
        private readonly IDrawInformation drawInformation_;

        private int deviceType_;
        private Frame frame_;
        /// <summary>
        /// -1 means no channel is selected, and `paint` then returns without drawing.
        /// </summary>
        private int chInd_ = -1;
        /// <summary>
        /// Filled by `getMousePos` on each paint; a negative X means no hover, which skips the
        /// hover text and closes the popup.
        /// </summary>
        private int mousePosX_ = -1;
        private int mousePosY_ = -1;

        #endregion Private fields

        #region Constructors

        /// <summary>
        /// ViewPixels module level c'tor.
        /// </summary>
        /// <param name="lorvedorTofApi">LorvedorTofApi wrapper.</param>
        /// <param name="pluginHost">Access to plugin host.</param>
        /// <param name="moduleHost">Access to module host.</param>
        /// <param name="visualizer">Where we are drawn.</param>
        /// <param name="drawInformation">Information like colormap, enlargeToFit, etc.</param>
        public ViewPixels(
            LorvedorTofApi lorvedorTofApi,
            IPluginHost pluginHost,
            IModuleHost moduleHost,
            IVisualizer visualizer,
            IDrawInformation drawInformation)
            : base(lorvedorTofApi, pluginHost, moduleHost)
        {
            visualizer_ = visualizer;
            drawInformation_ = drawInformation;

            InitializeComponent();
            // The settings are built from the host and API settings, then used as the binding
            // context, and initialised with two empty dictionaries.
            settings = new ViewPixelsSettings((PluginFramework.PluginHostSettings)pluginHost.settings, (LorvedorTofApiSettings)lorvedorTofApi.settings);
            DataContext = settings;
            settings.init(new Dictionary<string, object>(), new Dictionary<string, object>());
        }

        #endregion Constructors

        #region Event processing

        #region LoadedEvents

        protected override void module_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public override void module_Closing()
        {
        }

        #endregion LoadedEvents

        #endregion Event processing

        #region Public methods

        /// <summary>
        /// Stores the arguments first, so they are kept even when an early return follows; the
        /// image is left unchanged on those returns.
        /// </summary>
        public void paint(int deviceType, Frame frame, int chInd)
        {
            deviceType_ = deviceType;
            frame_ = frame;
            chInd_ = chInd;

            if (frame_ == null || chInd_ == -1)
                return;

            var channel = frame_.channels[chInd_];
            if (channel == null)
                return;

            var dragRectImg = visualizer_.getDragRect();
            // The mouse position is asked for in channel resolution, so it can index
            // `channel.data` directly.
            visualizer_.getMousePos(channel.xRes, channel.yRes, out mousePosX_, out mousePosY_);
            var roiImg = visualizer_.getRoi();
            string hoverPosText = null;
            string hoverValText = null;

            var pic = default(byte[]);
            var xRes = channel.xRes;
            var yRes = channel.yRes;

            // A channel with no size clears the image on the UI thread instead of building a
            // bitmap.
            if (xRes <= 0 || yRes <= 0)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    img.Source = default;
                }));
                return;
            }

            var (mi, ma) = drawInformation_.colorMapMinMax;

            // The result is later written with a stride of `4 * xRes`, so it holds 4 bytes per
            // pixel; every overlay below is drawn into this same array by `ref` before it reaches
            // the bitmap.
            pic = channel.calcColorData(
                    drawInformation_.colorPalette,
                    mi,
                    ma,
                    lorvedorTofApi_.getColorMap(channel.id, drawInformation_.colorMapOfInvalids));

            if (pic != null)
            {
                if (channel.metadata != null)
                {
                    foreach (var metadata in channel.metadata)
                    {
                        // Each metadata id is cast to `uint` and compared with these constants;
                        // each id matches at most one branch, and ids that match none draw
                        // nothing.
                        const uint CHESSBOARD = 0xAB8471F9;
                        const uint RECTANGLE = 0x64FE96A1;
                        const uint CROSSHAIR = 0xC0234AF8;
                        const uint POINTS = 0x3421ACE8;

                        if ((uint)metadata.id == CHESSBOARD)
                        {
                            var corners = default(List<Point>);
                            var color = default(Color);
                            metadata.parseChessboardCorners(out corners, out color);
                            foreach (var corner in corners)
                            {
                                // Corner radius grows with width: for xRes 640, 640/84 ≈ 7.6
                                // rounds to 8.
                                Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corner.X), (int)Math.Round(corner.Y), (int)Math.Round(xRes / 84.0), color.ToArgb());
                                Frame.drawPoint(ref pic, xRes, yRes, (int)Math.Round(corner.X), (int)Math.Round(corner.Y), color.ToArgb());
                            }
                            // The first two corners get larger rings (640/42 → 15 and 640/63 → 10
                            // for xRes 640), which sets them apart from the rest.
                            Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corners[0].X), (int)Math.Round(corners[0].Y), (int)Math.Round(xRes / 42.0), color.ToArgb());
                            Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corners[1].X), (int)Math.Round(corners[1].Y), (int)Math.Round(xRes / 63.0), color.ToArgb());
                        }

                        if ((uint)metadata.id == RECTANGLE)
                        {
                            var corners = default(List<Point>);
                            var color = default(Color);
                            metadata.parseRectangle(out corners, out color);
                            for (int j = 0; j < 4; j++)
                            {
                                // `(j + 1) % 4` closes the outline: for j = 3 the line runs from
                                // corner 3 back to corner 0.
                                Frame.drawLine(ref pic, xRes, yRes, (int)Math.Round(corners[j].X), (int)Math.Round(corners[j].Y), (int)Math.Round(corners[(j + 1) % 4].X), (int)Math.Round(corners[(j + 1) % 4].Y), color.ToArgb());
                            }
                        }

                        if ((uint)metadata.id == CROSSHAIR)
                        {
                            var point = default(Point);
                            var color = default(Color);
                            metadata.parseCrosshair(out point, out color);
                            Frame.drawCrossHair(ref pic, xRes, yRes, (int)Math.Round(point.X), (int)Math.Round(point.Y), color.ToArgb());
                        }

                        if ((uint)metadata.id == POINTS)
                        {
                            var points = default(List<Point>);
                            var color = default(Color);
                            metadata.parsePoints(out points, out color);
                            foreach (var point in points)
                            {
                                Frame.drawPoint(ref pic, xRes, yRes, (int)Math.Round(point.X), (int)Math.Round(point.Y), color.ToArgb());
                            }
                        }
                    }
                }

                // ROI and drag rectangle are drawn after the metadata shapes, so they lie on top
                // of them.
                Frame.drawRoi(ref pic, xRes, yRes, roiImg, System.Drawing.Color.Purple.ToArgb());
                Frame.drawRoi(ref pic, xRes, yRes, dragRectImg, System.Drawing.Color.Purple.ToArgb());

                if (settings.PluginHostSettings.programMode == ProgramMode.Expert)
                {
                    if (mousePosX_ >= 0)
                    {
                        // Row-major index: x 10, y 2, xRes 640 gives 10 + 2·640 = 1290.
                        var v = channel.data[mousePosX_ + mousePosY_ * channel.xRes];
                        hoverPosText = $"({mousePosX_},{mousePosY_})";

                        Frame.drawCrossHair(ref pic, xRes, yRes, mousePosX_, mousePosY_, System.Drawing.Color.Purple.ToArgb());

                        if (channel.id == C.ChannelId.PIXELVALUE)
                        {
                            // `hoverValText` starts as null, which interpolates as empty, so a
                            // value of 255 shows as "0xff".
                            hoverValText = $"{hoverValText}0x{((int)v).ToString("x")}";
                        }
                        else if (channel.id == C.ChannelId.COLOR)
                        {
                            Utils.toRgb(v, out var r, out var g, out var b);
                            hoverValText += Utils.toString(r, g, b);
                        }
                        else
                        {
                            hoverValText += v.toString(channel.unit);
                        }

                        if (roiImg.isValid)
                        {
                            roiImg.calcAbsolute(xRes, yRes, out var xa, out var ya, out var xb, out var yb);

                            if (xa == xb && ya == yb)
                            {
                                // A ROI collapsed to one point serves as a reference. For plain
                                // channels the hover text gets the difference from that point,
                                // labelled Δ plus the first letter of the channel id name.
                                if (channel.id != C.ChannelId.PIXELVALUE && channel.id != C.ChannelId.COLOR &&
                                    channel.id != C.ChannelId.K1 && channel.id != C.ChannelId.K2 && channel.id != C.ChannelId.K3)
                                {
                                    var vCrosshair = channel.data[mousePosX_ + mousePosY_ * channel.xRes];
                                    var v0 = channel.data[xa + ya * xRes];
                                    // The difference is shown only if neither sample is in
                                    // `valuesToIgnore`.
                                    if (!channel.valuesToIgnore.Contains(vCrosshair) && !channel.valuesToIgnore.Contains(v0))
                                        hoverValText += $"{Utils.nl}Δ{channel.id.ToString().Substring(0, 1)} {(vCrosshair - v0).toString(channel.unit)}";
                                }
                                else if (channel.id == C.ChannelId.K1 || channel.id == C.ChannelId.K2 || channel.id == C.ChannelId.K3)
                                {
                                    //compute Drift manually!! for K1, K2 and K3!
                                    var cX1t = double.NaN; var cX1d = double.NaN;
                                    var cX2t = double.NaN; var cX2d = double.NaN;
                                    var cX3t = double.NaN; var cX3d = double.NaN;

                                    // K1–K3 are read from their own channels at both positions,
                                    // and the Euclidean distance between the two 3-vectors is
                                    // shown. Differences 3, 4, 0 give ΔD 5. A K channel missing
                                    // from the frame leaves NaN, so the result is NaN.
                                    for (int i = 0; i < frame_.channels.Count; i++)
                                    {
                                        if (frame_.channels[i].id == C.ChannelId.K1)
                                        {
                                            cX1t = frame_.channels[i].data[mousePosX_ + mousePosY_ * channel.xRes];
                                            cX1d = frame_.channels[i].data[xa + ya * xRes];
                                        }
                                        if (frame_.channels[i].id == C.ChannelId.K2)
                                        {
                                            cX2t = frame_.channels[i].data[mousePosX_ + mousePosY_ * channel.xRes];
                                            cX2d = frame_.channels[i].data[xa + ya * xRes];
                                        }
                                        if (frame_.channels[i].id == C.ChannelId.K3)
                                        {
                                            cX3t = frame_.channels[i].data[mousePosX_ + mousePosY_ * channel.xRes];
                                            cX3d = frame_.channels[i].data[xa + ya * xRes];
                                        }
                                    }

                                    hoverValText += $"{Utils.nl}ΔD {(Math.Sqrt(Math.Pow(cX1t - cX1d, 2) + Math.Pow(cX2t - cX2d, 2) + Math.Pow(cX3t - cX3d, 2))).toString(channel.unit)}";
                                }
                            }
                        }
                    }
                }
            }

            // The fit flags are read on the calling thread and captured by the queued lambda.
            var enlargeToFit = drawInformation_.enlargeToFit;
            var shrinkToFit = drawInformation_.shrinkToFit;

            // The UI work is queued with `BeginInvoke`, so `paint` returns before the bitmap is
            // updated.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (pic != null)
                    {
                        // A new bitmap is made only when none exists or the resolution changed;
                        // otherwise the existing one is overwritten in place.
                        if (img.Source == default || ((WriteableBitmap)img.Source).Width != xRes || ((WriteableBitmap)img.Source).Height != yRes)
                            img.Source = new WriteableBitmap(xRes, yRes, 96d, 96d, PixelFormats.Bgr32, default);

                        ((WriteableBitmap)img.Source).WritePixels(new Int32Rect(0, 0, xRes, yRes), pic, 4 * xRes, 0);

                        // Stretch when the image is smaller than the grid in both dimensions and
                        // enlarging is on, or larger in either dimension and shrinking is on. A
                        // 640×480 image in an 800×600 grid with `enlargeToFit` is stretched;
                        // otherwise it keeps its natural size with scroll bars.
                        if (((grid.ActualWidth > xRes && grid.ActualHeight > yRes) && enlargeToFit) ||
                            ((grid.ActualWidth < xRes || grid.ActualHeight < yRes) && shrinkToFit))
                        {
                            img.Stretch = Stretch.Uniform;
                            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        }
                        else
                        {
                            img.Stretch = Stretch.None;
                            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                        }
                    }
                }
                catch (OutOfMemoryException)
                {
                    // cannot do anything here?
                }

                if (mousePosX_ >= 0)
                {
                    tipImage.Text = $"{hoverPosText}{Utils.nl}{hoverValText}";
                    // Maps the pixel to display coordinates and adds a 20-unit offset. For x 320
                    // of xRes 640 on a 1280-wide image, that is 640 + 20 = 660, then clamped to
                    // the grid.
                    var xx = (double)mousePosX_ * img.ActualWidth / channel.xRes + 20;
                    var yy = (double)mousePosY_ * img.ActualHeight / channel.yRes + 20;
                    popupImage.HorizontalOffset = Math.Max(0, Math.Min(grid.ActualWidth, xx));
                    popupImage.VerticalOffset = Math.Max(0, Math.Min(grid.ActualHeight, yy));
                    // The popup is only open while the visualizer window is active.
                    popupImage.IsOpen = ((Window)visualizer_).isActive();
                }
                else
                {
                    popupImage.IsOpen = false;
                }
            }));
        }

        /// <summary>
        /// Returns fractions of the rendered image size, not pixel indices: X 200 on a 400-wide
        /// image gives 0.5.
        /// </summary>
        public Point getPixelCoordinates(MouseEventArgs e)
        {
            var pos = e.GetPosition(img);

            var relX = pos.X / img.ActualWidth;
            var relY = pos.Y / img.ActualHeight;

            return new Point(relX, relY);
        }

        #endregion Public methods
    }

    public class ViewPixelsSettings : ModuleSettings
    {
        /// <summary>
        /// `collectProperties` is called once, during construction.
        /// </summary>
        public ViewPixelsSettings(PluginFramework.PluginHostSettings pluginHostSettings, LorvedorTofApiSettings lorvedorTofApiSettings)
            : base(pluginHostSettings, lorvedorTofApiSettings)
        {
            collectProperties();
        }
    }
}
