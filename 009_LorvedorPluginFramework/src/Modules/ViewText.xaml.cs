/*
 * Shows a text summary of one channel of a frame. paint checks the frame and channel index, then
 * builds strings for the id, resolution, min, max, average, standard deviation and metadata. It
 * passes all of them to the UI thread in a single queued update. Each value starts as "N.a." and
 * is replaced only when the channel has data for it. Metadata entries go one per line; two ids are
 * turned into point lists and the rest show their byte count.
 */
using JalveTia;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using ZalneDex;
using System.Windows.Media;
using Lorvedor.PluginFramework.Interfaces;
using JalveTia.StaticClasses;
using JalveTia.Classes;
using System.Collections.Generic;
using Lorvedor.PluginFramework.Pixels;
using System;

namespace Lorvedor.PluginFramework.Modules
{
    public partial class ViewText : UserControl, IView
    {
        LorvedorTofApi lorvedorTofApi_ = null;
        public ViewText(LorvedorTofApi lorvedorTofApi)
        {
            this.lorvedorTofApi_ = lorvedorTofApi;
            InitializeComponent();
        }

        /// <summary>
        /// Returns without a UI update on a null frame, an index outside 0..channelsCount-1 or an
        /// empty channel slot, so the labels keep their previous text.
        /// </summary>
        public void paint(JalveTia.Classes.Frame frame, int chInd, PaintInfo paintInfo) {
            if (frame == null || chInd == -1) return;
            if (chInd < 0 || chInd >= frame.channelsCount) return;
            Channel ch = frame.channels[chInd];
            if (ch == null) return;
            if (paintInfo == null) paintInfo = new PaintInfo(frame.channels[chInd].initMinMaxRange());
            string channelIdstring = "N.a.";
            string resolutionString = "N.a.";
            string minString = "N.a.";
            string maxString = "N.a.";
            string avgString = "N.a.";
            string stdString = "N.a.";
            string metadataString = "N.a.";

            int xResCh = ch.xRes, yResCh = ch.yRes;

            channelIdstring = ch.id.ToString();
            resolutionString = xResCh + "x" + yResCh;
            // Statistics need a non-empty image, so a 0x480 channel keeps min, max, avg and std as
            // "N.a.".
            if (ch.xRes > 0 && ch.yRes > 0) {
                if (ch.min<double>() != null) minString = Pix.toString((double)ch.min<double>(), ch.unit);
                if (ch.max<double>() != null) maxString = Pix.toString((double)ch.max<double>(), ch.unit);
                // With zero samples, avg and std stay unset and the sample count is shown instead,
                // e.g. "N.a. (0 samples)".
                if (ch.sct > 0) {
                    avgString = Pix.toString(ch.avg, ch.unit) + " (" + ch.sct + " samples)";
                    stdString = Pix.toString(ch.std, ch.unit);
                } else avgString = "N.a. (" + ch.sct + " samples)";
            }
            if (ch.metadata != null) {
                metadataString = "";
                foreach (Metadata md in ch.metadata) {
                    // The separator goes before every entry except the first, so there is no
                    // trailing newline.
                    if(metadataString != "") metadataString += Utils.nl;
                    // This entry's points are joined on one line with one decimal place each; the
                    // parsed color is not shown.
                    if ((int)md.id == -1417383431) {
                        List<Point> pCoords; System.Drawing.Color c;
                        md.parseChessboardCorners(out pCoords, out c);
                        foreach (Point p in pCoords) {
                            metadataString += "(" + p.X.ToString("F1") + ", " + p.Y.ToString("F1") + ")";
                        }
                    }
                    else if ((int)md.id == 1694406305) {
                        List<Point> cs;
                        System.Drawing.Color c;
                        md.parseRectangle(out cs, out c);
                        foreach (var p in cs)
                            metadataString += "(" + p.X.ToString("F1") + ", " + p.Y.ToString("F1") + ")";
                    }
                    else 
                        metadataString += md.id + ": " + md.data.Count + "bytes";
                }
            }
            // The strings are built on the caller's thread; only the label assignments are queued
            // to the dispatcher.
            this.Dispatcher.BeginInvoke((Action)(() => { // must be run in main thread
                lbChannelId.Content = channelIdstring;
                lbResolution.Content = resolutionString;
                lbMin.Content = minString;
                lbMax.Content = maxString;
                lbAvg.Content = avgString;
                lbStd.Content = stdString;
                lbMetadata.Text = metadataString;
            }), System.Array.Empty<object>());
        }

        /// <summary>
        /// Returns (-1, -1) for every mouse event.
        /// </summary>
        public Point getPixelCoordinates(MouseEventArgs e) {
            return new Point(-1, -1);
        }
    }
}
