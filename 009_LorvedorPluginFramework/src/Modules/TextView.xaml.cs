/*
 * Shows a channel as text: its id, resolution, min, max, average with sample count, standard
 * deviation and a metadata summary. All strings are built on the thread that calls paint, and the
 * labels are then set in a single dispatcher call. Missing input resets every label to "N.a.".
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;


using ZalneDex;
using Lorvedor.PluginFramework.Interfaces;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using JalveTia.StaticClasses;

using Frame = JalveTia.Classes.Frame;

namespace Lorvedor.PluginFramework.Modules {
    /// <summary>
    /// Interaction logic for TextView.xaml
    /// </summary>
    public partial class TextView : UserControl, IView {
        private LorvedorTofApi lorvedorTofApi_;


        /// <summary>
        /// The API instance is stored before the XAML is initialized.
        /// </summary>
        public TextView(LorvedorTofApi lorvedorTofApi) {
            lorvedorTofApi_ = lorvedorTofApi;
            InitializeComponent();
        }

        public void paint(Frame frame, Channel channel, PaintInfo paintInfo) {
            // Any value that is not computed below is shown as "N.a.".
            string channelIdstring = "N.a.";
            string resolutionString = "N.a.";
            string minString = "N.a.";
            string maxString = "N.a.";
            string avgString = "N.a.";
            string stdString = "N.a.";
            string metadataString = "N.a.";

            // A null or empty frame or channel resets all labels.
            if(frame == null || channel == null || channel.xRes == 0 || channel.yRes == 0) {
                this.Dispatcher.BeginInvoke(new Action(() => {
                    lbChannelId.Content = channelIdstring;
                    lbResolution.Content = resolutionString;
                    lbMin.Content = minString;
                    lbMax.Content = maxString;
                    lbAvg.Content = avgString;
                    lbStd.Content = stdString;
                    lbMetadata.Text = metadataString;
                }));
                return;
            }
            if(paintInfo == null) {
                paintInfo = new PaintInfo(channel.initMinMaxRange());
            }

            // Resolution is shown as, for example, "320x240".
            int xRes = channel.xRes;
            int yRes = channel.yRes;
            channelIdstring = channel.id.ToString();
            resolutionString = xRes.ToString() + "x" + yRes.ToString();
            if(channel.xRes > 0 && channel.yRes > 0) {
                minString = Pix.toString(channel.minD, channel.unit);
                maxString = Pix.toString(channel.maxD, channel.unit);
                // With zero samples there is no average or deviation; the sample count is still
                // shown and std stays "N.a.".
                if(channel.sct > 0) {
                    avgString = Pix.toString(channel.avg, channel.unit) + " (" + channel.sct + " samples)";
                    stdString = Pix.toString(channel.std, channel.unit);
                } else {
                    avgString = "N.a. (" + channel.sct + " samples)";
                }
            }
            // Null metadata keeps "N.a.", while an empty list gives an empty text.
            if(channel.metadata != null) {
                metadataString = "";
                foreach(Metadata metadata in channel.metadata) {
                    // Adds a separator between entries, not before the first one.
                    if(metadataString != "") {
                        metadataString += Utils.nl;
                    }
                    if(metadata.id == JalveTia.C.MetadataId.ChessboardCorners) {
                        List<Point> crns;
                        System.Drawing.Color col;
                        metadata.parseChessboardCorners(out crns, out col);
                        // Corners are joined with no separator and one decimal each, for example
                        // "(12.3, 45.0)(13.1, 45.2)".
                        foreach(Point crn in crns) {
                            metadataString += "(" + crn.X.ToString("F1") + ", " + crn.Y.ToString("F1") + ")";
                        }
                    } else if(metadata.id == JalveTia.C.MetadataId.Rectangle) {
                        List<Point> crns;
                        System.Drawing.Color col;
                        metadata.parseRectangle(out crns, out col);
                        foreach(Point crn in crns) {
                            metadataString += "(" + crn.X.ToString("F1") + ", " + crn.Y.ToString("F1") + ")";
                        }
                    } else {
                        // Other metadata is shown as its id and byte count, for example "<id>:
                        // 16bytes".
                        metadataString += metadata.id + ": " + metadata.data.Count + "bytes";
                    }
                }
            }

            // All labels are set together on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => {
                lbChannelId.Content = channelIdstring;
                lbResolution.Content = resolutionString;
                lbMin.Content = minString;
                lbMax.Content = maxString;
                lbAvg.Content = avgString;
                lbStd.Content = stdString;
                lbMetadata.Text = metadataString;
            }));
        }

        /// <summary>
        /// Always returns (-1, -1), since this text view has no pixel mapping.
        /// </summary>
        public Point getPixelCoordinates(MouseEventArgs e) {
            return new Point(-1, -1);
        }

    }
}
