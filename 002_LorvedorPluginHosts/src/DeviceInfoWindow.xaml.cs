/*
 * Shows a device information window for the connected camera. The constructor loads saved window
 * settings, merges them with the values passed by the parent and binds the result as DataContext.
 * On load, and again on Refresh, plugin_Loaded reads the device info and a series of registers on
 * a thread-pool thread, collects label and value strings into one flat list, then switches to the
 * UI thread through Dispatcher.Invoke to fill deviceInfoControl_ and place it in gridDic. A second
 * button reads the lens parameters and shows them as text in a TextWindow that is reused while it
 * exists and closed with the plugin.
 */
using ZalneDex;
using JalveTia;
using JalveTia.Classes;
using C = JalveTia.C;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using Lorvedor.PluginFramework.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows;

using Microsoft.Win32;
using System.ComponentModel;


namespace Lorvedor.PluginHosts {
  /// <summary>
  /// Interaction logic for DeviceInfoWindow.xaml
  /// </summary>
  public partial class DeviceInfoWindow: Plugin {

    #region Member Variables
    /// <summary>
    /// Reference to LorvedorTofApi.
    /// </summary>
    JalveTia.LorvedorTofApi lorvedorTofApi_;

    /// <summary>
    /// Created once in the constructor and reused on every refresh; it is also the lock object, so
    /// overlapping refreshes read registers one after the other.
    /// </summary>
    readonly DeviceInfoControl deviceInfoControl_;

    /// <summary>
    /// A temporary TextWindow showing the camera's lens parameters (Intrinsics & Extrinsics).
    /// </summary>
    TextWindow lensParamWindow_ = null;
    #endregion


    #region Setup
    /// <summary>
    /// Order matters: pluginSettings is created and set as DataContext before init fills it, and
    /// lorvedorTofApi_ is taken from the host before DeviceInfoControl is built from it.
    /// </summary>
    public DeviceInfoWindow(IPluginHost pluginHost, Dictionary<string, object> dicParent): base(pluginHost) {
      InitializeComponent();

      pluginSettings = new PluginSettings(pluginHost, GetType().Name);
      DataContext = pluginSettings;

      // Load settings
      Dictionary<string, object> dicDeviceInfoWindow = MasterSettings.loadFromAppData(GetType().Name);
      // Settings saved under this type's name are combined with dicParent through
      // ExtensionMethods.addOrReplace, and the result initializes pluginSettings.
      pluginSettings.init(ExtensionMethods.addOrReplace(dicDeviceInfoWindow, dicParent));

      lorvedorTofApi_ = pluginHost.lorvedorTofApi;
      deviceInfoControl_ = new DeviceInfoControl(lorvedorTofApi_, true);
      // Set after init, so the title ends up as this string whatever init loaded.
      pluginSettings.WindowTitle = "Device Info";
    }


    protected override void plugin_Loaded(object sender, RoutedEventArgs e) {
      // Without a connection nothing is read, and gridDic keeps what it showed before.
      if (!lorvedorTofApi_.isConnected) {
        MessageBox.Show("Press 'Connect' first, please");
        return;
      }

      // Cleared on the UI thread before the background work starts, so stale info disappears while
      // the registers are read.
      gridDic.Children.Clear();

      // Device and register reads run on a thread-pool thread so the window stays responsive; all
      // changes to WPF elements go back through Dispatcher.Invoke.
      ThreadPool.QueueUserWorkItem(o => {
        lock (deviceInfoControl_) {
          // Read device info
          DeviceInfo dic = lorvedorTofApi_.getDeviceInfo();
          // A null DeviceInfo ends the work item before any register is read, leaving gridDic
          // empty.
          if (dic == null) {
            MessageBox.Show("Error reading device info", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }

          // Read additional device info values
          List<string> infosAddittional = new List<string>();

          // Status2
          try {
            // Each register read sits in its own try block with an empty catch, so a register that
            // cannot be read drops only its own entry and the remaining reads still run; the list
            // alternates label then value, and the label is added only after readRegister returns.
            Register register;
            register = lorvedorTofApi_.readRegister("Status2");
            infosAddittional.Add("Status2");
            // Gives the names of the fields whose value is not zero, then the register's ToString
            // with format "x" in parentheses.
            infosAddittional.Add(register.getAllFieldnamesNeq0() + " (" + register.ToString("x") + ")");
          } catch { }

          // CalibStatus
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("CalibStatus");
            infosAddittional.Add("CalibStatus");
            infosAddittional.Add(register.getAllFieldnamesNeq0() + " (" + register.ToString("x") + ")");
          } catch { }

          // CalibStatus2
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("CalibStatus2");
            infosAddittional.Add("CalibStatus2");
            infosAddittional.Add(register.getAllFieldnamesNeq0() + " (" + register.ToString("x") + ")");
          } catch { }

          // Lim1Status
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("Lim1Status");
            infosAddittional.Add("Lim1Status");
            infosAddittional.Add(register.getAllFieldnamesNeq0() + " (" + register.ToString("x") + ")");
          } catch { }

          // Lim2Status
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("Lim2Status");
            infosAddittional.Add("Lim2Status");
            infosAddittional.Add(register.getAllFieldnamesNeq0() + " (" + register.ToString("x") + ")");
          } catch { }

          // PoeStatus
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("PoeStatus");
            infosAddittional.Add("PoeStatus");
            // PoeStatus and ProcessorStatus use getAllFieldnamesWithValues, listing the fields
            // together with their values rather than only the nonzero field names.
            infosAddittional.Add(register.getAllFieldnamesWithValues() + " (" + register.ToString("x") + ")");
          } catch { }

          // ProcessorStatus
          try {
            Register register;
            register = lorvedorTofApi_.readRegister("ProcessorStatus");
            infosAddittional.Add("ProcessorStatus");
            infosAddittional.Add(register.getAllFieldnamesWithValues() + " (" + register.ToString("x") + ")");
          } catch { }

          // DeviceRevision
          try {
            double deviceRevisionMajor;
            double deviceRevisionMinor;
            double deviceRevisionNonFunc;
            Register registerMajor;
            // Major comes from one register, Minor and NonFunc from a second; if either read
            // fails, no revision row is added. Example: fields 3, 1 and 0 give "3.1.0".
            registerMajor = lorvedorTofApi_.readRegister("DeviceRevisionMajor");
            deviceRevisionMajor = registerMajor["DeviceRevisionMajor"];
            Register registerMinorNonFunc;
            registerMinorNonFunc = lorvedorTofApi_.readRegister("DeviceRevisionMinorNonFunc");
            deviceRevisionMinor = registerMinorNonFunc["DeviceRevisionMinor"];
            deviceRevisionNonFunc = registerMinorNonFunc["DeviceRevisionNonFunc"];
            infosAddittional.Add("Device revision");
            // Whole-number doubles concatenate without decimals, so 3 appears as "3", not "3.0".
            infosAddittional.Add(deviceRevisionMajor + "." + deviceRevisionMinor + "." + deviceRevisionNonFunc);
          } catch { }

          // BuildDateTime / Firmware build date
          try {
            double year;
            double month;
            double day;
            double hour;
            double minute;
            double second;
            Register registerYearMonth;
            // Year and month, day and hour, minute and second come in pairs from three registers;
            // the double values are cast to int for DateTime.
            registerYearMonth = lorvedorTofApi_.readRegister("BuildYearMonth");
            year = registerYearMonth["Year"];
            month = registerYearMonth["Month"];
            Register registerDayHour;
            registerDayHour = lorvedorTofApi_.readRegister("BuildDayHour");
            day = registerDayHour["Day"];
            hour = registerDayHour["Hour"];
            Register registerMinuteSecond;
            registerMinuteSecond = lorvedorTofApi_.readRegister("BuildMinuteSecond");
            minute = registerMinuteSecond["Minute"];
            second = registerMinuteSecond["Second"];

            // Register values that form no valid date still get shown as raw numbers.
            try {
              // DateTime's constructor throws for out-of-range parts such as month 13 or hour 25;
              // the inner catch then shows the raw numbers joined with "-" and ":".
              DateTime dateTime = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, (int)second);
              infosAddittional.Add("Firmware build date");
              infosAddittional.Add(dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture));
            } catch {
              infosAddittional.Add("Firmware build date");
              infosAddittional.Add(year + "-" + month + "-" + day + " " + hour + ":" + minute + ":" + second);
            }
          } catch { }

          // FactoryCfgDateTime / Assembly date
          try {
            double year;
            double month;
            double day;
            double hour;
            double minute;
            double timezone;
            Register registerYear;
            // Four registers give year, month and day, hour and minute, and a timezone value;
            // seconds are fixed at 0.
            registerYear = lorvedorTofApi_.readRegister("FactoryYear");
            year = registerYear["Year"];
            Register registerMonthDay;
            registerMonthDay = lorvedorTofApi_.readRegister("FactoryMonthDay");
            month = registerMonthDay["Month"];
            day = registerMonthDay["Day"];
            Register registerHourMinute;
            registerHourMinute = lorvedorTofApi_.readRegister("FactoryHourMinute");
            hour = registerHourMinute["Hour"];
            minute = registerHourMinute["Minute"];
            Register registerTimezone;
            registerTimezone = lorvedorTofApi_.readRegister("FactoryTimezone");
            timezone = registerTimezone["Timezone"];

            try {
              DateTime dateTime = new DateTime((int)year, (int)month, (int)day, (int)hour, (int)minute, 0);
              infosAddittional.Add("Assembly date");
              // The timezone is appended as the raw register value in parentheses, in both the
              // formatted and the fallback form.
              infosAddittional.Add(dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture) + " (" + timezone + ")");
            } catch {
              infosAddittional.Add("Assembly date");
              infosAddittional.Add(year + "-" + month + "-" + day + " " + hour + ":" + minute + " (" + timezone + ")");
            }
          } catch { }

          // CPLD version
          try {
            double major;
            double minor;
            double nonfunctional;
            Register register;
            register = lorvedorTofApi_.readRegister("CpldVersion");
            major = register["Major"];
            minor = register["Minor"];
            nonfunctional = register["NonFunctional"];
            infosAddittional.Add("CPLD version");
            // Example: Major 2, Minor 0 and NonFunctional 5 give "v2.0.5".
            infosAddittional.Add(@"v" + major + "." + minor + "." + nonfunctional);
          } catch { }

          // MAC address (factory)
          try {
            double highByte;
            double lowByte;

            Register registerMac5;
            // The three registers are read from the highest byte pair down to the lowest, and each
            // byte prints as two uppercase hex digits; high 1 and low 171 become "01:AB".
            registerMac5 = lorvedorTofApi_.readRegister("FactoryMacAddr_5_4");
            highByte = registerMac5["HighByte"];
            lowByte = registerMac5["LowByte"];
            string mac = ((int)highByte).ToString("X2") + ":" + ((int)lowByte).ToString("X2") + ":";

            Register registerMac3;
            registerMac3 = lorvedorTofApi_.readRegister("FactoryMacAddr_3_2");
            highByte = registerMac3["HighByte"];
            lowByte = registerMac3["LowByte"];
            mac += ((int)highByte).ToString("X2") + ":" + ((int)lowByte).ToString("X2") + ":";

            Register registerMac1;
            registerMac1 = lorvedorTofApi_.readRegister("FactoryMacAddr_1_0");
            highByte = registerMac1["HighByte"];
            lowByte = registerMac1["LowByte"];
            // The first two pairs end with a colon and the last does not, giving six
            // colon-separated groups with no trailing separator.
            mac += ((int)highByte).ToString("X2") + ":" + ((int)lowByte).ToString("X2");

            infosAddittional.Add("MAC address (factory)");
            infosAddittional.Add(mac);
          } catch { }

          // Invoke blocks the worker until the UI update finishes, so the lock on
          // deviceInfoControl_ covers the update as well as the reads.
          Dispatcher.Invoke(() => {
            deviceInfoControl_.show(dic, infosAddittional);

            tbIdentification.Text = string.Format("{0} #{1} ({2})", dic.deviceName, dic.sequentialNr, dic.interfaceType);

            // WPF throws when adding an element that already has a parent, so the control is
            // removed first in case it is still a child of gridDic.
            gridDic.Children.Remove(deviceInfoControl_);
            gridDic.Children.Add(deviceInfoControl_);
          });
        }
      });
    }


    protected override void plugin_Closing(object sender, CancelEventArgs e) {
      // Closes the lens parameter window together with the plugin; if it was never opened, the
      // null-conditional call does nothing.
      lensParamWindow_?.Close();
    }
    #endregion


    #region Widget EventHandler
    /// <summary>
    /// Is called when the Refresh-button is clicked.
    /// </summary>
    /// <param name="sender">not used</param>
    /// <param name="e">not used</param>
    public void bttnRefresh_Click(object sender, RoutedEventArgs e) {
      // Reruns the whole load, including the connection check; plugin_Loaded uses neither
      // argument, so null is passed for both.
      plugin_Loaded(null, null);
    }

    private void bttnShowLensParameters_Click(object sender, RoutedEventArgs rea) {
      // Unlike the device info read, this runs on the UI thread; kk and xx are filled through out
      // parameters.
      C.Status status = lorvedorTofApi_.getLensParameters(out List<IntrinsicData> kk, out List<ExtrinsicData> xx);

      if (status != C.Status.Ok) {
        try {
          Register register;
          // CalibStatus2 separates a missing geometry model from other errors: NoGeomModelTof or
          // NoGeomModelRgb above zero gets the explanatory message. If this read itself throws,
          // its exception message is shown instead.
          register = lorvedorTofApi_.readRegister("CalibStatus2");
          if (register["NoGeomModelTof"] > 0 || register["NoGeomModelRgb"] > 0) {
            MessageBox.Show("Error: " + status.ToString() + Utils.nl +
              "The camera doesn't seem to have lens parameters stored for the current configuration",
              "No lens parameters", MessageBoxButton.OK, MessageBoxImage.Error);
          } else {
            MessageBox.Show("Error reading lens parameters: " + status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          }
        } catch (Exception ex) {
          MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        return;
      }

      string msg = "";
      // Runs up to the longer list, so unequal counts still show every entry; with two intrinsic
      // entries and one extrinsic entry, index 1 lists only intrinsic data.
      for (int i = 0; i < Math.Max(kk.Count, xx.Count); i++) {
        // A blank line separates lens blocks, with none before the first block.
        if (msg != "") {
          msg += Utils.nlnl;
        }

        msg += "Lens index " + i + Utils.nl;

        if (i < kk.Count) {
          // A null entry is named in the text rather than skipped, so its index still appears.
          if (kk[i] != null) {
            msg += Utils.nl + "Intrinsic data:" + Utils.nlnl;
            msg += kk[i] + Utils.nl;
          } else {
            msg += "Intrinsic data  IS NULL!" + Utils.nl;
          }
        }

        if (i < xx.Count) {
          if (xx[i] != null) {
            msg += Utils.nl + "Extrinsic data:" + Utils.nlnl;
            msg += xx[i] + Utils.nl;
          } else {
            msg += "Extrinsic data  IS NULL!" + Utils.nl;
          }
        }
      }

      try {
        // Reuses the existing window; when lensParamWindow_ is still null, or a call on it throws,
        // the catch builds a new TextWindow with the same title and text.
        lensParamWindow_.set("Lens Parameters", msg);
        lensParamWindow_.Show();
        lensParamWindow_.Activate();
      } catch {
        lensParamWindow_ = new TextWindow("Lens Parameters", msg);
        lensParamWindow_.Show();
        lensParamWindow_.Activate();
      }
    }
    #endregion
  }
}
