using JalveTia;
using JalveTia.Classes;
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ZalneDex;
using Status = JalveTia.C.Status;

namespace Lorvedor.PluginFramework.UserControls
{
    public partial class RegistersFromDeviceToFileControl : UserControl
    {
        /// <summary>
        /// Shows a borderless progress window, runs the read on a worker thread and blocks the
        /// caller until it finishes. Must not be called on the UI thread: the wait would block the
        /// dispatcher the worker needs. Returns Aborted when there is no application.
        /// </summary>
        public static Status runInWindow(LorvedorTofApi jalveTia, string filename, int first = 0, int last = int.MaxValue, bool disableFeedbackMsg = false)
        {
            RegistersFromDeviceToFileControl userControl = null;
            Application app = Application.Current;
            if (app == null) { return Status.Aborted; }

            Window windowProgress = null;
            AutoResetEvent finishedEvent = new AutoResetEvent(false);

            app.Dispatcher.Invoke(() =>
            {
                // Create the control
                userControl = new RegistersFromDeviceToFileControl(jalveTia, filename, first, last, disableFeedbackMsg);
                userControl.finishedEvent_ = finishedEvent;

                windowProgress = new Window()
                {
                    WindowStyle = WindowStyle.None,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = userControl,
                    SizeToContent = SizeToContent.WidthAndHeight,
                };
                // The window is shown before the thread starts so the progress is visible from the
                // beginning.
                windowProgress.Show();  // The the thread is started not displaying the window, which is wrong for other operations

                // Start the thread
                userControl.thread_ = new Thread(userControl.runFunction);
                userControl.thread_.Name = "Registers from device to file";
                userControl.thread_.Start();
            });

            // Wait till the thread has finished
            finishedEvent.WaitOne();

            // Close the progress window, no longer needed
            app.Dispatcher.Invoke(() => { windowProgress.Close(); });
            return userControl.result_;
        }

        // Creates a usercontrol to be embedded in another control. It's provided in an user stopped state. Call
        // run to actually start it's function.
        public static RegistersFromDeviceToFileControl createUserControl(LorvedorTofApi jalveTia, string filename, bool disableFeedbackMsg, int first = 0, int last = int.MaxValue)
        {
            RegistersFromDeviceToFileControl userControl = null;
            Application app = Application.Current;
            if (app == null) { return null; }

            AutoResetEvent finishedEvent = new AutoResetEvent(false);

            app.Dispatcher.Invoke(() =>
            {
                // Create the control
                userControl = new RegistersFromDeviceToFileControl(jalveTia, filename, first, last, disableFeedbackMsg, finishedEvent);

            });

            return userControl;
        }

        /// <summary>
        /// Blocks the caller until the worker ends, so it must not run on the UI thread either.
        /// </summary>
        public Status run()
        {
            thread_ = new Thread(runFunction);
            thread_.Name = "Registers from dvice to file";
            thread_.Start();

            // Wait till the thread has finished
            finishedEvent_?.WaitOne();

            return result_;
        }

        /////////////////////////////////////////////////////////////////////////////// 
        // Private
        /////////////////////////////////////////////////////////////////////////////// 

        // Constructor which provides an UserControl which is shown even the application was started with mode
        // project or bltstream
        private RegistersFromDeviceToFileControl(LorvedorTofApi lorvedorTofApi, string filename, int first, int last, bool disableFeedbackMsg = false, AutoResetEvent finishedEvent = null)
        {
            this.InitializeComponent();

            jalveTia_ = lorvedorTofApi;
            filename_ = filename;
            // Appends the extension when missing, e.g. "dump" becomes "dump.bltreg".
            if (!filename_.EndsWith("bltreg"))
            {
                filename_ = filename_ + ".bltreg";
            }
            // first is at least 0 and last at least first + 1, so the range always holds two or
            // more addresses.
            first_ = Math.Max(0, first);
            last_ = Math.Max(first_ + 1, last);
            disableFeedbackMsg_ = disableFeedbackMsg;
            finishedEvent_ = finishedEvent;

            lbCaption.Text = "";
            pbProgress.Value = 0;
            // int.MaxValue means no known end; the range ends at the first ArgumentException, so
            // the bar cannot show a percentage.
            if (last_ == Int32.MaxValue)
            {
                pbProgress.IsIndeterminate = true;
            }
        }

        /// <summary>
        /// Sets the result before signalling, so the waiting caller reads the final status.
        /// </summary>
        private void finish(Status status)
        {
            result_ = status;
            finishedEvent_?.Set();
        }

        private void bttnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Read by the worker once per address; it is not marked volatile.
            abort_ = true;
        }

        private void runFunction()
        {
            // Sanity test
            DeviceInfo deviceInfo = jalveTia_.lorvedorTofApiSettings.DeviceInfo;
            // Device types below 15 are refused before any file is opened.
            if (deviceInfo.deviceType < 15)
            {
                if (!disableFeedbackMsg_)
                    MessageBox.Show("The device type is generic, which is not allowed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                finish(Status.NotConfigured);
                return;
            }

            // Prepare file access
            StreamWriter sw;
            try
            {
                sw = new StreamWriter(filename_, false);
            }
            catch
            {
                if (!disableFeedbackMsg_)
                    MessageBox.Show("Could not open file for writing: " + filename_, "Error accessing file", MessageBoxButton.OK, MessageBoxImage.Error);
                finish(Status.RuntimeError);
                return;
            }

            // Header with info from devece identification register
            sw.WriteLine("# " + DateTime.Now.ToString());
            // The file header holds the time, serial number, device type and firmware of the
            // connected device.
            sw.WriteLine("# S/N:           " + deviceInfo.pon + "-" + deviceInfo.sequentialNr.ToString("D6"));
            sw.WriteLine("# Device type:   0x" + deviceInfo.deviceType.ToString("x4"));
            sw.WriteLine("# Firmware       v" + deviceInfo.firmwareVersionMajor.ToString() + "."
                + deviceInfo.firmwareVersionMinor.ToString() + "."
                + deviceInfo.firmwareVersionNonFunc.ToString());
            sw.WriteLine();

            // Table header
            string line = "# addr";
            line = line.PadRight(10) + " value (hex)";
            line = line.PadRight(27) + " #    value (intepreted decimal)";
            line = line.PadRight(75) + " register name";
            line = line.PadRight(100) + " value (intepreted decimal with description)";
            sw.WriteLine(line);

            int countRegisters = 0;     // For user feedback
            int countRetries = 0;       // If there was an exception we want to retry for 5 times.

            int addr = first_;
            // The range is inclusive of last_, so addresses first_ to last_ are read.
            while (addr <= last_)
            {
                // Check if the operation shall be cancelled
                if (abort_)
                {
                    sw.WriteLine(Utils.nl + "# Operation aborrted");
                    sw.Close();
                    finish(Status.Aborted);
                    return;
                }

                // Create register instance. Address must be known up front.
                Register reg;
                try
                {
                    reg = jalveTia_.newRegister(addr);
                }
                catch
                {
                    sw.Close();
                    if (!disableFeedbackMsg_)
                        MessageBox.Show("Register address 0x" + addr.ToString("x4") + " is not valid for the current device",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    finish(Status.NotConfigured);
                    // No valid register can be created at this address, so the loop stops with
                    // NotConfigured and the success message below is skipped because addr <=
                    // last_.
                    break;
                }

                // Update GUI
                Dispatcher.BeginInvoke(new Action(() =>
                {
                if (last_ != Int32.MaxValue)
                    {
                        // Percentage of the range done, e.g. first 0, last 200, addr 50 gives 25.
                        pbProgress.Value = ((addr - first_) * 100) / (last_ - first_);
                    }
                    string caption = "0x" + addr.ToString("x4");
                    if (reg.name != "")
                    {
                        caption += " (" + reg.name + ")";
                    }
                    lbCaption.Text = caption;
                }));

                // The following code is partially blocking
                try
                {
                    // An ArgumentException here marks the end of the readable register space and
                    // counts as success.
                    reg.read();

                    Dispatcher.BeginInvoke(new Action(() => { lbCaption.Text += ": " + reg.ToString("x"); }));
                    countRetries = 0;

                    // Write line
                    string lineTmp = "0x" + addr.ToString("x4");
                    lineTmp = lineTmp.PadRight(10) + " " + reg.ToString("x");
                    lineTmp = lineTmp.PadRight(27) + " #    " + reg.ToString();
                    if (reg.name != "")
                    {
                        lineTmp = lineTmp.PadRight(75) + " " + reg.name;
                        String lineAllFields = reg.getAllFieldnamesWithValues();
                        if (lineAllFields != null)
                            lineTmp = lineTmp.PadRight(100) + " " + lineAllFields;
                    }
                    sw.WriteLine(lineTmp);
                    countRegisters++;
                }
                catch (ArgumentException)
                {
                    sw.Close();
                    finish(Status.Ok);
                    if (!disableFeedbackMsg_)
                        MessageBox.Show("Finished successfully." + Utils.nl + countRegisters + " register values written from device to file.",
                        "Result", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                }
                catch (Exception ex)
                {
                    // I encountered some situations, where reading of an address resulted in an "Unable to write data to transport connection: 
                    // Eine bestehende Verbindung wurde softwaregesteuert durch den Hostcomputer abgebrochen" exception. Work around: Retry.
                    Thread.Sleep(1000);      // Long wait time to hopefully work around the condition
                    // Up to five tries per address, one second apart; continue skips ++addr, so
                    // the same address is retried. The counter is reset after every good read.
                    if (++countRetries < 5)
                    {
                        continue;
                    }
                    sw.Close();
                    if (!disableFeedbackMsg_)
                        MessageBox.Show("Finished with error!" + Utils.nl + countRegisters + " register values written from device to file." + Utils.nl +
                        "Error occurred: " + ex.Message, "Result", MessageBoxButton.OK, MessageBoxImage.Error);
                    finish(Status.Aborted);
                    break;
                }

                ++addr;
            }

            // All requested registers have been read
            if (addr > last_)
            {
                sw.Close();
                finish(Status.Ok);
                if (!disableFeedbackMsg_)
                    MessageBox.Show("Finished successfully." + Utils.nl + countRegisters + " register values written from device to file.",
                    "Result", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /////////////////////////////////////////////////////////////////////////////// 
        // Private
        /////////////////////////////////////////////////////////////////////////////// 

        private readonly LorvedorTofApi jalveTia_;
        private readonly string filename_;
        private readonly int first_;
        private readonly int last_;

        private readonly bool disableFeedbackMsg_ = false;

        private AutoResetEvent finishedEvent_ = null;
        private Thread thread_ = null;
        private bool abort_ = false;
        private Status result_ = Status.Ok;
    }
}
