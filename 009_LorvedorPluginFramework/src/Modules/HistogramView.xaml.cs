/*
 * Draws a histogram of one channel's values into a bitmap and shows a popup with the text of the
 * bucket under the mouse. The mouse handlers store the cursor as a fraction of the image width in
 * mouseHisto_, and each paint call turns that fraction into a bucket index. The histogram itself
 * comes from the channel, at a fixed 100 buckets by 50 rows. Bitmap writes are posted to the UI
 * dispatcher, while the popup settings are set directly on the thread that calls paint. The size
 * handler keeps ImgWidth and ImgHeight up to date, and the popup offsets are computed from them.
 */
using ZalneDex;
using JalveTia;
using JalveTia.Classes;

using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Lorvedor.PluginFramework.Interfaces;
using Lorvedor.Settings;

using Frame = JalveTia.Classes.Frame;


namespace Lorvedor.PluginFramework.Modules {
    /// <summary>
    /// Histogram panel
    /// </summary>
    public partial class HistogramView : Module, IView {
        /// <summary>
        /// Hides the base property and casts the base settings back to HistogramViewSettings; the
        /// constructor stores an instance of that type.
        /// </summary>
        new public HistogramViewSettings moduleSettings { get { return (HistogramViewSettings)base.moduleSettings; } }
        private int xResHisto_;
        private int yResHisto_;
        /// <summary>
        /// A value of -1 means no hover; otherwise it is a fraction in [0, 1) of the image width.
        /// </summary>
        private double mouseHisto_ = -1;

        public HistogramView(IModuleHost moduleHost) : base(moduleHost) {
            InitializeComponent();
            base.moduleSettings = new HistogramViewSettings(moduleHost, this.GetType().Name);
            DataContext = moduleSettings;
            // The empty dictionary means init receives no stored values.
            moduleSettings.init(new Dictionary<string, object>());
        }

        // replace the normal edit-stuff on module-loading in base class
        protected override void module_Loaded(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// The constructor hooks no setting handlers, so closing has nothing to release.
        /// </summary>
        public override void module_Closing() {

        }

        public void paint(Frame frame, Channel channel, PaintInfo paintInfo) {
            // Empty input clears the image and popup; the None id is not a data channel and is
            // treated as empty too.
            if(frame == null || channel == null || channel.xRes == 0 || channel.yRes == 0 || channel.id == JalveTia.C.ChannelId.None) {
                Dispatcher.BeginInvoke(new Action(() => {
                    img.Source = null;
                }));
                // This setting is changed on the calling thread, not through the dispatcher.
                moduleSettings.PopupVisible = false;
                return;
            }

            // Without paint info, the channel's own min/max range is used.
            if(paintInfo == null) {
                paintInfo = new PaintInfo(channel.initMinMaxRange());
            }


            // Text stays null unless a bucket is hovered, and a null text hides the popup.
            string text = null;

            HistoData[] histoData;
            int xRes = 100;
            int yRes = 50;
            // xRes goes in as the number of value buckets and comes back as the image width;
            // yRes is the image height.
            int[] pic = channel.calcHistogramm(
                paintInfo.colorPalette,
                paintInfo.minMaxRange,
                paintInfo.colorMapOfInvalids,
                out histoData,
                ref xRes,
                yRes);

            // get any hover text and coords
            int mouseHistoBinIndex = -1;


            if(pic != null && histoData != null) {
                // For example, 0.37 × 100 buckets gives bucket 37. A fraction of -1 gives -100,
                // which counts as no hover. Because the fraction is below 1, the index is at most
                // Length - 1.
                mouseHistoBinIndex = (int)(mouseHisto_ * histoData.Length);
                if(mouseHistoBinIndex >= 0) {
                    // The ?. guards against a null bucket entry.
                    text = histoData[mouseHistoBinIndex]?.hoverValPosText(channel.unit);
                    text += channel.getReason(histoData[mouseHistoBinIndex]);
                }
            }

            // paint the bitmap
            this.Dispatcher.BeginInvoke(new Action(() => {
                try {
                    if(pic != null) {
                        // The bitmap is reused unless it is missing or xRes/yRes changed. The cast
                        // relies on Source only ever being set to a WriteableBitmap here.
                        if(img.Source == null ||
                            ((WriteableBitmap)img.Source).Width != xRes ||
                            ((WriteableBitmap)img.Source).Height != yRes) {
                            // Bgr32 takes 4 bytes per pixel, which is why the stride is 4 * xRes
                            // and pic holds one int per pixel.
                            img.Source = new WriteableBitmap(xRes, yRes, 96, 96, PixelFormats.Bgr32, null);
                        }
                        ((WriteableBitmap)img.Source).WritePixels(new Int32Rect(0, 0, xRes, yRes), pic, 4 * xRes, 0);
                    }
                } catch(OutOfMemoryException) { }
            }));

            // draw the tooltips
            if(mouseHistoBinIndex >= 0 && text != null) {
                moduleSettings.PopupText = text;
                // The bucket is mapped onto the displayed width. For example, bucket 37 of 100 at
                // ImgWidth 302 gives 37 * 302 / 100 - 20 = 91.74 px.
                moduleSettings.PopupHorizontalOffset = (mouseHistoBinIndex * moduleSettings.ImgWidth / histoData.Length) - 20;
                // Places the popup 2 px below the image.
                moduleSettings.PopupVerticalOffset = moduleSettings.ImgHeight + 2;
                moduleSettings.PopupVisible = true;
            } else {
                moduleSettings.PopupVisible = false;
            }
        }

        /******************************************************************************************************/
        /*****                    input signal handling                                           *************/
        /******************************************************************************************************/

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            // The image (bound to ImgWidth x ImgHeight) fills the control inside its 1 px border.
            moduleSettings.ImgWidth = e.NewSize.Width - 2;
            // For example, a control of 304 x 150 gives an image of 302 x 148.
            moduleSettings.ImgHeight = e.NewSize.Height - 2;
            // Continuing the example, 302 gives xResHisto_ 300 and yResHisto_ 100.
            xResHisto_ = (int)moduleSettings.ImgWidth - 2;
            yResHisto_ = xResHisto_ / 3;
        }

        /// <summary>
        /// Always returns (-1, -1), since this view has no mapping to channel pixels.
        /// </summary>
        public Point getPixelCoordinates(MouseEventArgs e) {
            return new Point(-1, -1);
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e) {
            Point pos = e.GetPosition(img);
            // Moves outside the image leave the previous fraction unchanged.
            if(WpfUtils.isInside(img, e)) {
                // For example, X 151 at ImgWidth 302 gives 0.5.
                double mouseHisto = pos.X / moduleSettings.ImgWidth;
                if(mouseHisto < 0) {
                    mouseHisto = 0;
                }
                // At or past the right edge the fraction is set to -1, so no bucket is hovered.
                if(mouseHisto >= 1.0) {
                    mouseHisto = -1;
                }
                mouseHisto_ = mouseHisto;
            }
        }


        /// <summary>
        /// Clearing the hover makes the next paint hide the popup.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
            mouseHisto_ = -1;
        }


    }
}
