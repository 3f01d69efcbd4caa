/*
 * Runs the main window of a camera tool. It reads command-line options and layered settings files,
 * creates the camera API object, and opens tool windows (plugins), either from saved settings or
 * as a single batch worker in production mode. The window is bound to a settings object that
 * serves as DataContext, so most UI state flows through its properties, and two setting-changed
 * handlers react to program mode, device type, verbosity and naming changes. Discovery,
 * connecting, stream playback, frame grabbing and the firewall and IP helpers run their API calls
 * on pool threads and marshal UI work back through the Dispatcher. A background thread pings the
 * device and refreshes the log until closing_ is set; closing saves settings, closes plugins,
 * joins that thread and disconnects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalneDex;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Modules;
using Lorvedor.PluginFramework.UserControls;
using Lorvedor.Settings;
using JalveTia;
using JalveTia.Classes;
using JalveTia.Enums;
using JalveTia.StaticClasses;
using C = JalveTia.C;
using Microsoft.Win32;


namespace Lorvedor.PluginHosts {

using Settings = Lorvedor.Settings.Settings;

/// <summary>
/// Interaction logic for CyveTro.xaml
/// </summary>
public partial class CyveTro : Window, IPluginHost, IModuleHost {

	#region Class data
	/// <summary>
	/// Window settings and DataContext. It stays null when the camera API cannot be created, which
	/// is why the Closing handler checks it before saving.
	/// </summary>
	private CyveTroSettings        cyveTroSettings;
	/// <summary>
	/// Open plugin windows. Every access locks the list itself, because plugins are opened through
	/// the Dispatcher while other threads read the list, and plugin_Closing removes entries.
	/// </summary>
	private readonly List<Plugin>      plugins_               = new List<Plugin>();
	/// <summary>
	/// Fallback plugin list, used when the settings name no plugins or an empty list: a single
	/// Visualizer window.
	/// </summary>
	private readonly static List<Dictionary<string, object>> defaultPlugins = new List<Dictionary<string, object>> {
		new Dictionary<string, object> { {"typeName", "Visualizer"} },
	};

	/// <summary>
	/// These three flags record where the settings came from. They decide whether the About box
	/// opens on first start, and the About box lists them.
	/// </summary>
	private bool                       loadedSettingsFromProgramFolder_;
	private bool                       loadedSettingsFromAppData_;
	private bool                       loadedSettingsFromCmdLine_;
	private Lorvedor.PluginFramework.Modules.Menu menu_;
	/// <summary>
	/// Plugin descriptions opened once the window has loaded. Each dictionary needs a typeName
	/// entry and is handed to the plugin's constructor as its settings.
	/// </summary>
	private List<Dictionary<string, object>> dicsPlugins_;
	private DeviceInfoWindow           deviceInfoWindow_;
	private Window                     deviceEthConfig_;
	private readonly LogLinesHolder    logLinesHolder_ = new LogLinesHolder(300);  // 300 line history
	/// <summary>
	/// Set by infoEventReceiver on an Alive status and cleared by the pinger thread, which blinks
	/// the indicator once for each time it finds the flag set.
	/// </summary>
	private bool                       alive_;
	/// <summary>
	/// Together with sequentialNr_, forms the InstanceId shown in the title. An empty name and -1
	/// mean unknown, and each change to either value recomputes the text.
	/// </summary>
	private string                     cameraName_ = "";
	private int                        sequentialNr_ = -1;
	/// <summary>
	/// Background loop for the ping and the log refresh. It is started in Loaded and joined in
	/// Closing.
	/// </summary>
	private Thread                     pingerLogThread_;
	/// <summary>
	/// True when started with a BatchWorkerTest= or BatchWorkerJob= argument. Settings are then
	/// neither loaded nor saved, discovery is off, only the BatchWorker plugin opens, and the
	/// window closes when its last plugin closes.
	/// </summary>
	private bool                       productionInstance_;
	/// <summary>
	/// Set at the start of window closing, so the pinger loop ends and plugin_Closing does not try
	/// to close the window a second time.
	/// </summary>
	private bool                       closing_;

	#endregion

	/// <summary>
	/// Builds everything before the window is shown: bindings, command-line handling, layered
	/// settings, the camera API and the list of plugins to open. Any exception is shown in a
	/// message box and the window closes. Outside production mode, a valid .bltset on the command
	/// line replaces everything and skips AppData. Otherwise the .bltset beside the executable is
	/// loaded and the AppData copy is merged over it, so AppData values win for keys present in
	/// both.
	/// </summary>
	public CyveTro() {
		try {
			InitializeComponent();

			// Set binding for length/width properties
			this.SetBinding(LeftProperty,        new Binding("PosX")        { Mode = BindingMode.TwoWay });
			this.SetBinding(TopProperty,         new Binding("PosY")        { Mode = BindingMode.TwoWay });
			this.SetBinding(WidthProperty,       new Binding("Width")       { Mode = BindingMode.TwoWay });
			this.SetBinding(HeightProperty,      new Binding("Height")      { Mode = BindingMode.TwoWay });
			this.SetBinding(WindowStateProperty, new Binding("WindowState") { Mode = BindingMode.TwoWay });

			// The title is made from three settings properties joined by the converter, which is
			// given a single space as separator. An example is the window title, then an
			// InstanceId such as (Cam #12), then the version.
			MultiBinding multiBinding = new MultiBinding();
			multiBinding.Converter = new StringConcatConverter(" ");
			multiBinding.Bindings.Add(new Binding("WindowTitle"));
			multiBinding.Bindings.Add(new Binding("InstanceId"));
			multiBinding.Bindings.Add(new Binding("CyveTroVersion"));
			this.SetBinding(TitleProperty, multiBinding);
			
			Plugin.init();

			// Both combo boxes are cleared and then list the enum value names in declaration
			// order.
			comboFrameMode.Items.Clear();
			foreach ( string behavior in Enum.GetNames(typeof(C.FrameMode)) ) {
				comboFrameMode.Items.Add(behavior);
			}
			comboFrameQueueMode.Items.Clear();
			foreach (string behavior in Enum.GetNames(typeof(C.QueueMode))) {
				comboFrameQueueMode.Items.Add(behavior);
			}

			// Skips the executable path. Under a debugger, a non-empty ArgsOverride list replaces
			// the real arguments.
			List<string> args = Environment.GetCommandLineArgs().Skip(1).ToList();
			if ( Debugger.IsAttached && ArgsOverride.argsOverride.Count > 0 )
				args = ArgsOverride.argsOverride;
			// BatchWorkerTest= takes precedence over BatchWorkerJob=. With the test form no config
			// directory is set, while the job form uses "config" when no BatchWorkerConfigDir=
			// argument is given.
			string batchWorkerJob       = args.getFirstMatch(@"(?i)^BatchWorkerTest=", true);
			string batchWorkerConfigDir = null;
			if(batchWorkerJob==null) {
				batchWorkerJob       = args.getFirstMatch(@"(?i)^BatchWorkerJob=", true);
				batchWorkerConfigDir = args.getFirstMatch(@"(?i)^BatchWorkerConfigDir=", true) ?? "config";
			}
			this.productionInstance_ = batchWorkerJob!=null;

			Dictionary<string, object> dicMasterSettings;
			Dictionary<string, object> dicLorvedorTofApiSettings;

			// Production mode starts from empty settings and turns UDP data auto-configuration off
			// in the API settings. No settings file and no AppData copy is read.
			if ( productionInstance_ ) {
				dicMasterSettings = new Dictionary<string, object>();
				dicLorvedorTofApiSettings = new Dictionary<string, object>() {
					{ "ConfigUdpDataAutoConfig", false },
				};
			} else {
				// parameters overrides
				if ( !string.IsNullOrWhiteSpace(args.getFirstMatch(@"(?i)^RestoreDefaultSettings$", false)) ) {
					// RestoreDefaultSettings deletes the AppData copy before anything is loaded,
					// so the program-folder file alone supplies the settings.
					MasterSettings.deleteFromAppData();
				}

				// A .bltset argument is used only if it loads to a non-empty dictionary whose
				// typeName is CyveTro. Otherwise a warning is shown and the program-folder file is
				// used, as if no argument had been given.
				string tmp = args.getFirstMatch(@"(?i)\.bltset$", false);
				if ( tmp != null ) {
					Dictionary<string, object> dicCmdLine = Settings.load(tmp);
					if ( dicCmdLine.Count > 0 ) {
						dicCmdLine.TryGetValue("typeName", out object typeName);
						if ( (string)typeName == "CyveTro" ) {
							loadedSettingsFromCmdLine_ = true;
							dicMasterSettings = dicCmdLine;
						} else {
							MessageBox.Show("The settings file" + Utils.nl + tmp + Utils.nl + "is not a valid settings file for the CyveTro main window", "Invalid command line parameter", MessageBoxButton.OK, MessageBoxImage.Warning);
							dicMasterSettings = loadSettingsFromProgramFolder();
							loadedSettingsFromProgramFolder_ = dicMasterSettings.Count > 0;
						}
					} else {
						MessageBox.Show("The settings file" + Utils.nl + tmp + Utils.nl + "does not exist or is invalid", "Invalid command line parameter", MessageBoxButton.OK, MessageBoxImage.Warning);
						dicMasterSettings = loadSettingsFromProgramFolder();
						loadedSettingsFromProgramFolder_ = dicMasterSettings.Count > 0;
					}

				} else {
					dicMasterSettings = loadSettingsFromProgramFolder();
					loadedSettingsFromProgramFolder_ = dicMasterSettings.Count > 0;
				}

				// AppData values are merged over whatever was loaded, key by key. A command-line
				// file bypasses this step, so it is applied as saved.
				if ( !loadedSettingsFromCmdLine_ ) {
					Dictionary<string, object> dicAppData = MasterSettings.loadFromAppData(this.GetType().Name);
					loadedSettingsFromAppData_ = dicAppData.Count > 0;
					dicMasterSettings.addOrReplace(dicAppData);
				}

				// The API settings are a nested dictionary under LorvedorTofApiSettings, or an
				// empty dictionary when that key is missing.
				dicLorvedorTofApiSettings = Settings.tryGetSetting("LorvedorTofApiSettings", dicMasterSettings, new Dictionary<string, object>());

				// A .bltstream argument discards the stored API settings and replaces them with a
				// stream-file interface pointing at that file. It also forces ConnectAtStartup, so
				// Loaded opens the stream.
				tmp = args.getFirstMatch(@"(?i)\.bltstream$", false);
				if ( tmp != null ) {
					dicLorvedorTofApiSettings = new Dictionary<string, object> {
						{ "ConfigInterfaceType", C.InterfaceType.Bltstream.enumToString() },
						{ "ConfigBltstreamFilename", tmp },
					};
					dicMasterSettings["ConnectAtStartup"] = true;
				}

				// ProgramMode=<name> is parsed case-insensitively against the ProgramMode enum. An
				// unknown name leaves the stored mode as it was and shows a warning.
				tmp = args.getFirstMatch(@"(?i)ProgramMode=", true);
				if ( tmp != null ) {
					if ( Enum.TryParse(tmp, true, out ProgramMode programMode) ) {
						dicMasterSettings["ProgramMode"] = programMode;
					} else {
						MessageBox.Show("The program mode " + tmp + " is not recognized", "Invalid command line parameter", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}

			// LorvedorTofApi
			if ( Debugger.IsAttached ) {
				// Under a debugger this construction is not wrapped, so a failure goes to the
				// outer catch of the constructor rather than to the short message below.
				lorvedorTofApi = new JalveTia.JalveTia(dicLorvedorTofApiSettings);
			} else {
				try {
					lorvedorTofApi = new JalveTia.JalveTia(dicLorvedorTofApiSettings);
				} catch ( Exception ex ) {
					MessageBox.Show("Cannot load LorvedorTofApi! " + (Environment.Is64BitProcess ? "x64" : "x86") + Utils.nlnl + ex.Message + Utils.nlnl + ex.StackTrace);
					// Returning here leaves cyveTroSettings null. cyveTro_Closing checks for
					// null before saving.
					Close();
					return;
				}
			}
			
			// CyveTro settings
			cyveTroSettings = new CyveTroSettings(lorvedorTofApi.lorvedorTofApiSettings, this.GetType().Name);
			// DataContext is set before init, so the bindings made above resolve against this
			// object. Init then fills it from the merged dictionary, and the handler is hooked
			// only after that.
			DataContext = cyveTroSettings;
			cyveTroSettings.init(dicMasterSettings);
			cyveTroSettings.hookSettingChanged(localSettingChangedHandler);
			
			// Production mode ignores stored plugin lists and builds one BatchWorker entry. Job
			// and ConfigDir are added only when they were given.
			if ( productionInstance_ ) {

				cyveTroSettings.DiscoverExpanded    = false;
				cyveTroSettings.DiscoveryEnabled    = false;
				
				dicsPlugins_ = new List<Dictionary<string, object>> { new Dictionary<string, object>() };
				dicsPlugins_[0].Add("typeName", "BatchWorker");
				if ( batchWorkerJob != null )
					dicsPlugins_[0].Add("Job", batchWorkerJob);
				if ( batchWorkerConfigDir != null )
					dicsPlugins_[0].Add("ConfigDir", batchWorkerConfigDir);

			} else {
				// Normal mode reads the PluginsSettings list and falls back to the one-Visualizer
				// default when the key is missing.
				dicsPlugins_ = Settings.tryGetSetting("PluginsSettings", dicMasterSettings, defaultPlugins);
			}

			// LorvedorTofApi handlers
			lorvedorTofApi.deviceFound += deviceFoundReceiver;
			// The API handlers are attached last, after cyveTroSettings and the plugin list exist,
			// because the handlers read and write cyveTroSettings.
			lorvedorTofApi.infoEvent += infoEventReceiver;
			lorvedorTofApi.hookSettingChanged(lorvedorTofApiSettingChangedHandler);
			
		} catch ( Exception ex ) {
			// InnerException may be null. The null-conditional then leaves an empty segment in the
			// message.
			MessageBox.Show("CyveTro constructor " + (Environment.Is64BitProcess ? "x64:" : "x86:") + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
			Close();
		}
	}


	/// <summary>
	/// Runs once the window has loaded. It builds the menu, shows About on a first start, checks
	/// the firewall rules, starts the pinger thread, opens plugins, and optionally connects and
	/// starts discovery. Errors while building the menu are reported but do not stop the steps that
	/// follow.
	/// </summary>
	private void cyveTro_Loaded(object sender, RoutedEventArgs e) {
		try {
			// The menu is created here and added as a child of the main grid. If this throws a
			// ReflectionTypeLoadException, each loader exception is shown in its own message box.
			menu_= new Lorvedor.PluginFramework.Modules.Menu(this);
			menu_.addMenuItemTools();
			menu_.addConfiguration();

			menu_.add(getMenuItemSettings());
			

			menu_.add((MenuItem)FindResource("itemHelp"));

			menu_.addMenuItemProgramModeIndicator();
			gridAll.Children.Add(menu_);
			
		} catch ( ReflectionTypeLoadException ex ) {
			try {
				foreach ( Exception loaderException in ex.LoaderExceptions ) {
					MessageBox.Show(loaderException.Message, "Reflection type load exception");
				}
			} catch ( Exception ex2 ) {
				MessageBox.Show(ex2.Message + Utils.nlnl + ex2.InnerException?.Message + Utils.nlnl + ex2.StackTrace, "Reflection type load exception in exception handler");
			}
		} catch ( Exception ex ) {
			MessageBox.Show("While loading CyveTro:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
		}

		// About is shown when neither AppData nor a command-line file supplied settings and the
		// instance is not in production mode, which is the case on a first start.
		if ( !loadedSettingsFromAppData_ && !loadedSettingsFromCmdLine_ && !productionInstance_ ) {
			itemShowAbout_Click(null, null);
		}

		// Runs on a pool thread and shows a dialog only when rules are missing or blocking.
		firewallPrerequisities();

		// This thread runs until closing_ is set and is joined in cyveTro_Closing.
		pingerLogThread_ = new Thread(pingerLogRunFunction);
		pingerLogThread_.Name = "PingerLog";
		pingerLogThread_.Start();

		try {
			// Plugins are opened from a pool thread, and openPlugins marshals each window creation
			// back to the UI thread. An empty stored list falls back to the default Visualizer.
			if ( dicsPlugins_.Count > 0 ) {
				ThreadPool.QueueUserWorkItem(_ => openPlugins(dicsPlugins_));
			} else {
				ThreadPool.QueueUserWorkItem(_ => openPlugins(defaultPlugins));
			}

			// ConnectAtStartup is consumed here: it is reset to false before the delayed connect,
			// and Closing sets it again from the real connection state. The 1.5 s wait runs on a
			// pool thread, so the UI keeps loading meanwhile.
			if ( cyveTroSettings.ConnectAtStartup && !productionInstance_ ) {
				cyveTroSettings.ConnectAtStartup = false;
				ThreadPool.QueueUserWorkItem(_ => {
					Thread.Sleep(1500);
					try {
						lorvedorTofApi.connect();
					} catch {
						// ok, have been displayed earlier
					}
				});
			}

		} catch ( Exception ex ) {
			MessageBox.Show("While opening plugins:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
		}

		// Reads the stored value through discoveryEnabled.sourceVal. In production mode the
		// constructor set it to false, so discovery stays off.
		if ( cyveTroSettings.discoveryEnabled.sourceVal ) {
			startDiscovery();
		}
	}


	/// <summary>
	/// Settings are persisted first, while the API still reports its connection state, so
	/// ConnectAtStartup records whether to reconnect on the next start. Production instances never
	/// write AppData. Then closing_ is set before the plugins close, so plugin_Closing does not
	/// call Close on this window again.
	/// </summary>
	private void cyveTro_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
		if ( cyveTroSettings != null && !this.productionInstance_ ) {
			cyveTroSettings.ConnectAtStartup = !lorvedorTofApi.isDisconnected;
			cyveTroSettings.saveToAppData();
		}

		closing_ = true;
		closePlugins();
		deviceInfoWindow_?.Close();
		deviceEthConfig_?.Close();
		// Join returns once the pinger loop finishes its current pass and sees closing_ set.
		pingerLogThread_?.Join();

		// Null when the API could not be created in the constructor.
		if ( lorvedorTofApi != null ) {
			lorvedorTofApi.infoEvent -= infoEventReceiver;
			try {
				lorvedorTofApi.disconnect();
			} catch ( Exception ex ) {
				MessageBox.Show(ex.Message, "Error disconnecting", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}


	/// <summary>
	/// Reacts to program mode changes. Any mode other than Expert collapses the config section,
	/// gives the whole height to the config row and sets the log row to 0. Expert splits the two
	/// rows 3:1. Dispatcher.Invoke lets the change come from any thread.
	/// </summary>
	private void localSettingChangedHandler(string key, object value) {
		switch ( key ) {
		case "ProgramMode":
			if ( (ProgramMode)value != Lorvedor.PluginFramework.Enums.ProgramMode.Expert ) {
				cyveTroSettings.ConfigSettingsExpanded = false;
				this.Dispatcher.Invoke(() => {
					rowConfig.Height = new GridLength(1, GridUnitType.Star);
					rowLog.Height = new GridLength(0);
				});
			} else {
				this.Dispatcher.Invoke(() => {
					rowConfig.Height = new GridLength(3, GridUnitType.Star);
					rowLog.Height = new GridLength(1, GridUnitType.Star);
				});
			}
			break;
		}
	}



	/// <summary>
	/// Handles changes to API settings. The work for a device type change is pushed to a pool
	/// thread.
	/// </summary>
	private void lorvedorTofApiSettingChangedHandler(string key, object value) {
		switch ( key ) {
		case "ConnectionState":     _ = (ConnectionState)value; break;
		// For two specific device types, reads the Mode0 register, ORs in 0x40 and writes it back
		// on a pool thread, then logs whether this succeeded. Other device types are left alone.
		case "DeviceType":
			if ( lorvedorTofApiSettings.DeviceType == 12782 || lorvedorTofApiSettings.DeviceType == 13038 ) {
				ThreadPool.QueueUserWorkItem(_ => {
					try {
						Register statusRegister = lorvedorTofApi.readRegister("Mode0");
						statusRegister.rawValue |= 0x40;
						statusRegister.write();
						logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " ".PadRight(17) + "Cleared status register");
					} catch {
						logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " ".PadRight(17) + "Failed to clear status register");
					}
				});
			}
			break;
		// Verbosity is forwarded to the device register only while connected, and a failed write
		// is ignored.
		case "ConfigVerbosity":
			byte value2 = (byte)value;
			if ( !lorvedorTofApi.isDisconnected ) {
				try {
					lorvedorTofApi.writeRegister("InfoEventVerbosity", value2);
				} catch {
				}
			}
			break;
		// Name and number are combined into InstanceId, which appears in the window title. Name
		// Cam with number 12 gives (Cam #12), number only gives (#12), name only gives (Cam), and
		// neither gives an empty string. A number counts only when it is greater than 0.
		case "CameraName":
			cameraName_ = (string)value;
			if ( !string.IsNullOrWhiteSpace(cameraName_) && sequentialNr_ > 0 ) {
				masterSettings.InstanceId = $"({cameraName_} #{sequentialNr_})";
			} else if ( sequentialNr_ > 0 ) {
				masterSettings.InstanceId = $"(#{sequentialNr_})";
			} else if ( !string.IsNullOrWhiteSpace(cameraName_) ) {
				masterSettings.InstanceId = $"({cameraName_})";
			} else {
				masterSettings.InstanceId = "";
			}
			break;
		// Same formatting as for CameraName, using the stored name with the new number.
		case "SequentialNr":
			sequentialNr_ = (int)value;
			if ( !string.IsNullOrWhiteSpace(cameraName_) && sequentialNr_ > 0 ) {
				masterSettings.InstanceId = $"({cameraName_} #{sequentialNr_})";
			} else if ( sequentialNr_ > 0 ) {
				masterSettings.InstanceId = $"(#{sequentialNr_})";
			} else if ( !string.IsNullOrWhiteSpace(cameraName_) ) {
				masterSettings.InstanceId = $"({cameraName_})";
			} else {
				masterSettings.InstanceId = "";
			}
			break;

		}
	}


	/// <summary>
	/// Lets other code hook and unhook the window settings' change events through the host.
	/// </summary>
	public void hookSettingChanged(SettingChangedDelegate settingChanged) {
		cyveTroSettings.hookSettingChanged(settingChanged);
	}
	public void unhookSettingChanged(SettingChangedDelegate settingChanged) {
		cyveTroSettings.unhookSettingChanged(settingChanged);
	}

	/// <summary>
	/// Loads the .bltset next to the executable with the same base name, so CyveTro.exe gives
	/// CyveTro.bltset. Callers treat an empty result as "not loaded".
	/// </summary>
	public Dictionary<string, object> loadSettingsFromProgramFolder() {
		string path = Os.getFolderAndFilename(Assembly.GetAssembly(this.GetType()));
		path = path.Replace(".exe", ".bltset");
		return Settings.load(path);
	}
	

	#region Window loading and closing
	/// <summary>
	/// The explicit IModuleHost events forward to the Window's own Activated and Deactivated
	/// events.
	/// </summary>
	event EventHandler IModuleHost.Activated {
		add { Activated += value; }
		remove { Activated -= value; }
	}
	event EventHandler IModuleHost.Deactivated {
		add { Deactivated += value; }
		remove { Deactivated -= value; }
	}

	/// <summary>
	/// Both are empty, so the main window does nothing when asked to close or clone a module.
	/// </summary>
	public void closeModule(Lorvedor.PluginFramework.Module module) {}
	public void cloneModule(Lorvedor.PluginFramework.Module module) {}

	#endregion
		
	#region IPluginHost implementation
	/// <summary>
	/// The window is its own plugin host and module host, and masterSettings exposes
	/// cyveTroSettings.
	/// </summary>
	public IPluginHost pluginHost { get { return this; } }
	public IModuleHost moduleHost { get { return this; } }
	/// <summary>
	/// A get-only property assigned once in the constructor. It stays null if that assignment
	/// failed.
	/// </summary>
	public JalveTia.LorvedorTofApi lorvedorTofApi { get; }
	public JalveTia.LorvedorTofApiSettings lorvedorTofApiSettings { get { return lorvedorTofApi.lorvedorTofApiSettings; } }
	public MasterSettings masterSettings { get { return cyveTroSettings; } }

	/// <summary>
	/// Reuses the existing device info window and refreshes it first. When there is none yet, or it
	/// has been closed, the call throws and the catch creates a new window. Runs through
	/// BeginInvoke, so it can be called from any thread.
	/// </summary>
	public void showDeviceInfo() {
		Dispatcher.BeginInvoke(new Action(() => {
			try {
				deviceInfoWindow_.bttnRefresh_Click(null, null);
				deviceInfoWindow_.Show();
				deviceInfoWindow_.Activate();
			} catch {
				deviceInfoWindow_ = new DeviceInfoWindow(this, new Dictionary<string, object>());
				deviceInfoWindow_.Show();
				deviceInfoWindow_.Activate();
			}
		}));
	}

	/// <summary>
	/// Same reuse-or-recreate pattern: the first call hits a null field, and the catch builds a
	/// plain window sized to its DeviceEthConfig content.
	/// </summary>
	public void showDeviceEthConfig() {
		Dispatcher.BeginInvoke(new Action(() => {
			try {
				deviceEthConfig_.Show();
				deviceEthConfig_.Activate();
			} catch {
				deviceEthConfig_ = new Window();
				deviceEthConfig_.Title = "Device Ethernet configuration";
				deviceEthConfig_.SizeToContent = SizeToContent.WidthAndHeight;
				deviceEthConfig_.Content = new DeviceEthConfig(this);
				deviceEthConfig_.Show();
				deviceEthConfig_.Activate();
			}
		}));
	}
	
	/// <summary>
	/// Opens or reuses a plugin window of the given type on the UI thread. If a plugin of that type
	/// is open and asks to be brought to front, the last such instance found is reused. Otherwise a
	/// new one is created through its (host, settings dictionary) constructor and registered.
	/// Returns the window, or null when the type is missing or construction fails.
	/// </summary>
	public object openPlugin(Type type, object lorvedorTofApi, Dictionary<string, object> dicParent) {
		try {
			if ( type == null ) {
				MessageBox.Show("The requested plugin is not included in this release", "Plugin not found", MessageBoxButton.OK, MessageBoxImage.Warning);
				return null;
			}

			Plugin plugin = findPlugin(type.Name, out int count);
			if ( plugin==null || !plugin.bringToFrontInsteadOfNewInstance ) {
				try {
					plugin = (Plugin)Activator.CreateInstance(type, this, dicParent);
				} catch ( Exception ex ) {
					MessageBox.Show(ex.Message + Utils.nlnl + ex.StackTrace, "Error opening plugin " + type.Name, MessageBoxButton.OK, MessageBoxImage.Error);
					return null;
				}

				// BatchWorker windows are tracked in plugins_, but their settings are not added to
				// PluginsSettings, the list that getSelectedRoi and the saved settings read.
				lock ( plugins_ ) {
					plugins_.Add(plugin);
					if ( type.Name != "BatchWorker" ) {
						cyveTroSettings.PluginsSettings.Add(plugin.pluginSettings);
					}
				}
			}
				
			if ( plugin==null ) {
				// this cannot happen, just to make compiler warning disappear
				MessageBox.Show("unreachable: plugin is null in openPlugin");
				return null;
			}

			// A reused window that is minimized is restored before Show and Activate bring it
			// forward.
			if ( plugin.WindowState == WindowState.Minimized ) {
				plugin.WindowState = WindowState.Normal;
			}

			try {
				plugin.Show();
				plugin.Activate();
			} catch ( Exception ex ) {
				MessageBox.Show(ex.Message + Utils.nlnl + ex.StackTrace, "Error opening plugin", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			return plugin;

		} catch ( Exception ex ) {
			MessageBox.Show("openPlugin:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message + Utils.nlnl + ex.StackTrace);
			return null;
		}
	}

	/// <summary>
	/// Returns the first valid Roi found in the plugin settings, in the order they were added, or
	/// null if none has one.
	/// </summary>
	public Roi getSelectedRoi() {
		foreach ( PluginSettings ps in pluginHost.masterSettings.PluginsSettings ) {
			if ( ps.containsKey("Roi") ) {
				Roi roi = ps.get("Roi") as Roi;
				if ( roi != null && roi.isValid ) {
					return roi;
				}
			}
		}
		return null;
	}
	#endregion
	

	#region open/close related
	/// <summary>
	/// Can run on any thread. Each entry with a typeName is resolved to a plugin type. Known types
	/// are opened asynchronously on the UI thread, with the entry itself as the plugin's settings
	/// dictionary. Unknown names show a warning, and entries without a typeName are skipped.
	/// </summary>
	private void openPlugins(List<Dictionary<string, object>> dicList) {
		foreach ( Dictionary<string, object> dicPlugin in dicList ) {
			dicPlugin.TryGetValue("typeName", out object type);
			if ( type != null ) {
				Type pluginType = Plugin.getPluginType((string)type);
				if ( pluginType != null ) {
					// check for null is not really necessary as it is checked again in Openplugin
					this.Dispatcher.BeginInvoke(new Action(() => openPlugin(pluginType, lorvedorTofApi, dicPlugin)));
				} else {
					MessageBox.Show("The tool window is unknown: " + Utils.nl + type, "Invalid Parameter", MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}
	}
	
	/// <summary>
	/// Copies the list under the lock and closes the windows outside it, so the list can change
	/// while windows close without breaking the loop.
	/// </summary>
	private void closePlugins() {
		Plugin[] plugins;
		lock ( plugins_ ) {
			plugins = plugins_.ToArray();
		}

		foreach(Plugin plugin in plugins) {
			try {
				plugin.Close();
			} catch ( Exception ex ) {
				MessageBox.Show("Could not close window" + Utils.nlnl + ex.Message);
			}
		}
	}

	/// <summary>
	/// Collects errors from the window settings, the API settings and, when includePlugins is true,
	/// each open plugin. The result is true if any of them reports an error, and all their messages
	/// are appended to errors.
	/// </summary>
	public bool hasError(out List<string> errors, bool includePlugins) {
		bool hasError = cyveTroSettings.hasError(out errors);
		hasError |= lorvedorTofApi.lorvedorTofApiSettings.hasError(out List<string> errors_);
		errors.AddRange(errors_);

		if ( includePlugins ) {
			lock ( plugins_ ) {
				foreach ( Plugin plugin in plugins_ ) {
					hasError |= plugin.hasError(out errors_);
					errors.AddRange(errors_);
				}
			}
		}

		return hasError;
	}


	/// <summary>
	/// Replaces the whole session with the given settings dictionary, in this order: disconnect and
	/// abort on failure, close plugins, clear AppData, merge the window and API settings, reopen
	/// plugins, and connect after 500 ms when the new settings ask for it. AppData is cleared
	/// entirely or only for the plugin types in the new list.
	/// </summary>
	public void setSettings(Dictionary<string, object> dic, bool deleteAllSettingsInAppData) {
		try {
			lorvedorTofApi.disconnect();
		} catch ( Exception ex ) {
			MessageBox.Show("Failed to disconnect, aborting settings operation:" + Utils.nl + ex.Message, "Error disconnecting", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		closePlugins();

		// Falls back to the default Visualizer when the dictionary has no PluginsSettings.
		var dicsPlugins = Settings.tryGetSetting("PluginsSettings", dic, defaultPlugins);

		// reset settings in AppData
		if ( deleteAllSettingsInAppData ) {
			MasterSettings.deleteFromAppData();
		} else {
			// Only the AppData entries of plugin types in the new list are deleted, and other
			// stored files remain.
			foreach(var dicPlugin in dicsPlugins) {
				dicPlugin.TryGetValue("typeName", out object type);
				if ( type != null ) {
					MasterSettings.deleteFromAppData((string)type);
				}
			}
		}

		// apply values from dictionaries
		cyveTroSettings.addOrReplace(dic);
		// The nested LorvedorTofApiSettings dictionary, or an empty one, is merged into the live
		// API settings.
		var dicLorvedorTofApiSettings = Settings.tryGetSetting("LorvedorTofApiSettings", dic, new Dictionary<string, object>());
		lorvedorTofApiSettings.addOrReplace(dicLorvedorTofApiSettings);

		// restart plugins
		openPlugins(dicsPlugins);
		// As at startup, the flag is reset before connecting, so it triggers only once.
		if ( cyveTroSettings.ConnectAtStartup ) {
			// run asynchronously, open a short delay for the status event
			cyveTroSettings.ConnectAtStartup = false;
			ThreadPool.QueueUserWorkItem(_ => {
				Thread.Sleep(500);
				try {
					lorvedorTofApi.connect();
				} catch {
					// ok, have been displayed earlier
				}
			});
		}
	}

	/// <summary>
	/// Called when a plugin window closes. It removes the window and its settings from the tracked
	/// lists. A production instance closes itself when its last plugin is gone, unless the main
	/// window is already closing.
	/// </summary>
	public void plugin_Closing(Plugin plugin) {
		lock ( plugins_ ) {
			cyveTroSettings.PluginsSettings.Remove(plugin.pluginSettings);
			plugins_.Remove(plugin);
		}
		if ( productionInstance_ && !closing_ && plugins_.Count==0 ) {
			try {
				Close();
			} catch ( Exception ) {
				// if closing of plugin is triggered by closing the main window
			}
		}
	}

	/// <summary>
	/// Alive statuses only set the blink flag and are not logged. Runtime errors also open a
	/// message box on a pool thread, except in production mode, so the caller is not blocked. Every
	/// other status becomes a log line: the time to tenths of a second, the status name padded to
	/// 17 characters, then the message.
	/// </summary>
	public void infoEventReceiver(C.Status status, string msg) {
		if ( status == C.Status.Alive ) {   
			alive_ = true;
			return;
		} else if ( status == C.Status.RuntimeError ) {       // exceptions
			if ( !productionInstance_)
				ThreadPool.QueueUserWorkItem(_ => {
					MessageBox.Show(msg, "Error in BTAopen()", MessageBoxButton.OK, MessageBoxImage.Information);
				});
		}
		logLinesHolder_.addLine(DateTime.Now.ToString("HH:mm:ss.f") + " " + status.ToString().PadRight(17) + " " + msg);
	}
	#endregion

	#region Discovery
	/// <summary>
	/// open dropped settings-file.
	/// </summary>
	private void Window_Drop(object sender, DragEventArgs e) {
		// Note that you can have more than one file.
		if ( e.Data.GetDataPresent(DataFormats.FileDrop) ) {
			// Only the first dropped file is used. A .bltstream file switches the interface to
			// stream playback, saves to AppData outside production mode and connects. A .bltset
			// file replaces the session through setSettings. Any other file is ignored, and the
			// extension checks are case-sensitive.
			string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
			if ( files.Length==0 )
				return;
			
			if ( files[0].EndsWith(".bltstream") ) {
				lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Bltstream;
				lorvedorTofApiSettings.configBltstreamFilename.sourceVal = files[0];
				if ( !productionInstance_ ) {
					cyveTroSettings.saveToAppData();
				}
				try {
					lorvedorTofApi.connect();
				} catch {
					// ok, have been displayed earlier
				}
			} else if ( files[0].EndsWith(".bltset") ) {
				var dic = Settings.load(files[0]);
				if ( dic.Count == 0 ) {
					MessageBox.Show("Error reading settings from " + Utils.nl + files[0], "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				setSettings(dic, false);
			}
		}
	}

	/// <summary>
	/// Starts forward playback. When the speed is 0 or negative it writes the remembered pre-pause
	/// speed, and an already positive speed is left as it is.
	/// </summary>
	private void bttnStreamControlPlay_Click(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				if ( lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamAutoPlaybackSpeed <= 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal);
				}
			} catch ( Exception ex ) {
				MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}
	/// <summary>
	/// Mirror of Play: a speed of 0 or more becomes the negated remembered speed, so reverse
	/// playback runs at the same magnitude.
	/// </summary>
	private void bttnStreamControlPlayRev_Click(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				if ( lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamAutoPlaybackSpeed >= 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", -lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal);
				}
			} catch ( Exception ex ) {
				MessageBox.Show("Error getting playback speed: " + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}
	/// <summary>
	/// Writes speed 0. Play and Play-reverse later restore from the remembered speed.
	/// </summary>
	private void bttnStreamControlPause_Click(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", 0.0);
			} catch ( Exception ex ) {
				MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}

	/// <summary>
	/// Steps back by one hundredth of the total frame count, but at least 5 frames: 2000 frames
	/// gives 20 and 300 frames gives 5. The wait cursor is reset through the Dispatcher because the
	/// write runs on a pool thread, and write errors are ignored.
	/// </summary>
	private void bttnStreamControlPrevM_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		Mouse.OverrideCursor = Cursors.Wait;

		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamPosIncrement", -(long)Math.Max(5, lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamTotalFrameCount / 100));
			} catch { }
			this.Dispatcher.BeginInvoke(new Action(() => {
				Mouse.OverrideCursor = null;
			}));
		});
	}

	/// <summary>
	/// Single-frame steps write a relative position increment of -1 here and +1 in Next.
	/// </summary>
	private void bttnStreamControlPrev_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamPosIncrement", -1);
			} catch { }
		});
	}

	private void bttnStreamControlNext_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamPosIncrement", 1);
			} catch { }
		});
	}

	/// <summary>
	/// Forward counterpart of PrevM, with the same step size.
	/// </summary>
	private void bttnStreamControlNextM_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		Mouse.OverrideCursor = Cursors.Wait;

		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamPosIncrement", Math.Max(5, lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamTotalFrameCount / 100));
			} catch { }
			this.Dispatcher.BeginInvoke(new Action(() => {
				Mouse.OverrideCursor = null;
			}));
		});
	}

	/// <summary>
	/// Moves the playback speed one entry down the autoPlayBackSpeeds_ table and keeps the
	/// direction. At 1x (index 8) it writes 0.75, and at -0.5 (index 6) it writes -0.25. With the
	/// speed at 0 nothing is written to the device, and only the remembered pre-pause speed moves
	/// down.
	/// </summary>
	private void bttnStreamControlSlower_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		// on auto pause (=0), this function starts replay again
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				float oldRaw = lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamAutoPlaybackSpeed;
				float oldAbs = (float)Math.Round(Math.Abs(oldRaw), 3);
				if ( oldAbs == 0 )
					oldAbs = lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal;
				// The lookup uses exact float equality, so the stored speed must be rounded to three
				// decimals first. For example, 0.2500001 becomes 0.25 and is found at index 5.
				// A speed not in the table still misses, and a miss falls back to
				// index 8 (1x).
				int idx = Array.IndexOf(autoPlayBackSpeeds_, Math.Abs(oldAbs));
				if ( idx <= 0 || idx >= autoPlayBackSpeeds_.Length ) idx = 8;

				if ( oldRaw > 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", autoPlayBackSpeeds_[idx - 1]);
				} else if ( oldRaw < 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", -autoPlayBackSpeeds_[idx - 1]);
				}

				// The remembered speed is updated in every branch, including the paused one, so
				// the next Play uses the new step.
				lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal = autoPlayBackSpeeds_[idx - 1];
			} catch ( Exception ex ) {
				MessageBox.Show("Error getting/setting playback speed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}

	/// <summary>
	/// Moves one entry up the table and keeps the direction. At 1x (index 8) it writes 1.25, and
	/// 0.25 becomes 0.5. A speed not found in the table falls back to index 8, so 1.25 is written.
	/// With the speed at 0, only the remembered speed changes.
	/// </summary>
	private void bttnStreamControlFaster_Click(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		// on auto pause (=0), this function starts replay again
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				float oldRaw = lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamAutoPlaybackSpeed;
				// Rounding to three decimals lets the exact float lookup in the table find values
				// such as 0.2500001.
				float oldAbs = (float)Math.Round(Math.Abs(oldRaw), 3);
				if ( oldAbs == 0 )
					oldAbs = lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal;
				int idx = Array.IndexOf(autoPlayBackSpeeds_, Math.Abs(oldAbs));
				if ( idx < 0 || idx >= autoPlayBackSpeeds_.Length - 1 ) idx = 8;

				if ( oldRaw > 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", autoPlayBackSpeeds_[idx + 1]);
				} else if ( oldRaw < 0 ) {
					lorvedorTofApi.writeRegister("LorvedorStreamAutoPlaybackSpeed", -autoPlayBackSpeeds_[idx + 1]);
				}

				lorvedorTofApi.lorvedorTofApiSettings.lorvedorStreamAutoPlaybackSpeedBeforePause.sourceVal = autoPlayBackSpeeds_[idx + 1];
			} catch ( Exception ex ) {
				MessageBox.Show("Error getting playback speed: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}
	
	/// <summary>
	/// Wheel up steps faster and wheel down steps slower. Handled stops the event from being
	/// processed further.
	/// </summary>
	private void lbStreamSpeed_MouseWheel(object sender, MouseWheelEventArgs e) {
		if ( e.Delta > 0 ) {
			bttnStreamControlFaster_Click(null, null);
		} else if ( e.Delta < 0 ) {
			bttnStreamControlSlower_Click(null, null);
		}
		e.Handled = true;
	}

	/// <summary>
	/// The slider value is read on the UI thread before queueing. The absolute position is written
	/// only when the drag ends, not on every move.
	/// </summary>
	private void sliderStreamControl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
		if ( !lorvedorTofApi.isConnected )
			return;
		double pos = sliderStreamControl.Value;
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.writeRegister("LorvedorStreamPos", pos);
			} catch { }
		});
	}

	/// <summary>
	/// When the input opens, it is filled with the current position shown 1-based, so internal
	/// frame 0 appears as 1.
	/// </summary>
	private void streamPosInputInput_Opened(object sender, RoutedEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		Mouse.OverrideCursor = Cursors.Wait;

		ThreadPool.QueueUserWorkItem(_ => {
			try {
				cyveTroSettings.StreamPosInput = (lorvedorTofApi.lorvedorTofApiSettings.LorvedorStreamPos + 1).ToString();
			} catch {
			}
			this.Dispatcher.BeginInvoke(new Action(() => {
				Mouse.OverrideCursor = null;
			}));
		});
	}

	/// <summary>
	/// On Enter, the typed 1-based number is converted back to 0-based and clamped at 0: typing 10
	/// writes 9, and typing 0 writes 0. Text that does not parse is ignored.
	/// </summary>
	private void streamPosInput_KeyDown(object sender, KeyEventArgs e) {
		if ( !lorvedorTofApi.isConnected ) {
			MessageBox.Show("Not connected", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			return;
		}

		if ( e.Key == Key.Enter || e.Key == System.Windows.Input.Key.Return ) {
			bool ok = double.TryParse(cyveTroSettings.StreamPosInput, out double pos);
			if ( ok ) {
				Mouse.OverrideCursor = Cursors.Wait;
				ThreadPool.QueueUserWorkItem(_ => {
					pos = Math.Max(0, pos-1);
					try {
						lorvedorTofApi.writeRegister("LorvedorStreamPos", pos);
					} catch { }
					this.Dispatcher.BeginInvoke(new Action(() => {
						Mouse.OverrideCursor = null;
					}));
				});
			}
		}
	}
	
	/// <summary>
	/// Chooses by the stored discoveryEnabled value. The start and stop methods disable the button
	/// until the pool thread has switched discovery.
	/// </summary>
	private void toggleDiscovery_Click(object sender, RoutedEventArgs e) {

		if ( cyveTroSettings.discoveryEnabled.sourceVal ) {
			
			stopDiscovery();
			
		} else {
			
			startDiscovery();
			
		}
	}


	/// <summary>
	/// Clears earlier results and shows the troubleshooting hint until a device is found.
	/// enableDiscovery runs on a pool thread, and the settings are switched to the running state
	/// after it returns.
	/// </summary>
	private void startDiscovery() {
		cyveTroSettings.DiscoveryButtonEnabled = false;
		stackDic.Children.Clear();
		cyveTroSettings.DiscoveryStatusText = "No Device disovered via Ethernet";
		cyveTroSettings.TroubleshootVisibility = Visibility.Visible;
		ThreadPool.QueueUserWorkItem(_ => {
			lorvedorTofApi.enableDiscovery();
			cyveTroSettings.DiscoveryEnabled = true;
			cyveTroSettings.DiscoveryButtonText = "Stop discovery";
			cyveTroSettings.DiscoveryButtonEnabled = true;
		});
	}

	/// <summary>
	/// Disables discovery on a pool thread, then marks it stopped and re-enables the button.
	/// </summary>
	private void stopDiscovery() {
		cyveTroSettings.DiscoveryButtonEnabled = false;
		ThreadPool.QueueUserWorkItem(_ => {
			lorvedorTofApi.disableDiscovery();
			cyveTroSettings.DiscoveryEnabled = false;
			cyveTroSettings.DiscoveryButtonText = "Restart discovery";
			cyveTroSettings.DiscoveryButtonEnabled = true;
		});
	}

	/// <summary>
	/// Called in a worker thread
	/// </summary>
	/// <param name="deviceInfo"></param>
	private void deviceFoundReceiver(DeviceInfo deviceInfo) {

		// Any found device replaces the status text and hides the troubleshooting hint.
		cyveTroSettings.DiscoveryStatusText = "Devices discovered via Ethernet:";
		cyveTroSettings.TroubleshootVisibility = Visibility.Collapsed;
		string buttonText = $"{deviceInfo.deviceName} #{deviceInfo.sequentialNr} ({deviceInfo.interfaceType})";

		// Locking stackDic serializes calls from several worker threads, and Invoke runs both the
		// check and the insert on the UI thread. An entry counts as a duplicate when the device
		// type, sequential number, IP and MAC match and the pon values match or either is null.
		// The return then leaves only the lambda and adds nothing.
		lock (stackDic) {
			this.Dispatcher.Invoke(() => {
				foreach (var child in stackDic.Children) {
					DeviceInfo di = (DeviceInfo)((DockPanel)child).Tag;
					bool ponOk = Equals(di.pon, deviceInfo.pon) || di.pon==null || deviceInfo.pon==null;

					if (di.deviceType == deviceInfo.deviceType && ponOk && di.sequentialNr == deviceInfo.sequentialNr && Equals(deviceInfo.ipAddr, di.ipAddr) && Equals(deviceInfo.macAddr, di.macAddr)) {
						// result already is stored
						return;
					}
				}
				TextBlock textblock = new TextBlock();
				textblock.Text = buttonText;
				textblock.Style = (Style)Resources["styleTextBlockMedium"];

				// Each entry is a DockPanel tagged with the DeviceInfo. It holds an expander with
				// device details on the left and a Connect button, also tagged, on the right. The
				// duplicate check reads the panel tag and the connect handler reads the button
				// tag.
				DeviceInfoControl supi = new DeviceInfoControl(lorvedorTofApi, true);
				supi.show(deviceInfo, null);
				supi.Margin = new Thickness(15, 0, 0, 0);
				Expander expander = new Expander();
				expander.Header = textblock;
				expander.Content = supi;

				Button button = new Button();
				button.MinWidth = 84;
				button.MinHeight = 30;
				button.VerticalAlignment = VerticalAlignment.Top;
				button.HorizontalAlignment = HorizontalAlignment.Right;
				button.Margin = new Thickness(0, 5, 0, 5);
				button.Content = "Connect";
				button.Tag = deviceInfo;
				button.Click += bttnConnectDiscovered_Click;

				DockPanel dockPanel = new DockPanel();
				dockPanel.Tag = deviceInfo;

				DockPanel.SetDock(expander, Dock.Left);
				dockPanel.Children.Add(expander);
				DockPanel.SetDock(button, Dock.Right);
				dockPanel.Children.Add(button);

				stackDic.Children.Add(dockPanel);
			});
		}
	}

	/// <summary>
	/// Configures the API from a discovered device and connects, all on a pool thread. Ethernet
	/// devices need a local adapter in the device's subnet, USB and P100 devices are selected by
	/// serial number, and other types are refused. Outside production mode, settings are saved to
	/// AppData before connecting.
	/// </summary>
	private void bttnConnectDiscovered_Click(object sender, RoutedEventArgs e) {
		DeviceInfo deviceInfo = (DeviceInfo)((Button)sender).Tag;

		ThreadPool.QueueUserWorkItem(_ => {
			if ( deviceInfo.ipAddr != null && LorvedorTofApi.isEthDevice((ushort)deviceInfo.deviceType) ) {
				lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Ethernet;

				// A null result means no local adapter shares the device's subnet. The user may
				// then change a local address, and the connect is abandoned either way.
				IPAddress localAddr = deviceInfo.ipAddr.getMatchingLocalAddress();

				if ( localAddr == null ) {

					if ( MessageBox.Show(
						$"The camera is in subnet {deviceInfo.ipAddr.getNetworkAddress(deviceInfo.subnetMask)}{Utils.nl}" +
						"No network adapter of this Pc is in the same subnet!" + Utils.nlnl +
						"Do you want to change the local IP address?",
						"Configuration error", MessageBoxButton.YesNo, MessageBoxImage.Hand) == MessageBoxResult.Yes ) {
						changeLocalIpAddr();
					}
					return;
				}

				// use the found IP address
				lorvedorTofApiSettings.configDeviceIpAddr.sourceVal = deviceInfo.ipAddr;
				lorvedorTofApiSettings.configTcpControlPort.sourceVal = deviceInfo.tcpControlPort;
				lorvedorTofApiSettings.configUdpControlOutPort.sourceVal = deviceInfo.udpControlPort;
				// With a UDP control port, the callback address is the matching local address. The
				// callback port is the first of 10004 to 10024 without an active UDP listener; if
				// all 21 ports are busy, the previous callback port stays.
				if ( deviceInfo.udpControlPort != 0 ) {
					// use default port initially
					lorvedorTofApiSettings.configUdpControlInIpAddr.sourceVal = localAddr;
					for ( ushort callbackPort = 10004; callbackPort < 10025; callbackPort++ ) {
						var listeners = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners();
						if ( !listeners.Any(p => p.Port==callbackPort) ) {
							lorvedorTofApiSettings.configUdpControlInPort.sourceVal = callbackPort;
							break;
						}
					}
				}
					
				// if device supports UDP config, set values
				if ( deviceInfo.deviceType == 43457 ||
				     deviceInfo.deviceType == 31068 ||
				     deviceInfo.deviceType == 46624 ||
				     deviceInfo.deviceType == 39846 ) {

					// For these four device types the data stream address and port come from
					// discovery, with auto-configuration off. Other Ethernet types use
					// auto-configuration.
					lorvedorTofApiSettings.configUdpDataAutoConfig.sourceVal = false;
					lorvedorTofApi.lorvedorTofApiSettings.configUdpDataIpAddr.sourceVal = deviceInfo.udpDataIpAddr;
					lorvedorTofApi.lorvedorTofApiSettings.configUdpDataPort.sourceVal = deviceInfo.udpDataPort;
				} else {
					lorvedorTofApiSettings.configUdpDataAutoConfig.sourceVal = true;
				}
			} else if ( LorvedorTofApi.isUsbDevice((ushort)deviceInfo.deviceType) || LorvedorTofApi.isP100Device((ushort)deviceInfo.deviceType)) {
				// can only be found with serial number
				lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Usb;
				// The serial number is the pon, a dash and the number padded to six digits, so pon
				// P with number 42 gives P-000042. A number outside 1 to 999999 becomes 000000, a
				// missing pon becomes 000-0000-0, and with neither the serial number is empty.
				if ( deviceInfo.pon != null && deviceInfo.sequentialNr >= 1 && deviceInfo.sequentialNr <= 999999 ) {
					lorvedorTofApiSettings.configSerialNr.sourceVal = deviceInfo.pon + "-" + deviceInfo.sequentialNr.ToString("D6");
				} else if ( deviceInfo.pon != null ) {
					lorvedorTofApiSettings.configSerialNr.sourceVal = deviceInfo.pon + "-000000";
				} else if ( deviceInfo.sequentialNr >= 1 && deviceInfo.sequentialNr <= 999999 ) {
					lorvedorTofApiSettings.configSerialNr.sourceVal = "000-0000-0-" + deviceInfo.sequentialNr.ToString("D6");
				} else {
					lorvedorTofApiSettings.configSerialNr.sourceVal = "";
				}
			} else {
				// The device type is shown as four lowercase hex digits.
				MessageBox.Show("Cannot automatically connect to a device type 0x" + deviceInfo.deviceType.ToString("x4"));
				return;
			}
			
			if ( !productionInstance_ ) {
				cyveTroSettings.saveToAppData();
			}
			try {
				lorvedorTofApi.connect();
			} catch {
				// ok, have been displayed earlier
			}
		});
	}

	#endregion

	#region Log related
	/// <summary>
	/// Playback speed steps in ascending order, 20 entries. Index 8 is 1x and is the fallback in
	/// the Faster and Slower handlers. The exact float lookups rely on these literals matching
	/// speeds rounded to three decimals.
	/// </summary>
	private static readonly float[] autoPlayBackSpeeds_ = new float[] { 0.01f, 0.025f, 0.05f, 0.075f, 0.1f, 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 1.75f, 2.5f, 5f, 7.5f, 10f, 25f, 50f, 75f, 100f };


	/// <summary>
	/// Runs on its own thread until closing_ is set. It wakes every 500 ms and, in Ethernet mode,
	/// pings the device on every second pass, so about once a second. It blinks the alive label
	/// when an Alive status arrived since the last pass. In Expert mode it copies the log text when
	/// it changed and the log is not paused. Any exception ends the loop and shows a red message
	/// instead.
	/// </summary>
	private void pingerLogRunFunction() {
		// Both arrays are indexed by the integer value of the ping result, so their order has to
		// follow the PingResult enum. The starting Unknown value picks its entries before the
		// first ping.
		string[] pingString = { "Ping: no reply",  "Ping: ok", "Exception trying to ping", null, null, null };
		SolidColorBrush[] pingStringColor = { Brushes.OrangeRed, Brushes.Green, Brushes.Red, Brushes.Transparent, null, null };

		Utils.PingResult pingResult = Utils.PingResult.Unknown;
		cyveTroSettings.PingMessage = pingString[(int)pingResult];
		cyveTroSettings.PingMessageColor = pingStringColor[(int)pingResult];
		// Starts true, so the first Ethernet pass pings at once. It toggles only in Ethernet mode.
		bool pingSpacer = true;

		try {
			while ( !closing_ ) {
				Thread.Sleep(500);

				// Ping with device in Ethernet mode, every second ping cycle
				if ( lorvedorTofApi.lorvedorTofApiSettings.configInterfaceType.sourceVal == C.InterfaceType.Ethernet ) {
					if ( pingSpacer ) {
						pingResult = Utils.ping(lorvedorTofApi.lorvedorTofApiSettings.configDeviceIpAddr.sourceVal);
						cyveTroSettings.PingResult = pingResult;
						cyveTroSettings.PingMessage = pingString[(int)pingResult];
						cyveTroSettings.PingMessageColor = pingStringColor[(int)pingResult];
						cyveTroSettings.LogTimeMessage = "Log " + DateTime.Now.ToString("HH:mm:ss");
					}
					pingSpacer = !pingSpacer;
				}

				// blink box
				if ( alive_ ) {
					// Clearing the flag first means that several Alive events within one pass give
					// a single blink. The animation fades a fresh brush from green to white over
					// one second.
					alive_ = false;
					this.Dispatcher.BeginInvoke(new Action(() => {
						var colorAnimation = new ColorAnimation(Colors.ForestGreen, Colors.White, new Duration(TimeSpan.FromSeconds(1)));
						lbAlive.Foreground = new SolidColorBrush();
						lbAlive.Foreground.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);
					}));
				}

				// show log in GUI
				if ( masterSettings.programMode.sourceVal == ProgramMode.Expert && !cyveTroSettings.PauseLog && logLinesHolder_.changed ) {
					// Only Expert mode shows the log row, so other modes skip the copy. The
					// holder's changed flag avoids copying text that has not changed.
					cyveTroSettings.LogText = logLinesHolder_.getText();
				}
			}
		} catch (Exception) {
			cyveTroSettings.PingMessage = "Pinger/log exception";
			cyveTroSettings.PingMessageColor = Brushes.Red;
		}
	}

	/// <summary>
	/// Keeps the newest log lines in view whenever the bound text changes.
	/// </summary>
	private void tbLog_TextChanged(object sender, TextChangedEventArgs e) {
		scrollLog.ScrollToEnd();
	}
	#endregion

	#region Settings related
	/// <summary>
	/// Builds the Settings menu: firewall and Ethernet diagnostics, firewall rule creation, local
	/// IP change, file associations, and saving, loading and resetting settings files. Long-running
	/// actions go to the thread pool, while the file dialogs run on the UI thread.
	/// </summary>
	public MenuItem getMenuItemSettings() {
		MenuItem root = WpfUtils.newMenuItem("Settings", 28, null, null);

		MenuItem itemFwsRules = WpfUtils.newMenuItem("Show Ethernet and Windows firewall settings", 28, null, ethAdapterSettingsInfo);
		itemFwsRules.ToolTip = "Troubleshoot Ethernet and Windows firewall settings";
		root.Items.Add(itemFwsRules);
		
		// Rule creation runs on a pool thread and reports either success or the exception message.
		MenuItem itemFws = WpfUtils.newMenuItem("Create Windows firewall rules", 28, null, (sender, args) => {
			ThreadPool.QueueUserWorkItem(_ => {
				try {
					Helper.fixFirewallRules();
					MessageBox.Show("The Windows firewall exception rules have been created", "Successful", MessageBoxButton.OK, MessageBoxImage.Information);
				} catch ( Exception ex ) {
					MessageBox.Show("Something went wrong" + Utils.nlnl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			});
		});
		itemFws.ToolTip = "Add exception rules for the UDP ports needed to communicate with a camera";
		root.Items.Add(itemFws);

		MenuItem itemEthAdapter = WpfUtils.newMenuItem("Change local IP address...", 28, null, (sender, args) => changeLocalIpAddr());
		root.Items.Add(itemEthAdapter);

		// Registers this executable for .bltstream and .bltset files for the current user. The
		// display name is the executable's file name, taken from its path.
		MenuItem itemConfigFileExt = WpfUtils.newMenuItem("Set file associations", 28, null, (sender, args) => {
			ThreadPool.QueueUserWorkItem(_ => {
				string path = Assembly.GetExecutingAssembly().Location;
				string name = path.Split('\\').Last();
				try {
					Os.setAssociationUser("bltstream", path, name);
					Os.setAssociationUser("bltset", path, name);
					MessageBox.Show("The file associations have been set", "Successful", MessageBoxButton.OK, MessageBoxImage.Information);
				} catch ( Exception ex ) {
					MessageBox.Show("Something went wrong" + Utils.nlnl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			});
		});
		itemConfigFileExt.ToolTip = "Set file associations for *.bltstream and *.bltset";
		root.Items.Add(itemConfigFileExt);

		root.Items.Add(new Separator());

		// ConnectAtStartup is set from the live connection only while the file is saved, and reset
		// right after. Loading that file through setSettings therefore reconnects only if the
		// device was connected when it was saved.
		MenuItem itemSaveWindowsAs = WpfUtils.newMenuItem("Save current settings...", 28, null, (sender, args) => {
			SaveFileDialog desSaveDlg = new SaveFileDialog();
			desSaveDlg.FileName = typeof(CyveTro).Name + ".bltset";
			desSaveDlg.Filter = "Settings (*.bltset) |*.bltset";

			if ( desSaveDlg.ShowDialog() == true ) {
				try {
					cyveTroSettings.ConnectAtStartup = !lorvedorTofApi.isDisconnected;
					Settings.save((Dictionary<string, object>)cyveTroSettings.getPersistentDic(), desSaveDlg.FileName);
					cyveTroSettings.ConnectAtStartup = false;
				} catch ( Exception ex ) {
					MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		});
		itemSaveWindowsAs.ToolTip = "Save current windows with their positions and content";
		root.Items.Add(itemSaveWindowsAs);

		// Loads the chosen file and replaces the session through setSettings, keeping unrelated
		// AppData files. An empty result is reported as a read error.
		MenuItem itemLoadWindows = WpfUtils.newMenuItem("Load settings...", 28, null, (sender, args) => {
			OpenFileDialog desLoadDlg = new OpenFileDialog();
			desLoadDlg.Filter = "Settings (*.bltset) |*.bltset";
			desLoadDlg.CheckFileExists = false;  // If the user specifies path that does not already exist, the FileOk event is raised.
			desLoadDlg.CheckPathExists = true;   // Checks whether the specified path exists. The dialog cannot be committed if the path doesn't exist.
			desLoadDlg.AddExtension = true;      // If .bltset is not specified, the extension will be added automatically.

			if ( desLoadDlg.ShowDialog() == true ) {
				var dic = Settings.load(desLoadDlg.FileName);
				if ( dic.Count == 0 ) {
					MessageBox.Show("Error reading settings from " + Utils.nl + desLoadDlg.FileName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}
				setSettings(dic, false);
			}
		});
		itemLoadWindows.ToolTip = "Load previous saved windows with their positions and content";
		root.Items.Add(itemLoadWindows);

		// After confirmation and a successful disconnect, clears production mode and resets the
		// window and API settings to their defaults. It then applies the program-folder file,
		// which may be empty, while deleting all of AppData.
		MenuItem itemResetWindows = WpfUtils.newMenuItem("Restore default settings...", 28, null, (sender, args) => {
			if ( MessageBox.Show("Are you sure you want to reset the CyveTro (and all its tools) to its default settings?", "Sure?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No ) {
				return;
			}

			try {
				lorvedorTofApi.disconnect();
			} catch ( Exception ex ) {
				MessageBox.Show("Failed to disconnect, aborting settings operation:" + Utils.nl + ex.Message, "Error disconnecting", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			productionInstance_ = false;
			var dic = loadSettingsFromProgramFolder();
			// apply default values einzeln
			cyveTroSettings.applyDefaultValues();
			lorvedorTofApiSettings.applyDefaultValues();
			setSettings(dic, true);
		});
		itemResetWindows.ToolTip = "Save current windows with their positions and content as the default";
		root.Items.Add(itemResetWindows);
		
		return root;
	}

	/// <summary>
	/// Resets only the API connection parameters and leaves the window settings as they are.
	/// </summary>
	private void bttnDefaultParams_Click(object sender, RoutedEventArgs e) {
		lorvedorTofApiSettings.applyDefaultValues();
	}

	/// <summary>
	/// Outside production mode, saves the settings to AppData first, then connects on a pool
	/// thread.
	/// </summary>
	private void bttnConnect_Click(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			if ( !productionInstance_ ) {
				cyveTroSettings.saveToAppData();
			}
			try {
				lorvedorTofApi.connect();
			} catch {
				// ok, have been displayed earlier
			}
		});
	}

	/// <summary>
	/// Disconnects on a pool thread and shows any error in a message box.
	/// </summary>
	private void bttnDisconnect_Click(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			try {
				lorvedorTofApi.disconnect();
			} catch ( Exception ex ) {
				MessageBox.Show(ex.Message, "Error disconnecting", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		});
	}

	/// <summary>
	/// The dialog starts in the folder of the current stream file when that folder exists. The
	/// chosen file switches the interface to stream playback and connects through
	/// bttnConnect_Click.
	/// </summary>
	private void bttnOpenBltstream_Click(object sender, RoutedEventArgs e) {
		var dlg = new OpenFileDialog();
		dlg.Filter = "Lorvedor stream (*.bltstream)|*.bltstream";
		dlg.CheckFileExists = true;
		var filename = lorvedorTofApiSettings.configBltstreamFilename.sourceVal;
		if ( filename?.Contains("\\") == true && Directory.Exists(filename.Substring(0, filename.LastIndexOf("\\"))) ) {
			dlg.InitialDirectory = filename.Substring(0, filename.LastIndexOf("\\"));
		}

		if ( dlg.ShowDialog() == true ) {
			lorvedorTofApiSettings.configInterfaceType.sourceVal = C.InterfaceType.Bltstream;
			lorvedorTofApiSettings.configBltstreamFilename.sourceVal = dlg.FileName;
			bttnConnect_Click(null, null);
		}
	}

	/// <summary>
	/// Same dialog, but it only stores the chosen filename, without switching the interface or
	/// connecting.
	/// </summary>
	private void bttnBltstreamFilename_Click(object sender, RoutedEventArgs e) {
		var dlg = new OpenFileDialog();
		dlg.Filter = "Lorvedor stream (*.bltstream)|*.bltstream";
		dlg.CheckFileExists = true;
		var filename = lorvedorTofApiSettings.configBltstreamFilename.sourceVal;
		if ( filename?.Contains("\\") == true && Directory.Exists(filename.Substring(0, filename.LastIndexOf("\\"))) ) {
			dlg.InitialDirectory = filename.Substring(0, filename.LastIndexOf("\\"));
		}

		if ( dlg.ShowDialog() == true ) {
			lorvedorTofApiSettings.configBltstreamFilename.sourceVal = dlg.FileName;
		}
	}

	private void comboUdpDataIpAddr_DropDownOpened(object sender, EventArgs e) {
		var text = comboUdpDataIpAddr.Text;
		comboUdpDataIpAddr.Items.Clear();
		comboUdpDataIpAddr.Items.Add("224.0.0.1");
		var addrs = Utils.getLocalIPAddresses(out _);
		if ( addrs.Count > 0 ) {
			foreach ( IPAddress addr in addrs ) {
				comboUdpDataIpAddr.Items.Add(addr.ToString());
			}
		} else {
			// add something, default
			comboUdpDataIpAddr.Items.Add("192.168.0.1");
		}
		comboUdpDataIpAddr.Items.Add("");
		comboUdpDataIpAddr.Text = text;
	}

	/// <summary>
	/// Lists the serial port names present right now. The sender has to be a ComboBox.
	/// </summary>
	private void dropDownOpened_FillPortNames(object sender, EventArgs e) {
		var box = sender as ComboBox;
		box.Items.Clear();
		foreach ( string name in SerialPort.GetPortNames() ) {
			box.Items.Add(name);
		}
	}

	/// <summary>
	/// On a pool thread, reads the firewall rule state. When a rule is missing or blocking, it
	/// shows the existing rules, the missing rules and the number of blocking rules, and offers to
	/// create the rules.
	/// </summary>
	private void firewallPrerequisities() {
		ThreadPool.QueueUserWorkItem(_ => {
			var availableRules = Helper.getFirewallRules(out var missingRules, out var blockingRules);
			if ( missingRules.Count>0 || blockingRules.Count>0 ) {
				string s = "";
				s += "At least one Windows firewall rule is missing or a blocking rule exists:" + Utils.nl;

				if ( availableRules.Count > 0 ) {
					s += Utils.nl;
					s += "Windows firewall exception rules:" + Utils.nl;
					foreach ( var rule in availableRules ) {
						s += "  " + rule.Item1 + " (Remote address " + rule.Item2 + ", local port " + rule.Item3 + ")" + Utils.nl;
					}
				}

				if ( missingRules.Count > 0 ) {
					s += Utils.nl;
					s += "Missing firewall exceptions:" + Utils.nl;
					foreach ( var rule in missingRules ) {
						s += "  " + rule.Item1 + " (Remote address " + rule.Item2 + ", local port " + rule.Item3 + ")" + Utils.nl;
					}
				}

				if ( blockingRules.Count > 0 ) {
					s += Utils.nl;
					s += $"There are {blockingRules.Count} rules potentially blocking the camera stream!";
				}

				s += Utils.nl;
				s += "Do you want to fix the firewall rules?" + Utils.nl;

				if ( MessageBox.Show(s, "Firewall not appropriately configured", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes ) {
					try {
						Helper.fixFirewallRules();
						MessageBox.Show("The Windows firewall exception rules have been created", "Successful", MessageBoxButton.OK, MessageBoxImage.Information);
					} catch ( Exception ex ) {
						MessageBox.Show("Something went wrong" + Utils.nlnl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
			}
		});
	}
	/// <summary>
	/// Builds a diagnostic report on a pool thread. It lists each IPv4 non-loopback address with
	/// its mask and checks whether any shares a subnet with the factory address 192.168.0.10. It
	/// also lists the firewall rules and warns about ports that are not the defaults.
	/// </summary>
	private void ethAdapterSettingsInfo(object sender, RoutedEventArgs e) {
		ThreadPool.QueueUserWorkItem(_ => {
			IPAddress factoryIpAddr = new IPAddress(new byte[] { 192, 168, 0, 10 });
			bool inSubnet = false;
			string s = "";
			s += "This Pc has the following addresses:" + Utils.nl;
			foreach ( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() ) {
				foreach ( UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses ) {
					if ( addr.Address.AddressFamily == AddressFamily.InterNetwork && !Equals(addr.Address, IPAddress.Loopback) ) {
						s += $"  {addr.Address} (subnet {addr.IPv4Mask}){Utils.nl}";
						if ( factoryIpAddr.isInSameSubnet(addr.Address, addr.IPv4Mask) ) {
							inSubnet = true;
						}
					}
				}
			}

			s += Utils.nl;
			s += "Info: A camera (if not using DHCP) always has the default factory IP address '192.168.0.10'" + Utils.nl;

			if ( !inSubnet ) {
				s += "Your Pc is currently not in a subnet with '192.168.0.10'!" + Utils.nl;
				s += "You can change a local IP address in your network adapter settings, "
				    + "or via the 'Settings' menu in the CyveTro" + Utils.nl;
			}

			s += Utils.nl;
			s += "Please configure any firewall you might be running or turn it off!" + Utils.nl;
			s += "The Windows firewall can be configured via the 'Settings' menu." + Utils.nl;
			
			var rules = Helper.getFirewallRules(out var missingRules, out var blockingRules);
			if ( rules.Count>0 ) {
				s += Utils.nl;
				s += "Windows firewall exception rules:" + Utils.nl;
				foreach ( var rule in rules ) {
					s+= "  " + rule.Item1 + " (Remote address " + rule.Item2 + ", local port " + rule.Item3 + ")" + Utils.nl;
				}
			}

			// same code as in prereqchecker
			if ( missingRules.Count>0 || blockingRules.Count>0 ) {
				if ( missingRules.Count > 0 ) {
					s += Utils.nl;
					s += "Missing firewall exceptions:" + Utils.nl;
					foreach ( var rule in missingRules ) {
						s += "  " + rule.Item1 + " (Remote address " + rule.Item2 + ", local port " + rule.Item3 + ")" + Utils.nl;
					}

					s += Utils.nl;
					s += "The Windows firewall rules are misconfigured, you can (re)create them via the 'Settings' menu in the CyveTro." + Utils.nl;
				}

				if ( blockingRules.Count > 0 ) {
					s += Utils.nl;
					s += "Windows firewall BLOCKING rules:" + Utils.nl;
					foreach ( var rule in blockingRules ) {
						s += "  " + rule.Item1 + " (Remote address " + rule.Item2 + ", local port " + rule.Item3 + ")" + Utils.nl;
					}
				}
				
				s += Utils.nl;
				s += "You can (re)create the firewall exception rules via the 'Settings' menu in the CyveTro." + Utils.nl;
			}

			// A nonzero callback port outside 10004 to 10024, the range the discovery connect
			// picks from, adds a firewall hint.
			if ( lorvedorTofApiSettings.configUdpControlInPort.sourceVal != 0 ) {
				if ( lorvedorTofApiSettings.configUdpControlInPort.sourceVal < 10004 || lorvedorTofApiSettings.configUdpControlInPort.sourceVal > 10024 ) {
					s += Utils.nl;
					s += "The UDP control callback port is different from its default, "
					    + "so please make sure any firewall does not block it." + Utils.nl;
				}
			}

			// 0 = "do not check", 10002 no longer possible, use ephemeral ports 49152-65535 IANA range
			if ( lorvedorTofApiSettings.configUdpDataPort.sourceVal != 0 
			     && lorvedorTofApiSettings.configUdpDataPort.sourceVal!=10002
			     && (lorvedorTofApiSettings.configUdpDataPort.sourceVal<49152 || lorvedorTofApiSettings.configUdpDataPort.sourceVal>49663) ){
				// Zero, 10002, and 49152 to 49663 count as default data ports and produce no hint.
				s += Utils.nl;
				s += "The UDP data steam port is different from its default, "
				     + "so please make sure any firewall does not block it." + Utils.nl;
			} 

			MessageBox.Show(s, "Ethernet adapter settings", MessageBoxButton.OK, MessageBoxImage.Information);
		});
	}


	private static void changeLocalIpAddr() {
		ThreadPool.QueueUserWorkItem(_ => {
			List<string> addresses = new List<string>();
			foreach ( NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces() ) {
				foreach ( UnicastIPAddressInformation addr in ni.GetIPProperties().UnicastAddresses ) {
					if ( addr.Address.AddressFamily == AddressFamily.InterNetwork && !Equals(addr.Address, IPAddress.Loopback) ) {
						addresses.Add($"{ni.Name}: {addr.Address} ({addr.IPv4Mask})");
					}
				}
			}

			string result = SelectStringDialog.ask("Choose an adapter for which the IP address shall be changed", addresses);
			if ( result == null )
				return;

			if ( IPAddress.TryParse(InputStringDialog.ask("Enter the new IP address", result.Split(':')[1].Split('(')[0].Trim()), out IPAddress chosenIpAddr) ) {
				result = result.Split(':')[0];
				try {
					Helper.changeLocalIpAddr(result, chosenIpAddr);
					MessageBox.Show("The local IP address has been changed", "Successful", MessageBoxButton.OK, MessageBoxImage.Information);
				} catch ( Exception ex ) {
					MessageBox.Show("Something went wrong" + Utils.nlnl + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		});
	}

	#endregion

	#region Help menu
	private void itemShowHelp_Click(object sender, RoutedEventArgs e) {
		MessageBox.Show(""
			+ "Under 'Discovered devices' there should be a list of devices. Use those buttons to open a connection to a specific device "
			+ "(refer your devices' manual whether it supports discovery)" + Utils.nl
			+ "Under 'Manual connection settings' you can see and modify the connection parameters." + Utils.nl
			+ "The button 'Default parameters' reloads predefined connection parameters that should work with a device in factory state." + Utils.nl

			+ Utils.nl
			+ "Via the menu you can open these tools:" + Utils.nl

			+ Utils.nl
			+ "Visualizer:" + Utils.nl
			+ "A tool to show the data stream, some statistics on the data stream and register access" + Utils.nl
			
			+ Utils.nl
			+ "Model3d:" + Utils.nl
			+ "A tool to visualize the data stream three-dimensionally" + Utils.nl

			+ Utils.nl
			+ "Downloader:" + Utils.nl
			+ "A tool mostly used for firmware updates. Calibration data can be transferred as well." + Utils.nl

			+ Utils.nl
			+ "For help on expert features, plese refer to the user manual.",
			
			"CyveTro", MessageBoxButton.OK, MessageBoxImage.Question);
	}

	private void itemShowOnlineSupport_Click(object sender, RoutedEventArgs e) {
		Process.Start("https://support.vendor.example/wiki/tof-suite");
	}

	private void itemShowHomepage_Click(object sender, RoutedEventArgs e) {
		Process.Start("https://www.vendor.example/systems/home/");
	}

	private void itemShowProducts_Click(object sender, RoutedEventArgs e) {
		Process.Start("https://www.vendor.example/3d-time-of-flight-cameras/");
	}

	/// <summary>
	/// Collects version information for this assembly, the framework libraries, the API wrapper and
	/// its native library, and each plugin. The API details sit in a try block, so a failure shows
	/// its message instead. It also lists where the settings came from, or notes production mode,
	/// along with the AppData folder.
	/// </summary>
	private void itemShowAbout_Click(object sender, RoutedEventArgs e) {
		string s = "";
		s += "Build: v" + Assembly.GetExecutingAssembly().GetName().Version + Utils.nl;
		s += "Build time: " + Assembly.GetAssembly(this.GetType()).retrieveLinkerTimestamp().ToString() + Utils.nl;
		s += Utils.nl;
		s += "Components:" + Utils.nl;
		s += "   " + typeof(Utils).getNameAndVersion() + Utils.nl;
		s += "   " + typeof(Plugin).getNameAndVersion() + Utils.nl;
		s += "   " + typeof(Settings).getNameAndVersion() + Utils.nl;
		s += Utils.nl;
		try {
			s += typeof(JalveTia.JalveTia).getNameAndVersion() + Utils.nl;
			s += "LorvedorTofApi.dll (" + (lorvedorTofApi.is64bit ? "x64" : "x86") + " c library):" + Utils.nl;
			s += "   Build: v" + lorvedorTofApiSettings.Version + Utils.nl;
			s += "   Build time: " + lorvedorTofApiSettings.DateTimeBuilt.ToString() + Utils.nl;
			s += "   Supported interfaces: " + String.Join(", ", lorvedorTofApiSettings.SupportedInterfaceTypes.Select(x => x.enumToString())) + Utils.nl;

		} catch ( Exception ex) {
			s += Utils.nl + ex.Message + Utils.nl;
		}
		s += Utils.nl;
		s += "Plugins:" + Utils.nl;
		foreach(string pluginInfo in Plugin.getPluginsAbout()) {
			s += "   " + pluginInfo + Utils.nl;
		}
		s += Utils.nl;
		s += "Executable: " + Assembly.GetEntryAssembly().Location + Utils.nl;
		if ( productionInstance_ ) {
			s += "Settings reset for Batchworker mode" + Utils.nl;
		} else {
			List<string> load = new List<string>();
			if(loadedSettingsFromProgramFolder_)
				load.Add("program folder");
			if(loadedSettingsFromAppData_)
				load.Add("AppData folder");
			if(loadedSettingsFromCmdLine_)
				load.Add("command line");
			s += "Settings loaded from: " + String.Join(", ", load) + Utils.nl;
			s += "AppData location: " + MasterSettings.appDataFolder + Utils.nl;
		}
		s += Utils.nl;
		s += "© Copyright Example Vendor 2021" + Utils.nl;
		s += Utils.nl;
		s += "This library is free software; you can redistribute it and/or" + Utils.nl;
		s += "modify it under the terms of the GNU Lesser General Public" + Utils.nl;
		s += "License as published by the Free Software Foundation; either" + Utils.nl;
		s += "version 2.1 of the License, or (at your option) any later version. This library is distributed in the hope that it will be useful," + Utils.nl;
		s += "but WITHOUT ANY WARRANTY; without even the implied warranty of" + Utils.nl;
		s += "MERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE. See the GNU" + Utils.nl;
		s += "Lesser General Public License for more details.";

		MessageBox.Show(s, "About CyveTro", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None);
	}

	private void itemShowCmdPara_Click(object sender, RoutedEventArgs e) {
		MessageBox.Show("These options are available via command line parameters:" + Utils.nlnl
			+ "Passing a *.bltset file as parameter you can load window settings at startup. Examples:" + Utils.nl + Utils.nl
			+ "CyveTro.exe MyDesiredSettings.bltset" + Utils.nl
			+ "CyveTro.exe \"my desired settings.bltset\"" + Utils.nl
			+ "CyveTro.exe c:\\Lorvedor\\MyDesiredSettings.bltset" + Utils.nl
			+ "CyveTro.exe \"c:\\Lorvedor\\my desired settings.bltset\"" + Utils.nl
			+ Utils.nl
			+ "Passing a *bltstream file as parameter works as well:" + Utils.nl
			+ "CyveTro.exe \"test_scene.bltstream\"" + Utils.nl
			+ Utils.nl
			+ "Passing 'RestoreDefaultSettings' restores the CyveTro's factory settings (deletes files in AppData folder)." + Utils.nl
			+ Utils.nl
			+ "Passing 'ProgramMode=Expert', 'ProgramMode=Simple' or 'ProgramMode=Demo' puts the program in the respective view." + Utils.nl, "Parameter Help", MessageBoxButton.OK, MessageBoxImage.Information);
	}

	#endregion

	#region Misc
	/// <summary>
	/// Counts the open plugins whose runtime type name equals name and returns the last match in
	/// list order. With no match it returns null and a count of 0.
	/// </summary>
	public Plugin findPlugin(string name, out int count) {
		count = 0;
		Plugin plugin = null;
		lock ( plugins_ ) {
			foreach ( Plugin p in plugins_ ) {
				if ( p.GetType().Name == name ) {
					count++;
					plugin = p;
				}
			}
		}
		return plugin;
	}

	/// <summary>
	/// Overwriting is confirmed later by the start button, not by this dialog.
	/// </summary>
	private void bttnBrowseGrabbingFilename_Click(object sender, RoutedEventArgs e) {
		SaveFileDialog desSaveDlg = new SaveFileDialog();
		desSaveDlg.CheckFileExists = false;
		desSaveDlg.OverwritePrompt = false;
		desSaveDlg.Filter = "Lorvedor stream (*.bltstream)|*.bltstream";

		if ( desSaveDlg.ShowDialog() == true ) {
			cyveTroSettings.grabbingFilename.sourceVal = desSaveDlg.FileName;
		}
	}

	/// <summary>
	/// Toggles frame grabbing. Starting checks the filename, appends .bltstream if missing, asks
	/// before overwriting and probes the path. Both starting and stopping call the API on a pool
	/// thread and change the button text only on an Ok status.
	/// </summary>
	private void bttnStartStopGrabbing_Click(object sender, RoutedEventArgs e) {
		if ( cyveTroSettings.GrabbingActive ) {
			ThreadPool.QueueUserWorkItem(_ => {
				var retval = lorvedorTofApi.stopGrabbing();
				if ( retval != C.Status.Ok ) {
					MessageBox.Show($"Could not stop grabbing: {retval}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				} else {
					// ok
					cyveTroSettings.GrabbingActive = false;
					cyveTroSettings.GrabbingBttnText = "Start grabbing frames";
				}
			});
		} else {
			string filename = cyveTroSettings.grabbingFilename.sourceVal;
			if ( string.IsNullOrWhiteSpace(filename) ) {
				MessageBox.Show("Please specify a filename", "No filename given", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if ( !filename.EndsWith(".bltstream") )
				filename += ".bltstream";

			if ( File.Exists(filename) ) {
				if ( MessageBox.Show("Do you want to overwrite " + filename + "?", "Overwrite?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No ) {
					return;
				}
			}

			// check for valid filename
			try {
				// The probe creates the folder and writes a one-byte file. This also replaces any
				// existing file before grabbing starts.
				Directory.CreateDirectory(Directory.GetParent(filename).FullName);
				File.WriteAllBytes(filename, new byte[] { 1 });
			} catch {
				MessageBox.Show("Please specify a valid filename", "Filename invalid", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			cyveTroSettings.grabbingFilename.sourceVal = filename;

			ThreadPool.QueueUserWorkItem(_ => {
				try {
					JalveTia.Structs.GrabbingConfig grabbingConfig = new JalveTia.Structs.GrabbingConfig();
					grabbingConfig.filename = filename;
					var retval = lorvedorTofApi.startGrabbing(grabbingConfig);
					if ( retval != C.Status.Ok ) {
						MessageBox.Show($"Could not start grabbing: {retval}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					} else {
						// When no stream is being played back, the grab file becomes the
						// configured stream filename.
						if ( lorvedorTofApiSettings.configInterfaceType.sourceVal != C.InterfaceType.Bltstream ) {
							lorvedorTofApiSettings.configBltstreamFilename.sourceVal = filename;
						}
						cyveTroSettings.GrabbingActive = true;
						cyveTroSettings.GrabbingBttnText = "Stop grabbing frames";
					}
				} catch ( Exception ) {
					// already handled by event
				}
			});
		}
	}

	/// <summary>
	/// Passing true keeps the copied text on the clipboard after the program exits.
	/// </summary>
	private void bttnCopyLog_Click(object sender, RoutedEventArgs e) {
		Clipboard.SetDataObject(logLinesHolder_.getText(),true);
	}

	private void bttnClearLog_Click(object sender, RoutedEventArgs e) {
		logLinesHolder_.clear();
	}
	#endregion
}

}
