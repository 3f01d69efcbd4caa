/*
 * Fills a WPF user control with a device's identification, status and network details and with
 * caller-supplied extra entries. Each entry is a label in a description stack paired with a label
 * in a matching value stack. The constructor keeps the API object, which the register lookups use
 * later, and sets the starting expanded state of the four expanders. Every call to show replaces
 * the previous content. It adds rows only for values that are set, then collapses the network and
 * additional sections if they end up empty.
 */
using ZalneDex;
using JalveTia;
using JalveTia.C;
using JalveTia.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Status = JalveTia.C.Status;

namespace Lorvedor.PluginFramework.UserControls
{
    public partial class DeviceInfoControl : UserControl
    {
        /// <summary>
        /// Returns the object most recently passed to show, including null, because show stores it
        /// before its null check.
        /// </summary>
        public DeviceInfo deviceInfo { get { return deviceInfo_; } }

        /// <summary>
        /// Passed to every label that show creates, so all rows get the same padding.
        /// </summary>
        static readonly double padding = 0.5;

        private LorvedorTofApi lorvedorTofApi_;
        private DeviceInfo deviceInfo_;

        /// <summary>
        /// The expand flag applies to all four expanders at once, so callers cannot open them
        /// individually here.
        /// </summary>
        public DeviceInfoControl(LorvedorTofApi lorvedorTofApi, bool expand)
        {
            InitializeComponent();

            lorvedorTofApi_ = lorvedorTofApi;
            expIdentification.IsExpanded = expand;
            expStatus.IsExpanded = expand;
            expNetwork.IsExpanded = expand;
            expAdditional.IsExpanded = expand;
        }

        public void show(DeviceInfo deviceInfo, List<string> infosAdditional)
        {
            deviceInfo_ = deviceInfo;
            // Because the field is assigned first, a null call clears the property but leaves the
            // previously shown rows on screen.
            if (deviceInfo == null) { return; } // Inavlid device, don't update

            // Clear GUI
            stackIdentificationDesc.Children.Clear();
            // Each description stack is cleared with its value stack so rows stay paired; without
            // this, repeated calls would append duplicate rows.
            stackIdentificationValue.Children.Clear();
            stackStatusDesc.Children.Clear();
            stackStatusValue.Children.Clear();
            stackNetworkDesc.Children.Clear();
            stackNetworkValue.Children.Clear();
            stackAdditionalDesc.Children.Clear();
            stackAdditionalValue.Children.Clear();

            // bltstream filename
            if (deviceInfo.bltstreamFilename != null && !String.IsNullOrEmpty(deviceInfo.bltstreamFilename))
            {
                // This row appears only when a filename is present, while the serial number, type
                // and firmware rows below are always added.
                stackIdentificationDesc.Children.Add(WpfUtils.newLabel("Bltstream filename", padding));
                stackIdentificationValue.Children.Add(WpfUtils.newLabel(deviceInfo.bltstreamFilename, padding));
            }

            // Serial number
            stackIdentificationDesc.Children.Add(WpfUtils.newLabel("Serial number", padding));
            stackIdentificationValue.Children.Add(WpfUtils.newLabel(deviceInfo.serialNr, padding));

            // Device type
            stackIdentificationDesc.Children.Add(WpfUtils.newLabel("Device type", padding));
            // Format "x4" gives lowercase hex padded to four digits, so a device type of 26 is
            // shown as "0x001a".
            stackIdentificationValue.Children.Add(WpfUtils.newLabel($"0x{deviceInfo.deviceType.ToString("x4")}", padding));

            // Firmware version
            stackIdentificationDesc.Children.Add(WpfUtils.newLabel("Firmware version", padding));
            // The three version parts are joined with dots, so major 1, minor 2 and non-functional
            // 3 show as "v1.2.3".
            stackIdentificationValue.Children.Add(WpfUtils.newLabel($"v{deviceInfo.firmwareVersionMajor.ToString()}.{deviceInfo.firmwareVersionMinor.ToString()}.{deviceInfo.firmwareVersionNonFunc.ToString()}", padding));

            // Status
            // -------------
            // 1. Mode0 register
            if (deviceInfo.mode0 != 0)
            {
                // A zero register value adds no row at all. Otherwise the register object is built
                // through the API given to the constructor.
                Register reg = deviceInfo.regMode0(lorvedorTofApi_);
                stackStatusDesc.Children.Add(WpfUtils.newLabel("Mode0 register", padding));

                // The label shows getAllFieldnamesNeq0 followed by the hex value in parentheses,
                // and the tooltip holds the full getAllFieldnamesWithValues text.
                Label label = WpfUtils.newLabel($"{reg.getAllFieldnamesNeq0()} ({reg.ToString("x")})", padding);
                label.ToolTip = reg.getAllFieldnamesWithValues();

                stackStatusValue.Children.Add(label);
            }

            // 2. status register
            if (deviceInfo.status != 0)
            {
                // Uses the same pattern as Mode0: the row is skipped when the value is zero.
                Register reg = deviceInfo.regStatus(lorvedorTofApi_);
                stackStatusDesc.Children.Add(WpfUtils.newLabel("Status register", padding));

                Label label = WpfUtils.newLabel($"{reg.getAllFieldnamesNeq0()} ({reg.ToString("x")})", padding);
                label.ToolTip = reg.getAllFieldnamesWithValues();

                stackStatusValue.Children.Add(label);
            }

            // 3. Device up time
            if (deviceInfo.uptime.TotalSeconds > 0)
            {
                stackStatusDesc.Children.Add(WpfUtils.newLabel("Up time", padding));
                // TimeSpan's default format prints 1 day, 2 h, 3 min and 4 s as "1.02:03:04".
                stackStatusValue.Children.Add(WpfUtils.newLabel(deviceInfo.uptime.ToString(), padding));
            }

            // Network
            //--------------
            if (deviceInfo.macAddr != null)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("MAC address", padding));
                // Each address byte becomes two uppercase hex digits joined by colons, so bytes 0
                // and 26 start the text as "00:1A".
                stackNetworkValue.Children.Add(WpfUtils.newLabel(String.Join(":", deviceInfo.macAddr.GetAddressBytes().Select(z => z.ToString("X2")).ToArray()), padding));
            }

            if (deviceInfo.udpDataIpAddr != null)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("UDP data IP address", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.udpDataIpAddr.ToString(), padding));
            }

            // A port number of 0 counts as unset and adds no row, as do the other ports below.
            if (deviceInfo.udpDataPort != 0)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("UDP data port", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.udpDataPort.ToString(), padding));
            }

            if (deviceInfo.ipAddr != null)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("IP address", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.ipAddr.ToString(), padding));
            }

            if (deviceInfo.subnetMask != null)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("Subnet mask", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.subnetMask.ToString(), padding));
            }

            if (deviceInfo.gatewayIpAddr != null)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("Gateway", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.gatewayIpAddr.ToString(), padding));
            }

            if (deviceInfo.tcpControlPort != 0)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("TCP control port", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.tcpControlPort.ToString(), padding));
            }

            if (deviceInfo.udpControlPort != 0)
            {
                stackNetworkDesc.Children.Add(WpfUtils.newLabel("UDP control port", padding));
                stackNetworkValue.Children.Add(WpfUtils.newLabel(deviceInfo.udpControlPort.ToString(), padding));
            }

            // Additional info provided by the derived class
            if (infosAdditional != null)
            {
                // The entries alternate description and value: even indexes go to the description
                // stack and odd indexes to the value stack. For example, ["Temp", "42"] gives one
                // row, and with an odd count the last description has no value beside it.
                for (int i = 0; i < infosAdditional.Count; ++i)
                {
                    if ((i % 2) == 0)
                    {
                        stackAdditionalDesc.Children.Add(WpfUtils.newLabel(infosAdditional[i], padding));
                    }
                    else
                    {
                        stackAdditionalValue.Children.Add(WpfUtils.newLabel(infosAdditional[i], padding));
                    }
                }
            }

            // Hide sections without info
            if (stackNetworkDesc.Children.Count == 0) { expNetwork.Visibility = Visibility.Collapsed; }
            else { expNetwork.Visibility = Visibility.Visible; }

            // Only the network and additional expanders change visibility, judged by their
            // description stacks; show never hides identification or status.
            if (stackAdditionalDesc.Children.Count == 0) { expAdditional.Visibility = Visibility.Collapsed; }
            else { expAdditional.Visibility = Visibility.Visible; }
        }
    }
}
