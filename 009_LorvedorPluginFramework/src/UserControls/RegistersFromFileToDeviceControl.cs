using ZalneDex;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.C;
using JalveTia.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Lorvedor.PluginFramework.UserControls
{
  /// <summary>
  /// Interaction logic for RegistersFromFileToDeviceDialog.xaml
  /// </summary>
  public partial class RegistersFromFileToDeviceControl : UserControl
  {
    readonly LorvedorTofApi lorvedorTofApi_;
    readonly string filename_;
    readonly bool disableFeedbackMsg_;
    AutoResetEvent finishedEvent_;
    Thread thread_;
    /// <summary>
    /// Set from the UI thread by the Cancel button and polled by the worker thread before each
    /// register and before each write attempt. Canceling stops at the next poll, so a write already
    /// in progress still finishes.
    /// </summary>
    bool abort_;
    /// <summary>
    /// Written by finish() on the worker thread and read by the caller after finishedEvent_ has
    /// been signaled.
    /// </summary>
    Status result_;

    /// <summary>
    /// constructor of the user control.
    /// It is important to start a thread with runFunction() or run() 
    /// to start the read/write operations.
    /// see also methods createUserControl and runInWindow.
    /// </summary>
    /// <param name="lorvedorTofApi">instance of the LorvedorTofApi</param>
    /// <param name="filename">filename of the registers to be read from the file</param>
    /// <param name="disableFeedbackMsg">set to true to disable the feedback popup-msgboxes.</param>
    /// <param name="finishedEvent">AutoResetEvent to be set when the operation is finished</param>
    private RegistersFromFileToDeviceControl(LorvedorTofApi lorvedorTofApi, string filename, bool disableFeedbackMsg = false, AutoResetEvent finishedEvent = null)
    {
      InitializeComponent();

      lorvedorTofApi_ = lorvedorTofApi;
      filename_ = filename;
      disableFeedbackMsg_ = disableFeedbackMsg;
      finishedEvent_ = finishedEvent;

      lbCaption.Text = "";
      lbCaption2.Text = "";
      pbProgress.Value = 0d;
    } // RegistersFromFileToDeviceControl

    /// <summary>
    /// shows the user control in its own window, writes the registers from the file
    /// to the device and waits until the operation is finished.
    /// </summary>
    /// <param name="jalveTia">instance of the LorvedorTofApi</param>
    /// <param name="filename">filename of the registers to be read from the file</param>
    /// <param name="disableFeedbackMsg">set to true to disable the feedback popup-msgboxes.</param>
    /// <returns>status of the operation</returns>
    public static Status runInWindow(LorvedorTofApi jalveTia, string filename, bool disableFeedbackMsg = false)
    {
      RegistersFromFileToDeviceControl ctrl = null;
      Application app = Application.Current;
      if (app == null)
        return Status.RuntimeError;

      Window window = null;
      AutoResetEvent finishedEvent = new AutoResetEvent(false);
      app.Dispatcher.Invoke(() =>
      {
        ctrl = new RegistersFromFileToDeviceControl(jalveTia, filename, disableFeedbackMsg, finishedEvent);
        window = new Window()
        {
          WindowStyle = WindowStyle.None,
          WindowStartupLocation = WindowStartupLocation.CenterScreen,
          Content = ctrl,
          SizeToContent = SizeToContent.WidthAndHeight
        };
        window.Show();
        ctrl.thread_ = new Thread(ctrl.runFunction);
        ctrl.thread_.Name = "Registers from file to device";
        ctrl.thread_.Start();
      });

      // finishedEvent is never null here. The wait blocks the calling thread until finish() runs.
      // If the caller is the UI thread, the dispatcher calls inside runFunction cannot be
      // processed while it waits.
      if (finishedEvent != null)
        finishedEvent.WaitOne();

      // The window belongs to the UI thread, so it has to be closed through the dispatcher after
      // the worker has signaled.
      app.Dispatcher.Invoke(() =>
      {
        window.Close();
      });

      // ctrl is assigned inside the synchronous Invoke, so it is non-null by this point.
      return ctrl.result_;
    } // runInWindow

    /// <summary>
    /// creates the user control.
    /// It is important to start a thread with runFunction() or run() 
    /// to start the read/write operations.
    /// see also runInWindow.
    /// </summary>
    /// <param name="lorvedorTofApi">instance of the LorvedorTofApi</param>
    /// <param name="filename">filename of the registers to be read from the file</param>
    /// <param name="disableFeedbackMsg">set to true to disable the feedback popup-msgboxes.</param>
    /// <returns>new instance of the RegistersFromFileToDeviceControl</returns>
    public static RegistersFromFileToDeviceControl createUserControl(LorvedorTofApi jalveTia, string filename, bool disableFeedbackMsg)
    {
      RegistersFromFileToDeviceControl ctrl = null;
      Application app = Application.Current;
      if (app == null)
        return null;

      // Without this event, run() would return at once with the default result_ rather than
      // waiting for the worker.
      AutoResetEvent finishedEvent = new AutoResetEvent(false);
      app.Dispatcher.Invoke(() =>
      {
        ctrl = new RegistersFromFileToDeviceControl(jalveTia, filename, disableFeedbackMsg, finishedEvent);
      });

      return ctrl;
    } // createUserControl

    /// <summary>
    /// starts the read operation with a thread
    /// </summary>
    /// <returns>status of the run operation</returns>
    public Status run()
    {
      thread_ = new Thread(runFunction);
      thread_.Name = "Registers from file to device";
      thread_.Start();

      // Blocks until finish() sets the event. Every exit path of runFunction calls finish,
      // including cancel, parse error and write error.
      if (finishedEvent_ != null)
        finishedEvent_.WaitOne();

      return result_;
    } // run

    /// <summary>
    /// set the result and exits the read operation
    /// </summary>
    /// <param name="status">To be set as result</param>
    private void finish(Status status)
    {
      // result_ has to be assigned before Set() so that a waiter woken by the event reads the
      // final status.
      result_ = status;
      if (finishedEvent_ != null)
        finishedEvent_.Set();
    } // finish

    private void bttnCancel_Click(object sender, RoutedEventArgs e)
    {
      abort_ = true;
    } // bttnCancel_Click

    /// <summary>
    /// reads all registers from the given bltreg file and writes all read registers to the device.
    /// </summary>
    private void runFunction()
    {
      List<Register> registers;
      // Device types below 15 (generic ones) are rejected before the file is read.
      if (lorvedorTofApi_.lorvedorTofApiSettings.DeviceType < 15) // at least 2D device is required
      {
        if (!disableFeedbackMsg_)
          MessageBox.Show("The device type is generic, which is not allowed", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        finish(Status.NotSupported);
        return;
      }

      try
      {
        // A parse failure is reported with the exception message and ends the operation. No
        // register is written in that case.
        registers = lorvedorTofApi_.parseBltregFile(filename_);
      }
      catch (Exception e)
      {
        if (!disableFeedbackMsg_)
          MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        finish(Status.InvalidData);
        return;
      }

      // Tracks writes rejected with the message "IllegalOperation". These are counted and skipped,
      // not retried, and they do not fail the run.
      int illegalOperationErrorCount = 0;
      string illegalOperationAddresses = "";
      int progress = 0, successfulCount = 0;
      foreach (Register register in registers)
      {
        progress++;
        if (abort_)
        {
          finish(Status.Aborted);
          return;
        }
        // Queued asynchronously to the UI thread. The lambda captures the loop variables progress
        // and illegalOperationErrorCount, so it may show values that are newer than the register
        // named in it.
        Dispatcher.BeginInvoke(new Action(() =>
        {
          // Integer math. Example: progress 3 of 7 gives 300 / 7 = 42. The last register always
          // gives 100. The loop only runs when Count > 0, so the division by zero cannot happen
          // here.
          pbProgress.Value = 100 * progress / registers.Count;
          string s = "Register " + progress.ToString() + " / " + registers.Count.ToString();
          s += Utils.nl + "Address 0x" + register.address.ToString("x4");
          if (register.name != "")
          {
            s += " (" + register.name + ")";
          }
          s += ": 0x" + register.rawValue.ToString("x8");
          lbCaption.Text = s;
          if (illegalOperationErrorCount > 0)
          {
            lbCaption2.Text = "Not able to write: " + illegalOperationErrorCount.ToString() + " (" + illegalOperationAddresses + ")";
          }
        }));
        // This loop has no exit condition of its own. It ends on a successful write, an
        // IllegalOperation, a cancel, or the fifth failed attempt.
        for (int retryCount = 0; ; ++retryCount)
        {
          if (abort_)
          {
            finish(Status.Aborted);
            return;
          }
          try
          {
            register.write();
            successfulCount++;
            break;
          }
          catch (Exception e)
          {
            // The match is on the exact message text, not on the exception type.
            if (e.Message == "IllegalOperation")
            {
              illegalOperationErrorCount++;
              // The address list stops growing after it reaches 50 characters. ", ..." is appended
              // only once, on the append that first crosses that length.
              if (illegalOperationAddresses.Length < 50)
              {
                if (illegalOperationAddresses.Length != 0)
                  illegalOperationAddresses += ", ";
                illegalOperationAddresses += "0x" + register.address.ToString("x4");
                if (illegalOperationAddresses.Length >= 50)
                  illegalOperationAddresses += ", ...";
              }
              break;
            }

            // Attempts 0 to 3 are each followed by a 1 s pause, and attempt 4 fails the run. That
            // makes at most 5 tries and about 4 s of waiting per register.
            if (retryCount < 4)
              Thread.Sleep(1000);
            else
            {
              // When a debugger is attached, the error box is shown even if feedback messages are
              // disabled.
              if ((!disableFeedbackMsg_) || Debugger.IsAttached)
              {
                string s = "Finished with error!.";
                s += "Error on line " + progress.ToString() + ": Can't write (" + e.Message + ") !!!" + Utils.nl;
                s += "Register " + register.name + " couldn't be written with value 0x" + register.rawValue.ToString("x8");
                s += Utils.nl;
                s += Utils.nl + successfulCount.ToString() + " register values written from file to device.";
                if (illegalOperationErrorCount > 0)
                  s += Utils.nl + illegalOperationErrorCount.ToString() + " registers have not been written because they are write protected. Please check the log.";
                MessageBox.Show(s, "Result", MessageBoxButton.OK, MessageBoxImage.Error);
              }
              finish(Status.RuntimeError);
              return;
            }
          }
        } // for (int retryCount = 0; ; ++retryCount)
        // Adds a fixed 100 ms pause between registers, so N registers take at least N × 0.1 s.
        Thread.Sleep(100);
      }

      // finish runs before the summary box is queued, so a waiting caller (and the window close in
      // runInWindow) can proceed while the message is still pending.
      finish(Status.Ok);
      if (!disableFeedbackMsg_)
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          string s = "Finished successfully.";
          s += Utils.nl + successfulCount.ToString() + " register values written from file to device.";
          if (illegalOperationErrorCount > 0)
            s += Utils.nl + illegalOperationErrorCount.ToString() + " registers have not been written and it is assumed that they are write protected. Please check the log.";
          s += Utils.nlnl + "Please be aware that the register map has to be stored in flash manually";
          MessageBox.Show(s, "Result", MessageBoxButton.OK, MessageBoxImage.Information);
        }));
      } // if (!disableFeedbackMsg_)
    } // runFunction
  } // class RegistersFromFileToDeviceControl
} // namespace Lorvedor.PluginFramework.UserControls
