/*
 * Renders one channel of a frame as a color image in a WPF Image inside a scroll viewer. It draws
 * overlays from the channel's metadata plus the ROI and drag rectangle, and in expert mode adds a
 * crosshair and a pixel-info popup at the mouse. paint does the color mapping and drawing on the
 * painter thread, then queues a dispatcher action that copies the pixels into a WriteableBitmap
 * and chooses fit or scroll layout. Popup text, offsets and visibility go to the
 * PixelsViewSettings object that is the DataContext, and the two SizeChanged handlers keep its
 * size fields current. The scroll offset fields cross threads: the dispatcher action writes them
 * and the next paint reads them.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Interfaces;
using static JalveTia.LorvedorTofApi;
using JalveTia.C;

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// PixelsView class
    /// </summary>
    public partial class PixelsView : Module, IView
    {
        /// <summary>
        /// Shadows the base property with a typed view; the cast holds because the constructor
        /// stores a PixelsViewSettings there, and it would throw InvalidCastException if
        /// base.moduleSettings held another type.
        /// </summary>
        public new PixelsViewSettings moduleSettings
        {
            get
            {
                return (PixelsViewSettings)base.moduleSettings;
            }
        }

        /// <summary>
        /// -1 means no mouse position; paint copies these from PaintInfo and tests only X for &gt;=
        /// 0 before drawing the mouse crosshair and showing the popup.
        /// </summary>
        private int mousePosX_ = -1;
        private int mousePosY_ = -1;

        /// <summary>
        /// The scroll offsets of the image, kept by paint's dispatcher action for the popup of the
        /// next paint, which runs on the painter thread.
        /// </summary>
        private double scrollViewerContentHorizontalOffset_ = 0;
        private double scrollViewerContentVerticalOffset_ = 0;

        /// <summary>
        /// PixelViews constructor
        /// </summary>
        public PixelsView(IModuleHost moduleHost)
            : base(moduleHost) {
            InitializeComponent();

            // The settings must exist before DataContext is set, or DataContext would receive
            // null; init then runs with an empty dictionary.
            base.moduleSettings = new PixelsViewSettings(moduleHost, GetType().Name);

            DataContext = moduleSettings;
            moduleSettings.init(new Dictionary<string, object>());
        }

        protected override void module_Loaded(object sender, RoutedEventArgs e) { }

        public override void module_Closing() { }

        /// <summary>
        /// Maps the channel to pixels with the palette, range and invalid-value colors from
        /// paintInfo, draws overlays into that array, then hands it to a dispatcher action; the
        /// popup settings are written directly from this thread.
        /// </summary>
        public void paint(JalveTia.Classes.Frame frame, JalveTia.Classes.Channel channel, PaintInfo paintInfo) {
            // Clear image and popup when frame or channel or channel dimensions are null
            if (frame == null || channel == null || channel.xRes == 0 || channel.yRes == 0) {
                // Control changes go through the dispatcher, while PopupVisible is set here
                // directly.
                Dispatcher.BeginInvoke(new Action(() => {
                    img.Source = null;
                    scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }));
                moduleSettings.PopupVisible = false;
                return;
            }

            if (paintInfo == null) {
                // With no paintInfo, a default is built from the channel's initMinMaxRange, so
                // mouse position, zoom and fit flags come from PaintInfo's own defaults.
                paintInfo = new PaintInfo(channel.initMinMaxRange());
            }

            mousePosX_ = paintInfo.mousePosX;
            mousePosY_ = paintInfo.mousePosY;
            string popupText = null;

            // draw pic on background thread
            int[] pic = null;
            int xRes = channel.xRes;
            int yRes = channel.yRes;
            // Each int in pic is one pixel in row-major order, which is why the dispatcher writes
            // it as Bgr32 with a stride of 4 * xRes bytes; a null result skips all drawing and
            // leaves the bitmap as it was.
            pic = channel.calcColor24(paintInfo.colorPalette, paintInfo.minMaxRange, paintInfo.colorMapOfInvalids);

            // Declared here so the parse methods can fill them through out parameters; each later
            // matching metadata entry overwrites them.
            Point crosshairPos = default(Point);
            System.Drawing.Color crosshairColor = default(System.Drawing.Color);
            List<Point> points = null;
            System.Drawing.Color pointsColor = default(System.Drawing.Color);
            Point circleCenter = default(Point);
            double circleRadius = 0;
            System.Drawing.Color circleColor = default(System.Drawing.Color);
            Point xMarkPos = default(Point);
            double xMarkSize = 0;
            System.Drawing.Color xMarkColor = default(System.Drawing.Color);

            if (pic != null) {
                if (channel.metadata != null) {
                    foreach (JalveTia.Classes.Metadata meta in channel.metadata) {
                        if (meta.id == MetadataId.ChessboardCorners) {
                            meta.parseChessboardCorners(out List<Point> corners, out System.Drawing.Color cornerColor);
                            foreach (Point corner in corners) {
                                // Marker radii scale with image width: at xRes 640 every corner
                                // gets Round(7.62) = 8, corners[0] an extra circle of Round(15.24)
                                // = 15 and corners[1] one of Round(10.16) = 10, so corners must
                                // hold at least two entries.
                                JalveTia.Classes.Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corner.X), (int)Math.Round(corner.Y), (int)Math.Round(xRes / 84.0), cornerColor.ToArgb());
                                JalveTia.Classes.Frame.drawPoint(ref pic, xRes, yRes, (int)Math.Round(corner.X), (int)Math.Round(corner.Y), cornerColor.ToArgb());
                            }
                            JalveTia.Classes.Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corners[0].X), (int)Math.Round(corners[0].Y), (int)Math.Round(xRes / 42.0), cornerColor.ToArgb());
                            JalveTia.Classes.Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(corners[1].X), (int)Math.Round(corners[1].Y), (int)Math.Round(xRes / 63.0), cornerColor.ToArgb());
                        }
                        if (meta.id == MetadataId.Rectangle) {
                            meta.parseRectangle(out List<Point> rectCorners, out System.Drawing.Color rectColor);
                            // Edge i joins corner i to corner (i + 1) % 4, so the last edge runs
                            // from corner 3 back to corner 0; rectCorners must hold four entries.
                            for (int i = 0; i < 4; i++) {
                                JalveTia.Classes.Frame.drawLine(ref pic, xRes, yRes, (int)Math.Round(rectCorners[i].X), (int)Math.Round(rectCorners[i].Y), (int)Math.Round(rectCorners[(i + 1) % 4].X), (int)Math.Round(rectCorners[(i + 1) % 4].Y), rectColor.ToArgb());
                            }
                        }
                        if (meta.id == MetadataId.CrossHair) {
                            meta.parseCrosshair(out crosshairPos, out crosshairColor);
                            JalveTia.Classes.Frame.drawCrossHair(ref pic, xRes, yRes, (int)Math.Round(crosshairPos.X), (int)Math.Round(crosshairPos.Y), crosshairColor.ToArgb());
                        }
                        if (meta.id == MetadataId.Points) {
                            meta.parsePoints(out points, out pointsColor);
                            foreach (Point point in points) {
                                JalveTia.Classes.Frame.drawPoint(ref pic, xRes, yRes, (int)Math.Round(point.X), (int)Math.Round(point.Y), pointsColor.ToArgb());
                            }
                        }
                        if (meta.id == MetadataId.Circle) {
                            meta.parseCircle(out circleCenter, out circleRadius, out circleColor);
                            // The circle radius and the X-mark size are truncated by the int cast,
                            // not rounded like the coordinates: 4.9 becomes 4.
                            JalveTia.Classes.Frame.drawCircle(ref pic, xRes, yRes, (int)Math.Round(circleCenter.X), (int)Math.Round(circleCenter.Y), (int)circleRadius, circleColor.ToArgb());
                        }
                        if (meta.id == MetadataId.XMark) {
                            meta.parseXMark(out xMarkPos, out xMarkSize, out xMarkColor);
                            JalveTia.Classes.Frame.drawXMark(ref pic, xRes, yRes, (int)Math.Round(xMarkPos.X), (int)Math.Round(xMarkPos.Y), (int)xMarkSize, xMarkColor.ToArgb());
                        }
                    }
                }
                // ROI and drag rectangle are drawn after all metadata, so they lie on top.
                JalveTia.Classes.Frame.drawRoi(ref pic, xRes, yRes, paintInfo.roi, System.Drawing.Color.Purple.ToArgb());
                JalveTia.Classes.Frame.drawRoi(ref pic, xRes, yRes, paintInfo.dragRect, System.Drawing.Color.Purple.ToArgb());
                // Needs expert mode, an active window and a mouse position, otherwise popupText
                // stays null; getPixelInfo receives pic with all overlays already drawn into it.
                if (masterSettings.programMode.sourceVal == ProgramMode.Expert && moduleSettings.WindowIsActive && mousePosX_ >= 0) {
                    JalveTia.Classes.Frame.drawCrossHair(ref pic, xRes, yRes, mousePosX_, mousePosY_, System.Drawing.Color.Purple.ToArgb());
                    popupText = channel.getPixelInfo(pic, mousePosX_, mousePosY_);
                    string framePixelInfo = frame.getPixelInfo(channel, mousePosX_, mousePosY_, paintInfo.roi);
                    if (framePixelInfo != null) {
                        popupText = popupText + ZalneDex.Utils.nl + framePixelInfo;
                    }
                }
            }

            // The dispatcher action below runs later, so the popup takes the offsets the last one
            // kept.
            double scrollViewerContentHorizontalOffset = scrollViewerContentHorizontalOffset_;
            double scrollViewerContentVerticalOffset = scrollViewerContentVerticalOffset_;

            // write native image to image source on ui thread
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try {
                    if (pic != null) {
                        // The bitmap is reused while its size matches and rebuilt at 96 DPI when
                        // none exists or the resolution changed, for example from 320x240 to
                        // 640x480.
                        if (img.Source == null ||
                            ((WriteableBitmap)img.Source).Width != xRes ||
                            ((WriteableBitmap)img.Source).Height != yRes) {

                            img.Source = new WriteableBitmap(xRes, yRes, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgr32, null);
                        }
                        ((WriteableBitmap)img.Source).WritePixels(new Int32Rect(0, 0, xRes, yRes), pic, 4 * xRes, 0);
                        moduleSettings.ImgScale = paintInfo.zoom;

                        // Fit applies only at zoom 1: with an 800x600 grid a 320x240 image is
                        // stretched uniformly if enlargeToFit is set; with a 300x600 grid the
                        // width is too small, so shrinkToFit decides. Otherwise the image shows
                        // unscaled with scroll bars as needed.
                        if ((paintInfo.zoom == 1) &&
                            (((grid.ActualWidth > xRes) && (grid.ActualHeight > yRes) && paintInfo.enlargeToFit) ||
                             ((grid.ActualWidth < xRes) || (grid.ActualHeight < yRes)) && paintInfo.shrinkToFit)) {
                            img.Stretch = System.Windows.Media.Stretch.Uniform;
                            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                        } else {
                            img.Stretch = System.Windows.Media.Stretch.None;
                            scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                        }
                    }
                } catch (OutOfMemoryException) {
                }
                scrollViewerContentHorizontalOffset_ = scrollViewer.ContentHorizontalOffset;
                scrollViewerContentVerticalOffset_ = scrollViewer.ContentVerticalOffset;
            }));

            // The popup is shown whenever a mouse position exists, even if popupText stayed null
            // because expert mode or an active window was missing.
            if (mousePosX_ >= 0) {
                moduleSettings.PopupText = popupText;
                // include requested padding of 10
                double horizontalOffset = mousePosX_ * moduleSettings.ImgWidth / channel.xRes + 20 - scrollViewerContentHorizontalOffset + Math.Max(0, moduleSettings.ScrollViewerWidth - moduleSettings.ImgWidth) / 2;
                double verticalOffset = mousePosY_ * moduleSettings.ImgHeight / channel.yRes + 20 - scrollViewerContentVerticalOffset + Math.Max(0, moduleSettings.ScrollViewerHeight - moduleSettings.ImgHeight) / 2;
                // Clamps the popup to the range from 0 to the viewer size minus 10, so it stays
                // inside the view. This runs on the painter thread, so the size kept by
                // scrollViewer_SizeChanged is read, not the control's.
                moduleSettings.PopupHorizontalOffset = Math.Max(0, Math.Min(moduleSettings.ScrollViewerWidth - 10, horizontalOffset));
                moduleSettings.PopupVerticalOffset = Math.Max(0, Math.Min(moduleSettings.ScrollViewerHeight - 10, verticalOffset));
                moduleSettings.PopupVisible = true;
            } else {
                moduleSettings.PopupVisible = false;
            }
        }

        /// <summary>
        /// Returns the position as a fraction of the displayed image size, not a pixel index: 160
        /// on a 640-wide image gives 0.25. While ImgWidth is still 0, the division yields infinity
        /// or NaN.
        /// </summary>
        public Point getPixelCoordinates(MouseEventArgs e) {
            Point pos = e.GetPosition(img);
            double posX = pos.X / moduleSettings.ImgWidth;
            double posY = pos.Y / moduleSettings.ImgHeight;
            return new Point(posX, posY);
        }

        /// <summary>
        /// Keeps the image size (before the zoom transform, as GetPosition measures) and the viewer
        /// size that the popup placement and getPixelCoordinates divide by.
        /// </summary>
        private void img_SizeChanged(object sender, SizeChangedEventArgs e) {
            moduleSettings.ImgWidth = e.NewSize.Width;
            moduleSettings.ImgHeight = e.NewSize.Height;
        }

        /// <summary>
        /// Until the first layout both sizes are 0, so paint clamps popup offsets to Max(0,
        /// Min(-10, offset)) = 0.
        /// </summary>
        private void scrollViewer_SizeChanged(object sender, SizeChangedEventArgs e) {
            moduleSettings.ScrollViewerWidth = e.NewSize.Width;
            moduleSettings.ScrollViewerHeight = e.NewSize.Height;
        }
    }
}
