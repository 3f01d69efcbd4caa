/*
 * Shows one channel of incoming frames in a swappable main view, with an optional histogram view,
 * a colour scale image, status text and region-of-interest menus. setData and the two
 * setting-change handlers only store state and signal paintEvent_. A background thread started in
 * the constructor waits on that event, picks the channel through selectChannel, feeds the
 * colour-map adaption, writes status values into moduleSettings and calls paint on the views.
 * Changes to WPF elements go through the Dispatcher, and mouse handlers drive the shared
 * roiBearer_ for hover position, drag rectangle and ROI. module_Closing must run for the paint
 * thread to end.
 */
using System.Collections.Generic; // <Dictionary>
using System.Windows; // <RoutedEventArgs>, <Point>
using System.Windows.Controls; // <Control>
using System.Windows.Media; // <PixelFormats>
using System.Windows.Media.Imaging; // <WriteableBitmap>, <BitmapSource>
using System.Windows.Input;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using Lorvedor.PluginFramework.Interfaces;
using Lorvedor.PluginFramework.Enums;
using ZalneDex;
using Lorvedor.Settings;
using JalveTia.C;
using System;
using System.Threading;
using Frame = JalveTia.Classes.Frame;

namespace Lorvedor.PluginFramework.Modules
{
    public partial class ViewHolder : Module
    {
        /// <summary>
        /// Runs paintRunFunction for the whole life of the module; module_Closing joins it after
        /// setting closing_.
        /// </summary>
        private readonly Thread threadPaint_;
        /// <summary>
        /// Hides the base property with a typed view of the same object; it only works after the
        /// constructor has assigned base.moduleSettings.
        /// </summary>
        public ViewHolderSettings moduleSettings
        {
            get { return (ViewHolderSettings)base.moduleSettings; }
        }

        /// <summary>
        /// Shared with other code: holds the hover position, drag rectangle and ROI. The paint
        /// thread reads it and the UI handlers and selection menu write it.
        /// </summary>
        private readonly IRoiBearer roiBearer_;
        /// <summary>
        /// Replaced on the UI thread when ViewType changes and read by the paint thread without a
        /// lock; the paint loop calls it without a null check.
        /// </summary>
        private IView              view_;

        /// <summary>
        /// Latest frame from setData; the paint thread copies it to a local once per pass, so a
        /// concurrent setData cannot swap it mid-paint.
        /// </summary>
        private Frame              frame_;
        /// <summary>
        /// Channel chosen in the last paint pass, or null. selectChannel compares against it to
        /// decide on a scale repaint, colour-map resets use it, and right-click reads its
        /// resolution.
        /// </summary>
        private Channel            channel_;
        /// <summary>
        /// Together with timeDrawnLast_, the fps measurement is fed only when the frame counter
        /// changes, so repaints of the same frame caused by setting changes do not count as frames.
        /// </summary>
        private uint               frameCounterLast_ = 0;
        private DateTime           timeDrawnLast_ = DateTime.Now;
        /// <summary>
        /// Set when the palette changes or the selected channel id differs from the last one;
        /// cleared only when a scale is actually built for a valid channel.
        /// </summary>
        private bool               repaintScale_ = false;
        private ColorMapAdaption   colorMapAdaption_ = new ColorMapAdaption();

        /// <summary>
        /// Optional second view in grid row 1; null while ShowHistogram is off, which is why the
        /// paint loop calls it with ?.
        /// </summary>
        private IView              viewHisto_ = null;
          
        /// <summary>
        /// The fps text built from this is pushed to the settings at most every 0.5 s, tracked by
        /// fpsDisplayedUpdated_.
        /// </summary>
        private FpsMeasurment      fpsMeasurment_ = new FpsMeasurment(2);
        private DateTime           fpsDisplayedUpdated_ = DateTime.Now;

        /// <summary>
        /// Set once by module_Closing; both loops of the paint thread test it, and the 100 ms wait
        /// timeout bounds how long the thread takes to notice it.
        /// </summary>
        private bool               closing_ = false;

        /// <summary>
        /// Auto-reset event: several Set calls before the paint thread wakes collapse into a single
        /// repaint of the latest state.
        /// </summary>
        private AutoResetEvent     paintEvent_ = new AutoResetEvent(false);

        /// <summary>
        /// InitializeComponent runs before the settings are hooked, so gridImages and the bindings
        /// exist when the ViewType handler adds the first view. The paint thread starts last, after
        /// view_ has been created.
        /// </summary>
        public ViewHolder(IModuleHost moduleHost, IRoiBearer roiBearer, Dictionary<string, object> dicParent)
            : base(moduleHost)
        {
            this.roiBearer_ = roiBearer;

            InitializeComponent();

            base.moduleSettings = new ViewHolderSettings(moduleHost, this.GetType().Name);
            this.DataContext = moduleSettings;
            // init runs before hookSettingChanged, so values restored from dicParent do not go
            // through localSettingChangedHandler one by one; hookSettingChanged then passes each
            // current value to it once, which creates the view for ViewType.
            moduleSettings.init(dicParent);
            moduleSettings.hookSettingChanged(localSettingChangedHandler);

            threadPaint_ = new Thread(paintRunFunction);
            threadPaint_.Name = "viewHolderPainter";
            threadPaint_.Start();
        }

        /// <summary>
        /// The API settings are hooked only once the control is loaded; module_Closing unhooks them
        /// again.
        /// </summary>
        protected override void module_Loaded(object sender, RoutedEventArgs e)
        {
            // now hook up the settings of lorvedorTofApi
            lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
        }

        /// <summary>
        /// The flag is set first so the paint loop can exit, then Join blocks the caller until the
        /// thread has finished its current wait or paint pass.
        /// </summary>
        public override void module_Closing()
        {
            closing_ = true;

            lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
            
            // wait until the paint thread has quit
            threadPaint_.Join();
        }

        /// <summary>
        /// Reacts to one setting key at a time. Most cases only update local state and signal
        /// paintEvent_ so the paint thread redraws. Keys not listed are ignored.
        /// </summary>
        public void localSettingChangedHandler(String key, Object value)
        {
            switch(key)
            {
                case "ViewType":     
                    // Invoke is synchronous, so view_ is already replaced when the handler
                    // returns, whatever thread called it; gridImages can only be changed on the UI
                    // thread.
                    this.Dispatcher.Invoke(() => 
                        {
                            gridImages.Children.Remove((UserControl)view_);

                            // Any name not matched here, including an empty string, gives a
                            // PixelsView.
                            switch((String)value)
                            {
                                case nameof(TextView):       view_ = new TextView(lorvedorTofApi);                   break;
                                case nameof(BarsView):       view_ = new BarsView(moduleHost, new Dictionary<string, object>()); break;
                                case nameof(HistogramView):  view_ = new HistogramView(moduleHost);             break;
                                default:                     view_ = new PixelsView(moduleHost);                break;
                            }
                            
                            gridImages.Children.Add((UserControl)view_);
                            Grid.SetRow((UserControl)view_, 0);
                        });
                    break;
                    
                case "SequenceNr":
                    // A new sequence number or channel selection restarts the colour-map adaption,
                    // using the previously shown channel_, so old limits do not carry over.
                    colorMapAdaption_.reset(channel_);
                    paintEvent_.Set();
                    return;

                case "ChannelSelection":  
                    colorMapAdaption_.reset(channel_);
                    paintEvent_.Set();
                    return;

                case "Zoom2x":     
                    // Zoom2x and Zoom4x exclude each other: turning one on clears the other. A
                    // false value does nothing here, so clearing the counterpart does not bounce
                    // back.
                    if ((bool)value)
                        moduleSettings.Zoom4x = false;
                    return;

                case "Zoom4x":       
                    if ((bool)value)
                        moduleSettings.Zoom2x = false;
                    return;

                case "ColorMapAdaptionMode":
                    // The mode is written back to the setting's source value to keep the adaption
                    // object and the UI in step; the click handlers below do the same.
                    colorMapAdaption_.mode = (ColorMapAdaptionMode)value;
                    moduleSettings.colorMapAdaptionMode.sourceVal = colorMapAdaption_.mode;
                    paintEvent_.Set();
                    return;

                case "ColorMapAdaptionMin":     colorMapAdaption_.min = (double)value;              paintEvent_.Set();  return;
                case "ColorMapAdaptionMax":     colorMapAdaption_.max = (double)value;              paintEvent_.Set();  return;

                case "ColorPalette":
                    // A palette change only takes effect on the scale image once the next paint
                    // pass rebuilds it.
                    repaintScale_ = true;
                    paintEvent_.Set();
                    return;

                case "ColorMapOfInvalids":
                case "EnlargeToFit":
                case "ShrinkToFit":
                    paintEvent_.Set();
                    return;

                case "ShowHistogram":
                    // Turning it on adds a histogram view in grid row 1 and gives that row star
                    // height. Turning it off removes the view and collapses the row to zero
                    // height.
                    if ((bool)value)
                    {
                        this.Dispatcher.Invoke(() => 
                        {
                            viewHisto_ = new HistogramView(moduleHost);
                            gridImages.Children.Add((UserControl)viewHisto_);
                            Grid.SetRow((UserControl)viewHisto_, 1);
                            rowHisto.Height = new GridLength(1, GridUnitType.Star);
                        });
                    }
                    else
                    {
                        this.Dispatcher.Invoke(() => 
                        {
                            gridImages.Children.Remove((UserControl)viewHisto_);
                            viewHisto_ = null;
                            rowHisto.Height = new GridLength(0);
                        });
                    }
                    paintEvent_.Set();
                    return;
            }
        }
         
        /// <summary>
        /// Handles settings published by the device API; it is hooked in module_Loaded.
        /// </summary>
        public void lorvedorTofApiSettingChangedHandler(String key, Object value)
        {
            switch(key)
            {
                case "ConnectionState":
                    // On each new connection the timestamp basis goes back to zero, so the shown
                    // timestamp is the raw device time again.
                    if ((ConnectionState)value == ConnectionState.Connected)
                    {
                        moduleSettings.TimeStampBasis = new TimeSpan(0);
                        moduleSettings.TimeStampToolTip = "The timestamp of the shown frame";
                    }
                    break;

                case "ChannelsOfCurrentFrame": 
                    // The combo list is rebuilt on the UI thread, and its previous text is
                    // restored so the user's selection survives the refresh.
                    List<String> channlesOfCurrentFrame = (List<string>)value;
                    this.Dispatcher.Invoke(() => 
                    {
                        String valueOld = comboChannelSelection.Text;
                        comboChannelSelection.Items.Clear();
                        foreach(String channel in channlesOfCurrentFrame)
                            comboChannelSelection.Items.Add(channel);

                        comboChannelSelection.Text = valueOld;
                    });
                    break;
            }
        }

        /// <summary>
        /// In Expert mode with pause on, incoming frames are dropped, so the view keeps showing the
        /// last frame. A null frame clears frame_ and channel_ and still triggers a repaint.
        /// </summary>
        public void setData(Frame frame)
        {
            if(moduleSettings.pause.sourceVal && masterSettings.programMode.sourceVal == ProgramMode.Expert)
                return;

            if(frame == null)
            {
                frame_ = null;
                channel_ = null;
                paintEvent_.Set();
                return;
            }

            frame_ = frame;
            paintEvent_.Set();
        }

        /// <summary>
        /// Requests a repaint of the current frame without supplying new data.
        /// </summary>
        public void updateData()
        {
            paintEvent_.Set();
        }

        /// <summary>
        /// Paint loop: wait for a signal or a pending colour-map change, apply a rate limit, choose
        /// the channel, publish status values, build the scale image if needed and paint both
        /// views. It ends only when closing_ is set.
        /// </summary>
        private void paintRunFunction()
        {
            // Earliest time the next paint may start: one second after start-up, then 30 ms after
            // each paint, which caps painting at about 33 passes per second.
            DateTime cMap24TimeStamp = DateTime.Now.Add(TimeSpan.FromSeconds(1));
            // Grace deadline for an unmatched selection; MinValue means the deadline is not armed.
            DateTime timeStamp = DateTime.MinValue;
            // Reused for every pass; every field is reassigned before each paint, except the mouse
            // fields when only one of them is set.
            PaintInfo paintInfo = new PaintInfo();
            while (!closing_)
            {
                int xResScale;
                int yResScale;
                int[] scale;

                // While paused in Expert mode the fps field shows "N.a"; otherwise it is refreshed
                // at most every 0.5 s.
                if (moduleSettings.pause.sourceVal && masterSettings.programMode.sourceVal == ProgramMode.Expert)
                    moduleSettings.FpsDisplayed = "N.a";
                else if (DateTime.Now.Subtract(fpsDisplayedUpdated_) > TimeSpan.FromSeconds(0.5))
                {
                    moduleSettings.FpsDisplayed = fpsMeasurment_.getFpsString();
                    fpsDisplayedUpdated_ = DateTime.Now;
                }

                // Signals accumulate across waits, so a signal arriving before the rate limit is
                // not lost. Example: paint ends at t=0, so the limit is t=30 ms. An event at t=10
                // ms is too early; the next wait times out at t=110 ms and the loop breaks then.
                bool evnt = false;
                bool histToBeClean = false;
                while (!closing_)
                {
                    evnt |= paintEvent_.WaitOne(100);
                    histToBeClean |= colorMapAdaption_.changed;
                    if ((evnt | histToBeClean) && DateTime.Now > cMap24TimeStamp)
                        break;
                }

                // Leaving the outer loop ends the thread and lets the Join in module_Closing
                // return.
                if (closing_)
                    break;

                cMap24TimeStamp = DateTime.Now.Add(TimeSpan.FromMilliseconds(30));
                // Drops any Set that arrived after the wait, because this pass already paints the
                // latest frame and settings.
                paintEvent_.Reset();

                Frame frame = frame_;
                Channel channel = null;
                if (frame != null)
                {
                    // selectChannel may also set repaintScale_ and rewrite the channel selection
                    // setting.
                    channel = selectChannel(frame, out bool channelFilterValid, out bool sequenceFilterValid);
                    channel_ = channel;

                    // this viewHolder's selection is invalid?
                    if (channel == null)
                    {
                        // No matching channel: the first miss arms a one-second deadline, and
                        // misses after it clear the filter flags, blank both views and remove the
                        // scale image. continue skips painting, so the last image stays during the
                        // grace period.
                        if (timeStamp == DateTime.MinValue)
                            timeStamp = DateTime.Now + TimeSpan.FromSeconds(1);
                        else if (DateTime.Now > timeStamp)
                        {
                            moduleSettings.ChannelFilterValid = false;
                            moduleSettings.SequenceFilterValid = false;
                            view_.paint(null, null, null);
                            viewHisto_?.paint(null, null, null);
                            this.Dispatcher.BeginInvoke(new Action(() => { imgScale.Source = null; }));
                        }

                        continue;
                    }

                    // Only a valid channel is fed to the colour-map adaption.
                    colorMapAdaption_.feed(channel);

                    // A successful match disarms the grace deadline, so the next miss starts a
                    // fresh second.
                    timeStamp = DateTime.MinValue;

                    moduleSettings.ChannelFilterValid = channelFilterValid;
                    moduleSettings.SequenceFilterValid = sequenceFilterValid;

                    xResScale = 0;
                    yResScale = 0;
                    scale = null;

                    // Label example: a channel with lensIndex 1 and bit 0 of flags set is shown as
                    // "<id> lens 1 (overlay)".
                    String channelString = channel.id.ToString();
                    if (channel.lensIndex != 0)
                        channelString += String.Format(" lens {0}", channel.lensIndex);
                    if ((channel.flags & 1) > 0)
                        channelString += " (overlay)";
                    moduleSettings.ChannelName = channelString;
                    moduleSettings.Resolution = channel.xRes.ToString() + "x" + channel.yRes.ToString();
                    if (channel.id != ChannelId.Invalid)
                    {
                        moduleSettings.IntegrationTime = channel.integrationTime.ToString() + "µs";
                        // Frequency is divided by 1e6 for MHz, e.g. 20000000 becomes "20MHz". An
                        // Invalid channel id instead shows "N.a.", turns off the histogram and
                        // forces the pixel view.
                        moduleSettings.ModulationFrequency = (((double)channel.modulationFrequency) / 1000000.0).ToString() + "MHz";
                    }
                    else
                    {
                        moduleSettings.IntegrationTime = "N.a.";
                        moduleSettings.ModulationFrequency = "N.a.";
                        moduleSettings.ShowHistogram = false;
                        moduleSettings.ViewType = nameof(PixelsView);
                    }
                    moduleSettings.FrameCounter = channel.sequenceCounter.ToString() + "/" 
                                                                          + frame.frameCounter.ToString();
                    // frame.timeStamp divided by 1000 gives milliseconds, added to the user-set
                    // basis. Example: 75500000 becomes 75500 ms, shown as "01:15.50" with a '.'
                    // separator. The culture's separator is escaped so it is printed literally. At
                    // one hour or more the floored hours are prefixed, e.g. 3725 s becomes
                    // "1:02:05.00".
                    TimeSpan frameTimeStamp = moduleSettings.TimeStampBasis + TimeSpan.FromMilliseconds( frame.timeStamp / 1000.0);
                    moduleSettings.TimeStamp = frameTimeStamp.ToString(@"mm\:ss\" 
                            + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator + "ff");
                    if (frameTimeStamp.TotalHours >= 1.0)
                        moduleSettings.TimeStamp = String.Format("{0}:{1}", Math.Floor( frameTimeStamp.TotalHours), moduleSettings.TimeStamp);
                    moduleSettings.Unit = channel.unit.toStr();

                    ColorPalette colorPalette = moduleSettings.colorPalette.sourceVal;
                    // Default is resolved to a palette chosen by the channel id.
                    if (colorPalette == ColorPalette.Default)
                        colorPalette = Helper.getStdColorPalette(channel.id);

                    moduleSettings.ScaleVisible = channel.id != ChannelId.Invalid;

                    if (repaintScale_)
                    {
                        // For an Invalid channel repaintScale_ stays true, so the scale is built
                        // as soon as a valid channel appears.
                        if ( channel.id == ChannelId.Invalid)
                        {
                            xResScale = 0;
                            yResScale = 0;
                            scale = null;
                        }
                        else
                        {
                            repaintScale_ = false;
                            // The scale is an image built by Channel.createScale and coloured over
                            // the normalised range 0..1 with the current palette.
                            Channel<double> channelScale = Channel.createScale(1, 100, channel.id, 1.0);
                            xResScale = channelScale.xRes;
                            yResScale = channelScale.yRes;
                            scale = channelScale.calcColor24(colorPalette, new MinMaxRange<double>(0.0, 1.0), moduleSettings.colorMapOfInvalids.sourceVal);
                        }
                    }

                    // Fps is fed with the time between two distinct frame counters, not between
                    // paint passes.
                    if (frame.frameCounter != frameCounterLast_)
                    {
                        DateTime time = DateTime.Now;
                        fpsMeasurment_.feed(time.Subtract(timeDrawnLast_).TotalSeconds);
                        frameCounterLast_ = frame.frameCounter;
                        timeDrawnLast_ = time;
                    }


                    if (scale != null && xResScale > 0 && yResScale > 0)
                    {
                        // BeginInvoke does not block the paint thread. The bitmap is recreated
                        // only when the scale size changes, and the stride is xResScale*4 bytes
                        // because Bgr32 uses 4 bytes per pixel. An OutOfMemoryException leaves the
                        // old image in place.
                        this.Dispatcher.BeginInvoke(new Action(() => 
                            {
                                try
                                {
                                    if (imgScale.Source == null || ((WriteableBitmap)imgScale.Source).Width != xResScale
                                                                || ((WriteableBitmap)imgScale.Source).Height != yResScale)
                                        imgScale.Source = new WriteableBitmap(   xResScale, yResScale,
                                                                                 96, 96, PixelFormats.Bgr32, null);
                                    ((WriteableBitmap)imgScale.Source).WritePixels(  new Int32Rect(0, 0, xResScale, yResScale),
                                                                                     scale, xResScale * 4, 0);
                                }
                                catch(OutOfMemoryException)
                                {
                                }
                            }));
                    }

                    MinMaxRange minMaxRange = null;
                    // For an Invalid channel minMaxRange stays null. Otherwise the adaption's
                    // limits are published to the settings and turned into the channel's range.
                    if (channel.id != ChannelId.Invalid)
                    {
                        colorMapAdaption_.calcMinMax(out double min, out double max);
                        moduleSettings.colorMapAdaptionMin.sourceVal = min;
                        moduleSettings.colorMapAdaptionMax.sourceVal = max;
                        minMaxRange = channel.initMinMaxRange(min, max);
                    }
                    paintInfo.colorPalette = colorPalette;
                    paintInfo.minMaxRange = minMaxRange;
                    paintInfo.colorMapOfInvalids = moduleSettings.colorMapOfInvalids.sourceVal;
                    paintInfo.enlargeToFit = moduleSettings.enlargeToFit.sourceVal;
                    paintInfo.shrinkToFit = moduleSettings.shrinkToFit.sourceVal;
                    // If both zoom flags were set, 2x would win; the setting handler keeps them
                    // exclusive.
                    paintInfo.zoom = moduleSettings.zoom2x.sourceVal ? 2 : moduleSettings.zoom4x.sourceVal ? 4 : 1;
                    paintInfo.dragRect = roiBearer_.getDragRect();

                    Point posGlobal = roiBearer_.mousePos;
                    // mousePos is normalised to [0,1). It is converted to pixels by multiplying by
                    // the resolution, e.g. X=0.5 with xRes=320 gives 160. Positions outside the
                    // range become -1 in both axes.
                    if (   posGlobal.X >= 0 && posGlobal.X < 1
                           && posGlobal.Y >= 0 && posGlobal.Y < 1)
                    {
                        paintInfo.mousePosX = (int)(posGlobal.X * channel.xRes);
                        paintInfo.mousePosY = (int)(posGlobal.Y * channel.yRes);
                    }
                    else
                        paintInfo.mousePosY = paintInfo.mousePosX = -1;
                        
                    paintInfo.roi = roiBearer_.roi;

                    // Both views get the same frame, channel and paintInfo in the same pass.
                    view_.paint(frame, channel, paintInfo);
                    viewHisto_?.paint(frame, channel, paintInfo);
                }
            }
        }

        /// <summary>
        /// Maps the selection string and sequence number to a channel. A frame index out of range
        /// gives null with both flags false. A sequence counter above the wanted number gives null
        /// with both flags true. A match, or sequenceNr -1, returns the channel. A counter below
        /// the wanted number gives null with only sequenceFilterValid false. Example: wanted 2,
        /// counter 3 means null with both true; counter 1 means null with the sequence flag false.
        /// </summary>
        private Channel selectChannel(Frame frame, out bool channelFilterValid, out bool sequenceFilterValid)
        {
            // A selection with a validation error is passed on as null; -1 marks an unset index or
            // id in the checks below.
            String      channelSelection = moduleSettings.channelSelection.hasError ? null 
                                         : moduleSettings.channelSelection.sourceVal;
            int         sequenceNr = moduleSettings.sequenceNr.sourceVal;
            Helper.splitChannelSelection(channelSelection, out int channelIndex, out ChannelId channelId);

            // use channelId as index if channelIndex is not valid and channelId is valid
            if(channelIndex == -1 && (int)channelId != -1)
            {
                // When only an id is given, the frames are searched by id. The loop does not
                // break, so if ids repeat the last matching index wins.
                for(int channelSearchIndex = 0; channelSearchIndex < frame.channelsCount; ++channelSearchIndex)
                    if(frame.channels[channelSearchIndex]?.id == channelId)
                        channelIndex = channelSearchIndex;
            }

            // this viewHolder's selection is invalid?
            if (channelIndex < 0 || channelIndex >= frame.channelsCount)
            {
                channelFilterValid = false;
                sequenceFilterValid = false;
                return null;
            }

            int channelNr = channelIndex;

            if (   sequenceNr != -1
                   && frame.channels[channelIndex].sequenceCounter > sequenceNr)
            {
                channelFilterValid = true;
                sequenceFilterValid = true;
                // If the selection named an id that differs from the channel at the chosen index,
                // the selection text is rewritten to "#<index>: <id>" so it names the channel
                // actually used.
                if ((int)channelId != -1 && channelId != frame.channels[channelNr].id)
                    moduleSettings.channelSelection.sourceVal = "#" + channelNr.ToString() + ": " + frame.channels[channelNr].id.ToString();
                return null;
            }

            if (   sequenceNr == -1
                   || frame.channels[channelIndex].sequenceCounter == sequenceNr)
            {
                // A change of channel id since the last pass forces the scale image to be rebuilt
                // with the new default palette.
                if(channel_ == null || channel_.id != frame.channels[channelNr].id)
                    repaintScale_ = true;
                channelFilterValid = true;
                sequenceFilterValid = true;
                if ((int)channelId != -1 && channelId != frame.channels[channelNr].id)
                    moduleSettings.channelSelection.sourceVal = "#" + channelNr.ToString() + ": " + frame.channels[channelNr].id.ToString();
                return frame.channels[channelNr];
            }

            channelFilterValid = true;
            sequenceFilterValid = false;
            return null;
        }

        /// <summary>
        /// The submenu is rebuilt on every opening. Default gets a text entry and every other
        /// palette a small preview image. Tag carries the palette value for itemColorPalette_Click,
        /// and the current palette is checked.
        /// </summary>
        private void itemColorPalettes_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = (sender as MenuItem);
            menuItem.Items.Clear();
            foreach(ColorPalette colorPalette in Enum.GetValues(typeof(ColorPalette)))
            {
                if(colorPalette == ColorPalette.Default)
                {
                    MenuItem menuItemSub = new MenuItem();
                    menuItemSub.Header = "Default";
                    menuItemSub.Margin = new Thickness(2,2,2,2);
                    menuItemSub.Tag = colorPalette;
                    menuItemSub.IsChecked = moduleSettings.colorPalette.sourceVal == colorPalette;
                    menuItemSub.Click += itemColorPalette_Click;
                    menuItem.Items.Add(menuItemSub);
                    continue;
                }

                Channel scaleChannel = (Channel)Channel.createScale(10, 1, ChannelId.Amplitude, 1.0f);
                int     scaleX       = scaleChannel.xRes;
                int     scaleY       = scaleChannel.yRes;
                int[]   scale        = scaleChannel.calcColor24(colorPalette,
                                                                new MinMaxRange<double>(0.0, 1.0), moduleSettings.colorMapOfInvalids.sourceVal);

                Image scaleImage = new Image();
                // Stride is scaleX*4 because Bgr32 stores 4 bytes per pixel.
                scaleImage.Source = BitmapSource.Create( scaleX, scaleY, 96, 96, PixelFormats.Bgr32, null,
                                                         scale, scaleX * 4);

                MenuItem item = new MenuItem();
                item.Header = scaleImage;
                item.Margin = new Thickness(2, 2, 2, 2);
                item.Tag = colorPalette;
                item.IsChecked = moduleSettings.colorPalette.sourceVal == colorPalette;
                item.Click += itemColorPalette_Click;
                menuItem.Items.Add(item);
            }
        }

        private void itemColorPalette_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement    frameworkElement = (sender as FrameworkElement);

            // The palette comes from the Tag set when the submenu was built.
            moduleSettings.colorPalette.sourceVal = (ColorPalette)frameworkElement.Tag;
        }

        private void bttnViewTypeChooser_Click(object sender, RoutedEventArgs e)
        {
            // The button's own context menu is opened on a left click and placed at the button;
            // without one, nothing happens.
            ContextMenu contextMenu = (sender as Button)?.ContextMenu;
            if (contextMenu == null)
                return;
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
        }
        
        private void bttnDisplayOptions_Click(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = (sender as Button)?.ContextMenu;
            if (contextMenu == null)
                return;
            contextMenu.PlacementTarget = sender as UIElement;
            contextMenu.IsOpen = true;
        }
         

        private void itemColorMapAdaption_Click(object sender, RoutedEventArgs e)
        {
            // The current ROI is handed over before the mode changes, so the new mode starts with
            // the ROI selected now.
            colorMapAdaption_.setRoi(roiBearer_.roi);
            FrameworkElement    frameworkElement = (sender as FrameworkElement);

            // Tag is parsed by enum name; a Tag that names no member makes Enum.Parse throw.
            colorMapAdaption_.mode = (ColorMapAdaptionMode)Enum.Parse(typeof(ColorMapAdaptionMode), frameworkElement.Tag.ToString());
            moduleSettings.colorMapAdaptionMode.sourceVal = colorMapAdaption_.mode;
        }

        private void tbColorMap_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the colour-map limit boxes switches the adaption to Manual before the user
            // edits the limits.
            colorMapAdaption_.mode = ColorMapAdaptionMode.Manual;
            moduleSettings.colorMapAdaptionMode.sourceVal = colorMapAdaption_.mode;
        }

        private void tbColorMap_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reuses the focus handler; it ignores its arguments, so passing nulls is fine.
            tbColorMap_GotFocus(null, null);
        }

        private void bttnRemoveControl_Click(object sender, RoutedEventArgs e)
        {
            close();
        }

        private void bttnAddControl_Click(object sender, RoutedEventArgs e)
        {
            moduleHost.cloneModule(this);
        }

        private void lbColorMapUnit_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking the unit label selects the adaption mode with numeric value 3 and
            // mirrors it into the setting.
            colorMapAdaption_.mode = (ColorMapAdaptionMode)3;
            moduleSettings.colorMapAdaptionMode.sourceVal = colorMapAdaption_.mode;
        }

        private void itemColorMap_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                return;
            MenuItem menuItem = (sender as MenuItem);
            // Tag text becomes the colour map for invalid pixels; paintEvent_ is signalled here as
            // well, so a repaint follows.
            if (menuItem != null)
                moduleSettings.colorMapOfInvalids.sourceVal = menuItem.Tag.ToString();
            paintEvent_.Set();
        }

        private void itemViewSelect_Click(object sender, RoutedEventArgs e)
        {
            if (sender == null)
                return;
            MenuItem menuItem = (sender as MenuItem);
            // The ViewType setting handler then swaps the view on the UI thread.
            moduleSettings.viewType.sourceVal = menuItem.Tag.ToString();
        }

        private void tb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        /// <summary>
        /// Builds the ROI context menu from the cmSelectionInput resource. pos is a normalised
        /// click position, and xRes and yRes are the channel resolution. The StackPanel item holds
        /// text boxes at children 1, 3, 5 and 7 for xStart, yStart, xEnd and yEnd. The resolutions
        /// are stored in the Tags of children 1 and 3 for the OK handler.
        /// </summary>
        public void openSelectionInput(Point pos, int xRes, int yRes)
        {
            ContextMenu cm = (ContextMenu)this.FindResource("cmSelectionInput");
            if (cm == null)
                return;

            cm.DataContext = moduleSettings;

            // Items before index 2 are fixed. Every MenuItem from there on was added by an earlier
            // call and is removed, so reopening does not duplicate entries.
            int cmStartPos = 3 - 1;

            // remove all menu-items if re-opening
            for(int pos2 = cm.Items.Count - 1; pos2 >= cmStartPos; pos2--)
                if(cm.Items[pos2].GetType() == typeof(MenuItem))
                    cm.Items.RemoveAt(pos2);

            StackPanel sp = cm.Items[cmStartPos] as StackPanel;            
            if (sp == null)
                return;
            (sp.Children[1] as TextBox).Tag = xRes;
            (sp.Children[3] as TextBox).Tag = yRes;

            // A negative xStart means no ROI is set: the boxes are blanked and the "Clear
            // selection" entry is not added.
            roiBearer_.roi.calcAbsolute(xRes, yRes, out int xStart, out int yStart, out int xEnd, out int yEnd);
            if (xStart >= 0)
            {
                TextBox xsTb = (sp.Children[1] as TextBox);
                if(xsTb != null)  xsTb.Text = xStart.ToString();
                TextBox ysTb = (sp.Children[3] as TextBox);
                if (ysTb != null) 
                    ysTb.Text = yStart.ToString();
                TextBox xeTb = (sp.Children[5] as TextBox);
                if (xeTb != null) 
                    xeTb.Text = xEnd.ToString();
                TextBox yeTb = (sp.Children[7] as TextBox);
                if (yeTb != null) 
                    yeTb.Text = yEnd.ToString();
            }
            else
            {
                TextBox xsTb = (sp.Children[1] as TextBox);
                if(xsTb != null) 
                    xsTb.Text = "";
                TextBox ysTb = (sp.Children[3] as TextBox);
                if (ysTb != null) 
                    ysTb.Text = "";
                TextBox xeTb = (sp.Children[5] as TextBox);
                if (xeTb != null) 
                    xeTb.Text = "";
                TextBox yeTb = (sp.Children[7] as TextBox);
                if (yeTb != null) 
                    yeTb.Text = "";
            }

            // The middle block is 2 pixels wide on even resolutions and 1 on odd ones, so it sits
            // exactly in the centre. Example: xRes 320 gives (318)/2=159 to 322/2-1=160; xRes 5
            // gives 2 to 2.
            int midSizeX = (xRes % 2 == 0) ? 2 : 1;
            int midSizeY = (yRes % 2 == 0) ? 2 : 1;
            {
                MenuItem menuItem        = new MenuItem();
                menuItem.Header       = "Select center";
                // Inserting at cmStartPos and then incrementing keeps these entries in order above
                // the StackPanel, which moves down one place each time.
                cm.Items.Insert(cmStartPos++, menuItem);

                MenuItem subMenuItem  = new MenuItem();
                subMenuItem.Header    = "Select middle " + midSizeX.ToString() + "x" + midSizeY.ToString() + " pixels";
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                {
                    int xStartLocal = (xRes - midSizeX) / 2;
                    int xEndLocal =   (xRes + midSizeX) / 2 - 1;
                    int yStartLocal = (yRes - midSizeY) / 2;
                    int yEndLocal =   (yRes + midSizeY) / 2 - 1;
                    roiBearer_.roi = new Roi( xStartLocal / (double)xRes, yStartLocal / (double)yRes,
                                              xEndLocal   / (double)xRes, yEndLocal   / (double)yRes   );
                };
                menuItem.Items.Add(subMenuItem);

                subMenuItem           = new MenuItem();
                subMenuItem.Header    = "Select middle " + (2+midSizeX).ToString()
                                                         + "x" + (2+midSizeY).ToString() + " pixels";
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                                        {
                                            // Two pixels wider per axis. Example: xRes 320 with
                                            // midSizeX 2 gives columns 158 to 161.
                                            int xStartLocal = (xRes - (2 + midSizeX)) / 2;
                                            int xEndLocal =   (xRes + (2 + midSizeX)) / 2 - 1;
                                            int yStartLocal = (yRes - (2 + midSizeY)) / 2;
                                            int yEndLocal =   (yRes + (2 + midSizeY)) / 2 - 1;
                                            roiBearer_.roi = new Roi( xStartLocal / (double)xRes, yStartLocal / (double)yRes,
                                                                      xEndLocal   / (double)xRes, yEndLocal   / (double)yRes   );
                                        };
                menuItem.Items.Add(subMenuItem);

                subMenuItem           = new MenuItem();
                subMenuItem.Header    = "Select middle " + (4 + midSizeX).ToString()
                                                         + "x" + (4+midSizeY).ToString() + " pixels";
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                                        {
                                            // Four pixels wider per axis. Example: xRes 320 gives
                                            // columns 157 to 162.
                                            int xStartLocal = (xRes - (4 + midSizeX)) / 2;
                                            int xEndLocal =   (xRes + (4 + midSizeX)) / 2 - 1;
                                            int yStartLocal = (yRes - (4 + midSizeY)) / 2;
                                            int yEndLocal =   (yRes + (4 + midSizeY)) / 2 - 1;
                                            roiBearer_.roi = new Roi( xStartLocal / (double)xRes, yStartLocal / (double)yRes,
                                                                      xEndLocal   / (double)xRes, yEndLocal   / (double)yRes   );
                                        };
                menuItem.Items.Add(subMenuItem);
            }
            {
                MenuItem menuItem    = new MenuItem();
                menuItem.Header      = "Select row";
                cm.Items.Insert(cmStartPos++, menuItem);

                MenuItem subMenuItem = new MenuItem();
                subMenuItem.Header   = "Select" + ((midSizeY==1) ? " middle row" : " " + midSizeY.ToString() + " middle rows");
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                {
                    int yStartLocal = (yRes - midSizeY) / 2;
                    int yEndLocal = (yRes + midSizeY) / 2 - 1;
                    // Full width is written as 0.0 to 0.9999999, which stays below 1.0 like other
                    // normalised coordinates, e.g. the [0,1) mouse check in the paint loop.
                    roiBearer_.roi = new Roi( 0.0, yStartLocal / (double)yRes,
                                              0.9999999, yEndLocal   / (double)yRes );
                };
                menuItem.Items.Add(subMenuItem);

                subMenuItem          = new MenuItem();
                subMenuItem.Header   = "Select " + (2+midSizeY)+ " middle rows";
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                {
                    int yStartLocal = (yRes - (2 + midSizeY)) / 2;
                    int yEndLocal = (yRes + (2 + midSizeY)) / 2 - 1;
                    roiBearer_.roi = new Roi( 0.0, yStartLocal / (double)yRes,
                                              0.9999999, yEndLocal   / (double)yRes );
                };
                menuItem.Items.Add(subMenuItem);

                subMenuItem          = new MenuItem();
                subMenuItem.Header   = "Select this row";
                subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
                {
                    // "This row" uses the clicked normalised Y as both start and end.
                    roiBearer_.roi = new Roi( 0, pos.Y,
                                              0.9999999, pos.Y );
                };
                menuItem.Items.Add(subMenuItem);
            }
            {
               MenuItem menuItem    = new MenuItem();
               menuItem.Header      = "Select column";
               cm.Items.Insert(cmStartPos++, menuItem);

               MenuItem subMenuItem = new MenuItem();
               subMenuItem.Header   = "Select" + ((midSizeX==1)? " middle column" : " " + midSizeX.ToString() + " middle columns");
               subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
               {
                   int xStartLocal = (xRes - midSizeX) / 2;
                   int xEndLocal = (xRes + midSizeX) / 2 - 1;
                   roiBearer_.roi = new Roi( xStartLocal / (double)xRes, 0.0,
                                             xEndLocal   / (double)xRes, 0.9999999 );
               };
               menuItem.Items.Add(subMenuItem);

               subMenuItem          = new MenuItem();
               subMenuItem.Header   = "Select " + (2+midSizeX)+ " middle columns";
               subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
               {
                   int xStartLocal = (xRes - (2 + midSizeX)) / 2;
                   int xEndLocal = (xRes + (2 + midSizeX)) / 2 - 1;
                   roiBearer_.roi = new Roi( xStartLocal / (double)xRes, 0.0,
                                             xEndLocal   / (double)xRes, 0.9999999 );
               };
               menuItem.Items.Add(subMenuItem);

               subMenuItem          = new MenuItem();
               subMenuItem.Header   = "Select this column";
               subMenuItem.Click += delegate (object itemSender, RoutedEventArgs args)
               {
                   // "This column" uses the clicked normalised X as both start and end.
                   roiBearer_.roi = new Roi( pos.X, 0,
                                             pos.X, 0.9999999 );
               };
               menuItem.Items.Add(subMenuItem);
            }

            {
                MenuItem menuItem     = new MenuItem();
                menuItem.Header       = "Select all";
                menuItem.Click +=  delegate (object itemSender, RoutedEventArgs args)
                {
                    roiBearer_.roi = new Roi(0, 0, 0.9999999, 0.9999999);
                };
                // The pre-increment puts "Select all" just after the StackPanel, which now sits at
                // cmStartPos.
                cm.Items.Insert(++cmStartPos, menuItem);
            }

            // "Clear selection" is offered only when an ROI currently exists, and it is appended
            // at the very end.
            if (xStart >= 0)
            {
                MenuItem menuItem            = new MenuItem();
                menuItem.Header           = "Clear selection";
                menuItem.Click +=  delegate (object itemSender, RoutedEventArgs args)
                {
                    roiBearer_.roi = Roi.none();
                };
                cm.Items.Add(menuItem);
            }

            cm.PlacementTarget = this;
            cm.IsOpen = true;
            // Resetting the hover position to (-1,-1) hides the mouse marker while the menu is
            // open.
            roiBearer_.mousePos = new Point(-1, -1);
        }

        private void selectionInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Return in any of the text boxes acts like the OK button, which is child 9 of the
            // same StackPanel.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                if (!(sender is TextBox textBox))
                    return;
                if (!(textBox.Parent is StackPanel sp))
                    return;
                bttnSelectionInputOk_Click(sp.Children[9], null);
            }
        }

        /// <summary>
        /// Reads the four boxes and the resolutions stored in the Tags; any parse or cast failure
        /// shows a message and keeps the menu open. Values are clamped to [-1, res-1] and each end
        /// is raised to its start. Example: xRes 320 with xStart 400 and xEnd 10 gives 319..319,
        /// normalised to 319/320.
        /// </summary>
        private void bttnSelectionInputOk_Click(object sender, RoutedEventArgs e)
        {
            Button bttn = sender as Button;
            if (bttn == null)
                return;
            StackPanel sp = bttn.Parent as StackPanel;
            if (sp == null)
                return;
            ContextMenu cm = sp.Parent as ContextMenu;
            if (cm == null)
                return;

            int xStart;
            int yStart;
            int xEnd;
            int yEnd;
            int xResTotalPixel;
            int yResTotalPixel;

            try
            {
                xStart = Convert.ToInt32(((TextBox)sp.Children[1])?.Text);
                xResTotalPixel = (int)((TextBox)sp.Children[1])?.Tag;
                yStart = Convert.ToInt32(((TextBox)sp.Children[3])?.Text);
                yResTotalPixel = (int)((TextBox)sp.Children[3])?.Tag;
                xEnd = Convert.ToInt32(((TextBox)sp.Children[5])?.Text);
                yEnd = Convert.ToInt32(((TextBox)sp.Children[7])?.Text);
            }
            catch
            {
                MessageBox.Show("Input not valid", "Input not valid", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            xStart =    Math.Max(-1, Math.Min(xStart, xResTotalPixel - 1));
            yEnd =      Math.Max(-1, Math.Min(yEnd, yResTotalPixel - 1));
            yStart =    Math.Max(-1, Math.Min(yStart, yResTotalPixel - 1));
            xEnd =      Math.Max(-1, Math.Min(xEnd, xResTotalPixel - 1));
            if (xEnd < xStart)
                xEnd = xStart;
            if (yEnd < yStart)
                yEnd = yStart;

            roiBearer_.roi = new Roi( xStart / (double)xResTotalPixel, yStart / (double)yResTotalPixel,
                                      xEnd   / (double)xResTotalPixel, yEnd   / (double)yResTotalPixel );
            cm.IsOpen = false;
        }

        private void viewHolder_MouseMove(object sender, MouseEventArgs e)
        {
            // Inside the grid the hover position follows the view's coordinates; outside it is
            // handled like leaving the control.
            if (gridImages.isInside(e))
            {
                if (view_ != null)
                    roiBearer_.mousePos = view_.getPixelCoordinates(e);
            }
            else
                viewHolder_MouseLeave(sender, e);
        }

        private void viewHolder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks directly on an Image count, so clicks on other parts of the control are
            // ignored.
            if (Mouse.DirectlyOver.GetType() != typeof(Image))
                return;

            if (gridImages.isInside(e))
            {
                // Right click opens the selection menu using the current channel's resolution;
                // with no channel chosen yet it does nothing.
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    Channel channel = channel_;
                    if (channel != null)
                    {
                        Point pt = view_.getPixelCoordinates(e);
                        openSelectionInput(pt, channel.xRes, channel.yRes);
                    }
                } // if (e.RightButton ==
                else if (view_ != null)
                {
                    // Any other button stores the position and starts a drag rectangle, but only
                    // if the position is valid.
                    Point pos = view_.getPixelCoordinates(e);
                    if (pos.isValid())
                    {
                        roiBearer_.mousePos = pos;
                        roiBearer_.dragRectStart();
                    }
                } // else if (view_ != null)
            } // if (gridImages.isInside(e))
        } // viewHolder_PreviewMouseDown

        private void viewHolder_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // for the point
            if (gridImages.isInside(e))
            {
                if (view_ != null)
                {
                    Point pos = view_.getPixelCoordinates(e);
                    if (pos.isValid())
                    {
                        roiBearer_.mousePos = pos;
                        roiBearer_.dragRectEnd();
                    }
                }
            }
        }

        private void viewHolder_MouseLeave(object sender, MouseEventArgs e)
        {
            // Only acts once while the pointer is outside and the hover position is still valid:
            // it resets the position and closes any open drag.
            if (gridImages.isInside(e) == false && roiBearer_.mousePos.isValid())
            {
                roiBearer_.mousePos = new Point(-1, -1);
                roiBearer_.dragRectEnd();
            }
        }

        /// <summary>
        /// Sets the channel selection to this holder's index among its parent panel's children,
        /// e.g. "2" for the third holder. Every child is cast to ViewHolder, so the parent must
        /// hold only ViewHolders.
        /// </summary>
        private void labelChannel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int channelId = 0;
            foreach (ViewHolder viewHolder in ((Panel)(Parent)).Children)
            {               
                if (viewHolder == this)                
                    break;                
                ++channelId;
            }
            moduleSettings.channelSelection.sourceVal = channelId.ToString();
        }

        private void comboChannelSelection_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Asks for the device power-up time so timestamps appear as time of day, e.g. "08:30:00".
        /// Unparsable input resets the basis to zero, restores the default tooltip and shows an
        /// error.
        /// </summary>
        private void labelTimestamp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            String input = InputStringDialog.ask("Type a time of day as basis for the timestamp (when device powered up)",
                                                 moduleSettings.TimeStampBasis.ToString());
            try
            {
                moduleSettings.TimeStampBasis = TimeSpan.Parse(input);
                moduleSettings.TimeStampToolTip = String.Format("The timestamp of the shown frame assuming power-up at {0}", 
                                                                moduleSettings.TimeStampBasis);
            }
            catch
            {
                moduleSettings.TimeStampBasis = new TimeSpan(0);
                moduleSettings.TimeStampToolTip = "The timestamp of the shown frame";
                MessageBox.Show(input + " is not a valid time expression", 
                                "Input not valid", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
