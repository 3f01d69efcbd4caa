/*
 * Finds plugin types and gives them a shared Window base. init scans the DLLs in the "plugins"
 * folder and CyveTro.exe beside the executing assembly. It keeps each type whose direct base type
 * is Plugin and builds the static pluginReps list: first in the fixed order of a name table with
 * separators, then the rest sorted by type name. getDisplayName, getPluginType and getPluginsAbout
 * read that list, so init must succeed before they are called. Each Plugin instance binds its
 * bounds and title on load, saves its settings on closing and forwards most calls to its
 * IPluginHost.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Lorvedor.Settings;
using JalveTia;
using ZalneDex;

namespace Lorvedor.PluginFramework
{
    public abstract class Plugin : Window, IModuleHost
    {
        public readonly IPluginHost pluginHost;

        /// <summary>
        /// Stays null until init reaches the end of the scan. If init fails before that, the static
        /// lookups throw a NullReferenceException.
        /// </summary>
        internal static List<PluginRep> pluginReps;


        // (filename, displayName, type)
        internal class PluginRep
        {
            /// <summary>
            /// Separator entries have a null filename and type. The lookups skip entries whose type
            /// is null.
            /// </summary>
            public string filename;
            public string displayName;
            public Type type;


            public PluginRep(string filename, string displayName, Type type)
            {
                this.filename = filename;
                this.displayName = displayName;
                this.type = type;
            }
        }


        public static void init()
        {
            try
            {
                // Key is a type name and value its display name. The loop after the scan walks
                // this table to set the list order. Values of "---" become separators, and their
                // keys only need to be unique.
                var fns = new Dictionary<string, string> {
                // (typeName, displayName)
                { "Evk7512xConfiguration" , "EVK7512x Configuration" },
                { "Visualizer" , "Visualizer" },
                { "Model3d" , "Model3d (Point cloud)" },
                { "Downloader" , "Downloader" },
                { "Observer" , "Observer" },

                { "separator1" , "---" },
                { "Presentation1" , "Demo: Presentation 1" },
                { "SecurityZone" , "Demo: Security Zone" },
                { "PresentationSwitch" , "Demo: Presentation Switch" },

                { "separator2" , "---" },
                { "Logger" , "Logger" },
                { "RegisterConfigEditor" , "Register Configuration Editor" },
                { "Tester" , "tester" },
                { "BatchWorker" , "batch worker" }
                };

                // Types are matched by full name and against the immediate BaseType only. A class
                // deriving from another Plugin subclass is not listed.
                var baseTypeFullName = typeof(Plugin).FullName;

                // Directory.GetFiles throws if the "plugins" folder is missing. The outer catch
                // then shows a message, and pluginReps is never assigned.
                var ds = new List<string>(
                    Directory.GetFiles(Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString(), "plugins"), "*.dll"));

                // add CyveTro.exe, might contain (internal) plugins
                ds.Add(Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString() + "\\CyveTro.exe");

                var reps = new List<PluginRep>();
                for (var i = 0; i < ds.Count; ++i)
                {
                    try
                    {
                        // exclude 'CP210xRuntime.dll' (could be in debug\plugin folder, but shall not be loaded)
                        if (ds[i].EndsWith("\\CP210xRuntime.dll"))
                            continue;

                        // GetAssemblyName throws for a file that is not a .NET assembly. The
                        // per-file catch reports it and the loop goes on with the next file.
                        var ass = Assembly.Load(AssemblyName.GetAssemblyName(ds[i]));
                        if (ass != null)
                        {
                            // GetTypes can throw when a dependency is missing. In that case no
                            // type from that file is added.
                            var types = ass.GetTypes();
                            foreach (var type in types)
                            {
                                if ((type.BaseType != null) && (type.BaseType.FullName == baseTypeFullName))
                                {
                                    // This lookup is case-sensitive, unlike the later matching. A
                                    // type "Visualizer" gets "Visualizer", and an unlisted type
                                    // "Foo" keeps "Foo".
                                    var displayName =
                                        fns.ContainsKey(type.Name)
                                            ? fns[type.Name]
                                            : type.Name;
                                    reps.Add(new PluginRep(ds[i], displayName, type));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(
                            "Init of plugin failed:" + Utils.nl + ds[i] + Utils.nlnl + ex.Message + Utils.nlnl,
                            "Plugin init error",
                            MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // Separators are added even when no plugin around them was found.
                pluginReps = new List<PluginRep>();

                foreach (var kvp in fns)
                {
                    if (kvp.Value == "---")
                        pluginReps.Add(new PluginRep(null, "---", null));
                    else
                    {
                        // Finds the first case-insensitive match and removes it from reps, so it
                        // is not added again with the rest. A second type with the same name stays
                        // in reps and lands in the sorted tail.
                        var rep = reps.Find(x => x.type.Name.Equals(kvp.Key, StringComparison.InvariantCultureIgnoreCase));
                        if (rep != null)
                        {
                            pluginReps.Add(rep);
                            reps.Remove(rep);
                        }
                    }
                }

                // OrderBy uses the default, culture-sensitive string comparer on the type names.
                reps = reps.OrderBy(x => x.type.Name).ToList(); // rest sorted

                pluginReps.AddRange(reps); // add rest
            }
            catch (Exception ex)
            {
                // Reached only for errors outside the per-file try, such as the folder scan.
                // InnerException may be null, and the ?. then adds nothing.
                MessageBox.Show("Plugin init:" + Utils.nlnl + ex.Message + Utils.nlnl + ex.InnerException?.Message +
                    Utils.nlnl + ex.StackTrace);
            }
        }


        /// <summary>
        /// pluginHost is not null-checked, unlike Module's host getters.
        /// </summary>
        public LorvedorTofApi lorvedorTofApi { get { return pluginHost.lorvedorTofApi; } }
        public LorvedorTofApiSettings lorvedorTofApiSettings { get { return pluginHost.lorvedorTofApi.lorvedorTofApiSettings; } }
        public MasterSettings masterSettings { get { return pluginHost.masterSettings; } }
        public PluginSettings pluginSettings { get; protected set; }

        /// <summary>
        /// Virtual and true unless a derived plugin overrides it.
        /// </summary>
        public virtual bool bringToFrontInsteadOfNewInstance { get { return true; } }

        protected abstract void plugin_Loaded(object sender, RoutedEventArgs e);
        protected abstract void plugin_Closing(object sender, CancelEventArgs e);

        /// <summary>
        /// The Activated and Deactivated handlers dereference pluginSettings, so a derived
        /// constructor must set it before the window is first activated.
        /// </summary>
        protected Plugin(IPluginHost pluginHost)
        {
            this.pluginHost = pluginHost;

            Loaded += plugin_Loaded_;
            Closing += plugin_Closing_;

            Activated += (e, o) =>
                {
                    pluginSettings.WindowIsActive = true;
                };

            Deactivated += (e, o) =>
                {
                    pluginSettings.WindowIsActive = false;
                };
        }

        /// <summary>
        /// Bindings have no Source, so they resolve against the DataContext. The DataContext must
        /// expose PosX, PosY, Width, Height, WindowState, WindowTitle and MasterSettings, as
        /// PluginSettings does. The bindings are set before the derived plugin_Loaded runs.
        /// </summary>
        private void plugin_Loaded_(object sender, RoutedEventArgs e)
        {
            // bind 5 window settings:

            SetBinding(LeftProperty, new System.Windows.Data.Binding("PosX") { Mode = System.Windows.Data.BindingMode.TwoWay });
            // TwoWay means moving or resizing the window writes back through the setters, which
            // ignore bounds while the source state is not Normal.
            SetBinding(TopProperty, new System.Windows.Data.Binding("PosY") { Mode = System.Windows.Data.BindingMode.TwoWay });
            SetBinding(WidthProperty, new System.Windows.Data.Binding("Width") { Mode = System.Windows.Data.BindingMode.TwoWay });
            SetBinding(HeightProperty, new System.Windows.Data.Binding("Height") { Mode = System.Windows.Data.BindingMode.TwoWay });
            SetBinding(WindowStateProperty, new System.Windows.Data.Binding("WindowState") { Mode = System.Windows.Data.BindingMode.TwoWay });

            // bind title:
            var mb = new System.Windows.Data.MultiBinding();
            // The title joins WindowTitle and MasterSettings.InstanceId through
            // StringConcatConverter, created with a single space.
            mb.Converter = new StringConcatConverter(" ");
            mb.Bindings.Add(new System.Windows.Data.Binding("WindowTitle"));
            mb.Bindings.Add(new System.Windows.Data.Binding("MasterSettings.InstanceId"));
            SetBinding(TitleProperty, mb);

            plugin_Loaded(sender, e);
        }

        private void plugin_Closing_(object sender, CancelEventArgs e)
        {
            // Saving happens before the derived handler runs, so the settings are written even if
            // that handler sets e.Cancel.
            pluginSettings.saveToAppData(); // save plugins settings

            plugin_Closing(sender, e);
            // The host is told last, after the derived handler has seen the event.
            pluginHost.plugin_Closing(this);
        }

        /// <summary>
        /// The three hasError overloads and the hook methods forward unchanged to pluginSettings,
        /// which must be set.
        /// </summary>
        public virtual bool hasError(string key)
        {
            return pluginSettings.hasError(key);
        }

        public virtual bool hasError(string key, out string error)
        {
            return pluginSettings.hasError(key, out error);
        }

        public virtual bool hasError(out List<string> errors)
        {
            return pluginSettings.hasError(out errors);
        }

        public void hookSettingChanged(SettingChangedDelegate settingChanged)
        {
            pluginSettings.hookSettingChanged(settingChanged);
        }

        public void unhookSettingChanged(SettingChangedDelegate settingChanged)
        {
            pluginSettings.unhookSettingChanged(settingChanged);
        }

        /// <summary>
        /// No-ops unless overridden. Module.close calls closeModule, so hosting modules needs an
        /// override.
        /// </summary>
        public virtual void closeModule(Module module)
        {
        }

        public virtual void cloneModule(Module module)
        {
        }

        public void showDeviceInfo()
        {
            pluginHost.showDeviceInfo();
        }

        public void showDeviceEthConfig()
        {
            pluginHost.showDeviceEthConfig();
        }

        /// <summary>
        /// Passes straight to the host and returns whatever the host returns.
        /// </summary>
        public object openPlugin(Type type, object lorvedorTofApi, Dictionary<string, object> dicParent)
        {
			return pluginHost.openPlugin(type, lorvedorTofApi, dicParent);
        }

        /// <summary>
        /// Explicit interface events map onto the Window's own Activated and Deactivated events, so
        /// a Module's handlers fire on this window's activation.
        /// </summary>
        event EventHandler IModuleHost.Activated
        {
            add
            {
                Activated += value;
            }

            remove
            {
                Activated -= value;
            }
        }

        event EventHandler IModuleHost.Deactivated
        {
            add
            {
                Deactivated += value;
            }

            remove
            {
                Deactivated -= value;
            }
        }

        /// <summary>
        /// Case-insensitive match on the type name. Returns null for an unknown name or before a
        /// successful init.
        /// </summary>
        public static string getDisplayName(string pluginName)
        {
            var rep = pluginReps.Find(x => x.type != null && x.type.Name.Equals(pluginName, StringComparison.InvariantCultureIgnoreCase));
            return rep?.displayName;
        }

        /// <summary>
        /// Same match as getDisplayName, but returns the Type. Returns null when no entry fits.
        /// </summary>
        public static Type getPluginType(string pluginName)
        {
            foreach (var pr in pluginReps)
                if ((pr.type != null) && (string.Equals(pr.type.Name, pluginName, StringComparison.InvariantCultureIgnoreCase)))
                    return pr.type;
            return null;
        }

        public static List<string> getPluginsAbout()
        {
            var about = new List<string>();
            foreach (var pr in pluginReps)
            {
                if (pr.type != null)
                {
                    var adout = pr.type.Name;
                    // Loads each plugin's file again through LoadFrom to read its version.
                    var ass = Assembly.LoadFrom(pr.filename);
                    var sVersion = ass.GetName().Version.ToString(3);
                    var sBuild = ass.GetName().Version.ToString(4).Substring(sVersion.Length + 1);
                    adout = $"{adout} v{sVersion} (build {sBuild})";
                    about.Add(adout);
                }
            }
            return about;
        }
    }
}
