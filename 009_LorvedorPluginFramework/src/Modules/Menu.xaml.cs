/*
 * Builds a WPF menu bar from XAML resources and registered plugins, and sends menu clicks either
 * to the device API or to the module host. The constructor creates the module's settings and binds
 * the XAML to them. The public add methods append items in whatever order the host calls them, so
 * the host decides the menu's layout. Click handlers parse the clicked item's Tag string into an
 * enum value, then run slow device calls on thread-pool threads and report a non-Ok status in a
 * message box. The register-map save and restore handlers show a wait cursor and clear it back
 * through the Dispatcher.
 */
using Lorvedor.Settings;
using Lorvedor.PluginFramework.Enums;
using JalveTia;
using JalveTia.Classes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static ZalneDex.WpfUtils;
using ZalneDex;
using Status = JalveTia.C.Status;
using FrameMode = JalveTia.C.FrameMode;

namespace Lorvedor.PluginFramework.Modules
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : Module
    {
        /// <summary>
        /// Reads the base-class settings as MenuSettings; the constructor is what stores a
        /// MenuSettings instance there.
        /// </summary>
        public MenuSettings moduleSettings => (MenuSettings)base.moduleSettings;
        public Menu(IModuleHost moduleHost) : base(moduleHost)
        {
            // Loads the XAML, including the resources that the add methods fetch later with
            // FindResource.
            InitializeComponent();

            // Set up settings
            base.moduleSettings = new MenuSettings(moduleHost, GetType().Name);
            // The XAML binds to this settings object; init gets an empty dictionary, so no stored
            // values are passed in from here.
            DataContext = moduleSettings;
            moduleSettings.init(new Dictionary<string, object>());
        }

        /// <summary>
        /// Intentionally empty; the menu is filled only through the public add methods.
        /// </summary>
        protected override void module_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public override void module_Closing()
        {
            // Nothing to do here
        }

        /// <summary>
        /// Menu item to open a plugin
        /// </summary>
        /// <param name="pluginType">Type of the plugin to open</param>
        /// <param name="description">Text oh the MenuItem</param>
        /// <returns>The MenuItem that was created</returns>
        public MenuItem addMenuItemTool(Type pluginType, string description)
        {
            // A null type adds nothing and returns null, so callers must check the result.
            if (pluginType == null)
                return null;

            // With no description, the label falls back to the short type name; for a type named
            // Foo, the item reads "Foo".
            if (description == null)
                description = pluginType.Name;

            // The plugin type is stored in the item's Tag, and the click handler reads it back
            // from there instead of capturing it.
            MenuItem item = newMenuItem(description, 28, pluginType, (sender, args) =>
            {
                MenuItem mi = sender as MenuItem;
                // Each click opens the plugin with a fresh, empty dictionary.
                moduleHost.openPlugin((Type)mi.Tag, lorvedorTofApi, new Dictionary<string, object>());
            });

            menu.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Adds the configuration menu item
        /// </summary>
        public void addConfiguration()
        {
            // FindResource throws if the XAML has no resource with this key.
            menu.Items.Add(FindResource("itemConfiguration"));
        }

        /// <summary>
        /// Adds a menu with plugins that the application has loaded
        /// </summary>
        public void addMenuItemTools()
        {
            // Entries are matched on Type.Name, so a type is hidden by its short class name
            // whatever its namespace.
            string[] noShow = { "Evk7512xConfiguration", "Discovery", "DeviceInfoWindow" };

            // The parent item has no Tag or handler; it only groups the plugin items.
            MenuItem menuTools = newMenuItem("Tools", 28, null, null);

            foreach (var pluginRep in Plugin.pluginReps)
            {
                // An entry with no type, or one whose display name is "---", acts as a separator
                // marker instead of a plugin.
                if (pluginRep.type == null || pluginRep.displayName == "---")
                {
                    // A separator follows only an item that is not one already, so leading and
                    // repeated markers add none.
                    if (menuTools.Items.Count > 0 && !(menuTools.Items.GetItemAt(menuTools.Items.Count - 1) is Separator))
                        menuTools.Items.Add(new Separator());
                    // The marker check comes first, so pluginRep.type is never null in the code
                    // below.
                    continue;
                }

                // Excluded types get no menu item at all.
                if (noShow.Contains(pluginRep.type.Name))
                    continue;

                // Like addMenuItemTool, the plugin type goes in the Tag and each click opens it
                // with an empty dictionary.
                MenuItem item = newMenuItem(pluginRep.displayName, 28, pluginRep.type, (sender, args) =>
                {
                    MenuItem mi = sender as MenuItem;
                    moduleHost.openPlugin((Type)mi.Tag, lorvedorTofApi, new Dictionary<string, object>());
                });
                menuTools.Items.Add(item);
            }
            // The Tools menu is added only if something went into it; if every entry was a marker
            // or excluded, it stays empty and is left out.
            if (menuTools.Items.Count > 0)
                menu.Items.Add(menuTools);
        }

        /// <summary>
        /// Adds both frame mode and channel selection menu items
        /// </summary>
        public void addMenuItemFrameModes()
        {
            // Frame mode is added first, then channel selection, so they appear in that order.
            menu.Items.Add(FindResource("itemFrameMode"));
            menu.Items.Add(FindResource("itemChannelSelection"));
        }

        /// <summary>
        /// Adds the program mode indicator menu item
        /// </summary>
        public void addMenuItemProgramModeIndicator()
        {
            menu.Items.Add(FindResource("itemProgramMode"));
        }

        /// <summary>
        /// Adds a custom MenuItem
        /// </summary>
        /// <param name="menuItem">The MenuItem to add</param>
        public void add(MenuItem menuItem)
        {
            menu.Items.Add(menuItem);
        }

        private void itemSetFrameMode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem fromSender = (MenuItem)sender;
            // The Tag must be a string matching a FrameMode member name; otherwise Enum.Parse
            // throws here on the UI thread, before any work is queued.
            FrameMode frameMode = (FrameMode)Enum.Parse(typeof(FrameMode), (string)fromSender.Tag);

            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Compared to the other methods in this class, BTAsetFrameMode is pretty slow and blocks the UI
                // So we call it in a separate thread

                Status status = lorvedorTofApi.setFrameMode(frameMode);

                // Any status other than Ok is shown along with its name.
                if (status != Status.Ok)
                    MessageBox.Show("BTAsetFrameMode returned: " + status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            });
        }

        private void itemToggleChannel_Click(object sender, RoutedEventArgs e)
        {
            MenuItem fromSender = (MenuItem)sender;
            // Same Tag rule as frame mode, parsed as a ChannelSelection member name.
            ChannelSelection channelSelection = (ChannelSelection)Enum.Parse(typeof(ChannelSelection), (string)fromSender.Tag);

            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    // This call reports failure by throwing, not by returning a Status, so it is
                    // wrapped in try/catch.
                    lorvedorTofApi.toggleChannelSelection(channelSelection);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            });
        }

        private void itemShowDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            // its possible for the device info window to take awhile to open so put it in a separate thread
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The host call runs on a worker thread, so the click handler returns right away.
                moduleHost.showDeviceInfo();
            });
        }

        private void itemDeviceEthConfig(object sender, RoutedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // Also runs on a worker thread, so the click returns without waiting.
                moduleHost.showDeviceEthConfig();
            });
        }

        private void itemResetDevice_Click(object sender, RoutedEventArgs e)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The restore handler calls this method with null sender and args as well, which
                // is fine because neither is used.
                Status status = lorvedorTofApi.sendReset();

                if (status != Status.Ok)
                    MessageBox.Show(status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            });
        }

        private void itemSaveRegmap_Click(object sender, RoutedEventArgs e)
        {
            // Answering No stops here, before anything is written to the device.
            if (MessageBox.Show("Are you sure you want to OVERWRITE any stored register map with the current one?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // The wait cursor stays until the worker clears it after the save finishes.
            Mouse.OverrideCursor = Cursors.Wait;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Status status = lorvedorTofApi.writeRegMapToNvm();

                if (status == Status.Ok)
                    MessageBox.Show("Saved register map to NVM successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    MessageBox.Show("Error saving register map to NVM: " + status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                // OverrideCursor belongs to the UI thread, so the worker resets it through
                // Dispatcher.Invoke.
                Dispatcher.Invoke(() => Mouse.OverrideCursor = null);

            });
        }

        private void itemRestoreRegmap_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to DELETE the stored register map?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            Mouse.OverrideCursor = Cursors.Wait;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Status status = lorvedorTofApi.restoreDefaultRegMap();

                if (status == Status.Ok)
                {
                    // On success, the user can choose to reset the device right away.
                    if (MessageBox.Show("Restored default register map successfully." + Utils.nl + "Do you want to reset the device now?", "Success", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // This queues a separate reset work item; the cursor is cleared next
                        // without waiting for the reset to finish.
                        itemResetDevice_Click(null, null);
                    }
                }
                else
                    MessageBox.Show("Error restoring default register map: " + status.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

                Dispatcher.Invoke(() => Mouse.OverrideCursor = null);

            });
        }

        private void itemRegmapDeviceToFile(object sender, RoutedEventArgs e)
        {
            // The connection is checked before any dialog opens, so no file is chosen while
            // disconnected.
            if (!lorvedorTofApi.isConnected)
            {
                MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Lorvedor registers (*.bltreg)|*.bltreg";

            // ShowDialog returns a nullable bool, so the comparison with true also treats a null
            // result as a cancel.
            if (sfd.ShowDialog() == true)
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    // The worker reads sfd.FileName through the closure; the dialog has already
                    // closed by then.
                    UserControls.RegistersFromDeviceToFileControl.runInWindow(lorvedorTofApi, sfd.FileName, 0, int.MaxValue, false);
                });
        }

        private void itemRegmapFileToDevice(object sender, RoutedEventArgs e)
        {
            if (!lorvedorTofApi.isConnected)
            {
                MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Only OK continues; Cancel or closing the warning abandons the load.
            if (MessageBox.Show("This is an advanced feature." + Environment.NewLine + "Only use files created by Example Devices Ltd or an experienced user!", "Advanced feature",
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning) != MessageBoxResult.OK)
                return;

            var sfd = new OpenFileDialog();
            sfd.Filter = "Lorvedor registers (*.bltreg)|*.bltreg";

            // The copy to the device is queued only after a file has been chosen.
            if (sfd.ShowDialog() == true)
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    UserControls.RegistersFromFileToDeviceControl.runInWindow(lorvedorTofApi, sfd.FileName, false);
                });
        }

        private void itemProgramMode_Click(object sender, RoutedEventArgs e)
        {
            MenuItem from = (MenuItem)sender;
            // The Tag is parsed as a ProgramMode member name and written to the host's shared
            // master settings rather than this module's settings.
            moduleHost.masterSettings.programMode.sourceVal = (ProgramMode)Enum.Parse(typeof(ProgramMode), (string)from.Tag);
        }
    }
}
