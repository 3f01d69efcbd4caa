/*
 * Captures device frames and writes them to CSV and bltstream files, optionally while stepping
 * register values through "sweep" and "whilst" sequences and polling chosen registers. The Start
 * button validates settings, fills registers_ and the per-variable lists, then starts a
 * register-reading thread (when registers are chosen) and a control thread. While the control
 * thread sets capturingActive_, frameArrivedHandler queues each accepted frame with a copy of
 * registers_, and the image data thread, alive from load to close, writes every queued frame. A
 * 250 ms dispatcher timer copies counters, backlog and log lines into the settings for display.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text;

using ZalneDex;

using Lorvedor.Settings;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.Modules;
using Lorvedor.PluginFramework.UserControls;
using JalveTia.Classes;

using Menu = Lorvedor.PluginFramework.Modules.Menu;
using Frame = JalveTia.Classes.Frame;

namespace Lorvedor.Plugins
{
    public partial class Logger : Plugin
    {
        /// <summary>
        /// Hides the base property with a typed view; the cast only works after the constructor has
        /// stored a LoggerSettings in base.pluginSettings, so nothing may read it earlier.
        /// </summary>
        public new LoggerSettings pluginSettings { get { return (LoggerSettings)base.pluginSettings; } }



        /// <summary>
        /// Hand-off from frameArrivedHandler to imageDataRunFunction; each entry pairs a frame with
        /// the register array copied when it arrived. Both sides lock the queue object itself, and
        /// the Start button refuses to begin while entries remain.
        /// </summary>
        readonly Queue<Tuple<Frame, Register[]>> csvFramesQueue = new Queue<Tuple<Frame, Register[]>>();

        /// <summary>
        /// Holds recent frames only while logBltstreamOnRegChange is set; guarded by a lock on
        /// itself, pruned to 15 s, and flushed to a bltstream file by the register thread when a
        /// register value changes.
        /// </summary>
        readonly Queue<Frame> historyQueue = new Queue<Frame>();

        Menu menu_;

        /// <summary>
        /// The sweep and whilst control-variable modules in display order. Each list is locked on
        /// itself, and index i must match stackSweep/stackWhilst children and the matching settings
        /// list. The last entry is the innermost, fastest-stepping variable in
        /// controlThreadRunFunction.
        /// </summary>
        readonly List<RegisterControlVariable> rcvSweeps_ = new List<RegisterControlVariable>();
        readonly List<RegisterControlVariable> rcvWhilsts_ = new List<RegisterControlVariable>();


        /// <summary>
        /// Used for every number written into CSV data cells, so decimals come out with a comma and
        /// can't collide with the ';' column separator.
        /// </summary>
        readonly CultureInfo cultureInfoGer_ = new CultureInfo("de-de");
        readonly CultureInfo cultureInfoUsa_ = new CultureInfo("en-US");


        /// <summary>
        /// Registers polled by the register thread, rebuilt on each Start. A lock on the array
        /// guards element replacement there and the copy taken in frameArrivedHandler.
        /// </summary>
        Register[] registers_;
        /// <summary>
        /// Set after the register thread's first full pass; the Start button waits on it before
        /// starting the control thread.
        /// </summary>
        bool registersInitialized_;

        /// <summary>
        /// Parallel lists with one entry per sweep variable: register, start text, field name,
        /// step, bound, pause in ms and current value. A current value of double.MaxValue means the
        /// variable must be reset to its start on the next pass.
        /// </summary>
        readonly List<Register> sweepRegs_ = new List<Register>();
        readonly List<string> sweepStarts_ = new List<string>();
        readonly List<string> sweepIndices_ = new List<string>();
        readonly List<double> sweepSteps_ = new List<double>();
        readonly List<double> sweepMaxs_ = new List<double>();
        readonly List<int> sweepPauses_ = new List<int>();
        readonly List<double> sweepValueCurr_ = new List<double>();

        /// <summary>
        /// Same parallel layout as the sweep lists, for the variables stepped during each capture
        /// phase; double.MaxValue again marks "reset to start".
        /// </summary>
        readonly List<Register> whilstRegs_ = new List<Register>();
        readonly List<string> whilstStarts_ = new List<string>();
        readonly List<string> whilstIndices_ = new List<string>();
        readonly List<double> whilstSteps_ = new List<double>();
        readonly List<double> whilstMaxs_ = new List<double>();
        readonly List<int> whilstPauses_ = new List<int>();
        readonly List<double> whilstValueCurr_ = new List<double>();

        /// <summary>
        /// The image data thread lives from load to close; the control and register threads are
        /// created anew by each Start.
        /// </summary>
        Thread imageDataThread_;
        Thread controlThread_;
        Thread readRegistersThread_;

        /// <summary>
        /// Taken at Start; used in run-wide file names and for the "Local milliseconds" column.
        /// </summary>
        DateTime ctrlTimeOfStart_;
        /// <summary>
        /// Plain flags polled by the worker loops; setting one asks that loop to finish, it doesn't
        /// interrupt a sleep or a device call.
        /// </summary>
        bool stopImageDataThread_;
        bool stopControlThread_;
        bool stopReadRegistersThread_;

        /// <summary>
        /// Gate for frameArrivedHandler; only the control thread turns it on, for the duration of a
        /// capture phase, and off afterwards or on a crash.
        /// </summary>
        bool capturingActive_;
        /// <summary>
        /// True when framesToCapture is 0; the capture-phase loop and the frame handler then ignore
        /// the frame limit.
        /// </summary>
        bool ctrlCaptureInfinitely = false;
        /// <summary>
        /// Counts frames queued in the current capture phase. Starting at Int64.MaxValue makes the
        /// "below framesToCapture" test fail until the control thread resets it to 0.
        /// </summary>
        Int64 ctrlFramesToCaptureCounter = Int64.MaxValue;
        /// <summary>
        /// With ctrlSkipCountCounter this implements the capture/skip ratio in frameArrivedHandler;
        /// both are reset at Start and whenever a full capture-then-skip cycle completes.
        /// </summary>
        int ctrlCaptureCountCounter = 0;
        int ctrlSkipCountCounter = 0;
        /// <summary>
        /// Frames collected in the current averaging set; reset by the control thread at each
        /// capture phase and by the image thread when a set is complete.
        /// </summary>
        int ctrlFramesToAverageCounter = 0;


        /// <summary>
        /// Collects log lines from all threads; the timer copies its text into LogText only when it
        /// reports a change.
        /// </summary>
        private readonly LogLinesHolder logLinesHolder_ = new LogLinesHolder(5000);
        private DispatcherTimer updateInfosTimer_;



        /// <summary>
        /// Sets up settings and defaults, loads saved values merged with dicParent, then recreates
        /// the sweep and whilst modules from the saved lists before binding the register combo box.
        /// </summary>
        public Logger(IPluginHost pluginHost, Dictionary<string, object> dicParent) : base(pluginHost)
        {
            InitializeComponent();

            // Must run before any use of pluginSettings, because the typed property casts this
            // object.
            base.pluginSettings = new LoggerSettings(pluginHost, GetType().Name);
            //neue default values einstellen:
            pluginSettings.posX.changeDefaultValue(440);
            pluginSettings.posY.changeDefaultValue(20);
            pluginSettings.width.changeDefaultValue(800);
            pluginSettings.height.changeDefaultValue(1000);
            //masterSettings und dic bekannt machen. Dabei dic lokale Einstellungen dic uebergeben, so dass dic aus masterSettings file dieses override
            DataContext = pluginSettings;
            var dicAppData = MasterSettings.loadFromAppData(GetType().Name);
            // All later setting reads see this merged dictionary, so values present in dicParent
            // take effect here.
            pluginSettings.init(dicAppData.addOrReplace(dicParent));

            // When the key is missing the empty default list is returned and no sweep modules are
            // created.
            var rcvSweepsDics = Lorvedor.Settings.Settings.tryGetSetting("RegisterControlVariablesSweepsSettings", dicAppData, new List<Dictionary<string, object>>());
            lock (rcvSweeps_)
            {
                for (int i = 0; i < rcvSweepsDics.Count; i++)
                {
                    // Each module is added to three places that must stay index-aligned: the
                    // visible stack, rcvSweeps_ and the settings list through which it is saved.
                    var rcv = new RegisterControlVariable(this, rcvSweepsDics[i]);
                    stackSweep.Children.Add(rcv);
                    rcvSweeps_.Add(rcv);
                    pluginSettings.RegisterControlVariablesSweepsSettings.Add(rcv.moduleSettings);
                }
            }

            var rcvWhilstsDics = Lorvedor.Settings.Settings.tryGetSetting("RegisterControlVariablesWhilstsSettings", dicAppData, new List<Dictionary<string, object>>());
            lock (rcvWhilsts_)
            {
                for (int i = 0; i < rcvWhilstsDics.Count; i++)
                {
                    // Same three-way registration as for sweeps, into the whilst stack, list and
                    // settings.
                    var rcv = new RegisterControlVariable(this, rcvWhilstsDics[i]);
                    stackWhilst.Children.Add(rcv);
                    rcvWhilsts_.Add(rcv);
                    pluginSettings.RegisterControlVariablesWhilstsSettings.Add(rcv.moduleSettings);
                }
            }


            comboRegisterSelection.setSource(lorvedorTofApi.lorvedorTofApiSettings);
            // Set after init so the loaded settings don't replace the title.
            pluginSettings.WindowTitle = "Logger";
        }

        /// <summary>
        /// Builds the menu, starts the image data thread, starts the status timer and subscribes to
        /// device events. The image thread started here keeps running across runs until
        /// plugin_Closing stops it.
        /// </summary>
        protected override void plugin_Loaded(object sender, RoutedEventArgs e)
        {
            menu_ = new Menu(this);
            menu_.addMenuItemTools();
            menu_.addConfiguration();
            menu_.addMenuItemFrameModes();
            menu_.addMenuItemProgramModeIndicator();
            gridAll.Children.Add(menu_);



            //Create and start thread for processing the image data
            imageDataThread_ = new Thread(imageDataRunFunction);
            imageDataThread_.Name = "imageDataThread";
            // Cleared before Start so a flag left set by an earlier close doesn't end the new
            // thread at once.
            stopImageDataThread_ = false;
            imageDataThread_.Start();

            updateInfosTimer_ = new DispatcherTimer();
            // Status labels refresh four times per second.
            updateInfosTimer_.Interval = TimeSpan.FromMilliseconds(250);
            updateInfosTimer_.Tick += updateInfosTimerFunction;
            updateInfosTimer_.Start();


            lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
            // From here on frames reach frameArrivedHandler, but they are only queued while
            // capturingActive_ is set.
            lorvedorTofApi.frameArrived += frameArrivedHandler;
        }

        /// <summary>
        /// Sets the stop flags of a running capture, stops the image thread and timer, detaches
        /// from device events and closes every control-variable module. The stop click only raises
        /// flags; it doesn't wait for the control or register thread.
        /// </summary>
        protected override void plugin_Closing(object sender, CancelEventArgs e)
        {
            // Arguments may be null because the handler uses neither.
            bttnCtrlStop_Click(null, null);

            stopImageDataThread_ = true;
            updateInfosTimer_ ?.Stop();
            // Waits for the image thread's current iteration to finish; it leaves its loop at the
            // next flag check, so frames still in csvFramesQueue are not written.
            imageDataThread_ ?.Join();

            lorvedorTofApi.frameArrived -= frameArrivedHandler;
            lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);



            // Each control-variable module gets its own closing call, under the same lock used
            // wherever the list is changed.
            lock (rcvSweeps_)
            {
                foreach (var rcv in rcvSweeps_)
                {
                    rcv.module_Closing();
                }
            }
            lock (rcvWhilsts_)
            {
                foreach (var rcv in rcvWhilsts_)
                {
                    rcv.module_Closing();
                }
            }

            lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
            lorvedorTofApi.frameArrived -= frameArrivedHandler;
        }

        /// <summary>
        /// Only the "DeviceType" key is handled: the register denotation input is validated again;
        /// every other key is ignored.
        /// </summary>
        public void lorvedorTofApiSettingChangedHandler(string key, object value)
        {
            if (key == "DeviceType")
            {
                pluginSettings.registerDenotation.revalidate();
            }
        }


        /// <summary>
        /// Drops the frames older than 15 s from the front of the history queue; the caller holds
        /// its lock.
        /// </summary>
        private void dropOldHistory()
        {
            while (historyQueue.Count > 0)
            {
                var f = historyQueue.Peek();
                if (f.timeStampLocal.AddSeconds(15) < DateTime.Now) historyQueue.Dequeue();
                else break;
            }
        }


        /// <summary>
        /// Runs for every device frame. While capturing, it records history (when enabled), copies
        /// the register array and applies the frame limit and capture/skip ratio before queuing the
        /// frame for the image thread.
        /// </summary>
        private void frameArrivedHandler(Frame frame)
        {

            // Frames arriving before a capture phase or between phases are dropped entirely,
            // history included.
            if (!capturingActive_) return;


            Register[] regsToProgram;
            // When streams are written on register change, every captured frame is kept in the
            // history queue. Frames older than 15 s are dropped from it here and by the register
            // thread.
            if (pluginSettings.logBltstreamOnRegChange.sourceVal)
            {
                lock (historyQueue)
                {
                    historyQueue.Enqueue(frame);
                    dropOldHistory();
                }
            }

            // The clone is a new array, so the register thread's later element replacements don't
            // change what is queued with this frame.
            lock (registers_) regsToProgram = (Register[])registers_.Clone();

            // Frames without channels are neither queued nor counted, though they were already
            // added to the history above.
            if (frame.channels != null)
            {
                // Only queued frames raise ctrlFramesToCaptureCounter; skipped frames don't count
                // toward framesToCapture.
                if (ctrlFramesToCaptureCounter < pluginSettings.framesToCapture.sourceVal || ctrlCaptureInfinitely)
                {
                    // Example with ratio 2:3: frames 1 and 2 are queued, frames 3 to 5 skipped,
                    // then both counters reset and frame 6 is queued again. With ratio2 = 0 the
                    // reset happens right after the second capture, so every frame is queued.
                    if (ctrlCaptureCountCounter < pluginSettings.captureSkipRatio1.sourceVal)
                    {
                        ctrlCaptureCountCounter++;
                        ctrlFramesToCaptureCounter++;

                        lock (csvFramesQueue)
                        {
                            csvFramesQueue.Enqueue(new Tuple<Frame, Register[]>(frame, regsToProgram));
                        }
                    }
                    else if (ctrlSkipCountCounter < pluginSettings.captureSkipRatio2.sourceVal)
                    {
                        ctrlSkipCountCounter++;
                    }

                    // The reset fires only when both parts of the cycle are complete; Start
                    // rejects ratio1 = 0, which would otherwise never enter the capture branch.
                    if (ctrlCaptureCountCounter == pluginSettings.captureSkipRatio1.sourceVal && ctrlSkipCountCounter == pluginSettings.captureSkipRatio2.sourceVal)
                    {
                        ctrlCaptureCountCounter = 0;
                        ctrlSkipCountCounter = 0;
                    }
                }
            }
        }



        /// <summary>
        /// Gathers errors from the base settings and every sweep and whilst module; results are
        /// OR'ed so that all messages are collected instead of stopping at the first failing
        /// module.
        /// </summary>
        public override bool hasError(out List<string> errors)
        {
            errors = new List<string>();



            bool err = base.hasError(out List<string> errTmp);
            errors.AddRange(errTmp);

            lock (rcvSweeps_)
            {
                foreach (var rcv in rcvSweeps_)
                {
                    err |= rcv.moduleSettings.hasError(out errTmp);
                    errors.AddRange(errTmp);
                }
            }
            lock (rcvWhilsts_)
            {
                foreach (var rcv in rcvWhilsts_)
                {
                    err |= rcv.moduleSettings.hasError(out errTmp);
                    errors.AddRange(errTmp);
                }
            }

            return err;
        }

        /// <summary>
        /// Polls every register in registers_ at a fixed rate until stopped, swaps in the new
        /// values, and on any change appends a row to the register CSV and, when enabled, saves the
        /// frame history to a bltstream file.
        /// </summary>
        void readRegisterRunFunction()
        {
            try
            {
                int readRegistersDelay = 1000;
                // A frequency of 0 or less keeps the 1000 ms default.
                if (pluginSettings.registerReadFrequency.sourceVal > 0)
                {
                    readRegistersDelay = (int)(1000 / pluginSettings.registerReadFrequency.sourceVal);
                    // Example: 4 Hz gives 250 ms; 100 Hz gives 10 ms, raised to 50; 0.01 Hz gives
                    // 100000 ms, lowered to 30000.
                    readRegistersDelay = Math.Min(30000, Math.Max(50, readRegistersDelay));
                }

                DateTime nextReadRegisterTime = DateTime.Now;
                while (!stopReadRegistersThread_)
                {
                    if (DateTime.Now > nextReadRegisterTime)
                    {
                        bool regsChanged = false;
                        // Each register is read outside the lock and only the replacement is
                        // locked, so frameArrivedHandler never waits on device I/O. A failed read
                        // is logged and that entry keeps its previous value.
                        for (int i = 0; i < registers_.Length; i++)
                        {
                            try
                            {
                                Register tempReg = lorvedorTofApi.readRegister(registers_[i].nameOrAddressString);
                                lock (registers_)
                                {
                                    // A change is detected by comparing raw values with the
                                    // previous read; the first pass compares against the registers
                                    // built at Start.
                                    if (registers_[i].rawValue != tempReg.rawValue) regsChanged = true;
                                    registers_[i] = tempReg;
                                }
                            }
                            catch (Exception e)
                            {
                                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  registerRead error: " + e.Message);
                            }
                        }
                        // Set even when reads failed, which is what releases the Start button's
                        // wait loop.
                        registersInitialized_ = true;

                        if (regsChanged)
                        {
                            if (pluginSettings.logRegisterChanges.sourceVal)
                            {
                                // The row carries the scheduled read time, not the moment the read
                                // finished; the file name comes from the run's start time, so all
                                // rows of a run go to one file.
                                cvsAppendLine(registers_, nextReadRegisterTime, Path.Combine(pluginSettings.resultsDirectory.sourceVal, ctrlTimeOfStart_.ToString("yyyy-MM-dd_HH.mm.ss,fff") + "_registers" + ".csv"));
                            }

                            //wenn register geloggt werden soll, dann am besten auch das frame das kommt, in die logs gelangt:
                            if (pluginSettings.logBltstreamOnRegChange.sourceVal)
                            {
                                // Writes every frame still held (at most 15 s old) into one
                                // bltstream named after the oldest frame's local timestamp. Frames
                                // stay in the queue after saving.
                                lock (historyQueue)
                                {
                                    //in warteschlange alle frames ermitteln die aelter als 15 sekunden sind und entfernen:
                                    dropOldHistory();

                                    if (historyQueue.Count > 0)
                                    {
                                        var f = historyQueue.Peek();
                                        var basFilename = f.timeStampLocal.ToString("yyyy-MM-dd_HH.mm.ss,fff");
                                        foreach (var fr in historyQueue)
                                        {
                                            try
                                            {
                                                // A failure on one frame is logged and the remaining
                                                // frames are still written.
                                                fr.saveToBltstream(Path.Combine(pluginSettings.resultsDirectory.sourceVal, basFilename + "_frames" + ".bltstream"), lorvedorTofApi.lorvedorTofApiSettings.DeviceType, lorvedorTofApi.lorvedorTofApiSettings.Pon, lorvedorTofApi.lorvedorTofApiSettings.SequentialNr);
                                            }
                                            catch (Exception e)
                                            {
                                                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: saveToBltstream: " + e.Message);
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        // The next target is advanced from the previous target, not from now, so
                        // the rate holds; after an overrun the following passes run back to back
                        // until the schedule is caught up.
                        nextReadRegisterTime = nextReadRegisterTime.AddMilliseconds(readRegistersDelay);
                    }

                    if (stopReadRegistersThread_) break;
                    else Thread.Sleep(Math.Min(1000, Math.Max(2, (int)(nextReadRegisterTime.Subtract(DateTime.Now).TotalMilliseconds))));
                }
            }
            catch (Exception e)
            {
                // Any exception escaping the loop ends the thread; it is logged and reported in a
                // message box shown from this worker thread.
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  readRegisterRunFunction CRASHED!!!");
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + e.Message);
                logLinesHolder_.addLine(e.StackTrace);

                _ = MessageBox.Show("readRegisterRunFunction CRASHED!!!" + Utils.nlnl + e.Message + Utils.nlnl + e.StackTrace, "FATAL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }




        /// <summary>
        /// Runs one measurement. Each outer pass moves the sweep variables one step like an
        /// odometer (last variable innermost), writes them, then runs a capture phase that lasts
        /// until framesToCapture frames are queued, stepping the whilst variables meanwhile.
        /// Without sweep variables only one capture phase runs.
        /// </summary>
        void controlThreadRunFunction()
        {
            try
            {
                // The all-start sweep position is written once at the beginning; the second time
                // no variable can step, the sweep is over and the outer loop ends.
                bool restPosWritten = false;

                while (!stopControlThread_)
                {
                    // The backward scan finds the innermost variable that can still step.
                    // Variables whose next value would cross their bound are marked
                    // double.MaxValue and reset below; variables still marked (including step-0
                    // ones) are passed over.
                    if (sweepRegs_.Count > 0)
                    {
                        int i = sweepRegs_.Count - 1;
                        for (; i >= 0; i--)
                        {
                            if (sweepValueCurr_[i] != double.MaxValue)
                            {
                                // Bounds depend on the step's sign: with a negative step the bound
                                // is a lower limit. Example: value 2, step -1, bound 0 steps to 1;
                                // from 0 it is marked for reset.
                                if (sweepSteps_[i] < 0 && sweepValueCurr_[i] + sweepSteps_[i] < sweepMaxs_[i]) sweepValueCurr_[i] = double.MaxValue;
                                else if (sweepSteps_[i] > 0 && sweepValueCurr_[i] + sweepSteps_[i] > sweepMaxs_[i]) sweepValueCurr_[i] = double.MaxValue;
                                else
                                {
                                    sweepValueCurr_[i] += sweepSteps_[i];
                                    break;
                                }
                            }
                        }

                        // Example with A from 0 to 2 and B from 0 to 1, both step 1: pass 1 writes
                        // A=0,B=0; pass 2 writes B=1; pass 3 steps A to 1 and resets B to 0; after
                        // A=2,B=1 nothing can step and the loop ends.
                        if (i < 0)
                        {
                            if (restPosWritten) break;
                            restPosWritten = true;
                            i = 0; //fuer whilst laeft neues zeug
                        }

                        // Writes from the stepped variable down to the innermost one; every
                        // variable after it was marked and is reset to its start here.
                        for (; i < sweepRegs_.Count; i++)
                        {
                            //register/feild selected, calc start
                            if (sweepValueCurr_[i] == double.MaxValue)
                            {
                                // Resetting parses the start text into the register. The current
                                // value is taken back from it only when the step is non-zero, so a
                                // step-0 variable stays marked and is rewritten with its start
                                // value on every pass that reaches it.
                                sweepRegs_[i].parse(sweepStarts_[i]);
                                if (sweepSteps_[i] != 0)
                                {
                                    if (!String.IsNullOrWhiteSpace(sweepIndices_[i]))
                                    {
                                        // The value source matches the write below: the named
                                        // field, the only field, or the whole raw value.
                                        sweepValueCurr_[i] = sweepRegs_[i][sweepIndices_[i]];
                                    }
                                    else if (sweepRegs_[i].nofFieldsInReg == 1)
                                    {
                                        sweepValueCurr_[i] = sweepRegs_[i].firstAndOnlyField;
                                    }
                                    else
                                    {
                                        sweepValueCurr_[i] = sweepRegs_[i].rawValue;
                                    }
                                }

                            }
                            //have valueCurrent valid, asign it to field/register
                            else
                            {
                                if (!String.IsNullOrWhiteSpace(sweepIndices_[i]))
                                {
                                    sweepRegs_[i][sweepIndices_[i]] = sweepValueCurr_[i];
                                }

                                else if (sweepRegs_[i].nofFieldsInReg == 1)
                                {
                                    sweepRegs_[i].firstAndOnlyField = sweepValueCurr_[i];
                                }
                                else
                                {
                                    // The cast drops any fraction, e.g. 3.7 becomes 3.
                                    sweepRegs_[i].rawValue = (UInt64)sweepValueCurr_[i];
                                }
                            }

                            // Lists every sweep register with its current value so the UI can show
                            // the whole position during the write and the pause.
                            var sweepStatus = "";
                            for (int j = 0; j < sweepRegs_.Count; j++)
                            {
                                sweepStatus += j + ": " + sweepRegs_[j].name + "= " + sweepRegs_[j];
                                sweepStatus += Utils.nl;
                            }
                            pluginSettings.SweepStatus = sweepStatus + "Writing " + i + ": " + sweepRegs_[i].name + ": " + sweepRegs_[i];

                            // A failing write is retried every 100 ms until it succeeds or stop is
                            // requested, so the sweep can't move on past a register that wasn't
                            // written.
                            while (!stopControlThread_)
                            {
                                try
                                {
                                    sweepRegs_[i].write();
                                    break;
                                }
                                catch (Exception e)
                                {
                                    logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Error writing register " + sweepRegs_[i].name + " " + e.Message);
                                    Thread.Sleep(100);
                                }
                            }
                            if (stopControlThread_) break;


                            if (sweepPauses_[i] > 0)
                            {
                                pluginSettings.SweepStatus = sweepStatus + "Waiting for " + i + ": " + sweepRegs_[i].name + ": " + sweepRegs_[i];

                                // Sleeps in slices of at most 100 ms so stop is noticed quickly.
                                // Example: a 250 ms pause sleeps 100, 100, 50.
                                for (int j = sweepPauses_[i]; j > 0 && !stopControlThread_; j -= 100)
                                {
                                    Thread.Sleep(Math.Min(100, j));
                                }
                            }

                            pluginSettings.SweepStatus = sweepStatus;
                        }
                    }


                    // Counters are reset before capturingActive_ is raised, so frameArrivedHandler
                    // starts counting at 0; that handler, not this thread, raises
                    // ctrlFramesToCaptureCounter, which ends the loop below.
                    ctrlFramesToCaptureCounter = 0;
                    ctrlFramesToAverageCounter = 0;
                    capturingActive_ = true;

                    // Whilst values are not cleared between phases, so a phase that ends
                    // mid-sequence resumes from the values it reached. resetWhilst allows one
                    // return to the start position per phase; after the next exhaustion done is
                    // set.
                    bool resetWhilst = true;
                    bool done = false;
                    while ( (ctrlCaptureInfinitely || ctrlFramesToCaptureCounter < pluginSettings.framesToCapture.sourceVal) && !stopControlThread_)
                    {
                        // With no whilst variables, or once they are exhausted, the loop only
                        // waits in 100 ms steps for the frame limit or stop.
                        if (whilstRegs_.Count <= 0 || done)
                        {
                            Thread.Sleep(100);
                            continue;
                        }

                        // Same odometer scan as for the sweep, with the same sign-dependent bounds
                        // and double.MaxValue marker.
                        int i = whilstRegs_.Count - 1;
                        for (; i >= 0; i--)
                        {
                            if (whilstValueCurr_[i] != double.MaxValue)
                            {
                                if (whilstSteps_[i] < 0 && whilstValueCurr_[i] + whilstSteps_[i] < whilstMaxs_[i]) whilstValueCurr_[i] = double.MaxValue;
                                else if (whilstSteps_[i] > 0 && whilstValueCurr_[i] + whilstSteps_[i] > whilstMaxs_[i]) whilstValueCurr_[i] = double.MaxValue;
                                else
                                {
                                    whilstValueCurr_[i] += whilstSteps_[i];
                                    break;
                                }
                            }
                        }

                        // Example with one variable 0..1 step 1 at a phase start: all marked, so
                        // it is reset and 0 written; next loop writes 1; next loop finds nothing,
                        // resets once more to 0; then done is set and the loop idles.
                        if (i < 0)
                        {
                            if (resetWhilst)
                            {
                                resetWhilst = false;
                                i = 0; //fuer whilst laeft neues zeug
                            }
                            else
                            {
                                done = true;
                            }
                        }

                        // The guard is needed because the done case leaves i at -1.
                        if (i >= 0) for (; i < whilstRegs_.Count; i++)
                            {
                                //register/feild selected, calc start
                                if (whilstValueCurr_[i] == double.MaxValue)
                                {
                                    whilstRegs_[i].parse(whilstStarts_[i]);
                                    if (whilstSteps_[i] != 0)
                                    {
                                        if (!String.IsNullOrWhiteSpace(whilstIndices_[i]))
                                        {
                                            whilstValueCurr_[i] = whilstRegs_[i][whilstIndices_[i]];
                                        }
                                        else if (whilstRegs_[i].nofFieldsInReg == 1)
                                        {
                                            whilstValueCurr_[i] = whilstRegs_[i].firstAndOnlyField;
                                        }
                                        else
                                        {
                                            whilstValueCurr_[i] = whilstRegs_[i].rawValue;
                                        }
                                    }

                                }
                                //have valueCurrent valid, asign it to field/register
                                else
                                {
                                    if (!String.IsNullOrWhiteSpace(whilstIndices_[i]))
                                    {
                                        whilstRegs_[i][whilstIndices_[i]] = whilstValueCurr_[i];
                                    }

                                    else if (whilstRegs_[i].nofFieldsInReg == 1)
                                    {
                                        whilstRegs_[i].firstAndOnlyField = whilstValueCurr_[i];
                                    }
                                    else
                                    {
                                        whilstRegs_[i].rawValue = (UInt64)whilstValueCurr_[i];
                                    }
                                }

                                var whilstStatus = "";
                                for (int j = 0; j < whilstRegs_.Count; j++)
                                {
                                    whilstStatus += j + ": " + whilstRegs_[j].name + "= " + whilstRegs_[j];
                                    whilstStatus += Utils.nl;
                                }
                                pluginSettings.WhilstStatus = whilstStatus + "Writing " + i + ": " + whilstRegs_[i].name + ": " + whilstRegs_[i];

                                // As with the sweep, a failing write is retried every 100 ms until
                                // success or stop.
                                while (!stopControlThread_)
                                {
                                    try
                                    {
                                        whilstRegs_[i].write();
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Error writing register " + whilstRegs_[i].name + " " + e.Message);
                                        Thread.Sleep(100);
                                    }
                                }
                                if (stopControlThread_) break;

                                pluginSettings.WhilstStatus = whilstStatus.Substring(0, whilstStatus.Length - 1);
                                if (whilstPauses_[i] > 0)
                                {
                                    pluginSettings.WhilstStatus = whilstStatus + "Waiting for " + i + ": " + whilstRegs_[i].name;

                                    // The pause is sliced into steps of at most 100 ms so stop is
                                    // honoured quickly; frames keep being queued during it.
                                    for (int j = whilstPauses_[i]; j > 0 && !stopControlThread_; j -= 100)
                                    {
                                        Thread.Sleep(Math.Min(100, j));
                                    }
                                }

                                pluginSettings.WhilstStatus = whilstStatus;
                            }
                    }
                    // Ends queuing for this phase; frames already in csvFramesQueue are still
                    // written by the image thread.
                    capturingActive_ = false;


                    // Without sweep variables the run is one capture phase; with them the loop
                    // goes back for the next step.
                    if (sweepRegs_.Count <= 0) break;
                }
            }
            catch (Exception e)
            {
                // On a crash the gate is closed first so no more frames are queued, then the error
                // is logged and shown.
                capturingActive_ = false;

                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  controlRunFunction CRASHED!!!");
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + e.Message);
                logLinesHolder_.addLine(e.StackTrace);

                _ = MessageBox.Show("controlRunFunction CRASHED!!!" + Utils.nlnl + e.Message + Utils.nlnl + e.StackTrace, "FATAL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Runs on the UI thread every 250 ms and copies counters, new log text and the queue
        /// backlog into the settings bound to the display.
        /// </summary>
        private void updateInfosTimerFunction(object sender, EventArgs e)
        {
            if (capturingActive_)
            {
                if (ctrlCaptureInfinitely)
                {
                    // Without a frame limit only the count is shown; otherwise "count/limit".
                    pluginSettings.CaptureStatus = "Capturing... " + ctrlFramesToCaptureCounter;
                }
                else
                {
                    pluginSettings.CaptureStatus = "Capturing... " + ctrlFramesToCaptureCounter + "/" + pluginSettings.framesToCapture.sourceVal;
                }
            }
            else
            {
                pluginSettings.CaptureStatus = "Capturing inactive";
            }

            if (logLinesHolder_.changed)
            {
                // The log text is copied only when new lines arrived, avoiding rebinding the whole
                // text every tick.
                pluginSettings.LogText = logLinesHolder_.getText();
            }

            // The backlog shows how far the image thread lags behind capture; Start refuses to
            // begin while it is not zero.
            pluginSettings.SaveStatus = "Processing queue: " + csvFramesQueue.Count + " frames";
        }

        /// <summary>
        /// Takes one queued frame per pass (sleeping 100 ms when none), drops its extended-error
        /// channel and writes it in each enabled format, then optionally cuts it to the ROI and
        /// writes that, and adds it to an averaging set whose per-sequence averages are written
        /// once the set is full.
        /// </summary>
        void imageDataRunFunction()
        {
            try
            {
                Register[] regs = null;

                //each loop one "chart" (statistically coherent set of frames) is processed
                //"chart" is a list of frames, when there is no processing roi, average would be done in frame array. Now done here.
                List<Frame> frameThings = null;
                // Registers and file name of the first frame in the current averaging set; the
                // Frmavg outputs use them for the whole set.
                Register[] regsSaved = null;
                string saveFilenameThings = null;

                while (!stopImageDataThread_)
                {
                    //daten aus der queue holen
                    Frame frame = null;
                    lock (csvFramesQueue)
                    {
                        if (csvFramesQueue.Count > 0)
                        {
                            var tuple = csvFramesQueue.Dequeue();
                            frame = tuple.Item1;
                            regs = tuple.Item2;
                        }
                    }

                    if (frame == null)
                    {
                        //nichts zu tun, aufwecken in 100ms und neu gucken ob was zu tun ist
                        Thread.Sleep(100);
                        continue;
                    }




                    // Run-wide base name from the start time: files based on it gather all frames
                    // of the run.
                    var saveFilenameBase = Path.Combine(pluginSettings.resultsDirectory.sourceVal, ctrlTimeOfStart_.ToString("yyyy-MM-dd_HH.mm.ss"));


                    // The extended-error channel is removed before the suffixes and every output,
                    // so it never appears in any file.
                    frame = (Frame)frame.removeChannel(JalveTia.C.ChannelId.ExtendedError);


                    // Names every channel as "[index-id]"; e.g. two channels with ids A and B give
                    // "[0-A][1-B]".
                    var allChannelsSuffix = "";
                    for (int ch = 0; ch < frame.channelsCount; ch++)
                    {
                        allChannelsSuffix += "[" + ch + "-" + frame.channels[ch].id + "]";
                    }


                    // Per-frame base name from the frame's own timestamp; the "ChannelsTo" outputs
                    // therefore create one file per frame.
                    var saveFilenameBaseMillis = Path.Combine(pluginSettings.resultsDirectory.sourceVal, frame.timeStampLocal.ToString("yyyy-MM-dd_HH.mm.ss,fff"));

                    //save frames
                    if (pluginSettings.logFrameEnabled.sourceVal)
                    {

                        // Matrix outputs write one channel per call because csvAppendMat only
                        // prints the frame's first channel; the line outputs taking the whole
                        // frame are written once after the loop.
                        for (int ch = 0; ch < frame.channelsCount; ch++)
                        {
                            string chSuffix = "[" + ch + "-" + frame.channels[ch].id + "]";

                            if (pluginSettings.logChannelsToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + "_Matrices.csv");
                            }
                            if (pluginSettings.logFramesToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + chSuffix + "_Matrices.csv");
                            }
                            if (pluginSettings.logFramesChannelsToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + allChannelsSuffix + "_Matrices.csv");
                            }
                            if (pluginSettings.logFramesToLineEnabled.sourceVal)
                            {
                                csvAppendLine    (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + chSuffix + "_Lines.csv");
                            }
                        }
                        if (pluginSettings.logChannelsToLineEnabled.sourceVal)
                        {
                            csvAppendLine    (frame,                   null, null, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + "_Lines.csv");
                        }
                        if (pluginSettings.logFramesChannelsToLineEnabled.sourceVal)
                        {
                            csvAppendLine    (frame,                   null, null, regs, saveFilenameBase + "_" + allChannelsSuffix + "_Lines.csv");
                        }
                        if (pluginSettings.logBltstream.sourceVal)
                        {
                            bltstreamAppend(frame,                saveFilenameBase + "_" + allChannelsSuffix + ".bltstream");
                        }
                    }

                    var suffix_roi = "";
                    {
                        // The frame is cut only when some ROI-based output is enabled and the ROI
                        // is on; from here on `frame` is the cut frame, so averaging sets hold ROI
                        // frames and their files get "_Roi".
                        if (pluginSettings.logFrameRoiEnabled.sourceVal || pluginSettings.logFrameRoiFrmavgEnabled.sourceVal || pluginSettings.logFrameRoiFrmavgPixavgEnabled.sourceVal)
                        {
                            if (pluginSettings.roiEnabled.sourceVal)
                            {
                                frame = (Frame)frame.cutToRoi(pluginSettings.roiStartX.sourceVal, pluginSettings.roiStartY.sourceVal, pluginSettings.roiEndX.sourceVal, pluginSettings.roiEndY.sourceVal);
                                suffix_roi = "_Roi";
                            }


                        }
                    }

                    if (pluginSettings.logFrameRoiEnabled.sourceVal)
                    {


                        for (int ch = 0; ch < frame.channelsCount; ch++)
                        {
                            string chSuffix = "[" + ch + "-" + frame.channels[ch].id + "]";

                            if (pluginSettings.logChannelsToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + "_Roi_Matrices.csv");
                            }
                            if (pluginSettings.logFramesToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + chSuffix + "_Roi_Matrices.csv");
                            }
                            if (pluginSettings.logFramesChannelsToMatEnabled.sourceVal)
                            {
                                csvAppendMat     (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + allChannelsSuffix + "_Roi_Matrices.csv");
                            }
                            if (pluginSettings.logFramesToLineEnabled.sourceVal)
                            {
                                csvAppendLine    (frame.retainChannel(ch), null, null, regs, saveFilenameBase + "_" + chSuffix + "_Roi_Lines.csv");
                            }
                        }
                        if (pluginSettings.logChannelsToLineEnabled.sourceVal)
                        {
                            csvAppendLine    (frame,                   null, null, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + "_Roi_Lines.csv");
                        }
                        if (pluginSettings.logFramesChannelsToLineEnabled.sourceVal)
                        {
                            csvAppendLine    (frame,                   null, null, regs, saveFilenameBase + "_" + allChannelsSuffix + "_Roi_Lines.csv");
                        }
                        if (pluginSettings.logBltstream.sourceVal)
                        {
                            bltstreamAppend(frame,                saveFilenameBase + "_" + allChannelsSuffix + "_Roi.bltstream");
                        }
                    }




                    // The first frame of a set starts a new list and records that frame's
                    // registers and timestamp name.
                    if (pluginSettings.logFrameRoiFrmavgEnabled.sourceVal || pluginSettings.logFrameRoiFrmavgPixavgEnabled.sourceVal)
                    {
                        if (ctrlFramesToAverageCounter == 0)
                        {
                            frameThings = new List<Frame>();
                            regsSaved = regs;
                            saveFilenameThings = saveFilenameBaseMillis;
                        }
                        frameThings.Add(frame);
                        ctrlFramesToAverageCounter++;
                    }


                    // Example with framesToAverage 4: frames 1 to 4 are collected, the fourth
                    // triggers the writes below and the counter restarts at 0.
                    if (ctrlFramesToAverageCounter == pluginSettings.framesToAverage.sourceVal)
                    {
                        ctrlFramesToAverageCounter = 0;

                        if (pluginSettings.logFrameRoiFrmavgEnabled.sourceVal)
                        {
                            // Frames are averaged separately for each sequence counter value from
                            // 0 to the highest present, so sets mixing several sequences yield one
                            // result per sequence.
                            for (int seq = 0; seq <= Frame.getMaxSequenceCounter(frameThings); seq++)
                            {
                                // This overload gives std and sample count per channel per pixel,
                                // indexed x + y * xRes, which is the layout csvAppendMat expects.
                                Frame averaged = Frame.average(Frame.retainSequence(frameThings, seq), out double[][] std, out int[][] sct);
                                // A failed or empty average is logged and that sequence is
                                // skipped; the others are still written.
                                if (averaged == null || sct.Length == 0) logLinesHolder_.addLine(string.Format("{0}  Frame.average failed (seq {1}), the frames can't be averaged", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), seq));
                                else
                                {
                                    for (int ch = 0; ch < averaged.channelsCount; ch++)
                                    {
                                        string chSuffix = "[" + ch + "-" + frame.channels[ch].id + "]";

                                        if (pluginSettings.logChannelsToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  std[ch],                sct[ch], regsSaved, saveFilenameThings + "_" + allChannelsSuffix + suffix_roi + "_Frmavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  std[ch],                sct[ch], regsSaved, saveFilenameBase + "_" + chSuffix + suffix_roi + "_Frmavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesChannelsToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  std[ch],                sct[ch], regsSaved, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Frmavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesToLineEnabled.sourceVal)
                                        {
                                            // Wrapped in one-element outer arrays because the line
                                            // writer expects one entry per channel of the
                                            // single-channel frame it receives.
                                            csvAppendLine    (averaged.retainChannel(ch), new double[][] {std[ch]}, new int[][] {sct[ch]}, regsSaved, saveFilenameBase + "_" + chSuffix + suffix_roi + "_Frmavg_Lines.csv");
                                        }
                                    }
                                    if (pluginSettings.logChannelsToLineEnabled.sourceVal)
                                    {
                                        csvAppendLine    (averaged,                                             std,                   sct, regsSaved, saveFilenameThings + "_" + allChannelsSuffix + suffix_roi + "_Frmavg_Lines.csv");
                                    }
                                    if (pluginSettings.logFramesChannelsToLineEnabled.sourceVal)
                                    {
                                        csvAppendLine    (averaged,                                             std,                   sct, regsSaved, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Frmavg_Lines.csv");
                                    }
                                    if (pluginSettings.logBltstream.sourceVal)
                                    {
                                        bltstreamAppend(averaged, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Frmavg" + ".bltstream");
                                    }
                                }
                            }
                        }


                        if (pluginSettings.logFrameRoiFrmavgPixavgEnabled.sourceVal)
                        {
                            for (int seq = 0; seq <= Frame.getMaxSequenceCounter(frameThings); seq++)
                            {
                                // This overload gives one std and one sample count per channel, so
                                // each is wrapped into a one-element array for the writers.
                                var averaged = Frame.average(Frame.retainSequence(frameThings, seq), out double[] std, out int[] sct);
                                if (averaged == null || sct.Length == 0) logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Frame.average failed, the frames can't be averaged");
                                else
                                {
                                    for (int ch = 0; ch < averaged.channelsCount; ch++)
                                    {
                                        string chSuffix = "[" + ch + "-" + frame.channels[ch].id + "]";

                                        if (pluginSettings.logChannelsToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  new double[] {std[ch]}, new int[] {sct[ch]}, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + suffix_roi + "_Pixavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  new double[] {std[ch]}, new int[] {sct[ch]}, regs, saveFilenameBase + "_" + chSuffix + suffix_roi + "_Pixavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesChannelsToMatEnabled.sourceVal)
                                        {
                                            csvAppendMat     (averaged.retainChannel(ch),  new double[] {std[ch]}, new int[] {sct[ch]}, regs, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Pixavg_Matrices.csv");
                                        }
                                        if (pluginSettings.logFramesToLineEnabled.sourceVal)
                                        {
                                            csvAppendLine    (averaged.retainChannel(ch),  new double[][] {new double[] {std[ch]}}, new int[][] {new int[] {sct[ch]}}, regs, saveFilenameBase + "_" + chSuffix + suffix_roi + "_Pixavg_Lines.csv");
                                        }
                                    }
                                    // Example: std {0.5, 1.2} becomes {{0.5}, {1.2}}, one inner
                                    // array per channel, as csvAppendLine requires.
                                    double[][] dstd = new double[std.Length][];
                                    for (int i = 0; i < dstd.Length; i++) dstd[i] = new double[] {std[i]};
                                    int[][] dsct = new int[sct.Length][];
                                    for (int i = 0; i < dsct.Length; i++) dsct[i] = new int[] {sct[i]};
                                    if (pluginSettings.logChannelsToLineEnabled.sourceVal)
                                    {
                                        csvAppendLine    (averaged,                        dstd, dsct, regs, saveFilenameBaseMillis + "_" + allChannelsSuffix + suffix_roi + "_Pixavg_Lines.csv");
                                    }
                                    if (pluginSettings.logFramesChannelsToLineEnabled.sourceVal)
                                    {
                                        csvAppendLine    (averaged,                        dstd, dsct, regs, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Pixavg_Lines.csv");
                                    }
                                    if (pluginSettings.logBltstream.sourceVal)
                                    {
                                        bltstreamAppend(averaged, saveFilenameBase + "_" + allChannelsSuffix + suffix_roi + "_Pixavg" + ".bltstream");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A crash ends the image thread for the rest of the plugin's life; it is logged
                // and reported in a message box.
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ImageDataRunFunction CRASHED!!!");
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + e.Message);
                logLinesHolder_.addLine(e.StackTrace);

                _ = MessageBox.Show("ImageDataRunFunction CRASHED!!!" + Utils.nlnl + e.Message + Utils.nlnl + e.StackTrace, "FATAL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }





        /// <summary>
        /// Appends one block for the frame's first channel: metadata lines, an optional register
        /// table, a column-index row, one row per image line with data and, when given, std and
        /// sample-count matrices beside it, then a closing index row.
        /// </summary>
        void csvAppendMat(Frame frame, double[] std, int[] sct, Register[] registers, string fileName)
        {
            if (frame == null)
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ###### ERROR: data is invalid and not logged");
                return;
            }

            StreamWriter sw;
            try
            {
                // Opened in append mode, so successive frames stack as blocks in one file; an open
                // failure is logged and the frame is skipped.
                sw = new StreamWriter(fileName, true, Encoding.UTF8, 20000000);
            }
            catch (Exception e)
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: not able to write to file: " + fileName + Utils.nl + e.Message);
                return;
            }

            Channel cha = frame.channels[0];
            sw.WriteLine("***" + cha.id + "***");
            sw.WriteLine("Local timestamp;'" + frame.timeStampLocal.ToString("yyyy-MM-dd_HH.mm.ss,fff") + ";");
            // Milliseconds since the run's Start; e.g. a frame 2.5 s later gives 2500.
            sw.WriteLine("Local milliseconds;" + frame.timeStampLocal.Subtract(ctrlTimeOfStart_).TotalMilliseconds + ";");

            // An info pair is written when either its description or its value is set.
            if (pluginSettings.infoColDescription1.sourceVal != "" || pluginSettings.infoColValue1.sourceVal != "")
            {
                sw.WriteLine(pluginSettings.infoColDescription1.sourceVal + ";" + pluginSettings.infoColValue1.sourceVal);
            }
            if (pluginSettings.infoColDescription2.sourceVal != "" || pluginSettings.infoColValue2.sourceVal != "")
            {
                sw.WriteLine(pluginSettings.infoColDescription2.sourceVal + ";" + pluginSettings.infoColValue2.sourceVal);
            }
            if (pluginSettings.infoAdditional.sourceVal != "")
            {
                // Each newline becomes ";" + newline + ";", so continuation lines land in the
                // second column; "a\nb" gives "Additional info;a;" and ";b".
                sw.WriteLine("Additional info;" + pluginSettings.infoAdditional.sourceVal.Replace(Utils.nl, ";" + Utils.nl + ";"));
            }
            sw.WriteLine("Frame counter;" + frame.frameCounter);

            sw.WriteLine("Sequence counter;" + cha.sequenceCounter);
            sw.WriteLine("Timestamp;" + frame.timeStamp);
            sw.WriteLine("Main temp [degCelsius];" + frame.mainTemp);
            sw.WriteLine("Led temp [degCelsius];" + frame.ledTemp);
            sw.WriteLine("Generic temp [degCelsius];" + frame.genericTemp);
            sw.WriteLine("Integration time;"+ cha.integrationTime);
            sw.WriteLine("Modulation frequency;" + cha.modulationFrequency);
            sw.WriteLine("Unit of data;" + cha.unit);
            sw.WriteLine("Resolution;" + cha.xRes + ";x;" + cha.yRes);
            sw.WriteLine();


            if (registers != null)
            {
                sw.WriteLine("Register Denotation;Value hex;Value;Fieldnames with values");
                foreach (Register reg in registers)
                {
                    sw.Write(reg.denotation + ";");
                    sw.Write(reg.ToString("x")+ ";");
                    sw.Write(reg);
                    string allFieldnamesWithValues = reg.getAllFieldnamesWithValues();
                    if (allFieldnamesWithValues != null) sw.Write(";" + allFieldnamesWithValues);
                    sw.WriteLine();
                }
                sw.WriteLine();
            }



            // Index row: channel id, one empty cell, then the column numbers 0..xRes-1.
            sw.Write(cha.id.ToString() + ";;");
            for (int i = 0; i < cha.xRes; i++)
                sw.Write(i.ToString() + ";");



            if (std != null)
            {
                sw.Write(";Standard deviation;;");
                for (int i = 0; i < cha.xRes; i++)
                    sw.Write(i.ToString() + ";");
            }
            if (sct != null)
            {
                sw.Write(";Sample count;;");
                for (int i = 0; i < cha.xRes; i++)
                    sw.Write(i.ToString() + ";");
            }
            sw.WriteLine();
            sw.WriteLine();

            for (int y = 0; y < cha.yRes; y++)
            {
                sw.Write(y.ToString() + ";;");
                // Data uses the German culture, so decimals carry a comma and don't clash with
                // ';'.
                sw.Write(cha.dataLineToString(y, ";", cultureInfoGer_));
                sw.Write(";;" + y);

                if (std != null)
                {
                    sw.Write(";;");
                    for (int x = 0; x < cha.xRes; x++)
                        sw.Write(std[x + y * cha.xRes].ToString("G5", cultureInfoGer_) + ";");

                    sw.Write(";" + y);
                }
                if (sct != null)
                {
                    sw.Write(";;");
                    for (int x = 0; x < cha.xRes; x++)
                        sw.Write(sct[x + y * cha.xRes] + ";");

                    sw.Write(";" + y);
                }
                sw.WriteLine();
            }
            sw.WriteLine();


            sw.Write(";;");
            for (int i = 0; i < cha.xRes; i++)
                sw.Write(i.ToString() + ";");



            if (std != null)
            {
                sw.Write(";Standard deviation;;");
                for (int i = 0; i < cha.xRes; i++)
                    sw.Write(i.ToString() + ";");
            }
            if (sct != null)
            {
                sw.Write(";Sample count;;");
                for (int i = 0; i < cha.xRes; i++)
                    sw.Write(i.ToString() + ";");
            }

            sw.WriteLine();
            sw.WriteLine();

            sw.Close();
        }

        /// <summary>
        /// Appends one row for the frame, creating the file with a header row first when it doesn't
        /// exist yet. The header is built from this frame, so later rows assume the same channels,
        /// resolutions, info fields and registers.
        /// </summary>
        void csvAppendLine(Frame frame, double[][] std, int[][] sct, Register[] registers, string filename)
        {
            if (frame == null)
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ###### ERROR: data is invalid and not logged");
                return;
            }

            Channel[] cha = frame.channels.ToArray();
            // std and sct, when given, need one entry per channel; otherwise the row is logged as
            // invalid and nothing is written.
            if((std != null && cha.Length != std.Length) || (sct != null && cha.Length != sct.Length))
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ###### ERROR: data is of invalid length and not logged");
                return;
            }


            StreamWriter sw = null;
            // The header is only written by the call that creates the file; existing files are
            // appended to as they are.
            if (!File.Exists(filename))
            {
                try
                {
                    sw = new StreamWriter(filename, false, Encoding.UTF8, 20000000);
                }
                catch (Exception e)
                {
                    logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: not able to write to file: " + filename + Utils.nl + e.Message);
                    return;
                }

                sw.Write("Channel;Local timestamp;Local milliseconds;");
                if (pluginSettings.infoColDescription1.sourceVal != "" || pluginSettings.infoColValue1.sourceVal != "")
                    sw.Write(pluginSettings.infoColDescription1.sourceVal + ";");
                if (pluginSettings.infoColDescription2.sourceVal != "" || pluginSettings.infoColValue2.sourceVal != "")
                    sw.Write(pluginSettings.infoColDescription2.sourceVal + ";");
                if (pluginSettings.infoAdditional.sourceVal != "")
                    sw.Write("Additional info;");
                // The order of these fixed columns matches the value writes further down, from
                // frame counter to Y resolution.
                sw.Write("Frame counter;Sequence counter;Timestamp;Integration time; Modulation frequency;Main temp [degCelsius];Led temp [degCelsius];Generic temp[degCelsius];Unit of data; X resolution;Y resolution;");

                if (registers.Length != 0)
                {
                    // Two cells here, matching the two empty cells written before the register
                    // values in each row.
                    sw.Write(";Registers;");
                    foreach (var reg in registers)
                    {
                        sw.Write(reg.denotation + " (hex);");
                        sw.Write(reg.denotation + ";");
                    }
                }

                sw.Write(";");
                // Per channel: its id, then one "(x, y)" label per pixel with y outer; a 2x2
                // channel gives (0, 0);(1, 0);(0, 1);(1, 1).
                for (int ch = 0; ch < cha.Length; ch++)
                {
                    sw.Write(cha[ch].id.ToString() + ";");
                    for (int y = 0; y < cha[ch].yRes; y++)
                    {
                        for (int x = 0; x < cha[ch].xRes; x++)
                        {
                            sw.Write("(" + x + ", " + y + ");");
                        }
                    }

                    if (std != null)
                    {
                        sw.Write(";Standard deviation " + cha[ch].id.ToString() + ";");
                        for (int y = 0; y < cha[ch].yRes; y++)
                        {
                            for (int x = 0; x < cha[ch].xRes; x++)
                            {
                                sw.Write("(" + x + ", " + y + ");");
                            }
                        }
                    }
                    if (sct != null)
                    {
                        sw.Write(";Sample count " + cha[ch].id.ToString() + ";");
                        for (int y = 0; y < cha[ch].yRes; y++)
                        {
                            for (int x = 0; x < cha[ch].xRes; x++)
                            {
                                sw.Write("(" + x + ", " + y + ");");
                            }
                        }
                    }
                    sw.Write(";;");
                }
                sw.WriteLine();
            }

            if (sw == null)
            {
                try
                {
                    sw = new StreamWriter(filename, true, Encoding.UTF8, 20000000);
                }
                catch
                {
                    logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: not able to write to file: " + filename);
                    return;
                }
            }



            // Multi-channel values share one cell joined with " / "; e.g. sequence counters 3 and
            // 4 give "3 / 4".
            sw.Write(String.Join(" / ", cha.Select(x => x.id)) + ";");

            sw.Write("'" + frame.timeStampLocal.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";");
            sw.Write(frame.timeStampLocal.Subtract(ctrlTimeOfStart_).TotalMilliseconds + ";");

            if (pluginSettings.infoColDescription1.sourceVal != "" || pluginSettings.infoColValue1.sourceVal != "") sw.Write(pluginSettings.infoColValue1.sourceVal + ";");
            if (pluginSettings.infoColDescription2.sourceVal != "" || pluginSettings.infoColValue2.sourceVal != "") sw.Write(pluginSettings.infoColValue2.sourceVal + ";");
            // Additional info is flattened into a single cell: newlines become "<NewLine>" and
            // semicolons two spaces, so it can't break the row.
            if (pluginSettings.infoAdditional.sourceVal != "") sw.Write(pluginSettings.infoAdditional.sourceVal.Replace(Utils.nl, "<NewLine>").Replace(";", "  ") + ";");
            sw.Write(frame.frameCounter + ";");
            sw.Write("'" + String.Join(" / ", cha.Select(x => x.sequenceCounter)) + ";");
            sw.Write(frame.timeStamp + ";");
            sw.Write("'" + String.Join(" / ", cha.Select(x => x.integrationTime)) + ";");
            sw.Write("'" + String.Join(" / ", cha.Select(x => x.modulationFrequency)) + ";");
            sw.Write(frame.mainTemp + ";");
            sw.Write(frame.ledTemp + ";");
            sw.Write(frame.genericTemp + ";");
            sw.Write(String.Join(" / ", cha.Select(x => x.unit)) + ";");
            sw.Write("'" + String.Join(" / ", cha.Select(x => x.xRes)) + ";");
            sw.Write("'" + String.Join(" / ", cha.Select(x => x.yRes)) + ";");

            if (registers.Length != 0)
            {
                sw.Write(";;");
                foreach (var reg in registers)
                {
                    // Each register fills two cells, hex then plain value, matching the "(hex)"
                    // and plain header pair.
                    sw.Write(reg.ToString("x") + ";");
                    sw.Write(reg + ";");
                }
            }

            sw.Write(";;");
            for (int ch = 0; ch < cha.Length; ch++)
            {
                sw.Write(cha[ch].dataToString(";", cultureInfoGer_));
                sw.Write(";");
                if (std != null)
                {
                    sw.Write(";;");
                    for (int i = 0; i < std[ch].Length; i++)
                        sw.Write(std[ch][i].ToString("G5", cultureInfoGer_) + ";");
                }
                if (sct != null)
                {
                    sw.Write(";;");
                    for (int i = 0; i < sct[ch].Length; i++)
                        sw.Write(sct[ch][i] + ";");
                }
                sw.Write(";;;");
            }

            sw.WriteLine();
            sw.Close();
        }


        /// <summary>
        /// Appends one row of register values with time and info columns to the register log,
        /// writing a header row plus a blank line when the file is created.
        /// </summary>
        void cvsAppendLine(Register[] registers, DateTime timestamp, string filename)
        {
            if (registers == null)
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ###### ERROR: data is invalid and not logged");
                return;
            }

            // An empty array writes nothing and doesn't create the file.
            if (registers.Length == 0)
            {
                //no regs to log
                return;
            }

            StreamWriter sw = null;
            if (!File.Exists(filename))
            {
                try
                {
                    sw = new StreamWriter(filename, false, Encoding.UTF8, 20000000);
                }
                catch (Exception e)
                {
                    logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: not able to write to file: " + filename + Utils.nl + e.Message);
                    return;
                }

                sw.Write("Local timestamp;"); sw.Write("Local milliseconds;");
                if (pluginSettings.infoColDescription1.sourceVal != "" || pluginSettings.infoColValue1.sourceVal != "") sw.Write(pluginSettings.infoColDescription1.sourceVal + ";");
                if (pluginSettings.infoColDescription2.sourceVal != "" || pluginSettings.infoColValue2.sourceVal != "") sw.Write(pluginSettings.infoColDescription2.sourceVal + ";");
                if (pluginSettings.infoAdditional.sourceVal != "") sw.Write("Additional info;");



                if (registers != null)
                    foreach (var reg in registers)
                    {
                        sw.Write(reg.denotation + " (hex);");
                        sw.Write(reg.denotation + ";");
                    }

                sw.WriteLine();
                sw.WriteLine();
            }

            if (sw == null)
            {
                try
                {
                    sw = new StreamWriter(filename, true, Encoding.UTF8, 20000000);
                }
                catch
                {
                    logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: not able to write to file: " + filename);
                    return;
                }
            }

            // The time passed in, plus milliseconds since the run's Start.
            sw.Write("'" + timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") + ";");
            sw.Write(timestamp.Subtract(ctrlTimeOfStart_).TotalMilliseconds + ";");
            if (pluginSettings.infoColDescription1.sourceVal != "" || pluginSettings.infoColValue1.sourceVal != "") sw.Write(pluginSettings.infoColValue1.sourceVal + ";");
            if (pluginSettings.infoColDescription2.sourceVal != "" || pluginSettings.infoColValue2.sourceVal != "") sw.Write(pluginSettings.infoColValue2.sourceVal + ";");
            if (pluginSettings.infoAdditional.sourceVal != "") sw.Write(pluginSettings.infoAdditional.sourceVal.Replace(Utils.nl, "<NewLine>").Replace(";", "  ") + ";");


            // Each register gives hex and plain value, then its field names with values when it
            // has any.
            foreach (var reg in registers)
            {
                sw.Write(reg.ToString("x") + ";");
                sw.Write(reg + ";");
                var allFieldnamesWithValues = reg.getAllFieldnamesWithValues();
                if (allFieldnamesWithValues != null) sw.Write(allFieldnamesWithValues + ";");
            }


            sw.WriteLine();
            sw.Close();
        }




        /// <summary>
        /// Errors are logged rather than thrown, so a failing bltstream write doesn't end the image
        /// data thread.
        /// </summary>
        void bltstreamAppend(Frame frame, string filename)
        {
            try
            {
                frame.saveToBltstream(filename, lorvedorTofApiSettings.DeviceType, lorvedorTofApiSettings.Pon, lorvedorTofApiSettings.SequentialNr);
            }
            catch (Exception e)
            {
                logLinesHolder_.addLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  ######  ERROR: saveToBltstream: " + e.Message);
            }
        }




        /// <summary>
        /// Cancelling the dialog leaves the results directory unchanged.
        /// </summary>
        void bttnCsvPickFolder_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new System.Windows.Forms.FolderBrowserDialog();
            ofd.Description = "Select folder where to save image CSV log files";
            ofd.ShowNewFolderButton = true;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                pluginSettings.resultsDirectory.sourceVal = ofd.SelectedPath;
            }
        }


        /// <summary>
        /// Copies the selected visualizer ROI into the ROI settings, scaling its coordinates by the
        /// current frame's first-channel resolution.
        /// </summary>
        void bttnRoiFromVis_Click(object sender, RoutedEventArgs e)
        {
            var frame = lorvedorTofApi.getCurrentFrame();
            if (frame == null || frame.channels == null || frame.channelsCount <= 0 || frame.channels[0].xRes <= 0 || frame.channels[0].yRes <= 0)
            {
                _ = MessageBox.Show("Error: Can't get frame from device! Need its resolution!");
                return;
            }

            var roi = pluginHost.getSelectedRoi();
            if (roi == null)
            {
                _ = MessageBox.Show("Error: Can't find no Visualizer with a valid ROI");
                return;
            }


            // Scaled values are truncated and clamped to the last pixel. Example: xRes 320, startX
            // 0.25 gives 80; endX 1.0 gives 320, clamped to 319.
            pluginSettings.roiStartX.sourceVal = Math.Min(frame.channels[0].xRes - 1, (int)(frame.channels[0].xRes * roi.startX));
            pluginSettings.roiStartY.sourceVal = Math.Min(frame.channels[0].yRes - 1, (int)(frame.channels[0].yRes * roi.startY));
            pluginSettings.roiEndX.sourceVal = Math.Min(frame.channels[0].xRes - 1, (int)(frame.channels[0].xRes * roi.endX));
            pluginSettings.roiEndY.sourceVal = Math.Min(frame.channels[0].yRes - 1, (int)(frame.channels[0].yRes * roi.endY));
        }

        /// <summary>
        /// Checks for backlog, connection and input errors, saves settings and disables input, then
        /// builds registers_ and the sweep and whilst lists and validates their combinations. On
        /// any exception the run is refused and input re-enabled. Otherwise it starts the register
        /// thread, waits for its first pass, and starts the control thread.
        /// </summary>
        void bttnCtrlStart_Click(object sender, RoutedEventArgs e)
        {
            lock (csvFramesQueue)
            {
                 if (csvFramesQueue.Count > 0)
                {
                    _ = MessageBox.Show("Still processing!", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }
            }

            if (!lorvedorTofApi.isConnected)
            {
                _ = MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            if (hasError(out List<string> errors))
            {
                _ = MessageBox.Show("Input erroneous:" + Utils.nl + String.Join(Utils.nl, errors), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            lock (rcvSweeps_)
            {
                foreach (var rcv in rcvSweeps_)
                {
                    if (rcv.moduleSettings.hasError(out errors))
                    {
                        _ = MessageBox.Show("Input erroneous:" + Utils.nl + String.Join(Utils.nl, errors), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }
            lock (rcvWhilsts_)
            {
                foreach (var rcv in rcvWhilsts_)
                {
                    if (rcv.moduleSettings.hasError(out errors))
                    {
                        _ = MessageBox.Show("Input erroneous:" + Utils.nl + String.Join(Utils.nl, errors), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }


            // Settings are stored before the checks below, so they are kept even when the run is
            // then refused.
            pluginSettings.saveToAppData();
            pluginSettings.InputEnabled = false;


            // Fixes the run's time origin before any thread can write files.
            ctrlTimeOfStart_ = DateTime.Now;
            try
            {
                var csvFoldername = Path.Combine(pluginSettings.resultsDirectory.sourceVal, ctrlTimeOfStart_.ToString("yyyy-MM-dd"));
                var csvBasefoldername = Path.GetDirectoryName(pluginSettings.resultsDirectory.sourceVal);

                registersInitialized_ = false;
                var regsToRead = pluginSettings.registerDenotations.sourceVal.ToArray();
                // A new array each run; the register thread and frameArrivedHandler both use this
                // instance.
                registers_ = new Register[regsToRead.Length];
                for (int i = 0; i < regsToRead.Length; i++)
                {
                    registers_[i] = lorvedorTofApi.newRegister(regsToRead[i]);
                }





                sweepRegs_.Clear();
                sweepIndices_.Clear();
                sweepStarts_.Clear();
                sweepMaxs_.Clear();
                sweepSteps_.Clear();
                sweepValueCurr_.Clear();
                sweepPauses_.Clear();
                lock (rcvSweeps_)for (int i = 0; i < rcvSweeps_.Count; i++)
                    {
                        var s = rcvSweeps_[i].moduleSettings;
                        var regDenotation = s.registerDenotation.sourceVal;
                        var start = s.valueInit.sourceVal;
                        var index = s.fieldname.sourceVal;
                        var step = s.valueStep.sourceVal;
                        var max = s.valueMax.sourceVal;
                        var pause = s.secondsPause.sourceVal;

                        Register reg = lorvedorTofApi.newRegister(regDenotation);
                        sweepRegs_.Add(reg);

                        sweepStarts_.Add(start);
                        // Parsing the start text now makes a bad start value refuse the run
                        // through the catch below.
                        reg.parse(sweepStarts_[i]);

                        sweepValueCurr_.Add(double.MaxValue);

                        sweepIndices_.Add(index);
                        // A named field must exist in the register, otherwise the run is refused.
                        if (!String.IsNullOrWhiteSpace(index) && !sweepRegs_[i].hasField(index)) throw new Exception("Sweep: Value description " + index + " not defined in register " + sweepRegs_.Last().name);



                        // Step and bound must both use "0x" or neither. Only without a field name
                        // is hex accepted, e.g. "0x10" and "0x100" give 16 and 256; with a field
                        // name the hex text reaches double.Parse, which throws, refusing the run.
                        bool stepHex =   (step ?? "").Trim().StartsWith("0x");
                        bool maxHex =    (max ?? "").Trim().StartsWith("0x");
                        if (stepHex ^ maxHex) throw new Exception("Sweep: Both step and max must be either in hex or dec format!");



                        if (String.IsNullOrWhiteSpace(index) && stepHex)
                        {
                            sweepSteps_.Add(Convert.ToUInt32(step, 16));
                            sweepMaxs_.Add(Convert.ToUInt32(max, 16));
                        }
                        else
                        {
                            // An empty step means the variable is only set to its start value;
                            // numbers follow the current culture.
                            if (String.IsNullOrWhiteSpace(step)) sweepSteps_.Add(0); else sweepSteps_.Add(double.Parse(step, CultureInfo.CurrentCulture  ));
                            if (String.IsNullOrWhiteSpace(max))  sweepMaxs_.Add(0);  else sweepMaxs_.Add(double.Parse( max , CultureInfo.CurrentCulture  ));
                        }
                        // A bound without a step is refused; a step with bound 0 is allowed.
                        if (sweepSteps_[i] == 0 && sweepMaxs_[i] != 0) throw new Exception("Sweep: No step given, but max is filled");

                        // Seconds become whole milliseconds, e.g. 1.5 s gives 1500.
                        sweepPauses_.Add((int)(pause * 1000));
                    }





                whilstRegs_.Clear();
                whilstIndices_.Clear();
                whilstStarts_.Clear();
                whilstMaxs_.Clear();
                whilstSteps_.Clear();
                whilstValueCurr_.Clear();
                whilstPauses_.Clear();
                lock (rcvWhilsts_) for (int i = 0; i < rcvWhilsts_.Count; i++)
                    {
                        var s = rcvWhilsts_[i].moduleSettings;
                        var regDenotation = s.registerDenotation.sourceVal;
                        var start = s.valueInit.sourceVal;
                        var index = s.fieldname.sourceVal;
                        var step = s.valueStep.sourceVal;
                        var max = s.valueMax.sourceVal;
                        var pause = s.secondsPause.sourceVal;

                        Register reg = lorvedorTofApi.newRegister(regDenotation);
                        whilstRegs_.Add(reg);

                        whilstStarts_.Add(start);
                        reg.parse(whilstStarts_[i]);

                        whilstValueCurr_.Add(double.MaxValue);

                        whilstIndices_.Add(index);
                        if (!String.IsNullOrWhiteSpace(index) && !whilstRegs_[i].hasField(index)) throw new Exception("Whilst: Value description " + index + " not defined in register " + whilstRegs_.Last().name);



                        bool stepHex =   (step ?? "").Trim().StartsWith("0x");
                        bool maxHex =    (max ?? "").Trim().StartsWith("0x");
                        if (stepHex ^ maxHex) throw new Exception("Whilst: Both step and max must be either in hex or dec format!");



                        if (String.IsNullOrWhiteSpace(index) && stepHex)
                        {
                            whilstSteps_.Add(Convert.ToUInt32(step, 16));
                            whilstMaxs_.Add(Convert.ToUInt32(max, 16));
                        }
                        else
                        {
                            if (String.IsNullOrWhiteSpace(step)) whilstSteps_.Add(0); else whilstSteps_.Add(double.Parse(step, CultureInfo.CurrentCulture  ));
                            if (String.IsNullOrWhiteSpace(max))  whilstMaxs_.Add(0);  else whilstMaxs_.Add(double.Parse( max , CultureInfo.CurrentCulture  ));
                        }
                        if (whilstSteps_[i] == 0 && whilstMaxs_[i] != 0) throw new Exception("Whilst: No step given, but max is filled");

                        whilstPauses_.Add((int)(pause * 1000));
                    }

                // A run must produce some output: a frame log option or at least one register to
                // poll, and at least one CSV format or register-change logging.
                if (!pluginSettings.LogFrameEnabled && !pluginSettings.LogFrameRoiEnabled && !pluginSettings.LogFrameRoiFrmavgEnabled && !pluginSettings.LogFrameRoiFrmavgPixavgEnabled && registers_.Length == 0) throw new Exception("You must check at least one 'Log' checkbox in the 'Control' section or select a register for logging");
                if (!pluginSettings.LogChannelsToMatEnabled && !pluginSettings.LogFramesToMatEnabled && !pluginSettings.LogFramesChannelsToMatEnabled && !pluginSettings.LogFramesToLineEnabled && !pluginSettings.LogChannelsToLineEnabled && !pluginSettings.LogFramesChannelsToLineEnabled && !pluginSettings.LogRegisterChanges) throw new Exception("You must check at least one checkbox in the 'Log CSV' section");

                if (pluginSettings.LogFrameRoiEnabled && !pluginSettings.RoiEnabled) throw new Exception("If you want to log a frame cut to ROI, you should also activate ROI");

                // Ratio1 of 0 would never queue a frame, so it is refused.
                if (pluginSettings.captureSkipRatio1.sourceVal == 0) throw new Exception("Invalid capture/skip ratio!");
                ctrlCaptureCountCounter = 0;
                ctrlSkipCountCounter = 0;

                // A frame limit of 0 means capture until stopped; with sweeps that phase would
                // never end, so the combination is refused.
                ctrlCaptureInfinitely = pluginSettings.framesToCapture.sourceVal == 0;
                if (ctrlCaptureInfinitely && sweepRegs_.Count > 0) throw new Exception("If you want to sweep you can't also capture infinitely!");
                if (pluginSettings.LogFrameRoiEnabled && !pluginSettings.RoiEnabled) throw new Exception("ROI: Log enabled, but ROI disabled");
                if (pluginSettings.RoiEnabled && !Roi.check(int.MaxValue, int.MaxValue, pluginSettings.roiStartX.sourceVal, pluginSettings.roiStartY.sourceVal, pluginSettings.roiEndX.sourceVal, pluginSettings.roiEndY.sourceVal)) throw new Exception("ROI: Log enabled, but ROI invalid");
                // Frame averaging needs at least two frames per set.
                if (pluginSettings.LogFrameRoiFrmavgEnabled && pluginSettings.framesToAverage.sourceVal <= 1) throw new Exception("Frame average: Log enabled, but not averaging frames");
                if (pluginSettings.framesToCapture.sourceVal != 0)
                {
                    if (pluginSettings.LogFrameRoiFrmavgEnabled || pluginSettings.LogFrameRoiFrmavgPixavgEnabled)
                    {
                        // Only a warning: the run still starts, but no averaging set would fill.
                        if (pluginSettings.framesToCapture.sourceVal < pluginSettings.framesToAverage.sourceVal) MessageBox.Show("Average of " + pluginSettings.framesToAverage.sourceVal + " frames won't work if you only capture " + pluginSettings.framesToCapture.sourceVal + " frames", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show("An input is invalid" + Utils.nl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                pluginSettings.InputEnabled = true;
                return;
            }



            // Without registers to poll no register thread runs; the worker below then skips its
            // join.
            readRegistersThread_ = null;
            if (registers_.Length > 0)
            {
                readRegistersThread_ = new Thread(readRegisterRunFunction);
                readRegistersThread_.Name = "readRegistersThread";
                stopReadRegistersThread_ = false;
                readRegistersThread_.Start();

                while (!registersInitialized_) Thread.Sleep(100);
            }



            controlThread_ = new Thread(controlThreadRunFunction);
            controlThread_.Name = "controlThread";
            stopControlThread_ = false;
            controlThread_.Start();

            // Waits off the UI thread for the control thread to end, then stops and joins the
            // register thread, clears the status texts and re-enables input.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                controlThread_.Join();

                stopReadRegistersThread_ = true;
                readRegistersThread_?.Join();

                pluginSettings.SweepStatus = "";
                pluginSettings.WhilstStatus = "";

                pluginSettings.InputEnabled = true;
            });
        }


        /// <summary>
        /// Only raises the stop flags and returns; the threads notice them within their sleep
        /// slices, and the worker queued by Start finishes the cleanup.
        /// </summary>
        void bttnCtrlStop_Click(object sender, RoutedEventArgs e)
        {
            stopControlThread_ = true;
            stopReadRegistersThread_ = true;
        }
        void bttnClearLog_Click(object sender, RoutedEventArgs e)
        {
            logLinesHolder_.clear();
        }

        /// <summary>
        /// Opens the results folder in the shell only if it exists; errors are shown rather than
        /// thrown.
        /// </summary>
        void bttnCsvOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = pluginSettings.resultsDirectory.sourceVal;
                if (Directory.Exists(path)) Process.Start(path);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }


        private void comboRegisterSelection_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                bttnRlogAddRegister_Click(null, null);
            }
        }


        /// <summary>
        /// Validates the typed denotation, resolves it with newRegister, and adds the register's
        /// own name-or-address text to the polled list rather than the typed text.
        /// </summary>
        private void bttnRlogAddRegister_Click(object sender, RoutedEventArgs e)
        {
            if (hasError("RegisterDenotation", out string error))
            {
                _ = MessageBox.Show(error, "Unknown value", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                var regTemp = lorvedorTofApi.newRegister(pluginSettings.registerDenotation.sourceVal);
                //value parsed, adding to list of registers to read
                pluginSettings.registerDenotations.addToSource(regTemp.nameOrAddressString);

                pluginSettings.registerDenotations.revalidate();

            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }



        private void bttnCsvTranspose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.CheckFileExists = true;
                openFileDialog.Filter = "CommaSeparatedValues Files (*.csv)|*.csv";
                if (openFileDialog.ShowDialog() == false) return;
                string inFilename = openFileDialog.FileName;

                List<string> transposed = new List<string>();
                var lines = File.ReadAllLines(inFilename).Select(l => l.Split(';')).ToList();
                // The file is transposed by splitting on ';'. The longest line sets the number of
                // output rows, and a shorter line leaves its missing cells empty, so each line
                // stays one column. Example: rows "a;b" and "c" become "a;c;" and "b;;".
                int rows = lines.Select(l => l.Length).DefaultIfEmpty().Max();
                for (int i = 0; i < rows; i++)
                    transposed.Add(string.Concat(lines.Select(l => (i < l.Length ? l[i] : "") + ";")));

                // The output path replaces ".csv" with "_transposed.csv", e.g. "run.csv" gives
                // "run_transposed.csv"; an existing output is overwritten.
                var writer = new StreamWriter(inFilename.Replace(".csv", "_transposed.csv"), false);
                if (transposed != null) foreach (var line2 in transposed) writer.WriteLine(line2);
                writer.Close();

                _ = MessageBox.Show("File saved", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void bttnCsvSplit_Click(object sender, RoutedEventArgs e)
        {
            _ = MessageBox.Show("TBD", "Got me!", MessageBoxButton.OK, MessageBoxImage.Information);
        }




        private void comboRlogRegDenotationToAdd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == System.Windows.Input.Key.Enter) bttnRlogAddRegister_Click(null, null);
        }


        /// <summary>
        /// A null afterThis inserts the new empty variable at the top of the list.
        /// </summary>
        void bttnSweepPlus_Click(object sender, RoutedEventArgs e)
        {
            addRegisterControlVariableSweep(null, new Dictionary<string, object>());
        }
        public void bttnWhilstPlus_Click(object sender, RoutedEventArgs e)
        {
            addRegisterControlVariableWhilst(null, new Dictionary<string, object>());
        }




        /// <summary>
        /// Inserts a new sweep module right after afterThis, or at index 0 when it is null.
        /// Example: list [A, B, C] with afterThis B gives index 2; a module not in the list counts
        /// through all entries and is appended at the end.
        /// </summary>
        public void addRegisterControlVariableSweep(UIElement afterThis, Dictionary<string, object> dic)
        {
            var rcv = new RegisterControlVariable(this, dic);
            int index = 0;
            lock (rcvSweeps_)
            {
                if (afterThis != null) foreach (var ow in rcvSweeps_) if (ow == afterThis) { index++; break; } else index++;
                stackSweep.Children.Insert(index, rcv);
                rcvSweeps_.Insert(index, rcv);
                // Stack, list and settings are changed at the same index so they stay aligned.
                pluginSettings.RegisterControlVariablesSweepsSettings.Insert(index, rcv.moduleSettings);
            }
        }
        /// <summary>
        /// Same insertion rule as for sweep modules, applied to the whilst stack, list and
        /// settings.
        /// </summary>
        public void addRegisterControlVariableWhilst(UIElement afterThis, Dictionary<string, object> dic)
        {
            var rcv = new RegisterControlVariable(this, dic);
            int index = 0;
            lock (rcvWhilsts_)
            {
                if (afterThis != null) foreach (var ow in rcvWhilsts_) if (ow == afterThis) { index++; break; } else index++;
                stackWhilst.Children.Insert(index, rcv);
                rcvWhilsts_.Insert(index, rcv);
                pluginSettings.RegisterControlVariablesWhilstsSettings.Insert(index, rcv.moduleSettings);
            }
        }



        /// <summary>
        /// Removes the module from both the sweep and the whilst collections; Remove on a
        /// collection that doesn't hold it changes nothing, so one routine serves both groups.
        /// Locks are taken sweeps first, then whilsts.
        /// </summary>
        public override void closeModule(Module module)
        {
            module.module_Closing();

            var rcv = module as RegisterControlVariable;
            lock (rcvSweeps_)
            {
                lock (rcvWhilsts_)
                {
                    stackSweep.Children.Remove(rcv);
                    rcvSweeps_.Remove(rcv);
                    pluginSettings.RegisterControlVariablesSweepsSettings.Remove(rcv.moduleSettings);
                    stackWhilst.Children.Remove(rcv);
                    rcvWhilsts_.Remove(rcv);
                    pluginSettings.RegisterControlVariablesWhilstsSettings.Remove(rcv.moduleSettings);
                }
            }
        }

        /// <summary>
        /// Inserts a copy directly after the original, in whichever group holds it, built from the
        /// original's persisted settings.
        /// </summary>
        public override void cloneModule(Module module)
        {
            lock (rcvSweeps_) if (rcvSweeps_.Contains((RegisterControlVariable)module)) addRegisterControlVariableSweep((RegisterControlVariable)module, module.moduleSettings.getPersistentDic());
            lock (rcvWhilsts_) if (rcvWhilsts_.Contains((RegisterControlVariable)module)) addRegisterControlVariableWhilst((RegisterControlVariable)module, module.moduleSettings.getPersistentDic());
        }



        /// <summary>
        /// Keeps the newest log lines visible whenever the log text changes.
        /// </summary>
        private void tbLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            scrollLog.ScrollToEnd();
        }
    }
}
