/*
 * Drives a window that writes files into a device's flash and reads flash contents out to a file
 * over lorvedorTofApi, and also starts the bootloader, resets the device and shows device info.
 * Each flash action checks the connection and validates the DownloaderSettings inputs. It then
 * builds a Structs.FlashConfig on the UI thread and hands the flash call to a thread pool work
 * item. That call reports through progressReportWrite or progressReportRead, which drive the
 * progress bar fields in the settings object. GuiEnabled is cleared while a transfer runs and set
 * again once the transfer or its setup ends.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZalneDex;
using Lorvedor.PluginFramework;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.C;
using Structs = JalveTia.Structs;

namespace Lorvedor.Plugins;

public partial class Downloader : Plugin {
    private const ushort CMD_ENABLE_PASSWD = 0x5E6B;

    /// <summary>
    /// Typed view of the base class setting object; it is valid only after the constructor has
    /// stored a DownloaderSettings in base.pluginSettings.
    /// </summary>
    private DownloaderSettings pluginSettings => (DownloaderSettings)base.pluginSettings;


    public override bool bringToFrontInsteadOfNewInstance => false;

    /// <summary>
    /// Builds the settings object, binds the window to it and loads its values, with dicParent
    /// entries taking precedence over stored ones.
    /// </summary>
    public Downloader(IPluginHost pluginHost, Dictionary<string, object> dicParent) : base(pluginHost) {
        InitializeComponent();

        base.pluginSettings = new DownloaderSettings(pluginHost, GetType().Name);
        DataContext = pluginSettings;
        // Settings stored in the app data first, then the parent's dictionary replaces them.
        var dic = MasterSettings.loadFromAppData(GetType().Name);
        pluginSettings.init(dic.addOrReplace(dicParent));

        // Both target lists offer every FlashTarget value, Generic and LogFiles included, so
        // neither combo filters by direction.
        pluginSettings.FlashTargetsWrite = new List<FlashTarget>((FlashTarget[])Enum.GetValues(typeof(FlashTarget)));
        pluginSettings.FlashTargetsRead = new List<FlashTarget>((FlashTarget[])Enum.GetValues(typeof(FlashTarget)));
        // Both flash ID combos list every FlashId value; the chosen ID is only copied into the
        // config for the Generic target.
        comboFlashId.ItemsSource = Enum.GetValues(typeof(FlashId));
        comboFlashIdRead.ItemsSource = Enum.GetValues(typeof(FlashId));

        pluginSettings.WindowTitle = "Downloader";
    }

    protected override void plugin_Loaded(object sender, RoutedEventArgs e) {
    }

    protected override void plugin_Closing(object sender, System.ComponentModel.CancelEventArgs e) {

    }

    #region Write

    /// <summary>
    /// Progress callback for flashUpdate, which runs it on a thread pool thread. 0 with Ok
    /// shows a fresh green bar, 100 with Ok hides it and offers a reset, and any other status
    /// turns the bar orange and red and shows the error.
    /// </summary>
    private void progressReportWrite(Status status, byte percentage) {
        // Example: reports of (Ok, 0), (Ok, 57) and (Ok, 100) show a green bar, move it to 57,
        // then collapse it and ask about a reset.
        if(percentage == 0 && status == Status.Ok) {
            pluginSettings.ProgressBackground = System.Windows.Media.Brushes.White;
            pluginSettings.ProgressForeground = System.Windows.Media.Brushes.Green;
            pluginSettings.ProgressVisibility = Visibility.Visible;
        }
        else if(percentage == 100 && status == Status.Ok) {
            pluginSettings.ProgressVisibility = Visibility.Collapsed;
            if(MessageBox.Show("Flash write operation finished successfully." + Utils.nl + "Do you want to reset the device now?", "Success", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                // This null sender and args is why bttnResetDevice_Click takes nullable
                // parameters; that method checks the connection itself.
                bttnResetDevice_Click(null, null);
            }
        }

        // Set on every report, so a failure at 40 still leaves the bar at 40, now in the error
        // colours below.
        pluginSettings.ProgressValue = percentage;

        // A non-Ok status skips both branches above, so a failing first report does not make the
        // bar visible.
        if(status != Status.Ok) {
            pluginSettings.ProgressBackground = System.Windows.Media.Brushes.Orange;
            pluginSettings.ProgressForeground = System.Windows.Media.Brushes.Red;
            MessageBox.Show($"Flash write operation failed (Message: {status.ToString()})" + Utils.nl + "Check log (infoEvents) for a more detailed error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void bttnFilenameWrite_Click(object sender, RoutedEventArgs e) {
        string filter;
        // The write filter has no LogFiles case, unlike the read filter, so LogFiles falls to "Any
        // type".
        switch(pluginSettings.flashTargetWrite.sourceVal) {
        case FlashTarget.BackupFirmware:
        case FlashTarget.Bootloader:
        case FlashTarget.FlashWriter:
        case FlashTarget.Fpga:
        case FlashTarget.MigTrim:
        case FlashTarget.Application:
        case FlashTarget.SignalCorrection:
        case FlashTarget.Rbt1:
        case FlashTarget.Rbt2:
        case FlashTarget.Rbt3:
        case FlashTarget.Rbt4:
            filter = "Binary files|*.bin;*.dat;*.ldr;*.bit;*.pt;*.rbt";
            break;
        case FlashTarget.Xml:
            filter = "XML files|*.xml";
            break;
        default:
            filter = "Any type|*.*";
            break;
        }

        var op = new Microsoft.Win32.OpenFileDialog {
            Filter = filter,
            AddExtension = false,
        };

        // Example: a stored path C:\fw\app.bin opens the dialog in C:\fw. A name without a
        // backslash, or a folder that no longer exists, leaves the dialog's own default.
        string? dir = pluginSettings.filenameWrite.sourceVal;
        if(dir?.Contains("\\") == true && System.IO.Directory.Exists(dir.Substring(0, dir.LastIndexOf("\\")))) {
            op.InitialDirectory = dir.Substring(0, dir.LastIndexOf("\\"));
        }

        if(op.ShowDialog() == true) {
            pluginSettings.filenameWrite.sourceVal = op.FileName;
        }
    }

    private void bttnStartBootloader_Click(object sender, RoutedEventArgs e) {
        try {
            if(!lorvedorTofApi.isConnected) {
                throw new System.InvalidOperationException("Not connected");
            }
            lorvedorTofApi.writeRegister("CmdEnablePassword", CMD_ENABLE_PASSWD);
            // Mode0 is read whole so that write() sends its other fields back unchanged and only
            // RunBootloader changes.
            var reg = lorvedorTofApi.readRegister("Mode0");
            reg["RunBootloader"] = 1;
            reg.write();
        }
        catch(Exception exp) {
            // Failures from the connection check and from register access all end up in this
            // single dialog.
            MessageBox.Show(exp.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void bttnResetDevice_Click(object? sender, RoutedEventArgs? e) {
        if(!lorvedorTofApi.isConnected) {
            MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        // sendReset returns a Status; only a non-Ok result is reported.
        if(lorvedorTofApi.sendReset() is Status status and not Status.Ok) {
            MessageBox.Show(status.ToString(), "Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void bttnFlashWrite_Click(object sender, RoutedEventArgs e) {
        if(!lorvedorTofApi.isConnected) {
            MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // hasError fills the list with messages, which are joined one per line in the dialog.
        if(hasError(out List<string> errors)) {
            MessageBox.Show($"Input erroneous:" + Utils.nl + $"{string.Join(Utils.nl, errors)}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if(MessageBox.Show($"You are about to perform a flash write operation which is not reversable. Please confirm", "Are you sure?", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel) {
            return;
        }
        // From here on, each early return sets GuiEnabled back, since otherwise the window would
        // stay disabled.
        pluginSettings.GuiEnabled = false;

        var config = new Structs.FlashConfig();
        try {
            // Reading sourceVal is wrapped in try, so any exception from an invalid stored value
            // becomes a dialog and the GUI is re-enabled.
            config.target = pluginSettings.flashTargetWrite.sourceVal;
        }
        catch {
            MessageBox.Show("Please select a valid Target", "Flash update error", MessageBoxButton.OK, MessageBoxImage.Error);
            pluginSettings.GuiEnabled = true;
            return;
        }

        // Flash ID and address are only used for the Generic target; other targets leave them at their
        // defaults.
        if(config.target == FlashTarget.Generic) {
            try {
                config.flashId = pluginSettings.flashIdWrite.sourceVal;
            }
            catch {
                MessageBox.Show("Please select a valid flash ID", "Flash update error", MessageBoxButton.OK, MessageBoxImage.Error);
                pluginSettings.GuiEnabled = true;
                return;
            }
            try {
                config.address = pluginSettings.flashAddressWrite.sourceVal;
            }
            catch {
                MessageBox.Show("Please enter a valid flash address", "Flash update error", MessageBoxButton.OK, MessageBoxImage.Error);
                pluginSettings.GuiEnabled = true;
                return;
            }
        }

        try {
            string filename = pluginSettings.filenameWrite.sourceVal!;
            // The whole file is read into memory here, on the UI thread, before the work item
            // starts; a missing or unreadable path lands in the catch.
            config.data = System.IO.File.ReadAllBytes(filename);
        }
        catch {
            MessageBox.Show("Please enter a valid filename", "Flash update error", MessageBoxButton.OK, MessageBoxImage.Error);
            pluginSettings.GuiEnabled = true;
            return;
        }

        // The delegate captures the fully built config; GuiEnabled is restored after flashUpdate
        // returns, whatever status it produced.
        System.Threading.ThreadPool.QueueUserWorkItem(delegate (object _) {
            lorvedorTofApi.flashUpdate(config, progressReportWrite);
            pluginSettings.GuiEnabled = true;
        });
    }
    #endregion

    #region Read
    /// <summary>
    /// Follows the same colour and visibility rules as progressReportWrite, but completion only
    /// shows an information dialog; the file itself is saved by bttnFlashRead_Click after flashRead
    /// returns.
    /// </summary>
    private void progressReportRead(Status status, byte percentage) {
        if(percentage == 0 && status == Status.Ok) {
            pluginSettings.ProgressBackground = System.Windows.Media.Brushes.White;
            pluginSettings.ProgressForeground = System.Windows.Media.Brushes.Green;
            pluginSettings.ProgressVisibility = Visibility.Visible;
        }
        else if(percentage == 100 && status == Status.Ok) {
            pluginSettings.ProgressVisibility = Visibility.Collapsed;
            MessageBox.Show("Flash read operation finished successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        pluginSettings.ProgressValue = percentage;

        if(status != Status.Ok) {
            pluginSettings.ProgressBackground = System.Windows.Media.Brushes.Orange;
            pluginSettings.ProgressForeground = System.Windows.Media.Brushes.Red;
            MessageBox.Show($"Flash read operation failed (Message: {status.ToString()})" + Utils.nl + "Check log (infoEvents) for a more detailed error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void bttnFlashRead_Click(object sender, RoutedEventArgs e) {
        if(!lorvedorTofApi.isConnected) {
            MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        // Unlike the write path, each field is checked by name, and the returned error text
        // becomes the dialog title.
        if(hasError("FlashTargetRead", out string error1)) {
            MessageBox.Show("Select a valid flash target, please.", error1, MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        Structs.FlashConfig config = new();
        config.target = pluginSettings.flashTargetRead.sourceVal;
        // Flash ID and address are validated and copied only for Generic; other targets keep the
        // config's defaults.
        if(config.target == FlashTarget.Generic) {
            if(hasError("FlashIdRead", out string error2)) {
                MessageBox.Show("Select a valid flash ID, please.", error2, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if(hasError("FlashAddressRead", out string error3)) {
                MessageBox.Show("Enter a valid flash address, please.", error3, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            config.flashId = pluginSettings.flashIdRead.sourceVal;
            config.address = pluginSettings.flashAddressRead.sourceVal;
        }

        // The save dialog is shown before anything is sent, so cancelling it leaves the device
        // untouched.
        var sf = new Microsoft.Win32.SaveFileDialog {
            CheckFileExists = false
        };
        // Mirrors the write filter, with an extra .tar.gz case for LogFiles.
        switch(config.target) {
        case FlashTarget.BackupFirmware:
        case FlashTarget.Bootloader:
        case FlashTarget.FlashWriter:
        case FlashTarget.Fpga:
        case FlashTarget.MigTrim:
        case FlashTarget.Application:
        case FlashTarget.SignalCorrection:
        case FlashTarget.Rbt1:
        case FlashTarget.Rbt2:
        case FlashTarget.Rbt3:
        case FlashTarget.Rbt4:
            sf.Filter = "Binary files|*.bin;*.dat;*.ldr;*.bit;*.pt;*.rbt";
            break;
        case FlashTarget.Xml:
            sf.Filter = "XML files|*.xml";
            break;
        case FlashTarget.LogFiles:
            sf.Filter = "Archive|*.tar.gz";
            break;
        default:
            sf.Filter = "Any type|*.*";
            break;
        }
        sf.AddExtension = true;
        if(sf.ShowDialog() != true) {
            return;
        }
        var filename = sf.FileName;

        pluginSettings.GuiEnabled = false;
        System.Threading.ThreadPool.QueueUserWorkItem(delegate (object _) {
            // flashRead takes config by ref and fills config.data; on a non-Ok status nothing is
            // written and only the GUI is re-enabled.
            if(lorvedorTofApi.flashRead(ref config, progressReportRead) != Status.Ok) {
                pluginSettings.GuiEnabled = true;
                return;
            }

            try {
                // filename was taken from the dialog on the UI thread before queueing, so the work
                // item does not touch the dialog.
                System.IO.File.WriteAllBytes(filename, config.data);
            }
            catch(Exception ex) {
                MessageBox.Show($"Writing to file failed: {ex.Message}", "Flash read error");
            }
            pluginSettings.GuiEnabled = true;
        });
    }
    #endregion

    #region General
    private void bttnShowDeviceInformation_Click(object sender, RoutedEventArgs e) {
        // Queued so the button handler returns at once instead of waiting for showDeviceInfo.
        System.Threading.ThreadPool.QueueUserWorkItem(delegate (object _) {
            pluginHost.showDeviceInfo();
        });
    }
    #endregion

    /// <summary>
    /// Only the first dropped file is used, and it always goes to the write filename, whatever
    /// target is selected.
    /// </summary>
    private void Window_Drop(object sender, System.Windows.DragEventArgs e) {
        if(e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
            string[] filename = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
            if(filename.Length > 0) {
                pluginSettings.FilenameWrite = filename[0];
            }
        }
    }
}
