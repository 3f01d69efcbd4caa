/*
 * Reads a device's Ethernet settings (device address, subnet mask, gateway, UDP stream address and
 * port) and writes changed values back to it. A worker thread copies the device info into each
 * setting's sourceVal, and the view binds to the settings object's properties. Each Set button
 * sends one sourceVal to the device as register writes on a worker thread. The address drop-downs
 * fill their suggestion lists from local addresses that share the device's subnet, and return
 * without change while no device info is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Threading;
using Lorvedor.Settings;
using Lorvedor.PluginFramework.Modules;
using ZalneDex;
using JalveTia.Classes;

namespace Lorvedor.PluginFramework.Modules
{
	public partial class DeviceEthConfig : Module
	{
		#region Nested Class Settings

		/// <summary>
		/// Each persistent property reads targetVal and passes edits to setTarget of its field,
		/// while readConfigFromDevice and the Set buttons use sourceVal of the same fields.
		/// </summary>
		public class DeviceEthConfigSettings : ModuleSettings
		{
			#region Setters and Getters

			[Persistent]
			public string IpAddrDevice {
				get { return ipAddrDevice.targetVal; }
				set { ipAddrDevice.setTarget(value); }
			}

			[Persistent]
			public string SubnetMask {
				get { return subnetMask.targetVal; }
				set { subnetMask.setTarget(value); }
			}

			[Persistent]
			public string IpAddrStream {
				get { return ipAddrStream.targetVal; }
				set { ipAddrStream.setTarget(value); }
			}

			[Persistent]
			public string PortStream {
				get { return portStream.targetVal; }
				set { portStream.setTarget(value); }
			}

			[Persistent]
			public string GatewayIpAddr {
				get { return gatewayIpAddr.targetVal; }
				set { gatewayIpAddr.setTarget(value); }
			}

			/// <summary>
			/// Not persisted: the value lives only in throughput_ and is handed to setNotPersistent
			/// by reference for assignment.
			/// </summary>
			[NotPersistent]
			public string Throughput {
				get { return throughput_; }
				set { setNotPersistent(ref throughput_, value); }
			}

			#endregion

			#region Fields

			public readonly SettingObjectString<IPAddress> ipAddrDevice	= new SettingObjectString<IPAddress>(null);
			public readonly SettingObjectString<IPAddress> subnetMask	= new SettingObjectString<IPAddress>(null);
			public readonly SettingObjectString<IPAddress> ipAddrStream	= new SettingObjectString<IPAddress>(null);
			/// <summary>
			/// Built with 10002 and the bounds ushort.MinValue + 1 and ushort.MaxValue, that is 1
			/// to 65535; the 0 matches what readConfigFromDevice stores when no device info is
			/// available.
			/// </summary>
			public readonly SettingNumberString<UInt16> portStream		= new SettingNumberString<ushort>(10002, 0, ushort.MinValue +1, ushort.MaxValue);
			public readonly SettingObjectString<IPAddress> gatewayIpAddr= new SettingObjectString<IPAddress>(null);

			private string throughput_	 = "";

			#endregion

			public DeviceEthConfigSettings(IModuleHost moduleHost, string typeName)
				: base(moduleHost, typeName) {
			}
		}

		#endregion

		#region Setters and Getters

		/// <summary>
		/// Hides the base property with a typed view; the cast holds because the constructor
		/// assigns a DeviceEthConfigSettings to the base property.
		/// </summary>
		public new DeviceEthConfigSettings moduleSettings {
			get { return (DeviceEthConfigSettings)base.moduleSettings; }
		}

		#endregion

		#region Fields

		/// <summary>
		/// Result of the last getDeviceInfo call, written on a thread-pool thread and read by the
		/// drop-down handlers; while it is null those handlers return and leave their lists
		/// unchanged.
		/// </summary>
		DeviceInfo deviceInfo_;

		#endregion

		#region Constructor, Init, Shutdown

		public DeviceEthConfig(IModuleHost moduleHost)
			: base(moduleHost) {
			InitializeComponent();
			base.moduleSettings = new DeviceEthConfigSettings(moduleHost, null);
			this.DataContext = moduleSettings;
			moduleSettings.init(new Dictionary<string, object>());

			// The device read is queued on the thread pool, so constructing the module does not
			// wait for the device.
			ThreadPool.QueueUserWorkItem(delegate{
				readConfigFromDevice();
			});
		}

		protected override void module_Loaded(object sender, RoutedEventArgs e) {
		}

		public override void module_Closing() {
		}

		#endregion

		#region Member fuctions

		/// <summary>
		/// When getDeviceInfo returns null, the addresses are set to null and the port to 0, so no
		/// values from an earlier read remain.
		/// </summary>
		private void readConfigFromDevice() {
			deviceInfo_ = lorvedorTofApi.getDeviceInfo();
			if (deviceInfo_ == null) {
				moduleSettings.ipAddrDevice.sourceVal	= null;
				moduleSettings.subnetMask.sourceVal		= null;
				moduleSettings.gatewayIpAddr.sourceVal	= null;
				moduleSettings.ipAddrStream.sourceVal	= null;
				moduleSettings.portStream.sourceVal		= 0;
			} else {
				moduleSettings.ipAddrDevice.sourceVal	= deviceInfo_.ipAddr;
				moduleSettings.subnetMask.sourceVal		= deviceInfo_.subnetMask;
				moduleSettings.gatewayIpAddr.sourceVal	= deviceInfo_.gatewayIpAddr;
				moduleSettings.ipAddrStream.sourceVal	= deviceInfo_.udpDataIpAddr;
				moduleSettings.portStream.sourceVal		= deviceInfo_.udpDataPort;
			}
		}

		#endregion

		#region Event handlers

		private void ipAddrDevice_DropDownOpened(object sender, EventArgs e) {
			if (deviceInfo_ == null)
				return;
			// The typed text is saved and restored at the end, so the user's entry survives
			// rebuilding the item list.
			var itemString = comboIpAddrDevice.Text;
			comboIpAddrDevice.Items.Clear();
			List<IPAddress> noMask;
			List<IPAddress> localIpAddrs = Utils.getLocalIPAddresses(out noMask);
			if (localIpAddrs.Count > 0) {
				foreach (IPAddress ipAddr in localIpAddrs) {
					if (ipAddr.isInSameSubnet(deviceInfo_.ipAddr, deviceInfo_.subnetMask)) {
						var devIpBytes = ipAddr.GetAddressBytes();
						for (byte i=10; i<100; i=(byte)(i+10)) {
							devIpBytes[3] = i;
							var devIpAddr = new IPAddress(devIpBytes);
							comboIpAddrDevice.Items.Add(devIpAddr.ToString());
						}
					}
				}
			}
			comboIpAddrDevice.Text = itemString;
		}

		private void comboIpAddrStream_DropDownOpened(object sender, EventArgs e) {
			if (deviceInfo_ == null)
				return;
			var itemString = comboIpAddrStream.Text;
			comboIpAddrStream.Items.Clear();
			comboIpAddrStream.Items.Add("224.0.0.1");
			List<IPAddress> noMask;
			List<IPAddress> localIpAddrs = Utils.getLocalIPAddresses(out noMask);
			if (localIpAddrs.Count > 0) {
				foreach (IPAddress ipAddr in localIpAddrs) {
					if (ipAddr.isInSameSubnet(deviceInfo_.ipAddr, deviceInfo_.subnetMask)) {
						var devIpBytes = ipAddr.GetAddressBytes();
						for (byte i=1; i<10; i++) {
							devIpBytes[3] = i;
							var devIpAddr = new IPAddress(devIpBytes);
							comboIpAddrStream.Items.Add(devIpAddr.ToString());
						}
						if (!comboIpAddrStream.Items.Contains(ipAddr.ToString()))
							comboIpAddrStream.Items.Add(ipAddr.ToString());
					}
				}
			}
			comboIpAddrStream.Text = itemString;
		}

		private void comboGatewayIpAddr_DropDownOpened(object sender, EventArgs e) {
			if (deviceInfo_ == null)
				return;
			var itemString = comboGatewayIpAddr.Text;
			comboGatewayIpAddr.Items.Clear();
			List<IPAddress> noMask;
			List<IPAddress> localIpAddrs = Utils.getLocalIPAddresses(out noMask);
			if (localIpAddrs.Count > 0) {
				foreach (IPAddress ipAddr in localIpAddrs) {
					if (ipAddr.isInSameSubnet(deviceInfo_.ipAddr, deviceInfo_.subnetMask))
						comboGatewayIpAddr.Items.Add(ipAddr.ToString());
				}
			}
			comboGatewayIpAddr.Text = itemString;
		}

		private void bttnRefresh(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				readConfigFromDevice();
			});
		}

		private void bttnSetIpAddrDevice(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				try {
					byte[] b = (moduleSettings.ipAddrDevice.sourceVal).GetAddressBytes();
					lorvedorTofApi.writeRegister("Eth0Ip0", new double[] {b[2], b[3]});
					lorvedorTofApi.writeRegister("Eth0Ip1", new double[] {b[0], b[1]});
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, "Error");
				}
			});
		}

		private void bttnSetSubnetMask(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				try {
					// Same split as the device address: bytes 2 and 3 go to Eth0Snm0, bytes 0 and
					// 1 go to Eth0Snm1.
					byte[] b = (moduleSettings.subnetMask.sourceVal).GetAddressBytes();
					lorvedorTofApi.writeRegister("Eth0Snm0", new double[] {b[2], b[3]});
					lorvedorTofApi.writeRegister("Eth0Snm1", new double[] {b[0], b[1]});
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, "Error");
				}
			});
		}

		private void bttnSetIpAddrStream(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				try {
					byte[] b = (moduleSettings.ipAddrStream.sourceVal).GetAddressBytes();
					lorvedorTofApi.writeRegister("Eth0UdpStreamIp0", new double[] {b[2], b[3]});
					lorvedorTofApi.writeRegister("Eth0UdpStreamIp1", new double[] {b[0], b[1]});
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, "Error");
				}
			});
		}

		private void bttnSetPortStream(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				try {
					// The port is sent whole as a single register value, for example {10002}.
					lorvedorTofApi.writeRegister("Eth0UdpStreamPort", new double[] {moduleSettings.portStream.sourceVal});
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, "Error");
				}
			});
		}

		private void bttnSetGateway(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem(delegate{
				try {
					byte[] b = (moduleSettings.gatewayIpAddr.sourceVal).GetAddressBytes();
					lorvedorTofApi.writeRegister("Eth0Gateway0", new double[] {b[2], b[3]});
					lorvedorTofApi.writeRegister("Eth0Gateway1", new double[] {b[0], b[1]});
				} catch (Exception ex) {
					MessageBox.Show(ex.Message, "Error");
				}
			});
		}

		#endregion
	}
}
