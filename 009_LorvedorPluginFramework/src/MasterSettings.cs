/*
 * Keeps the main window's settings and app-wide state. Window state, bounds and program mode live
 * in SettingPlain fields and are marked persistent, while the title, version and instance id are
 * non-persistent values set through setNotPersistent. The persistent values are written as a
 * dictionary to a file named typeName plus ".bltset" in a per-user application data folder.
 * Loading from that folder only returns the dictionary and does not apply it to an instance.
 * Static helpers delete one such file or all of them and ignore errors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Lorvedor.Settings;
using JalveTia;
using System.Reflection;
using Lorvedor.PluginFramework.Enums;

namespace Lorvedor.PluginFramework
{
    public class MasterSettings : Lorvedor.Settings.Settings
    {
        [Persistent]
        public WindowState WindowState
        {
            // Getters and setters go through targetVal and setTarget, while the bounds setters
            // below test windowState.sourceVal, so the two values of one setting are used for
            // different purposes here.
            get { return windowState.targetVal; }
            set { windowState.setTarget(value); }
        }
        [Persistent]
        public double PosX
        {
            get { return posX.targetVal; }
            set
            {
                // Bounds are taken while windowState.sourceVal is Normal, so bounds reported while
                // maximized or minimized don't replace the stored normal ones, and from init in any
                // state. The same rule holds for PosY, Width and Height.
                if (windowState.sourceVal == WindowState.Normal || !posX.isInitialized)
                    posX.setTarget(value);
            }
        }
        [Persistent]
        public double PosY
        {
            get { return posY.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !posY.isInitialized)
                    posY.setTarget(value);
            }
        }
        [Persistent]
        public double Width
        {
            get { return width.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !width.isInitialized)
                    width.setTarget(value);
            }
        }
        [Persistent]
        public double Height
        {
            get { return height.targetVal; }
            set
            {
                if (windowState.sourceVal == WindowState.Normal || !height.isInitialized)
                    height.setTarget(value);
            }
        }
        [Persistent]
        public ProgramMode ProgramMode
        {
            get { return programMode.targetVal; }
            set { programMode.setTarget(value); }
        }

        /// <summary>
        /// Default Normal. Its sourceVal, not its targetVal, decides whether the PosX, PosY, Width
        /// and Height setters accept a value.
        /// </summary>
        public readonly SettingPlain<WindowState> windowState = new SettingPlain<WindowState>(WindowState.Normal);
        
        /// <summary>
        /// Values passed to SettingPlain give a 400 by 600 window at (20, 20). PluginSettings uses
        /// the same values except X, which is 420.
        /// </summary>
        public readonly SettingPlain<double> posX = new SettingPlain<double>(20);
        public readonly SettingPlain<double> posY = new SettingPlain<double>(20);
        public readonly SettingPlain<double> width = new SettingPlain<double>(400);
        public readonly SettingPlain<double> height = new SettingPlain<double>(600);
        public readonly SettingPlain<ProgramMode> programMode = new SettingPlain<ProgramMode>(ProgramMode.Simple);

        /// <summary>
        /// The list is created empty in the constructor. It is getter-only, so the list instance
        /// stays the same while its contents can change.
        /// </summary>
        [Nested]
        public List<PluginSettings> PluginsSettings { get; }

        [Nested]
        public LorvedorTofApiSettings LorvedorTofApiSettings { get; }
        [NotPersistent]
        public string WindowTitle
        {
            get { return windowTitle_; }
            set { setNotPersistent(ref windowTitle_, value); }
        }
        [NotPersistent]
        public string CyveTroVersion
        {
            get { return cyveTroVersion_; }
            set { setNotPersistent(ref cyveTroVersion_, value); }
        }

        [NotPersistent]
        public string InstanceId
        {
            get { return instanceId_; }
            set { setNotPersistent(ref instanceId_, value); }
        }

        protected string windowTitle_ = "Lorvedor ToF Suite";
        protected string cyveTroVersion_ = "V" + Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        /// <summary>
        /// Static and not readonly, so any code can reassign it. PluginSettings.saveToAppData also
        /// writes into this folder, so plugin files sit beside the master file.
        /// </summary>
        public static string appDataFolder =
            System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro");

        /// <summary>
        /// Null until assigned. The plugin window title binds to it through
        /// MasterSettings.InstanceId.
        /// </summary>
        protected string instanceId_;


        /// <summary>
        /// typeName goes to the base class and later names the ".bltset" file, so two instances
        /// with the same typeName write to the same file.
        /// </summary>
        public MasterSettings(LorvedorTofApiSettings lorvedorTofApiSettings, string typeName)
        : base(typeName)
        {
            PluginsSettings = new List<PluginSettings>();
            LorvedorTofApiSettings = lorvedorTofApiSettings;
        }

        /// <summary>
        /// Static because it runs before an instance exists. The caller gets the raw dictionary
        /// from the base load for typeName and must apply it itself.
        /// </summary>
        public static Dictionary<string, object> loadFromAppData(string typeName)
        {
            return load(System.IO.Path.Combine(appDataFolder, typeName + ".bltset"));
        }

        public void saveToAppData()
        {
            // Writes only what getPersistentDic returns, so [NotPersistent] values such as
            // WindowTitle and InstanceId are not saved.
            save((Dictionary<string, object>)getPersistentDic(), System.IO.Path.Combine(appDataFolder, typeName + ".bltset"));
        }

        /// <summary>
        /// Removes every ".bltset" file in the folder, including the files written by
        /// PluginSettings. Any exception, such as a missing folder, is swallowed, so files after a
        /// failing one may remain.
        /// </summary>
        public static void deleteFromAppData()
        {
            try
            {
                string[] files = System.IO.Directory.GetFiles(appDataFolder, "*.bltset");
                foreach (string f in files)
                    System.IO.File.Delete(f);
            }
            catch { }
        }

        /// <summary>
        /// Deletes only the file for one typeName. Errors are swallowed, so the caller cannot tell
        /// whether the file is gone.
        /// </summary>
        public static void deleteFromAppData(string typeName)
        {
            try
            {
                System.IO.File.Delete(System.IO.Path.Combine(appDataFolder, typeName + ".bltset"));
            }
            catch { }
        }
    }
}
