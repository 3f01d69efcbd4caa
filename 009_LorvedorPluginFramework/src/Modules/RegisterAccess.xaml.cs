using Microsoft.Win32;
using System;
using ZalneDex;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using JalveTia.StaticClasses;


namespace Lorvedor.PluginFramework.Modules {
    public partial class RegisterAccess : Module {
        /// <summary>
        /// Narrows the base settings object to this module's settings type; the cast holds because
        /// the constructor stores a RegisterAccessSettings there.
        /// </summary>
        new public RegisterAccessSettings moduleSettings { get { return (RegisterAccessSettings)base.moduleSettings; } }
        Register register_ = null;
        readonly object autoGetTimerLock_ = new object();
        /// <summary>
        /// Replaced on every interval or program mode change; only one timer is meant to run at a
        /// time.
        /// </summary>
        Timer autoGetTimer_ = null;

        public RegisterAccess(IModuleHost moduleHost, Dictionary<string, object> dicParent) : base(moduleHost) {
            InitializeComponent();
            // Settings must exist before DataContext and init, because bindings and the change
            // handlers below read them.
            base.moduleSettings = new RegisterAccessSettings(moduleHost, GetType().Name);
            DataContext = moduleSettings;
            moduleSettings.init(dicParent);
            // Hooked after init, so values restored from dicParent do not fire the handler during
            // construction.
            moduleSettings.hookSettingChanged(localSettingChangedHandler);
            lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
            masterSettings.hookSettingChanged(pluginHostSettingChangedHandler);
            // The register list comes from the shared API settings, so the combo box offers the
            // same configs as every other module.
            comboRegisterSelection.setSource(lorvedorTofApi.lorvedorTofApiSettings);
        }


        protected override void module_Loaded(object sender, RoutedEventArgs e) {
            comboRegisterSelection.Focus();
        }

        public override void module_Closing() {
            // Unhooking the host and API handlers keeps a closed module from reacting to later
            // events from those longer-lived objects.
            masterSettings.unhookSettingChanged(pluginHostSettingChangedHandler);
            lorvedorTofApi.unhookSettingChanged(lorvedorTofApiSettingChangedHandler);
            // An interval of zero only disposes the running timer, so no tick reaches the device
            // after close.
            setAutoGetTimer(0);
        }









        /******************************************************************************************************/
        /*****                    AccessRegister <-> PluginFwkSettings                            *************/
        /******************************************************************************************************/
        public void localSettingChangedHandler(string key, object value) {
            if(key == nameof(moduleSettings.RegisterDenotation)) {
                // quickly try to make register from new denotation
                register_ = lorvedorTofApi.tryNewRegister(moduleSettings.registerDenotation.sourceVal);
                if(register_ == null) {
                    setToolTip(register_, false);
                } else {
                    // A new register can change how the current value string parses, so the value
                    // is checked again against it.
                    moduleSettings.registerValue.revalidate();
                }
            } else if(key == nameof(moduleSettings.RegisterValue)) {
                // the register value has been changed by input
                // try to parse the string-value to the register which raises error if still some editing needed (or if typed bad string)
                // new: empty string is accepted as well
                if(string.IsNullOrWhiteSpace(moduleSettings.registerValue.sourceVal)) {
                    // An empty value clears the tooltip instead of counting as a parse error.
                    setToolTip(null, false);
                } else {
                    // Local copy, so the null check and the parse use the same register even if
                    // the denotation changes meanwhile.
                    Register register = register_;
                    if(register != null) {
                        if(register.tryParse(moduleSettings.registerValue.sourceVal)) {
                            setToolTip(register, true);
                        } else {
                            setToolTip(register, false);
                        }
                    } else {
                        setToolTip(register, false);
                    }
                }
            } else if(key == nameof(moduleSettings.AutoGetInterval)) {
                // The value arrives as an object; this cast assumes the setting holds a double.
                setAutoGetTimer((double)value);
            } else {
                // ignore setting
            }
        }

        public void lorvedorTofApiSettingChangedHandler(string key, object value) {
            if(key == nameof(lorvedorTofApi.lorvedorTofApiSettings.RegisterConfigs)) {
                // A changed config list may make the typed denotation valid or invalid, so it is
                // checked again.
                moduleSettings.registerDenotation.revalidate();
            }
        }

        public void pluginHostSettingChangedHandler(string key, object value) {
            // Photo mode turns auto polling off, so the timer is rebuilt from the stored interval
            // on each mode change.
            if(key == "ProgramMode") {
                setAutoGetTimer(moduleSettings.autoGetInterval.sourceVal);
            }
        }

        /// <summary>
        /// Any non-positive interval, or photo mode, leaves no timer running. Example: 0.5 s gives
        /// a 500 ms due time and period.
        /// </summary>
        private void setAutoGetTimer(double secondsInterval) {
            // stop any running timer
            autoGetTimer_?.Dispose();
            // The first tick comes after one full interval, not at once.
            if((secondsInterval > 0) && (masterSettings.programMode.sourceVal != PluginFramework.Enums.ProgramMode.PhotoMode)) {
                // start a timer with periodically reading the register
                autoGetTimer_ = new Timer(autoGetTimerTick, null, (int)(secondsInterval * 1000), (int)(secondsInterval * 1000));
            }
        }

        private void comboRegisterSelection_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Return) {
                bttnGet_Click(null, null);
            }
        }


        private void setToolTip(Register register, bool withValues) {
            if(register != null) {
                if(withValues) {
                    // A register without separate fields lists only its own name, so a tooltip
                    // would just repeat it.
                    if(register.getAllFieldnamesString() == register.name) {
                        moduleSettings.RegisterValueToolTip = null;
                    } else {
                        moduleSettings.RegisterValueToolTip = register.getAllFieldnamesWithValues();
                    }
                } else {
                    if(register.getAllFieldnamesString() == register.name) {
                        moduleSettings.RegisterValueToolTip = null;
                    } else {
                        moduleSettings.RegisterValueToolTip = register.getAllFieldnamesString();
                    }
                }
            } else {
                moduleSettings.RegisterValueToolTip = null;
            }
        }



        /******************************************************************************************************/
        /*****                    Getting / Setting registers                                     *************/
        /******************************************************************************************************/

        /// <summary>
        /// -> read the current value from the sensor and display it
        /// </summary>
        private void bttnGet_Click(object sender, RoutedEventArgs e) {
            // first do the action in a sepearte instance, to not block the user interface
            ThreadPool.QueueUserWorkItem((_) => {
                // make a new register from the user input

                // remove any whitespaces in front or tail of input
                moduleSettings.RegisterDenotation = moduleSettings.RegisterDenotation.Trim();
                // Old value and error are cleared first, so a failed read does not leave a stale
                // value on screen.
                moduleSettings.RegisterValue = "";
                moduleSettings.RegisterValueError = "";

                // read errors only occure when user programmer RegisterDenotation special names like PixD..
                // -> just show a message, so user sees something happned
                // -> user decides what to to now
                if(moduleSettings.hasError(nameof(moduleSettings.RegisterDenotation))) {
                    // This runs on a pool thread, so the message box has no owner window.
                    MessageBox.Show("Invalid input", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                Register r;
                // try to make the new register from a selectable register config
                if(moduleSettings.RegisterConfig != null && moduleSettings.RegisterConfig.denotation == moduleSettings.registerDenotation.sourceVal) {
                    // copy the register
                    r = new Register(moduleSettings.RegisterConfig, null);
                } else {
                    // try to make a new register from the user input
                    try {
                        // Throws for an unknown address or name; the catch turns that into a
                        // message instead of ending the worker.
                        r = lorvedorTofApi.newRegister(moduleSettings.registerDenotation.sourceVal);
                    } catch {
                        MessageBox.Show("Enter a valid register address or name, please.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                // user input could have changed the register denotation, set it to the real thing like CmosTbdTemperature
                moduleSettings.registerDenotation.sourceVal = r.denotation;

                // Read failures go to the error label, unlike the input errors above that open a
                // message box.
                try {
                    // read/get the value form the device
                    r.read();
                    // display it
                    moduleSettings.registerValue.sourceVal = r.ToString(moduleSettings.getHexEnabled.sourceVal ? "x" : ""); // hex or dec radix
                    // Border animation touches UI elements, so it must run on the dispatcher
                    // thread.
                    Dispatcher.Invoke(new Action(() => signalGood()));

                } catch(Exception exc) {
                    Dispatcher.Invoke(new Action(() => signalBad(exc.Message)));
                }
            });
        }

        /// <summary>
        /// Runs on a pool thread for every timer period; ticks that overlap are dropped rather than
        /// queued.
        /// </summary>
        private void autoGetTimerTick(object state) {
            // there is an error in interval or register denotation -> refuse to do anything
            if(moduleSettings.hasError(nameof(moduleSettings.RegisterDenotation)) ||
                 moduleSettings.hasError(nameof(moduleSettings.AutoGetInterval))) {
                // Input that does not validate makes no device access, so bad text is never polled
                // over and over.
                return;
            }

            // TryEnter skips this tick when the previous read is still running, so slow reads
            // cannot pile up.
            if(Monitor.TryEnter(autoGetTimerLock_)) {
                try {
                    // read/get the value form the device
                    Register r = lorvedorTofApi.readRegister(moduleSettings.registerDenotation.sourceVal);
                    // display it
                    moduleSettings.registerValue.sourceVal = r.ToString(moduleSettings.getHexEnabled.sourceVal ? "x" : ""); // hex or dec radix
                    Dispatcher.Invoke(new Action(() => signalGood()));

                } catch { }
                // Reached after the catch as well, since every exception from the read is
                // swallowed, so the lock is always released.
                Monitor.Exit(autoGetTimerLock_);
            }



        }

        /// <summary>
        /// -> write the user input value string to the sensor
        /// </summary>
        private void bttnSet_Click(object sender, RoutedEventArgs e) {
            // Validation runs on the UI thread before any device access; only valid input is
            // queued.
            moduleSettings.RegisterValueError = "";

            if(moduleSettings.hasError(nameof(moduleSettings.RegisterDenotation)) ||
               moduleSettings.hasError(nameof(moduleSettings.RegisterValue))) {
                MessageBox.Show("Invalid input", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // first do the action in a sepearte instance, to not block the user interface
            ThreadPool.QueueUserWorkItem((_) => {
                // make a new register from the user input
                try {
                    Register r = lorvedorTofApi.newRegister(moduleSettings.registerDenotation.sourceVal);
                    // Parsing happens again here because the value may have changed since
                    // validation; a parse failure leads to the generic message below.
                    r.parse(moduleSettings.registerValue.sourceVal);

                    try {
                        // Write errors are shown apart from parse errors so the user can tell
                        // input problems from device problems.
                        r.write();
                        Dispatcher.Invoke(new Action(() => signalGood()));

                    } catch(Exception exc) {
                        Dispatcher.Invoke(new Action(() => signalBad(exc.Message)));
                    }
                } catch(Exception) {
                    MessageBox.Show("Enter a valid register address/name and value, please.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
        }

        // waiting for the user to press [Return]
        private void tbRegisterValue_KeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Return || (e.Key == Key.Return)) {
                bttnSet_Click(null, null);
            }
        }

        private void signalGood() {
            moduleSettings.RegisterValueError = "";
            // Green fades to white over 2 s; a new brush is made each time so a running animation
            // is replaced, not stacked.
            var what = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(2)));
            borderRegisterValue.BorderBrush = new SolidColorBrush();
            borderRegisterValue.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, what);
        }

        private void signalBad(string errorText = "") {
            moduleSettings.RegisterValueError = errorText;
            // Red fades over 3 s, longer than the success flash.
            var what = new ColorAnimation(Colors.Red, Colors.White, new Duration(TimeSpan.FromSeconds(3)));
            borderRegisterValue.BorderBrush = new SolidColorBrush();
            borderRegisterValue.BorderBrush.BeginAnimation(SolidColorBrush.ColorProperty, what);
        }




        /******************************************************************************************************/
        /*****                    Others                                                          *************/
        /******************************************************************************************************/


        // (-) close the module
        private void bttnRemoveControl_Click(object sender, RoutedEventArgs e) {
            moduleHost.closeModule(this);
        }

        // (+) clone the module
        private void bttnAddControl_Click(object sender, RoutedEventArgs e) {
            moduleHost.cloneModule(this);
        }

        private void tb_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            (sender as TextBox).SelectAll();
        }

        private void lbErrorText_MouseDown(object sender, MouseButtonEventArgs e) {
            moduleSettings.RegisterValueError = "";
        }
    }



}
