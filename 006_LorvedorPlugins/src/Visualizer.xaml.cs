/*
 * Hosts a plugin window that shows camera frames in up to nine view panels, reads and writes a few
 * camera parameters, and computes per-channel statistics over a region of interest (ROI) drawn by
 * the user. The camera API hands each frame to frameArrivedHandler, which queues it (at most 10
 * waiting). A dedicated thread passes queued frames to processFrame. That method stores the
 * temperatures, pushes the frame to every view and, in RECORD mode, keeps a sliding window of
 * recent frames indexed by channel position, sequence counter and frame counter. A second thread,
 * woken through statsEvent_, copies that index under the framesStats_ lock, cuts each channel to
 * the ROI and posts min, max, average, deviation and sample counts to label columns on the UI
 * thread. plugin_Loaded starts a one-second timer and both threads and then hooks the events;
 * plugin_Closing unhooks them, sets closing_ and signals both events so the loops end.
 */
namespace Lorvedor.Plugins
{
    using JalveTia;
    using JalveTia.Classes;
    using JalveTia.Enums;
    using JalveTia.StaticClasses;
    using ZalneDex;
    using Lorvedor.PluginFramework;
    using Lorvedor.PluginFramework.Enums;
    using Lorvedor.PluginFramework.Interfaces;
    using Lorvedor.PluginFramework.Modules;
    using Lorvedor.Settings;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Point = System.Windows.Point;
    using Brushes = System.Windows.Media.Brushes;


    /// <summary>
    /// Visualizer.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Visualizer : Plugin, IRoiBearer
    {
        /// <summary>
        /// Typed view of the base settings object; the cast relies on the constructor having stored
        /// a VisualizerSettings in base.pluginSettings right after InitializeComponent.
        /// </summary>
        public new VisualizerSettings pluginSettings { get { return (VisualizerSettings)base.pluginSettings; } }

        public override bool bringToFrontInsteadOfNewInstance { get { return false; } }

        /// <summary>
        /// Default persisted settings for one register row, used only when no
        /// RegisterAccessesSettings are stored; the constructor then creates a single row with an
        /// empty denotation.
        /// </summary>
        private static readonly Dictionary<string, object> registerAccess = new Dictionary<string, object> { { "RegisterDenotation", "" } };

        /// <summary>
        /// Views in display order. The same order is kept in gridViewHolders.Children and
        /// pluginSettings.ViewHoldersSettings, so all three change together under this list's lock
        /// (addImage, closeModule). The list also serves as the lock whenever views are iterated
        /// from the worker threads.
        /// </summary>
        private readonly List<ViewHolder> viewHolders_ = new List<ViewHolder>();
        /// <summary>
        /// Defaults for a start without stored view settings: two views, each choosing the channel
        /// given by its string.
        /// </summary>
        private static readonly Dictionary<string, object> viewHolder1 = new Dictionary<string, object> { { "ChannelSelection", "#0: Distance" } };
        private static readonly Dictionary<string, object> viewHolder2 = new Dictionary<string, object> { { "ChannelSelection", "#1: Amplitude" } };

        /// <summary>
        /// Register rows in display order, mirrored in gridRegisterAccesses.Children and
        /// pluginSettings.RegisterAccessesSettings; every read or change takes this list's lock.
        /// </summary>
        private readonly List<RegisterAccess> registerAccesses_ = new List<RegisterAccess>();

        private Lorvedor.PluginFramework.Modules.Menu menu_ = null;

        /// <summary>
        /// Its Visibility is bound to MenuItemEvkConfigurationVisibility in plugin_Loaded, and
        /// lorvedorTofApiSettingsChangedHandler switches that setting by device type.
        /// </summary>
        private MenuItem menuItemEvkConfiguration_ = null;

        /// <summary>
        /// Device type codes compared with the DeviceType setting: the first and third show the
        /// configuration menu item, the second hides it just like any unknown type.
        /// </summary>
        private const int Evk7512x = 0x31ee;
        private const int Evk75027 = 0x31ff;
        private const int Evk7512xTofCcBa = 0x32ee;

        /// <summary>
        /// Latch that makes gpTick show the overheating dialog and lower the integration time once
        /// per episode. Only the orange branch below the limit clears it in gpTick; any
        /// connection-state change also clears it.
        /// </summary>
        private bool temperatureExceeded_ = false;

        /// <summary>
        /// Fires gpTick every second on a thread-pool thread; disposed in plugin_Closing.
        /// </summary>
        private Timer gpTimer_ = null;
        /// <summary>
        /// Last processed frame. Each newly added view gets it, so it has data before the next
        /// frame arrives; set to null on a connection-state change.
        /// </summary>
        private global::JalveTia.Classes.Frame frame_ = null;

        /// <summary>
        /// Set by plugin_Closing; both worker loops test it on each pass and leave when it is true.
        /// </summary>
        private bool closing_ = false;

        private Thread threadStats_ = null;
        /// <summary>
        /// Signalled whenever statistics should be recomputed: a recorded frame, a ROI or
        /// window-length change, a device change, the initial start and closing.
        /// </summary>
        private AutoResetEvent statsEvent_ = new AutoResetEvent(false);
        /// <summary>
        /// Sliding window of recent frames, newest first. Besides the window itself, this list is
        /// the lock that guards channelsStats_ and frameRefStats_.
        /// </summary>
        private LinkedList<global::JalveTia.Classes.Frame> framesStats_ = new LinkedList<global::JalveTia.Classes.Frame>();
        /// <summary>
        /// Index of the window's channels: channel position in the frame, then sequence counter
        /// (sorted), then frame counter, then the channel. processFrame keeps it in step with
        /// framesStats_ and deletes every inner map that becomes empty.
        /// </summary>
        private OrderDictionary<int, SortedDictionary<int, Dictionary<uint, global::JalveTia.Classes.Channel>>> channelsStats_ = new OrderDictionary<int, SortedDictionary<int, Dictionary<uint, global::JalveTia.Classes.Channel>>>();
        /// <summary>
        /// Reference each recorded frame is checked against; a failed check clears the window and
        /// makes the new frame the reference.
        /// </summary>
        private FrameRef frameRefStats_ = new FrameRef();

        /// <summary>
        /// Latest temperatures, copied from each frame by processFrame; double.MaxValue means no
        /// reading yet, which gpTick shows as N.a.
        /// </summary>
        private double tempIllum_ = double.MaxValue;
        private double tempSensor_ = double.MaxValue;
        private double tempGeneric_ = double.MaxValue;

        private Thread frameArrivedThread_ = null;
        /// <summary>
        /// Hand-off from frameArrivedHandler to frameArrivedRunFunction: the handler enqueues under
        /// the queue's lock and sets the event, and the thread dequeues one frame at a time.
        /// </summary>
        private Queue<global::JalveTia.Classes.Frame> frameArrivedQueue_ = new Queue<global::JalveTia.Classes.Frame>();
        private AutoResetEvent frameArrivedEvent_ = new AutoResetEvent(false);


        /// <summary>
        /// Pointer position shared by all views; (-1, -1) is the value used here for no position.
        /// </summary>
        private Point mousePos_ = new Point(-1, -1);
        /// <summary>
        /// Drag anchor, (-1, -1) while no drag is in progress; set by dragRectStart and cleared by
        /// dragRectEnd or on leaving RECORD mode.
        /// </summary>
        private Point mouseDown_ = new Point(-1, -1);




        /// <summary>
        /// Builds the settings first (changed defaults, then values loaded from app data merged
        /// with dicParent), then recreates the stored views and register rows. Any exception is
        /// shown in a message box and the window stays partly built.
        /// </summary>
        public Visualizer(IPluginHost pluginHost, Dictionary<string, object> dicParent) : base(pluginHost)
        {
            try
            {
                InitializeComponent();

                // Must come before the default changes and the DataContext below, which all go
                // through pluginSettings.
                base.pluginSettings = new VisualizerSettings(pluginHost, GetType().Name);
                // Default window geometry, set before init below loads the stored values.
                pluginSettings.posX.changeDefaultValue(440);
                pluginSettings.posY.changeDefaultValue(20);
                pluginSettings.width.changeDefaultValue(1000);
                pluginSettings.height.changeDefaultValue(820);
                this.DataContext = pluginSettings;

                //- global settings
                var dic = MasterSettings.loadFromAppData(GetType().Name);
                pluginSettings.init(dic.addOrReplace(dicParent));

                // From here on, setting changes are routed to localSettingChangedHandler.
                pluginSettings.hookSettingChanged(localSettingChangedHandler);

                //- view holder settings
                var viewHolders = Lorvedor.Settings.Settings.tryGetSetting("ViewHoldersSettings", dic, new List<Dictionary<string, object>> { viewHolder1, viewHolder2 });
                // At most 9 views and 30 registers are restored. Each one is inserted at position
                // 0, so reading the list backwards rebuilds the saved order.
                for (int i = 0; i < Math.Min(9, viewHolders.Count); i++)
                {
                    // Example: stored list [A, B, C]; i = 0 inserts C at 0, i = 1 inserts B at 0,
                    // i = 2 inserts A at 0, giving A, B, C.
                    addImage(null, viewHolders[viewHolders.Count - i - 1]);
                }
                // With an empty stored list no view exists, so the add-view button is shown
                // instead.
                if (gridViewHolders.Children.Count == 0)
                {
                    pluginSettings.AddViewVisibility = Visibility.Visible;
                }

                //- register settings
                var registers = Lorvedor.Settings.Settings.tryGetSetting("RegisterAccessesSettings", dic, new List<Dictionary<string, object>> { registerAccess });
                // The cap of 30 matches the limit that addRegisterAccess enforces with a message.
                for (int i = 0; i < Math.Min(30, registers.Count); i++)
                {
                    addRegisterAccess(null, registers[registers.Count - i - 1]);
                }

                pluginSettings.WindowTitle = "Visualizer";
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    "Visualizer constructor:" + Utils.nlnl +
                    exc.Message + Utils.nlnl +
                    exc.InnerException?.Message + Utils.nlnl +
                    exc.StackTrace);
            }
        }

        /// <summary>
        /// Builds the menu, then starts the timer and both worker threads, and subscribes to
        /// setting changes and frames only at the end, so frames arrive only once their consumer
        /// thread is running.
        /// </summary>
        protected override void plugin_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.menu_ = new Lorvedor.PluginFramework.Modules.Menu(this);
                this.menu_.addMenuItemTools();
                // The result may be null, hence the null-conditional binding two lines below.
                this.menuItemEvkConfiguration_ = this.menu_.addMenuItemTool(getPluginType("Evk7512xConfiguration"), getDisplayName("Evk7512xConfiguration"));
                var binding = new Binding("MenuItemEvkConfigurationVisibility");
                binding.Source = this.pluginSettings;
                this.menuItemEvkConfiguration_?.SetBinding(VisibilityProperty, binding);
                this.menu_.addConfiguration();
                this.menu_.addMenuItemFrameModes();
                // The Save menu comes from the window's resources.
                this.menu_.add((MenuItem)this.FindResource("itemSave"));
                this.menu_.addMenuItemProgramModeIndicator();
                this.gridMenu.Children.Add(this.menu_);

                // First tick after one second, then every second, each on a thread-pool thread.
                this.gpTimer_ = new Timer(this.gpTick, null, 1000, 1000);

                this.frameArrivedThread_ = new Thread(this.frameArrivedRunFunction);
                this.frameArrivedThread_.Name = "frameArrivedThread";
                this.frameArrivedThread_.Start();

                this.threadStats_ = new Thread(this.statsRunFunction);
                this.threadStats_.Name = "visualizerStatistics";
                this.threadStats_.Start();
                // Initial signal, so the first statistics pass does not wait for a frame or the
                // five-second timeout.
                this.statsEvent_.Set();


                this.lorvedorTofApi.hookSettingChanged(this.lorvedorTofApiSettingsChangedHandler);
                this.pluginHost.hookSettingChanged(this.masterSettingsChangedHandler);

                this.lorvedorTofApi.frameArrived += this.frameArrivedHandler;
            }
            catch (Exception exc)
            {
                MessageBox.Show(
                    "Visualizer loaded:" + Utils.nlnl +
                    exc.Message + Utils.nlnl +
                    exc.InnerException?.Message + Utils.nlnl +
                    exc.StackTrace);
            }
        }

        /// <summary>
        /// Order matters here: the unhooks stop new frames and setting callbacks first. Then
        /// closing_ and the two event signals wake both worker loops, which leave at once instead
        /// of waiting up to five seconds.
        /// </summary>
        protected override void plugin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //- first these events (they could prevent new things from happening)
            this.pluginHost.unhookSettingChanged(this.masterSettingsChangedHandler);
            this.lorvedorTofApi.unhookSettingChanged(this.lorvedorTofApiSettingsChangedHandler);
            this.lorvedorTofApi.frameArrived -= this.frameArrivedHandler;

            // Must be set before the Set calls below, so the woken threads see it and leave their
            // loops.
            this.closing_ = true;
            // Dispose stops further gpTick calls; a tick already running may still finish.
            this.gpTimer_.Dispose();
            this.frameArrivedEvent_.Set();
            this.statsEvent_.Set();

            // Each module gets its own closing call while its list is locked.
            lock (registerAccesses_) { foreach (RegisterAccess ra in this.registerAccesses_) { ra.module_Closing(); } }
            lock (viewHolders_) { foreach (ViewHolder vh in viewHolders_) { vh.module_Closing(); } }
        }


        //=============================================================
        // private methods
        //=============================================================

        public void localSettingChangedHandler(string key, object value)
        {
            // Layout pass, run for size and window-state changes and called directly with key
            // "Width" after views or register rows are added, removed or cloned; the value is not
            // used in this branch.
            if (key == "WindowState" || key == "Width" || key == "Height")
            {
                // Returns early while the named grids do not exist yet.
                if (this.gridRegisterAccesses == null || this.gridRegisterHeaders == null)
                {
                    return;
                }

                int registersCount;

                lock (registerAccesses_) { registersCount = registerAccesses_.Count; }

                // Register rows always use one column; the header grid is trimmed or padded to
                // that count, so it ends with exactly one child.
                int registerColumns = 1; 

                // Invoke runs the body on the UI thread whichever thread raised the change; called
                // from the UI thread, it runs directly.
                this.Dispatcher.Invoke(() =>
                    {
                        this.gridRegisterHeaders.Columns = registerColumns;
                        this.gridRegisterAccesses.Columns = registerColumns;
                        while (this.gridRegisterHeaders.Children.Count > 1 && this.gridRegisterHeaders.Children.Count > registerColumns) { this.gridRegisterHeaders.Children.RemoveAt(this.gridRegisterHeaders.Children.Count - 1); }
                        while (this.gridRegisterHeaders.Children.Count < registerColumns) { this.gridRegisterHeaders.Children.Add(new UIElement()); }

                        // Aspect of the view area. If its height is 0 this becomes infinity or
                        // NaN, no column count beats bestDeviation, and one column remains.
                        var ratio = this.gridViewHolders.ActualWidth / this.gridViewHolders.ActualHeight;
                        int viewCount;
                        int viewColumns = 1;
                        int viewRows;
                        lock (viewHolders_)
                        {
                            viewCount = viewHolders_.Count;
                            // 5 or 7 views have no divisor between 2 and 4; one empty slot turns
                            // them into 6 or 8, which can be laid out 2 or 3 and 2 or 4 wide.
                            if (viewCount == 5 || viewCount == 7) { viewCount++; } // add a slot
                            if (viewCount != 0)
                            {
                                var bestDeviation = double.MaxValue;
                                // Tries 1 to 4 columns that divide the count evenly and keeps the
                                // grid whose columns-to-rows ratio is closest to the area's
                                // aspect. Example: 6 views in a 1000×500 area (ratio 2): 1 wide
                                // gives 1/6, deviation 1.83; 2 wide gives 2/3, deviation 1.33; 3
                                // wide gives 3/2, deviation 0.5; so 3 columns.
                                for (int nWide = 1; nWide < 5; nWide++)
                                {
                                    if ((viewCount % nWide) == 0)
                                    {
                                        var deviation = Math.Abs(ratio - nWide / ((double)viewCount / nWide));
                                        // The strict comparison keeps the smaller column count on
                                        // a tie.
                                        if (deviation < bestDeviation) { bestDeviation = deviation; viewColumns = nWide; }
                                    }
                                }
                            }

                            this.gridViewHolders.Columns = viewColumns;

                            // Rows use the count including the added slot, e.g. 7 views become 8
                            // slots, which 4 columns place in 2 rows; no views give 0 rows.
                            viewRows = (int)Math.Ceiling((double)viewCount / viewColumns);

                            // Gives every view a one-pixel right border except in the last column
                            // and a bottom border except in the last row, so the panels are
                            // separated without an outer frame. In a 3×2 grid, index 4 (row 1,
                            // column 1) gets only a right border.
                            for (int i = 0; i < viewHolders_.Count; i++)
                            {
                                var row = i / viewColumns;
                                var col = i % viewColumns;
                                if (row < viewRows - 1 && col < viewColumns - 1) { this.viewHolders_[i].moduleSettings.Borders = new Thickness(0, 0, 1, 1); }
                                else if (row < viewRows - 1) { this.viewHolders_[i].moduleSettings.Borders = new Thickness(0, 0, 0, 1); }
                                else if (col < viewColumns - 1) { this.viewHolders_[i].moduleSettings.Borders = new Thickness(0, 0, 1, 0); }
                                else { this.viewHolders_[i].moduleSettings.Borders = new Thickness(0, 0, 0, 0); }
                            }
                        }

                        // Minimum width is 360 per column with a floor of 600, e.g. 3 columns need
                        // 1080; the current width is raised to it if smaller.
                        this.pluginSettings.MinWidth = Math.Max(360 * viewColumns, 600);
                        this.pluginSettings.Width = Math.Max(pluginSettings.MinWidth, this.pluginSettings.Width);
                        // The height outside the view grid is kept, and each view row adds at
                        // least 250, e.g. a margin of 300 and 2 rows give a minimum height of 800.
                        var marginHeight = this.ActualHeight - gridViewHolders.ActualHeight;
                        this.pluginSettings.MinHeight = marginHeight + 250 * viewRows;
                        this.pluginSettings.Height = Math.Max(this.pluginSettings.MinHeight, this.pluginSettings.Height);
                    });
            }
            else if (key == "SlidingAverageCount")
            {
                // The new window length is applied to the window by the next processed frame; this
                // only wakes the statistics pass.
                this.statsEvent_.Set();
            }
            else if (key == "Roi")
            {
                this.statsEvent_.Set();
            }
            else if (key == "WindowIsActive")
            {
                // Losing focus clears the pointer position. The field is written directly, so the
                // views are not refreshed through updateData.
                if (((bool)value) == false)
                {
                    this.mousePos_ = new Point(-1, -1);
                }
            }
        }

        /// <summary>
        /// Camera-side settings: a device type change adjusts the menu item and the FPS indicator
        /// and empties the statistics window; a connection change resets the video-mode text, the
        /// overheating latch and the cached frame.
        /// </summary>
        public void lorvedorTofApiSettingsChangedHandler(string key, object value)
        {
            if (key == "DeviceType")
            {
                var deviceType = (int)value;
                if (deviceType == Evk7512x || deviceType == Evk7512xTofCcBa)
                {
                    pluginSettings.MenuItemEvkConfigurationVisibility = Visibility.Visible;
                }
                else if (deviceType == Evk75027)
                {
                    pluginSettings.MenuItemEvkConfigurationVisibility = Visibility.Collapsed;
                    // For the second code and unknown types the FPS color and tooltip go back to
                    // neutral; the first group leaves them as they are.
                    pluginSettings.FpsProducedColor = Brushes.White;
                    pluginSettings.FpsProducedToolTip = null;
                }
                else
                {
                    pluginSettings.MenuItemEvkConfigurationVisibility = Visibility.Collapsed;
                    pluginSettings.FpsProducedColor = Brushes.White;
                    pluginSettings.FpsProducedToolTip = null;
                }

                // Cleared on a pool thread, so this handler does not wait for the framesStats_
                // lock, which processFrame and the statistics thread hold while they work.
                ThreadPool.QueueUserWorkItem(_ =>
                    {
                        lock (framesStats_) 
                        {
                            framesStats_.Clear();
                            channelsStats_.Clear();
                            frameRefStats_.reset();
                        }
                        this.statsEvent_.Set(); // also reset statistics
                    }); 
            }
            else if (key == "ConnectionState")
            {
                // The button falls back to a neutral label until the next toggle sets the text
                // from the register.
                pluginSettings.VideoModeButtonText = "Toggle video mode";
                temperatureExceeded_ = false;
                // Views added later then start without a frame from the previous connection.
                frame_ = null;
            }
        }

        public void masterSettingsChangedHandler(string key, object value)
        {
            // Leaving RECORD mode cancels any drag, clears the ROI and empties the statistics
            // window; switching into RECORD does nothing here.
            if (key == "ProgramMode" && (ProgramMode)value != ProgramMode.RECORD)
            {
                this.mouseDown_ = new Point(-1, -1);
                this.roi = Roi.none();
                lock (framesStats_) 
                {
                    framesStats_.Clear();
                    channelsStats_.Clear();
                }
            }
        }

        /// <summary>
        /// Called for each camera frame. It only enqueues, so no processing happens on the caller's
        /// thread. When 10 frames are already waiting, the new one is dropped, and the event is set
        /// anyway so the consumer keeps draining.
        /// </summary>
        public void frameArrivedHandler(global::JalveTia.Classes.Frame frame)
        {
            lock (frameArrivedQueue_)
            {
                if (frameArrivedQueue_.Count < 10) { frameArrivedQueue_.Enqueue(frame); }
            }
            frameArrivedEvent_.Set();
        }


        /// <summary>
        /// ORs the plugin's own validation with that of every view and register row and collects
        /// all of their messages; returns true if any part reports an error.
        /// </summary>
        public override bool hasError(out List<string> errors)
        {
            errors = new List<string>();
            // _errors is reused as the out target for each part below.
            var hasError = base.hasError(out List<string> _errors);
            errors.AddRange(_errors);

            lock (this.viewHolders_) 
            { 
                foreach (ViewHolder vh in this.viewHolders_) 
                { 
                    hasError |= vh.moduleSettings.hasError(out _errors); 
                    errors.AddRange(_errors);
                }
            }
            lock (this.registerAccesses_) 
            {
                foreach (RegisterAccess ra in this.registerAccesses_) 
                { 
                    hasError |= ra.moduleSettings.hasError(out _errors);
                    errors.AddRange(_errors);
                }
            }

            return hasError;
        }


        //=============================================================
        // IRoiBearer (and associated helper functions)
        //=============================================================

        public Roi roi
        {
            get
            {
                // All views read the shared ROI through this property, which is backed by
                // pluginSettings.roi.
                return this.pluginSettings.roi.sourceVal;
            }
            set
            {
                // An equal value returns early, so repeated clicks on the same spot cause no
                // recomputation or view refresh.
                if (this.pluginSettings.roi.sourceVal.Equals(value))
                {
                    return;
                }

                // A valid region switches the program to RECORD mode, the mode in which
                // processFrame keeps the window and the statistics thread runs.
                if (value.isValid)
                {
                    this.pluginHost.masterSettings.programMode.sourceVal = ProgramMode.RECORD;
                }

                this.pluginSettings.roi.sourceVal.set(value);
                this.pluginSettings.roi.revalidate();
                this.statsEvent_.Set(); // the in-place change above raises no "Roi" change

                // Every view is refreshed so it shows the new region at once.
                lock (this.viewHolders_)
                {
                    foreach (var vh in this.viewHolders_)
                    {
                        vh.updateData();
                    }
                }
            }


        }

        public Point mousePos 
        {
            get
            {
                return this.mousePos_;
            }
            set
            {
                // Setter: valid positions are stored as given. Invalid ones go through trim()
                // while a drag is in progress (mouseDown_ valid) and become (-1, -1) otherwise.
                if (Point.Equals(this.mousePos_, value))
                {
                    return;
                }

                if (value.isValid())
                {
                    this.mousePos_ = value;
                }
                else if(this.mouseDown_.isValid())
                {
                    this.mousePos_ = value.trim();
                }
                else
                {
                    this.mousePos_ = new Point(-1, -1);
                }

                // Views are refreshed only in RECORD mode, the mode in which dragRectStart and
                // dragRectEnd act.
                if (this.pluginSettings.MasterSettings.ProgramMode == ProgramMode.RECORD)
                {
                    lock (this.viewHolders_)
                    {
                        foreach (var vh in this.viewHolders_)
                        {
                            vh.updateData();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the current pointer position as the drag anchor, only in RECORD mode and only if
        /// it differs from the current anchor, then refreshes the views so they can draw the start.
        /// </summary>
        public void dragRectStart()
        {
            var mp = new Point(this.mousePos_.X, this.mousePos_.Y);
            if (this.pluginSettings.MasterSettings.ProgramMode == ProgramMode.RECORD 
                && Point.Equals(this.mouseDown_, mp) == false)
            {
                this.mouseDown_ = mp;
                lock (this.viewHolders_)
                {
                    foreach (var vh in this.viewHolders_)
                    {
                        vh.updateData();
                    }
                }
            }
        }

        /// <summary>
        /// Turns a drag into the ROI. Without an anchor it does nothing; otherwise a valid release
        /// point gives the rectangle between anchor and release, and an invalid one clears the ROI.
        /// Example: press at (10,5), release at (40,20) gives Roi(10,5,40,20).
        /// </summary>
        public void dragRectEnd()
        {
            if (this.pluginSettings.MasterSettings.ProgramMode == ProgramMode.RECORD)
            {
                var md = new Point(this.mouseDown_.X, this.mouseDown_.Y);
                var mp = new Point(this.mousePos_.X, this.mousePos_.Y);
                if (this.mouseDown_.isValid() == false)
                {
                    return;
                }
                // Cleared before roi is assigned, so the views refreshed by the roi setter no
                // longer see a drag in progress.
                this.mouseDown_ = new Point(-1, -1);
                if (mp.isValid())
                {
                    this.roi = new Roi(md.X, md.Y, mp.X, mp.Y);
                }
                else
                {
                    this.roi = Roi.none();
                }
            }
        }

        /// <summary>
        /// Rectangle between anchor and pointer for views to draw during a drag; null when either
        /// point is invalid.
        /// </summary>
        public Roi getDragRect()
        {
            var md = new Point(this.mouseDown_.X, this.mouseDown_.Y);
            var mp = new Point(this.mousePos_.X, this.mousePos_.Y);
            if (md.isValid() && mp.isValid())
            {
                return new Roi(md, mp);
            }

            return null;
        }


        //=============================================================
        // private member functions
        //=============================================================

        private void addRemoveAnaChildren(int count)
        {
            // Keeps the seven label columns of the analysis table at count rows and must run on
            // the UI thread (the callers go through the Dispatcher). countChanged is taken before
            // any change.
            var countChanged = this.stackAnaName.Children.Count != count;

            // Each new row gets one fixed-height label in every column, so the rows line up across
            // the stacks.
            while (this.stackAnaName.Children.Count < count)
            {
                Label label;
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaName.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaPos.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaMin.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaMax.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaAvg.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaStd.Children.Add(label);
                label = new Label { Height = 18, Padding = new Thickness(0, 1, 10, 1), VerticalContentAlignment = VerticalAlignment.Center }; this.stackAnaSmp.Children.Add(label);
            }

            while (this.stackAnaName.Children.Count > count)
            {
                this.stackAnaName.Children.RemoveAt(this.stackAnaName.Children.Count - 1);
                this.stackAnaPos.Children.RemoveAt(this.stackAnaPos.Children.Count - 1);
                this.stackAnaMin.Children.RemoveAt(this.stackAnaAvg.Children.Count - 1);
                this.stackAnaMax.Children.RemoveAt(this.stackAnaAvg.Children.Count - 1);
                this.stackAnaAvg.Children.RemoveAt(this.stackAnaAvg.Children.Count - 1);
                this.stackAnaStd.Children.RemoveAt(this.stackAnaStd.Children.Count - 1);
                this.stackAnaSmp.Children.RemoveAt(this.stackAnaSmp.Children.Count - 1);
            }
            
            // An empty table hides the grid but keeps its space (Hidden, not Collapsed).
            if (count == 0)
            {
                this.gridAnalysis.Visibility = Visibility.Hidden;
            }
            else
            {
                this.gridAnalysis.Visibility = Visibility.Visible;
            }

            // Only a changed row count reruns the layout, so the repeated updates from the
            // statistics thread with an unchanged count skip it.
            if (countChanged)
            {
                this.localSettingChangedHandler("Width", this.pluginSettings.width); // some magic
            }
        }

        /// <summary>
        /// Runs each second on a timer thread: copies the frame-rate strings, then formats the
        /// three temperatures that processFrame stored. Each field is read once into a local, so
        /// the checks and the text use the same value even if a frame arrives in between.
        /// </summary>
        private void gpTick(object state)
        {
            this.pluginSettings.FpsProduced = this.lorvedorTofApi.producedFrameRateString;
            this.pluginSettings.FpsReceived = this.lorvedorTofApi.receivedFrameRateString;

            var tempIllum = this.tempIllum_;
            var tempSensor = this.tempSensor_;
            var tempGeneric = this.tempGeneric_;
            // No connection or any missing reading shows N.a. for all three temperatures.
            if (lorvedorTofApi.connectionState != ConnectionState.Connected || tempIllum == double.MaxValue || tempSensor == double.MaxValue || tempGeneric == double.MaxValue)
            {
                this.pluginSettings.TempIllum = "N.a.";
                this.pluginSettings.TempSensor = "N.a.";
                this.pluginSettings.TempGeneric = "N.a.";
                this.pluginSettings.TempIllumColor = Brushes.White;
            }
            else
            {
                // Readings outside (-100, 150) °C are shown as sensor errors; inside that range °F
                // is 1.8·C + 32, e.g. 45 °C gives 113 °F.
                if (tempIllum > -100 && tempIllum < 150)
                {
                    this.pluginSettings.TempIllum =
                        tempIllum.ToString("F0") + "°C  (" +
                        (1.8 * tempIllum + 32).ToString("F0") + "°F)";
                    var tempIllumMax = this.lorvedorTofApiSettings.MaxLedTemp;
                    // The warning only acts when the configured LED limit is above 10 and below
                    // 254; otherwise the limit is ignored. It starts at the limit.
                    if (tempIllumMax > 10 && tempIllumMax < 254 && tempIllum >= tempIllumMax)
                    {
                        pluginSettings.TempIllumColor = Brushes.Orange;
                        // Once per episode (guarded by the latch) and not in RECORD mode: set the
                        // latch, try to lower the integration time to 20, and show the warning. In
                        // RECORD mode only the color turns orange.
                        if (temperatureExceeded_ == false && this.pluginSettings.MasterSettings.ProgramMode != ProgramMode.RECORD)
                        {
                            this.temperatureExceeded_ = true;
                            var msg = string.Format("The temperature is dangerously high: {0}°C (limit: {1}°C)", tempIllum, tempIllumMax) + Utils.nl;
                            try
                            {
                                // A failing call is caught, so the warning is still shown, with
                                // the failure line appended instead.
                                this.lorvedorTofApi.setIntegrationTime(20);
                                msg += "The integration time was automatically set to a save value (20µs)";
                            }
                            catch
                            {
                                msg += Utils.nl + "COULD NOT REDUCE INTEGRATION TIME!";
                            }
                            MessageBox.Show(msg, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else if (tempIllum != 255 && tempIllum >= 70)
                    {
                        this.temperatureExceeded_ = false;
                        pluginSettings.TempIllumColor = Brushes.Orange;
                    }
                    else
                    {
                        // Below 70 the color goes back to white, and the latch is left as it is.
                        pluginSettings.TempIllumColor = Brushes.White;
                    }
                }
                else
                {
                    this.pluginSettings.TempIllum = "sensor error";
                    pluginSettings.TempIllumColor = Brushes.Orange;
                }

                // The sensor and generic temperatures get the same range check and formatting, but
                // no limit or color.
                if (tempSensor > -100 && tempSensor < 150)
                {
                    this.pluginSettings.TempSensor =
                        tempSensor.ToString("F0") + "°C  (" +
                        (1.8 * tempSensor + 32).ToString("F0") + "°F)";
                }
                else
                {
                    this.pluginSettings.TempSensor = "sensor error";
                }

                if (tempGeneric > -100 && tempGeneric < 150)
                {
                    this.pluginSettings.TempGeneric =
                        tempGeneric.ToString("F0") + "°C  (" +
                        (1.8 * tempGeneric + 32).ToString("F0") + "°F)";
                }
                else
                {
                    this.pluginSettings.TempGeneric = "sensor error";
                }
            }

        }

        private void bttnAddImage_Click(object sender, RoutedEventArgs e)
        {
            // Adds a view with empty settings at the front (afterThis null means position 0).
            this.addImage(null, new Dictionary<string, object>());
        }
        /// <summary>
        /// Inserts a view right after afterThis, or at the front when afterThis is null, keeping
        /// the grid children, viewHolders_ and the stored settings list in one order. Example:
        /// views [A, B, C] with afterThis = B: the counter stops at 2 and the new view lands
        /// between B and C. If afterThis is not found, the counter runs to 3 and the view is
        /// appended.
        /// </summary>
        public void addImage(ViewHolder afterThis, Dictionary<string, object> dic)
        {
            ViewHolder vh;

            lock (viewHolders_)
            {
                // At 9 views the request is refused with a message; this matches the cap the
                // constructor applies when restoring.
                if (viewHolders_.Count >= 9)
                {
                    MessageBox.Show("A maximum of 9 views is allowed. Sorry.");
                    return;
                }

                vh = new ViewHolder(this, this, dic);

                int insertChildPos = 0;
                if (afterThis != null)
                {
                    foreach (ViewHolder v in viewHolders_)
                    {
                        ++insertChildPos;
                        if (v == afterThis) { break; }
                    }
                }

                // From now on at least one view exists, so the add-view button is hidden.
                this.pluginSettings.AddViewVisibility = Visibility.Collapsed;
                gridViewHolders.Children.Insert(insertChildPos, vh);
                viewHolders_.Insert(insertChildPos, vh);
                pluginSettings.ViewHoldersSettings.Insert(insertChildPos, vh.moduleSettings);
            }

            // Outside the lock the view gets the latest frame, or null if none arrived yet.
            vh.setData(frame_);

            // Reruns the grid layout for the new view count.
            this.localSettingChangedHandler("Width", this.pluginSettings.width); // some magic
        }

        private void bttnAddRegisterAccess_Click(object sender, RoutedEventArgs e)
        {
            // The button adds a row at the front with a fixed register denotation.
            this.addRegisterAccess(null, new Dictionary<string, object> { { "RegisterDenotation", "LibParam: DebugValue04" } });
        }
        /// <summary>
        /// Same insertion rule as addImage (after afterThis, at the front for null, appended if not
        /// found), capped at 30 rows.
        /// </summary>
        public void addRegisterAccess(RegisterAccess afterThis, Dictionary<string, object> dic)
        {
            lock (registerAccesses_)
            {
                if (registerAccesses_.Count >= 30)
                {
                    MessageBox.Show("A maximum of 30 registers is allowed. Sorry.");
                    return;
                }

                int insertChildPos = 0;
                if (afterThis != null)
                {
                    foreach (RegisterAccess r in registerAccesses_)
                    {
                        ++insertChildPos;
                        if (r == afterThis) { break; }
                    }
                }

                var ra = new RegisterAccess(this, dic);
                this.gridRegisterAccesses.Children.Insert(insertChildPos, ra);
                this.registerAccesses_.Insert(insertChildPos, ra);
                this.pluginSettings.RegisterAccessesSettings.Insert(insertChildPos, ra.moduleSettings);
            }

            this.localSettingChangedHandler("Width", this.pluginSettings.width); // some magic
        }

        /// <summary>
        /// Position of a register row or view in its list, compared by reference; -1 for any other
        /// element or one not in the list. The exact type test means subclasses of either type are
        /// not matched.
        /// </summary>
        public int getIndex(UIElement element)
        {
            int index = 0;
            if (element.GetType() == typeof(RegisterAccess))
            {
                lock (registerAccesses_)
                {
                    foreach (RegisterAccess ra in this.registerAccesses_)
                    {
                        if (ra == element) { return index; }
                        ++index;
                    }
                }
            }
            else if (element.GetType() == typeof(ViewHolder))
            {
                lock (viewHolders_)
                {
                    foreach (ViewHolder vh in viewHolders_)
                    {
                        if (vh == element) { return index; }
                        ++index;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Lets the module shut down first, then removes it from the grid, its list and the stored
        /// settings under that list's lock; removing the last view shows the add-view button again.
        /// </summary>
        public override void closeModule(Module module)
        {
            module.module_Closing();

            // Exact type tests: other module types only get module_Closing and the layout pass.
            if (module.GetType() == typeof(RegisterAccess))
            {
                var ra = module as RegisterAccess;
                lock (registerAccesses_)
                {
                    this.gridRegisterAccesses.Children.Remove(ra);
                    this.registerAccesses_.Remove(ra);
                    this.pluginSettings.RegisterAccessesSettings.Remove(ra.moduleSettings);
                }
            }
            else if (module.GetType() == typeof(ViewHolder))
            {
                var vh = module as ViewHolder;
                lock (viewHolders_)
                {
                    gridViewHolders.Children.Remove(vh);
                    pluginSettings.ViewHoldersSettings.Remove(vh.moduleSettings);
                    viewHolders_.Remove(vh);
                }
                if (gridViewHolders.Children.Count == 0)
                {
                    pluginSettings.AddViewVisibility = Visibility.Visible;
                }
            }

            this.localSettingChangedHandler("Width", this.pluginSettings.width); // some magic
        }

        /// <summary>
        /// Duplicates a module from its persisted settings dictionary and inserts the copy right
        /// after the original.
        /// </summary>
        public override void cloneModule(Module module)
        {
            if (module.GetType() == typeof(RegisterAccess))
            {
                this.addRegisterAccess(module as RegisterAccess, module.moduleSettings.getPersistentDic());
            }
            else if (module.GetType() == typeof(ViewHolder))
            {
                this.addImage(module as ViewHolder, module.moduleSettings.getPersistentDic());
            }

            this.localSettingChangedHandler("Width", this.pluginSettings.width); // some magic
        }

        /// <summary>
        /// Pattern shared by the get and set handlers below. The camera is called on a pool thread
        /// so the UI stays responsive; then, on the UI thread, the value is stored and the border
        /// flashes green, or an error popup opens at the field and the border flashes red.
        /// </summary>
        private void bttnGetIntegrationTime_Click(object sender, RoutedEventArgs e)
        {
            // The text is blanked until the reply arrives.
            pluginSettings.IntegrationTime = "";

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var t = this.lorvedorTofApi.getIntegrationTime();
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        this.pluginSettings.integrationTime.sourceVal = (int)t;
                        // Fades from green to white over two seconds. A new brush is assigned
                        // before each animation because a shared or frozen brush cannot be
                        // animated in place.
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(2));
                        borderIntegrationTime.BorderBrush = new SolidColorBrush();
                        borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbIntegrationTime;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(3));
                        borderIntegrationTime.BorderBrush = new SolidColorBrush();
                        borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }
        
        private void tbIntegrationTime_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs the set handler with null arguments, which it does not use; Key.Enter and
            // Key.Return name the same key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.bttnSetIntegrationTime_Click(null, null);
            }
        }

        private void bttnSetIntegrationTime_Click(object sender, RoutedEventArgs e)
        {
            // Validation runs on the UI thread; sHEM is the error text and becomes the dialog
            // title.
            if (this.hasError("IntegrationTime", out string sHEM))
            {
                MessageBox.Show("Enter a valid integration time, please.", sHEM, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The value is read on the pool thread; 0 is treated as no value and nothing is
                // sent.
                var newValue = pluginSettings.integrationTime.sourceVal;
                if (newValue == 0) { return; }

                try
                {
                    this.lorvedorTofApi.setIntegrationTime((uint)newValue);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderIntegrationTime.BorderBrush = new SolidColorBrush();
                        borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbIntegrationTime;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderIntegrationTime.BorderBrush = new SolidColorBrush();
                        borderIntegrationTime.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        private void bttnGetFrameRate_Click(object sender, RoutedEventArgs e)
        {
            pluginSettings.FrameRate = "";

            ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        var t = this.lorvedorTofApi.getFrameRate();
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupError.IsOpen = false;
                            // Stored as returned by the camera, without scaling.
                            this.pluginSettings.frameRate.sourceVal = t;
                            var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                            borderFrameRate.BorderBrush = new SolidColorBrush();
                            borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                    catch (Exception exc)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupErrorText.Text = exc.Message;
                            this.popupError.PlacementTarget = this.tbFrameRate;
                            this.popupError.IsOpen = true;
                            var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                            borderFrameRate.BorderBrush = new SolidColorBrush();
                            borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                });
        }
        
        private void tbFrameRate_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.bttnSetFrameRate_Click(null, null);
            }
        }

        private void bttnSetFrameRate_Click(object sender, RoutedEventArgs e)
        {
            if (this.hasError("FrameRate", out string sHEM))
            {
                MessageBox.Show("Enter a valid frame rate, please.", sHEM, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // As for the integration time, 0 means nothing to send.
                var newValue = pluginSettings.frameRate.sourceVal;
                if (newValue == 0) { return; }

                try
                {
                    this.lorvedorTofApi.setFrameRate(newValue);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderFrameRate.BorderBrush = new SolidColorBrush();
                        borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbFrameRate;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderFrameRate.BorderBrush = new SolidColorBrush();
                        borderFrameRate.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        private void bttnGetDistOffset_Click(object sender, RoutedEventArgs e)
        {
            pluginSettings.DistOffset = "";

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var t = this.lorvedorTofApi.getGlobalOffset();
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        // The offset is stored as returned by the camera.
                        this.pluginSettings.distOffset.sourceVal = t;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderDistOffset.BorderBrush = new SolidColorBrush();
                        borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbDistOffset;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderDistOffset.BorderBrush = new SolidColorBrush();
                        borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }
        
        private void tbDistOffset_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.bttnSetDistOffset_Click(null, null);
            }
        }

        private void bttnSetDistOffset_Click(object sender, RoutedEventArgs e)
        {
            if (this.hasError("DistOffset", out string sHEM))
            {
                MessageBox.Show("Enter a valid distance offset, please.", sHEM, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var newValue = pluginSettings.distOffset.sourceVal;
                // float.MinValue, the setting's empty value, is taken as no value for the offset
                // and is not sent to the camera.
                if (newValue == float.MinValue) { return; }

                try
                {
                    this.lorvedorTofApi.setGlobalOffset(newValue);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderDistOffset.BorderBrush = new SolidColorBrush();
                        borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbDistOffset;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderDistOffset.BorderBrush = new SolidColorBrush();
                        borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        private void bttnDistOffsetDecrease_Click(object sender, RoutedEventArgs e)
        {
            // Reads the camera's current offset and writes it back 10 lower, so the step starts
            // from the device value rather than from the text field. Example: 120 becomes 110.
            ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        var globalOffset = this.lorvedorTofApi.getGlobalOffset();
                        this.lorvedorTofApi.setGlobalOffset(globalOffset - 10);
                        // The setting is updated only after the write succeeded; a failing read or
                        // write leaves the field as it was.
                        pluginSettings.distOffset.sourceVal = globalOffset - 10;
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupError.IsOpen = false;
                            var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                            borderDistOffset.BorderBrush = new SolidColorBrush();
                            borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                    catch (Exception exc)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupErrorText.Text = exc.Message;
                            this.popupError.PlacementTarget = this.tbDistOffset;
                            this.popupError.IsOpen = true;
                            var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                            borderDistOffset.BorderBrush = new SolidColorBrush();
                            borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                });
        }

        private void bttnDistOffsetIncrease_Click(object sender, RoutedEventArgs e)
        {
            // Same as the decrease handler with +10, e.g. 120 becomes 130.
            ThreadPool.QueueUserWorkItem(_ =>
                {
                    try
                    {
                        var globalOffset = this.lorvedorTofApi.getGlobalOffset();
                        this.lorvedorTofApi.setGlobalOffset(globalOffset + 10);
                        pluginSettings.distOffset.sourceVal = globalOffset + 10;
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupError.IsOpen = false;
                            var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                            borderDistOffset.BorderBrush = new SolidColorBrush();
                            borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                    catch (Exception exc)
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            this.popupErrorText.Text = exc.Message;
                            this.popupError.PlacementTarget = this.tbDistOffset;
                            this.popupError.IsOpen = true;
                            var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                            borderDistOffset.BorderBrush = new SolidColorBrush();
                            borderDistOffset.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                        });
                    }
                });
        }

        private void bttnGetModulationFrequency_Click(object sender, RoutedEventArgs e)
        {
            pluginSettings.ModulationFrequency = "";

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var t = this.lorvedorTofApi.getModulationFrequency();
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        // The device value is divided by 1,000,000 for the field, e.g. 20000000
                        // shows as 20; the set handler multiplies back.
                        this.pluginSettings.modulationFrequency.sourceVal = t / 1000000.0;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderModulationFrequency.BorderBrush = new SolidColorBrush();
                        borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbModulationFrequency;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderModulationFrequency.BorderBrush = new SolidColorBrush();
                        borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        private void tbModulationFrequency_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.bttnSetModulationFrequency_Click(null, null);
            }
        }

        /// <summary>
        /// Refills the list each time it opens: it is cleared at once on the UI thread and filled
        /// asynchronously with the camera's valid values, scaled like the field. If the query
        /// fails, the dropdown is closed.
        /// </summary>
        private void tbModulationFrequency_DropDownOpened(object sender, EventArgs e)
        {
            tbModulationFrequency.Items.Clear();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    var modFreqs = this.lorvedorTofApi.getValidModulationFrequencies();
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        foreach (var modFreq in modFreqs)
                        {
                            this.tbModulationFrequency.Items.Add((modFreq / 1000000.0).ToString());
                        }
                    }));
                }
                catch
                {
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this.tbModulationFrequency.IsDropDownOpen = false;
                    }));
                }
            });
        }

        private void tbModulationFrequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking an entry parses its text back to a number and sends it right away through
            // the set handler. ToString and TryParse both use the current culture, so the round
            // trip matches.
            if(sender is ComboBox cb)
            {
                Object selectedItem = cb.SelectedItem;
                if (selectedItem != null && double.TryParse(selectedItem.ToString(), out double d))
                {
                    this.pluginSettings.modulationFrequency.sourceVal = d;
                    bttnSetModulationFrequency_Click(null, null);
                }
            }
        }

        private void bttnSetModulationFrequency_Click(object sender, RoutedEventArgs e)
        {
            if (this.hasError("ModulationFrequency", out string sHEM))
            {
                MessageBox.Show("Enter a valid modulation frequency, please.", sHEM, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var newValue = pluginSettings.modulationFrequency.sourceVal;
                if (newValue == 0) { return; }
                // Example: 20.5 becomes 20500000; the cast drops any remaining fraction.
                var newValue2 = (uint)(newValue * 1000000);

                try
                {
                    this.lorvedorTofApi.setModulationFrequency(newValue2);
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderModulationFrequency.BorderBrush = new SolidColorBrush();
                        borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbModulationFrequency;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderModulationFrequency.BorderBrush = new SolidColorBrush();
                        borderModulationFrequency.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        private void bttnGetIllumPower_Click(object sender, RoutedEventArgs e)
        {
            pluginSettings.IlluminationPower = "";

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // Read from the register named IllPower through its single field; the set
                    // handler writes the same register.
                    var regIllumPower = this.lorvedorTofApi.readRegister("IllPower");
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        this.pluginSettings.illuminationPower.sourceVal = (int)regIllumPower.firstAndOnlyField;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderIllumPower.BorderBrush = new SolidColorBrush();
                        borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbIllumPower;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderIllumPower.BorderBrush = new SolidColorBrush();
                        borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }
        
        private void tbIllumPower_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                this.bttnSetIllumPower_Click(null, null);
            }
        }

        private void bttnSetIllumPower_Click(object sender, RoutedEventArgs e)
        {
            if (this.hasError("IlluminationPower", out string sHEM))
            {
                MessageBox.Show("Enter a valid illumination power, please.", sHEM, MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            ThreadPool.QueueUserWorkItem(_ =>
            {
                var newValue = pluginSettings.illuminationPower.sourceVal;
                // -1 is treated as no value and nothing is written.
                if (newValue == -1) { return; }

                try
                {
                    this.lorvedorTofApi.writeRegister("IllPower", new double[] { newValue });
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupError.IsOpen = false;
                        var flickerIt = new ColorAnimation(Colors.ForestGreen, Colors.White, TimeSpan.FromSeconds(1));
                        borderIllumPower.BorderBrush = new SolidColorBrush();
                        borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
                catch (Exception exc)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        this.popupErrorText.Text = exc.Message;
                        this.popupError.PlacementTarget = this.tbIllumPower;
                        this.popupError.IsOpen = true;
                        var flickerIt = new ColorAnimation(Colors.Red, Colors.White, TimeSpan.FromSeconds(1));
                        borderIllumPower.BorderBrush = new SolidColorBrush();
                        borderIllumPower.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, flickerIt);
                    });
                }
            });
        }

        /// <summary>
        /// Consumer loop: takes one frame under the queue lock and processes it outside the lock,
        /// so the handler can keep enqueueing meanwhile. With the queue empty it waits for the
        /// event, at most five seconds, then tests closing_ again.
        /// </summary>
        private void frameArrivedRunFunction()
        {
            while (this.closing_ == false)
            {
                global::JalveTia.Classes.Frame frame = null;
                lock (this.frameArrivedQueue_)
                {
                    if (this.frameArrivedQueue_.Count > 0)
                    {
                        frame = this.frameArrivedQueue_.Dequeue();
                    }
                }
                if (frame != null)
                {
                    this.processFrame(frame);
                }
                else
                {
                    this.frameArrivedEvent_.WaitOne(5000); // somewhat long to prevent pure polling
                }
            }
        }
        /// <summary>
        /// Per-frame work on the consumer thread. It caches the frame and temperatures for new
        /// views and gpTick, shows the firmware version, maintains the statistics window in RECORD
        /// mode and finally hands the frame to every view.
        /// </summary>
        private void processFrame(global::JalveTia.Classes.Frame frame)
        {
            this.frame_ = frame;
            this.tempIllum_ = frame.ledTemp;
            this.tempSensor_ = frame.mainTemp;
            this.tempGeneric_ = frame.genericTemp;
            // Example: major 1, minor 4 and the third part 2 give "v1.4.2".
            this.pluginSettings.FwVersion = "v" +
                frame.firmwareVersionMajor + "." +
                frame.firmwareVersionMinor + "." +
                frame.firmwareVersionNonFunc;

            if (this.pluginSettings.MasterSettings.ProgramMode == ProgramMode.RECORD)
            {
                lock (this.framesStats_)
                {
                    // A frame that fails the reference check empties the window and the index and
                    // becomes the new reference.
                    if(this.frameRefStats_.check(frame) == false)
                    {
                        this.framesStats_.Clear();
                        this.channelsStats_.Clear();
                        this.frameRefStats_.reset(frame);
                    }

                    // A frame whose frame counter is already in the window replaces that entry;
                    // the old entry is removed first.
                    global::JalveTia.Classes.Frame remove = null;
                    foreach (var f in this.framesStats_)
                    {
                        if (f.frameCounter == frame.frameCounter)
                        {
                            remove = f;
                            break;
                        }
                    }

                    // Removes the matched duplicate, if any, then keeps removing the oldest frame
                    // until fewer frames than the window size remain, so adding the new one gives
                    // exactly the window size. Example: window 3 holding [f9, f8, f7] and new
                    // frame f10: f7 is removed, 2 remain, and f10 goes in front. A setting of 0 is
                    // treated as 1.
                    while (true)
                    {
                        if (remove != null)
                        {
                            this.framesStats_.Remove(remove);
                            for (int i = 0; i < remove.channelsCount; i++)
                            {
                                // Channels with id 0x1000 are skipped here and when adding, so the
                                // index holds only the other channels.
                                if ((int)remove.channels[i].id != 0x1000)
                                {
                                    // The lookup uses the same position and sequence counter under
                                    // which the channel was added. Maps that become empty are
                                    // removed, so an index entry exists only while some frame in
                                    // the window still has that channel.
                                    var seqs = this.channelsStats_[i];
                                    var frames = seqs[remove.channels[i].sequenceCounter];
                                    frames.Remove(remove.frameCounter);
                                    if (frames.Count == 0) { seqs.Remove(remove.channels[i].sequenceCounter); }
                                    if (seqs.Count == 0) { this.channelsStats_.Remove(i); }
                                }
                            }
                        }

                        if (this.framesStats_.Count < Math.Max(1, this.pluginSettings.slidingAverageCount.sourceVal))
                        {
                            break;
                        }

                        remove = this.framesStats_.Last.Value;
                    }

                    // Newest first, so Last is always the oldest frame.
                    this.framesStats_.AddFirst(frame);
                    for (int i = 0; i < frame.channelsCount; i++)
                    {
                        if ((int)frame.channels[i].id != 0x1000)
                        {
                            // Three cases: a new position, a new sequence counter at a known
                            // position, or both known; an existing frame counter is never
                            // overwritten.
                            if (this.channelsStats_.Contains(i))
                            {
                                if (this.channelsStats_[i].ContainsKey(frame.channels[i].sequenceCounter))
                                {
                                    if (this.channelsStats_[i][frame.channels[i].sequenceCounter].ContainsKey(frame.frameCounter) == false) 
                                    {
                                        this.channelsStats_[i][frame.channels[i].sequenceCounter].Add(frame.frameCounter, frame.channels[i]); 
                                    }
                                }
                                else
                                {
                                    this.channelsStats_[i].Add(frame.channels[i].sequenceCounter, new Dictionary<uint, global::JalveTia.Classes.Channel> { { frame.frameCounter, frame.channels[i] } });
                                }
                            }
                            else
                            {
                                var frames = new Dictionary<uint, global::JalveTia.Classes.Channel> { { frame.frameCounter, frame.channels[i] } };
                                var seqs = new SortedDictionary<int, Dictionary<uint, global::JalveTia.Classes.Channel>> { { frame.channels[i].sequenceCounter, frames } };
                                this.channelsStats_.Add(i, seqs);
                            }
                        }
                    }
                }
                // Wakes the statistics thread for every recorded frame; that thread limits how
                // often it runs.
                this.statsEvent_.Set();
            }

            // Views get every frame in every mode, after the statistics lock has been released.
            lock (this.viewHolders_)
            {
                foreach (ViewHolder vh in this.viewHolders_)
                {
                    vh.setData(frame);
                }
            }
        }
        /// <summary>
        /// Statistics loop. Outside RECORD mode it checks the mode once per second. In RECORD mode
        /// it waits for statsEvent_ and then for a minimum gap since the last pass: 10 ms per
        /// window frame beyond the first, at most 4 s. Example: 51 frames give at least 500 ms
        /// between passes.
        /// </summary>
        private void statsRunFunction()
        {
            DateTime lastStats = DateTime.Now;
            while (this.closing_ == false)
            {
                if (this.pluginSettings.MasterSettings.ProgramMode != ProgramMode.RECORD)
                {
                    Thread.Sleep(1000);
                    continue;
                }

                var stats = false;
                while (this.closing_ == false)
                {
                    // stats stays true once signalled, so a signal that comes too early is kept;
                    // the pass runs at the next signal or five-second timeout after the gap has
                    // passed.
                    stats |= this.statsEvent_.WaitOne(5000);
                    if (stats)
                    {
                        var msInTheFuture = Math.Max(0, Math.Min(4000, (this.framesStats_.Count - 1) * 10));
                        if (DateTime.Now > lastStats.Add(TimeSpan.FromMilliseconds(msInTheFuture)))
                        {
                            break;
                        }
                    }
                }
                if (this.closing_)
                {
                    break;
                }

                lastStats = DateTime.Now;

                Roi r = this.pluginSettings.roi.sourceVal;
                // Without a valid ROI the analysis table is emptied and hidden.
                if (r.isValid == false)
                {
                    this.Dispatcher.Invoke(() => { this.addRemoveAnaChildren(0); });
                }
                else
                {
                    // A copy of the index with lists of channels, built under the lock so the ROI
                    // work below runs without holding it.
                    var cs = new OrderDictionary<int, SortedDictionary<int, List<global::JalveTia.Classes.Channel>>>();
                    lock (this.framesStats_)
                    {
                        if (this.channelsStats_.Count == 0)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() => { this.addRemoveAnaChildren(0); }));
                            // continue restarts the outer loop; lastStats was already updated, so
                            // the next pass waits for a new signal.
                            continue;
                        }

                        // OrderDictionary is enumerated as DictionaryEntry pairs, so the keys and
                        // values need casts.
                        foreach (System.Collections.DictionaryEntry entry in this.channelsStats_)
                        {
                            var channelIndex = (int)entry.Key;
                            var seqs = (SortedDictionary<int, Dictionary<uint, global::JalveTia.Classes.Channel>>)entry.Value;
                            foreach (var f in seqs)
                            {
                                var sequenceCounter = f.Key;
                                // The first sequence counter of a position creates that position's
                                // sorted map; later counters are added to it.
                                if (cs.Contains(channelIndex))
                                {
                                    if (cs[channelIndex].ContainsKey(sequenceCounter))
                                    {
                                        cs[channelIndex][sequenceCounter].AddRange(f.Value.Values.ToList());
                                    }
                                    else
                                    {
                                        cs[channelIndex].Add(sequenceCounter, f.Value.Values.ToList());
                                    }
                                }
                                else
                                {
                                    var cf = new SortedDictionary<int, List<global::JalveTia.Classes.Channel>> { { sequenceCounter, f.Value.Values.ToList() } };
                                    cs.Add(channelIndex, cf);
                                }
                            }
                        }
                    }


                    var anaNameStrings = new List<string>();
                    var anaPosStrings = new List<string>();
                    var anaMinStrings = new List<string>();
                    var anaMaxStrings = new List<string>();
                    var anaAvgStrings = new List<string>();
                    var anaStdStrings = new List<string>();
                    var anaSmpStrings = new List<string>();

                    // One table row per channel position and sequence counter: name, region text,
                    // min, max, average, deviation and sample count.
                    foreach (System.Collections.DictionaryEntry entry in cs)
                    {
                        var frames = (SortedDictionary<int, List<global::JalveTia.Classes.Channel>>)entry.Value;
                        // The region is turned into pixel bounds once per position, using the
                        // resolution of that position's first channel.
                        var ch0 = frames.First().Value[0];

                        int rx0, ry0, rx1, ry1;
                        r.calcAbsolute(ch0.xRes, ch0.yRes, out rx0, out ry0, out rx1, out ry1);

                        foreach (var frame in frames)
                        {
                            var sortCounter = frame.Key;
                            List<global::JalveTia.Classes.Channel> chs = frame.Value;
                            if (chs.Count > 0)
                            {
                                // The row name is the channel id, with " (seq N)" appended when
                                // the sequence counter is not 0.
                                anaNameStrings.Add(chs[0].id.ToString() + (sortCounter == 0 ? "" : " (seq " + sortCounter + ")"));
                            }

                            if (r.isValid == false)
                            {
                                if (anaPosStrings.Count == 0)
                                {
                                    anaPosStrings.Add("(Click or drag image for ROI)");
                                }
                                else
                                {
                                    anaPosStrings.Add("");
                                }
                            }
                            else if (rx0 == rx1 && ry0 == ry1)
                            {
                                // A region that maps to a single pixel is shown by its
                                // coordinates, e.g. "1px (12,7)".
                                anaPosStrings.Add("1px (" + rx0 + "," + ry0 + ")");
                            }
                            else
                            {
                                anaPosStrings.Add(r.ToString(ch0.xRes, ch0.yRes));
                            }

                            // All frames of this row are cut to the pixel bounds before the
                            // average, deviation and min/max are computed over them together.
                            chs = global::JalveTia.Classes.Channel.cutToRoi(chs, rx0, ry0, rx1, ry1);

                            double avg = 0;
                            double std = 0;
                            int smp = 0;
                            global::JalveTia.Classes.Channel.average<double>(chs, out avg, out std, out smp);
                            double? min = null;
                            double? max = null;
                            global::JalveTia.Classes.Channel.getMinMax<double>(chs, out min, out max);

                            // No samples leave every value blank; a single sample shows only the
                            // average.
                            if (smp > 0)
                            {
                                anaAvgStrings.Add(Pix.toString(avg));
                                if (smp > 1)
                                {
                                    anaMinStrings.Add(Pix.toString(min.Value));
                                    anaMaxStrings.Add(Pix.toString(max.Value));
                                    anaStdStrings.Add(Pix.toString(std));
                                }
                                else
                                {
                                    anaMinStrings.Add("");
                                    anaMaxStrings.Add("");
                                    anaStdStrings.Add("");
                                }
                            }
                            else
                            {
                                anaMinStrings.Add("");
                                anaMaxStrings.Add("");
                                anaAvgStrings.Add("");
                                anaStdStrings.Add("");
                            }

                            // Samples expected if every pixel were valid: the region area per
                            // channel, times the number of channels. Example: bounds 10..19 by
                            // 5..14 give 100 per channel; with 4 frames 400 are expected, and 300
                            // counted shows as "300 (4 x 100, 75% valid)".
                            var maxSamples = r.isValid ? ((rx1 - rx0 + 1) * (ry1 - ry0 + 1)) : (ch0.xRes * ch0.yRes);
                            if (smp == maxSamples * chs.Count)
                            {
                                anaSmpStrings.Add(smp + " (" + chs.Count + " x " + maxSamples + ")");
                            }
                            else
                            {
                                anaSmpStrings.Add(smp + " (" + chs.Count + " x " + maxSamples + ", " + (100.0 * smp / chs.Count / maxSamples).ToString("G4") + "% valid)");
                            }
                        }
                    }

                    // BeginInvoke posts the update without waiting; the string lists belong to
                    // this pass alone, so later passes do not change them.
                    this.Dispatcher.BeginInvoke((Action)(() => 
                    {
                        // The table is resized first, so every index used below exists.
                        this.addRemoveAnaChildren(anaNameStrings.Count);
                        for (int i = 0; i < anaNameStrings.Count; i++)
                        {
                            ((Label)this.stackAnaName.Children[i]).Content = anaNameStrings[i];
                            ((Label)this.stackAnaPos.Children[i]).Content = anaPosStrings[i];
                            ((Label)this.stackAnaMin.Children[i]).Content = anaMinStrings[i];
                            ((Label)this.stackAnaMax.Children[i]).Content = anaMaxStrings[i];
                            ((Label)this.stackAnaAvg.Children[i]).Content = anaAvgStrings[i];
                            ((Label)this.stackAnaStd.Children[i]).Content = anaStdStrings[i];
                            ((Label)this.stackAnaSmp.Children[i]).Content = anaSmpStrings[i];
                        }
                    }));
                }

            }
        }

        /// <summary>
        /// Renders the whole window at 96 dpi into a bitmap of its render size; the sizes are
        /// truncated to whole pixels. UpdateLayout applies pending layout first. Painting a
        /// VisualBrush of the window into a new DrawingVisual places the content at (0,0) in the
        /// bitmap.
        /// </summary>
        private RenderTargetBitmap getScreenshot()
        {
            this.UpdateLayout();
            this.InvalidateVisual();

            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)this.RenderSize.Width,
                (int)this.RenderSize.Height,
                96,
                96,
                PixelFormats.Pbgra32);
            VisualBrush sourceBrush = new VisualBrush(this);

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            using (drawingContext)
            {
                drawingContext.DrawRectangle(sourceBrush, null,
                  new Rect(new Point(0, 0),
                  new Point(RenderSize.Width, RenderSize.Height)));
            }
            bitmap.Render(drawingVisual);

            return bitmap;
        }

        /// <summary>
        /// Saves the window screenshot as PNG; a cancelled dialog writes nothing, and File.Create
        /// replaces an existing file.
        /// </summary>
        private void itemSavePng_Click(object sender, RoutedEventArgs e)
        {
            var png = this.getScreenshot();
            PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(png));
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Png (*.png)|*.png";

            if (dlg.ShowDialog() == true)
            {
                using (System.IO.Stream s = System.IO.File.Create(dlg.FileName))
                {
                    enc.Save(s);
                }
            }
        }

        private void itemSaveToClip_Click(object sender, RoutedEventArgs e)
        {
            var png = this.getScreenshot();
            Clipboard.SetImage(png);
        }

        /// <summary>
        /// Saves each channel of the camera's current frame as its own PNG, colored with a fixed
        /// palette over that channel's own min–max range. The chosen name is only a stem:
        /// "scan.png" and channel 1 give "scan #1 &lt;id&gt; (min-max).png". The overwrite prompt
        /// is off, and the channel files are written without asking.
        /// </summary>
        private void itemSavePngOrig_Click(object sender, RoutedEventArgs e)
        {
            var frame = this.lorvedorTofApi.getCurrentFrame();
            if (frame == null)
            {
                System.Windows.MessageBox.Show("No frame there to save", "No frame", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Image (*.png)|*.png";
            dlg.OverwritePrompt = false;

            if (dlg.ShowDialog() == true)
            {
                var filename = dlg.FileName;
                // Only a lower-case ".png" is stripped; any other ending stays in the stem.
                if (filename.EndsWith(".png")) { filename = filename.Substring(0, filename.Length - 4); }
                for (int i = 0; i < frame.channelsCount; i++)
                {
                    var mmrange = frame.channels[i].initMinMaxRange();
                    var bmp = frame.channels[i].generateBmp(ColorPalette.RedYellowGreenCyanBlue, mmrange, "");
                    string postfix;
                    // Channels with id 0x1000 get no range in their file name.
                    if ((int)frame.channels[i].id == 0x1000)
                    {
                        postfix = " #" + i + " " + frame.channels[i].id + ".png";
                    }
                    else
                    {
                        var unit = frame.channels[i].unit;
                        postfix = " #" + i + " " + frame.channels[i].id + " (" + Pix.toString(mmrange.getMin<double>(), unit) + "-" + Pix.toString(mmrange.getMax<double>(), unit) + ").png";
                    }
                    bmp.Save(filename + postfix, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// Stacks the images of all channels of the current frame vertically into one bitmap that
        /// is as wide as the widest and as tall as all of them together, e.g. two 320×240 channels
        /// give 320×480, and puts it on the clipboard.
        /// </summary>
        private void itemSaveFrameToClip_Click(object sender, RoutedEventArgs e)
        {
            var frame = this.lorvedorTofApi.getCurrentFrame();
            if (frame == null)
            {
                System.Windows.MessageBox.Show("No frame there to save", "No frame", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            var bitmaps = new List<Bitmap>();
            for (int i = 0; i < frame.channelsCount; i++)
            {
                var mmrange = frame.channels[i].initMinMaxRange();
                var bmp = frame.channels[i].generateBmp(ColorPalette.RedYellowGreenCyanBlue, mmrange, "");
                bitmaps.Add(bmp);
            }

            var colWidth = bitmaps.Max(x => x.Width);
            var rowHeight = bitmaps.Sum(x => x.Height);

            var overall = new Bitmap(colWidth, rowHeight);
            using (var g = Graphics.FromImage(overall))
            {
                var y0 = 0;
                foreach(var bmp in bitmaps)
                {
                    g.DrawImage(bmp, new System.Drawing.Point(0, y0));
                    y0 += bmp.Height;
                }
            }

            Clipboard.SetDataObject(overall);
        }

        private void tb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            (sender as TextBox)?.SelectAll();
        }

        private void bttnGetFrame_Click(object sender, RoutedEventArgs e)
        {
            // A Monitor on the button turns a second click into a no-op while a request is
            // running, and the button stays disabled until the reply. Entering and leaving both
            // happen on the UI thread, which Monitor requires of the owner.
            if (Monitor.TryEnter(sender))
            {
                ((Button)sender).IsEnabled = false;

                ThreadPool.QueueUserWorkItem(_ =>
                {
                    var status = this.lorvedorTofApi.getFrame(500);

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (status != global::JalveTia.C.Status.Ok)
                        {
                            this.popupErrorText.Text = status.ToString();
                            this.popupError.PlacementTarget = ((Button)sender);
                            this.popupError.IsOpen = true;
                        }
                        else
                        {
                            this.popupInfoText.Text = "Got frame";
                            this.popupInfo.PlacementTarget = ((Button)sender);
                            this.popupInfo.IsOpen = true;
                        }

                        // Released in the posted callback, after the status popup has been set up.
                        Monitor.Exit(sender);
                        ((Button)sender).IsEnabled = true;
                    }));
                });
            }
        }

        private void bttnTriggerFrame_Click(object sender, RoutedEventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            // The button is disabled only until the work is queued. The Monitor taken on the pool
            // thread makes a second click during a running trigger do nothing.
            try
            {
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (Monitor.TryEnter(sender))
                    {
                        try
                        {
                            this.lorvedorTofApi.triggerFrame();
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                this.popupInfoText.Text = "Triggered";
                                this.popupInfo.PlacementTarget = ((Button)sender);
                                this.popupInfo.IsOpen = true;
                            }));
                        }
                        catch (Exception exc)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                this.popupErrorText.Text = exc.Message;
                                this.popupError.PlacementTarget = ((Button)sender);
                                this.popupError.IsOpen = true;
                            }));
                        }
                        finally
                        {
                            Monitor.Exit(sender);
                        }
                    }
                });
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
            }
        }

        private void bttnToggleVideoMode_Click(object sender, RoutedEventArgs e)
        {
            ((Button)sender).IsEnabled = false;
            try
            {
                // Flips the video mode through a register and writes it back. Where isP100Device
                // is true, the TriggerMode field toggles between 0 and 2 and a popup reports the
                // result; otherwise the VideoMode field toggles between 0 and 1. Example:
                // TriggerMode 2 becomes 0, which shows "Video mode on".
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (Monitor.TryEnter(sender))
                    {
                        try
                        {
                            if (LorvedorTofApi.isP100Device((ushort)this.lorvedorTofApi.lorvedorTofApiSettings.DeviceType))
                            {
                                var regTriggerMode = this.lorvedorTofApi.readRegister("TriggerMode");
                                regTriggerMode["TriggerMode"] = (regTriggerMode["TriggerMode"] == 0 ? 2 : 0);
                                regTriggerMode.write();
                                this.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    this.pluginSettings.VideoModeButtonText = regTriggerMode["TriggerMode"] == 0 ? "Disable video mode" : "Enable video mode";
                                    this.popupErrorText.Text = regTriggerMode["TriggerMode"] == 0 ? "Video mode on" : "Video mode off";
                                    this.popupError.PlacementTarget = ((Button)sender);
                                    this.popupError.IsOpen = true;
                                }));
                            }
                            else
                            {
                                var regMode = this.lorvedorTofApi.readRegister("Mode0");
                                // 1 minus the value swaps 0 and 1.
                                regMode["VideoMode"] = 1 - regMode["VideoMode"];
                                regMode.write();
                                // Here the text is set directly from the pool thread, and no popup
                                // is shown.
                                this.pluginSettings.VideoModeButtonText = regMode["VideoMode"] == 1 ? "Disable video mode" : "Enable video mode";
                            }
                        }
                        catch (Exception exc)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() => 
                            {
                                this.popupErrorText.Text = exc.Message;
                                this.popupError.PlacementTarget = ((Button)sender);
                                this.popupError.IsOpen = true;
                            }));
                        }
                        finally
                        {
                            Monitor.Exit(sender);
                        }
                    }
                });
            }
            finally
            {
                ((Button)sender).IsEnabled = true;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void statsAvg_Click(object sender, MouseButtonEventArgs e)
        {
            // Copies the average column to the clipboard, one value per line in table order; the
            // row count is taken from the name column.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                var all = "";
                for (int i = 0; i < this.stackAnaName.Children.Count; i++)
                {
                    all += ((Label)this.stackAnaAvg.Children[i]).Content + Utils.nl;
                }
                Clipboard.SetText(all);
            }));
        }

        /// <summary>
        /// Saves the current frame in the .bltstream format, together with the device type and the
        /// Pon and SequentialNr settings. The chosen name becomes the next default even if saving
        /// fails.
        /// </summary>
        private void itemSaveBltstream_Click(object sender, RoutedEventArgs e)
        {
            var frame = this.lorvedorTofApi.getCurrentFrame();
            if (frame == null)
            {
                System.Windows.MessageBox.Show("No frame there to save", "No frame", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "Lorvedor stream (*.bltstream)|*.bltstream";
            dlg.OverwritePrompt = false;
            dlg.FileName = this.pluginSettings.SaveBltstreamFilename;

            if (dlg.ShowDialog() == true)
            {
                this.pluginSettings.SaveBltstreamFilename = dlg.FileName;

                try
                {
                    frame.saveToBltstream(
                        this.pluginSettings.SaveBltstreamFilename,
                        this.lorvedorTofApi.lorvedorTofApiSettings.DeviceType,
                        this.lorvedorTofApi.lorvedorTofApiSettings.Pon,
                        this.lorvedorTofApi.lorvedorTofApiSettings.SequentialNr);
                }
                catch (Exception exc)
                {
                    MessageBox.Show(
                        exc.Message,
                        "Error", 
                        MessageBoxButton.OK, 
                        MessageBoxImage.Hand);
                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every size change reruns the view-grid layout, since the best column count depends
            // on the aspect ratio of the view area.
            localSettingChangedHandler("Width", this.pluginSettings.width);
        }

    }
}
