/*
 * Scans for devices, shows each one found with a Connect button, and sets up and opens a
 * connection to the device the user picks. Loading the window starts a scan. Each scan checks the
 * input, stops the earlier scan, starts discovery on a pool thread with deviceFound as the
 * callback, and arms a one-shot timer that later calls stopDiscovery. Pool, timer and UI threads
 * share discoveryHandles_ under a lock. Results go into stackDic, with repeat reports of a device
 * skipped. Connecting runs on a pool thread: it disconnects, writes Ethernet or USB settings based
 * on device type and subnet checks, then connects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalneDex;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.UserControls;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using JalveTia.Structs;
using C = JalveTia.C;

namespace Lorvedor.PluginHosts {
  public partial class Discovery {
    /// <summary>
    /// A one-shot timer armed by each scan that calls stopDiscovery after the timeout; it is
    /// disposed when a scan stops or the window closes.
    /// </summary>
    private Timer timer_;

    public DiscoverySettings pluginSettings => (DiscoverySettings) base.pluginSettings;

    public override bool bringToFrontInsteadOfNewInstance {
      get { return true; }
    }

    /// <summary>
    /// Handles returned by startDiscovery; every access takes a lock on the list because the pool,
    /// timer and UI threads all reach it.
    /// </summary>
    private readonly List <IntPtr> discoveryHandles_ = new List <IntPtr>();

    public Discovery(IPluginHost pluginHost, Dictionary <string, object> dicParent) : base(pluginHost) {
      InitializeComponent();                                     // Must be first
      // The settings object must exist before it becomes the DataContext, so that bindings resolve
      // against it.
      base.pluginSettings = new DiscoverySettings(pluginHost, GetType().Name);
      DataContext = pluginSettings;                              // view -> model
      // Settings saved under the type name are combined with dicParent through addOrReplace, and
      // the result initialises the settings.
      var p = MasterSettings.loadFromAppData(GetType().Name);
      pluginSettings.init(p.addOrReplace(dicParent));
      pluginSettings.WindowTitle = "Discovery";
    }

    protected override void plugin_Loaded(object sender, RoutedEventArgs e) {
      // A scan starts as soon as the window loads; the handler ignores sender and args, so nulls
      // are passed.
      bttnDiscover_Click(null, null);
    }

    protected override void plugin_Closing(object sender, CancelEventArgs e) {
      // Disposing the timer first keeps a pending timeout from running stopDiscovery after the
      // window is gone.
      timer_?.Dispose();
      // Handles are stopped on a pool thread, so closing does not wait on the discovery library.
      ThreadPool.QueueUserWorkItem(e2 => {
        List <string> errors;
        lock (discoveryHandles_)
          errors = LorvedorTofApi.stopDiscovery(discoveryHandles_);
        var errColl = errors.Count;
      });
      Mouse.OverrideCursor = null;
    }

    private void bttnDiscover_Click(object sender, RoutedEventArgs e) {
      List <string> errors;
      // Invalid inputs end the click before any scan state changes.
      if (hasError(out errors)) {
        MessageBox.Show(string.Join(Utils.nl, errors), "Input error", MessageBoxButton.OK, MessageBoxImage.Error);
        return;
      }
      // Stops the previous scan's handles and timer. Called on the UI thread, its result step runs
      // inline and may add the "No device found" label, which the Clear below then removes.
      stopDiscovery(null);
      pluginSettings.InProgress = true;
      Mouse.OverrideCursor = Cursors.Wait;
      stackDic.Children.Clear();
      // Values are read on the UI thread and captured, so the pool thread works with this scan's
      // snapshot.
      var callbackPort = pluginSettings.callbackPort.sourceVal;
      var timeout = pluginSettings.timeout.sourceVal;
      ThreadPool.QueueUserWorkItem(e2 => {
        // If no configs are produced, discovery is not started, but the timer still ends the scan
        // and shows the empty-result label.
        List <DiscoveryConfig> configs = LorvedorTofApi.generateGenericDiscoveryConfigs(lorvedorTofApiSettings.SupportedInterfaceTypes, callbackPort);
        if (configs.Count > 0) {
          lock (discoveryHandles_)
            discoveryHandles_.AddRange(LorvedorTofApi.startDiscovery(lorvedorTofApi.raiseInfoEvent, configs, deviceFound,
                                                                out errors));
          if (errors.Count > 0) {
            MessageBox.Show($"Discovery resulted in error(s):{Utils.nl}{string.Join(Utils.nl, errors)}", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
          }
        }
      });
      // The timeout in seconds becomes milliseconds, so 5 gives 5000 ms and 0.01 gives 10 ms. A
      // period of -1 makes the timer fire once, counting from the click rather than from when
      // discovery starts.
      timer_ = new Timer(stopDiscovery, null, (int) (timeout * 1000), -1);
    }

    /// <summary>
    /// Runs on the timer thread when the timeout expires, or on the UI thread from a new click; UI
    /// work runs inline on the UI thread, otherwise it is queued with Dispatcher.BeginInvoke.
    /// </summary>
    private void stopDiscovery(object e) {
      // When the timer itself calls this method, this dispose stops the spent timer. When a click
      // calls it, the dispose cancels the pending timeout.
      timer_?.Dispose();
      List <string> errors;
      lock (discoveryHandles_)
        errors = LorvedorTofApi.stopDiscovery(discoveryHandles_);
      if (errors.Count > 0) {
        MessageBox.Show($"Discovery could not be stopped:{Utils.nl}{string.Join(", ", errors)}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
      }
      // This takes the same lock as deviceFound, so ending the scan and queueing a found device do
      // not interleave.
      lock (stackDic) {
        pluginSettings.InProgress = false;
        Action showResult = () => {
          Mouse.OverrideCursor = null;
          // The label appears only when no device grid was added during the scan.
          if (stackDic.Children.Count == 0) {
            stackDic.Children.Add(new Label {Content = $"No device found.{Utils.nl}(USB and Ethernet were scanned)"});
          }
        };
        // A call from a click runs the UI step inline. A call from the timer thread must post it
        // to the dispatcher.
        if (Dispatcher.CheckAccess()) showResult();
        else Dispatcher.BeginInvoke(showResult);
      }
    }

    /// <summary>
    /// Passed to startDiscovery as the found-device callback; every UI change it makes goes through
    /// Dispatcher.BeginInvoke.
    /// </summary>
    private void deviceFound(IntPtr handle, DeviceInfo deviceInfo) {
      lock (stackDic) {
        Dispatcher.BeginInvoke(new Action(() => {
          // Only Grid children tagged with DeviceInfo are compared; the label added by stopDiscovery
          // is skipped.
          foreach (var oldDevice in stackDic.Children.OfType<Grid>()) {
            var oldDeviceInfo = (DeviceInfo) oldDevice.Tag;
            // A device counts as a duplicate when its type, pon and sequential number all match;
            // repeat reports are dropped.
            if (oldDeviceInfo.deviceType == deviceInfo.deviceType && oldDeviceInfo.pon == deviceInfo.pon &&
                oldDeviceInfo.sequentialNr == deviceInfo.sequentialNr) {
              return;                                                          // already exists the same device
            }
          }

          // New device must be created
          var bttnConn = new Button {
            Height = 30,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 10, 0, 0),
            Content = "Connect",
            Tag = deviceInfo
          };
          // The button's Tag carries the DeviceInfo that bttnConnect_Click reads back.
          bttnConn.Click += bttnConnect_Click;

          var deviceInfoCtrl = new DeviceInfoControl(lorvedorTofApi, false);
          deviceInfoCtrl.show(deviceInfo, null);
          var stackV = new StackPanel {Orientation = Orientation.Vertical, Margin = new Thickness(10, 10, 10, 10)};
          stackV.Children.Add(bttnConn);
          stackV.Children.Add(deviceInfoCtrl);

          // The column joins a shared size group, so device columns can take one common width
          // within a shared size scope.
          var colDef = new ColumnDefinition {SharedSizeGroup = "columndefinitionSharedSizeGroup"};
          var gridOneDic = new Grid {ColumnDefinitions = {colDef}};
          gridOneDic.Children.Add(stackV);
          // The duplicate check above reads this Tag.
          gridOneDic.Tag = deviceInfo;
          stackDic.Children.Add(gridOneDic);
        }));
      }
    }

    private void bttnConnect_Click(object sender, RoutedEventArgs e) {
      var devInfo = (DeviceInfo) ((Button) sender).Tag;
      ThreadPool.QueueUserWorkItem(_ => {
        try {
          // Any open connection is closed first; if closing fails, no new connection is attempted.
          lorvedorTofApi.disconnect();
        }
        catch (Exception ex) {
          MessageBox.Show($"Cannot disconnect:{Utils.nl}{ex.Message}", "Error", MessageBoxButton.OK,
                          MessageBoxImage.Error);
          return;
        }
        var sameSubnet = false;
        if (devInfo.ipAddr != null) {
          var ipAddrs = Utils.getLocalIPAddresses(out var masks);
          for (var i = 0; i < ipAddrs.Count; i++) {
            // Enough if sameSubnet with at least one interface
            sameSubnet |= devInfo.ipAddr.isInSameSubnet(ipAddrs[i], masks[i]);
          }
        }
        // Forces false when the device reported no IP address.
        sameSubnet &= devInfo.ipAddr != null;

        // The Ethernet setup is used only for a device in a local subnet. Otherwise the code tries
        // the USB and P100 types, and any other type ends in a message.
        if (LorvedorTofApi.isEthDevice((ushort) devInfo.deviceType) && sameSubnet) {
          var sameSubnetUdp = false;                                          // hypotetically true in multicast
          // A multicast stream address is treated as reachable. A unicast address must equal one
          // of this PC's own addresses.
          if (devInfo.udpDataIpAddr.IsIPv4Multicast()) {
            sameSubnetUdp = true;
          }
          else {
            foreach (var netIface in NetworkInterface.GetAllNetworkInterfaces()) {
              foreach (var unicastIpAddressInformation in netIface.GetIPProperties().UnicastAddresses) {
                if (unicastIpAddressInformation.Address.Equals(devInfo.udpDataIpAddr)) {
                  sameSubnetUdp = true;
                  break;
                }
              }
            }
          }
          // Answering Yes keeps the reported UDP settings. Answering No leaves sameSubnetUdp
          // false, so the branch below blanks the UDP address and port.
          if (!sameSubnetUdp &&
              MessageBox.Show($"The camera is streaming to {devInfo.udpDataIpAddr}, " +
                              $"but no interface on this PC has this address.{Utils.nlnl}"
                              + $"Do you still want to connect with these UDP streaming settings?{Utils.nlnl}"
                              + $"(Click 'No' in order to connect with control interface only)",
                              "Please revise connection settings", MessageBoxButton.YesNo,
                              MessageBoxImage.Question) == MessageBoxResult.Yes) {
            sameSubnetUdp = true;
          }
          lorvedorTofApi.lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Ethernet;
          lorvedorTofApi.lorvedorTofApiSettings.ConfigDeviceIpAddr = devInfo.ipAddr.ToString();
          lorvedorTofApi.lorvedorTofApiSettings.ConfigTcpControlPort = devInfo.tcpControlPort.ToString();
          // The listed types get explicit UDP address, data port and control port; every other
          // Ethernet type uses UDP auto configuration.
          if ((devInfo.deviceType == 0x9BA6) || (devInfo.deviceType == 0xA9C1) ||
              (devInfo.deviceType == 0x795C) || (devInfo.deviceType == 0xB620)) {      // LowPower devices
            lorvedorTofApi.lorvedorTofApiSettings.ConfigUdpDataIpAddr = sameSubnetUdp ? devInfo.udpDataIpAddr.ToString() : "";
            lorvedorTofApi.lorvedorTofApiSettings.ConfigUdpDataPort = sameSubnetUdp ? devInfo.udpDataPort.ToString() : "";
            lorvedorTofApi.lorvedorTofApiSettings.ConfigUdpControlOutPort = devInfo.udpControlPort.ToString();
          }
          else {
            lorvedorTofApi.lorvedorTofApiSettings.ConfigUdpDataAutoConfig = true;
          }
        }
        else if (LorvedorTofApi.isUsbDevice((ushort) devInfo.deviceType) ||
                 LorvedorTofApi.isP100Device((ushort) devInfo.deviceType)) {
          lorvedorTofApi.lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Usb;
          // A serial number is set only when pon is present and the number lies in 1 to 999999. D6
          // pads with zeros, so pon P and number 42 give "P-000042".
          if (devInfo.pon != null && (devInfo.sequentialNr >= 1 && devInfo.sequentialNr <= 999999)) {
            lorvedorTofApi.lorvedorTofApiSettings.ConfigSerialNr = $"{devInfo.pon}-{devInfo.sequentialNr:D6}";
          }
        }
        else {
          // The x4 format writes the type as four lowercase hex digits.
          MessageBox.Show("Cannot automatically connect to a device type 0x" + devInfo.deviceType.ToString("x4"));
          return;
        }

        try {
          // connect uses the interface settings written above.
          lorvedorTofApi.connect();
        }
        catch (Exception ex) {
          MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
      });
    }
  }
}
