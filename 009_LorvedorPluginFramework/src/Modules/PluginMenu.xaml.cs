/*
 * Builds a WPF menu module for a plugin host. The constructor binds a nested Settings object as
 * the DataContext, and callers then build the menu by calling the add methods, which append XAML
 * resources or generated MenuItems to the `menu` control. Generated plugin items carry their
 * plugin Type in Tag, and their click handler passes that Type back to moduleHost_.openPlugin.
 * Device commands run on thread-pool threads so the UI thread is not held during device calls; the
 * register-map save and restore commands also show a wait cursor and report their result through
 * Dispatcher.Invoke.
 */
using ZalneDex;
using JalveTia;
using Lorvedor.PluginFramework.Enums;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Threading;
using Lorvedor.PluginFramework.UserControls;

namespace Lorvedor.PluginFramework.Modules {
	public partial class PluginMenu : Module {
		#region properties
		/// <summary>
		/// The cast only succeeds once the constructor has stored a Settings instance in
		/// base.settings.
		/// </summary>
		public Settings settings { // hide the base member
			get {
				return (Settings)base.settings;
			}
		}
		#endregion
		#region construction

		public PluginMenu(LorvedorTofApi lorvedorTofApi, IModuleHost moduleHost) : base(lorvedorTofApi, moduleHost) {
			InitializeComponent();
			// Must come before the next two lines, because the settings getter reads base.settings
			// and casts it.
			base.settings = new Settings(moduleHost.pluginSettings, lorvedorTofApi.settings);
			DataContext = settings;
			settings.init(new Dictionary<string, object>());
		}
		#endregion

		#region event handler
		protected override void module_Loaded(object sender, RoutedEventArgs e) {
		}

		public override void module_Closing() {
		}
		#endregion

		/// <summary>
		/// Returns null and adds nothing when pluginType is null. A null description falls back to
		/// the type's simple name, so a type named Foo is labelled "Foo".
		/// </summary>
		public MenuItem addMenuItemTool(Type pluginType, String description) {
			if(pluginType == null) {
				return null;
			}
			if(description == null) {
				description = pluginType.Name;
			}
			// The Type is stored in Tag and read back in the handler, so one lambda shape serves
			// every plugin item.
			MenuItem item = WpfUtils.newMenuItem(description, 28, pluginType, (sender, args) => {
				var s = sender as MenuItem;
				moduleHost_.openPlugin((Type)s!.Tag, lorvedorTofApi_, new Dictionary<string, object>());
			});
			menu.Items.Add(item);
			return item;
		}

		public void addConfiguration() {
			menu.Items.Add(FindResource("itemConfiguration"));
		}

		/// <summary>
		/// Builds a "Tools" submenu from Plugin.pluginReps and attaches it only when at least one
		/// item ended up in it.
		/// </summary>
		public void addMenuItemTools() {
			MenuItem itemTools = WpfUtils.newMenuItem("Tools", 28, null, null);
			// add all Plugins to Tools
			foreach(var plugin in Plugin.pluginReps) {
				// A null type or the "---" name marks a separator entry. A Separator is only added
				// after a non-separator item, so leading and repeated separators collapse: entries
				// A, ---, ---, B give A, Separator, B.
				if(plugin.type == null || plugin.displayName == "---") {
					//add separator
					if(itemTools.Items.Count > 0 && !(itemTools.Items.GetItemAt(itemTools.Items.Count-1) is Separator)) {
						itemTools.Items.Add(new Separator());
					}
				} else {
					// Plugins are matched by simple type name here, not by Type identity.
					if((plugin.type.Name == "Evk7512xConfiguration")
					|| (plugin.type.Name == "Discovery")) {
						continue; //they can't be opened again
					}
					MenuItem itemPlugin = WpfUtils.newMenuItem(plugin.displayName, 28, plugin.type, (sender, args) => {
						var s = sender as MenuItem;
						moduleHost_.openPlugin((Type)s!.Tag, lorvedorTofApi_, new Dictionary<string, object>());
					});
					itemTools.Items.Add(itemPlugin);
				}
			}
			if(itemTools.Items.Count > 0) {
				menu.Items.Add(itemTools);
			}
		}

		public void addMenuItemFrameModes() {
			menu.Items.Add(FindResource("itemFrameMode"));
		}
		public void addMenuItemProgramModeIndicator() {
			menu.Items.Add(FindResource("itemProgramMode"));
		}
		public void add(MenuItem menuItem) {
			menu.Items.Add(menuItem);
		}


		/// <summary>
		/// The item's Tag must be a string naming a C.FrameMode member; Enum.Parse throws on any
		/// other text.
		/// </summary>
		private void itemSetFrameMode_Click(object sender, RoutedEventArgs e) {
			C.Status status;
			var si = (MenuItem)sender;
			C.FrameMode frameMode = (C.FrameMode)Enum.Parse(typeof(C.FrameMode), (String)si.Tag);
			// The device call runs off the UI thread; a non-oK status is reported with its value
			// in the text.
			ThreadPool.QueueUserWorkItem((_) => {
				status = lorvedorTofApi_.setFrameMode(frameMode);
				if(status != C.Status.oK) {
					MessageBox.Show(($"BTAsetFrameMode returned: {status}"), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			});
		}

		private void itemShowDeviceInfo_Click(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem((_) => {
				moduleHost_.showDeviceInfo();
			});
		}

		private void itemResetDevice_Click(object sender, RoutedEventArgs e) {
			ThreadPool.QueueUserWorkItem((_) => {
				var status = lorvedorTofApi_.sendReset();
				if(status != C.Status.oK) {
					MessageBox.Show(status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			});
		}

		/// <summary>
		/// Only an explicit Yes continues. The wait cursor is set on the UI thread before queuing,
		/// and both result branches clear it inside Dispatcher.Invoke.
		/// </summary>
		private void itemSaveRegmap_Click(object sender, RoutedEventArgs e) {
			if(MessageBox.Show("Are you sure you want to OVERWRITE any stored register map with the current one?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
				return;
			}
			Mouse.OverrideCursor = Cursors.Wait;
			ThreadPool.QueueUserWorkItem((_) => {
				var status = lorvedorTofApi_.writeRegMapToNvm();
				Dispatcher.Invoke(() => {
					if(status == C.Status.oK) {
						MessageBox.Show("Saved register map to NVM successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
					} else {
						MessageBox.Show($"Error saving register map to NVM: {status}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					Mouse.OverrideCursor = null;
				});
			});
		}

		private void itemRestoreRegmap_Click(object sender, RoutedEventArgs e) {
			// Same confirm, wait-cursor and dispatch sequence as the register map save, but
			// calling restoreDefaultRegMap.
			if(MessageBox.Show("Are you sure you want to DELETE the stored register map?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
				return;
			}
			Mouse.OverrideCursor = Cursors.Wait;
			ThreadPool.QueueUserWorkItem((_) => {
				var status = lorvedorTofApi_.restoreDefaultRegMap();
				Dispatcher.Invoke(() => {
					if(status == C.Status.oK) {
						MessageBox.Show("Restored default register map successfully" +
							Utils.nl + "A reset/power cycle might be necessary", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
					} else {
						MessageBox.Show($"Error restoring default register map: {status}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					Mouse.OverrideCursor = null;
				});
			});
		}

		private void itemRegmapDeviceToFile(object sender, RoutedEventArgs e) {
			// The connection is checked before the file dialog opens, so no dialog is shown when
			// disconnected.
			if(!lorvedorTofApi_.isConnected) {
				MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Lorvedor registers (*.bltreg)|*.bltreg";
			// ShowDialog returns a nullable bool, so the comparison with true also treats null as
			// cancelled.
			if(sfd.ShowDialog() == true) {
				ThreadPool.QueueUserWorkItem((_) => {
					RegistersFromDeviceToFileControl.showInWindow(lorvedorTofApi_, sfd.FileName, 0, int.MaxValue, false);
				});
			}
		}
		private void itemRegmapFileToDevice(object sender, RoutedEventArgs e) {
			if(!lorvedorTofApi_.isConnected) {
				MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// Any result other than OK, including closing the box, aborts before the file dialog.
			if(MessageBox.Show("This is an advanced feature." + Environment.NewLine + "Only use files created by Example Devices Inc or an experienced user!", "Advanced feature", MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK) {
				return;
			}
			OpenFileDialog sfd = new OpenFileDialog();
			sfd.Filter = "Lorvedor registers (*.bltreg)|*.bltreg";
			if(sfd.ShowDialog() == true) {
				ThreadPool.QueueUserWorkItem((_) => {
					RegistersFromFileToDeviceControl.showInWindow(lorvedorTofApi_, sfd.FileName, false);
				});
			}
		}
		private void itemProgramMode_Click(object sender, RoutedEventArgs e) {
			// The Tag string is parsed into ProgramMode and written straight to the host's master
			// settings, with no device call.
			ProgramMode programMode = (ProgramMode)Enum.Parse(typeof(ProgramMode), (String)(sender as MenuItem)!.Tag);
			moduleHost_.masterSettings.programMode = programMode;
		}
		#region Settings
		/// <summary>
		/// collectProperties runs after the base constructor has received both settings sources.
		/// </summary>
		public class Settings : ModuleSettings {
			public Settings(PluginSettings pluginSettings, LorvedorTofApiSettings lorvedorTofApiSettings) : base(pluginSettings, lorvedorTofApiSettings) {
				collectProperties();
			}
		}
		#endregion
	}
}
