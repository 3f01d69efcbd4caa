/*
 * Keeps a settings object's values in three maps built by reflection over its attributed
 * properties, and moves them between those maps, the property setters, listeners and a binary
 * file. collectProperties must run before init, hookSettingChanged or getPersistentDic, since
 * those methods only walk the maps it fills. Loaded dictionaries enter through init or
 * addOrReplace, which go through the public property setters. getPersistentDic turns persistent
 * values and nested settings back into dictionaries that save writes. Change notices go out twice:
 * PropertyChanged synchronously, settingChanged_ on a thread-pool thread.
 */
using ZalneDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Lorvedor.Settings
{
    /// <summary>
    /// Base for settings classes whose properties are marked Persistent, Nested or NotPersistent;
    /// each collected ISetting receives this object as its callbacks.
    /// </summary>
    public class Settings : INotifyPropertyChanged, INotifyDataErrorInfo, ISettingsCallbacks
    {
        /// <summary>
        /// Keyed by property name; the values themselves live inside the ISetting objects taken
        /// from the backing fields.
        /// </summary>
        protected readonly Dictionary<string, ISetting> persistentSettings = new Dictionary<string, ISetting>();
        /// <summary>
        /// Nested and non-persistent entries hold FieldInfo, so every read goes through GetValue on
        /// this instance and sees the field's current content.
        /// </summary>
        protected readonly Dictionary<string, FieldInfo> nestedFields = new Dictionary<string, FieldInfo>();
        protected readonly Dictionary<string, FieldInfo> notPersistentFields = new Dictionary<string, FieldInfo>();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised through raiseSettingChanged on a pool thread, so handlers cannot assume the
        /// caller's thread.
        /// </summary>
        protected event SettingChangedDelegate settingChanged_;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Written into the persistent dictionary under the key "typeName"; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        public readonly string typeName;

        /// <summary>
        /// Leaves the maps empty; a subclass using this constructor has to call collectProperties
        /// itself.
        /// </summary>
        public Settings()
        {
        }

        public Settings(string typeName)
        {
            this.typeName = typeName;
            collectProperties();
        }

        // [Persistent] P is backed by the field lowerFirst(P), [NotPersistent] P by lowerFirst(P)_,
        // [Nested] P is a get-only auto-property
        private static FieldInfo getField(PropertyInfo property, string fieldName)
        {
            return property.DeclaringType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        // called by Settings(typeName); older subclasses call it themselves
        public void collectProperties()
        {
            // GetProperties returns public properties only, inherited ones included, so non-public
            // attributed properties are never collected.
            var properties = this.GetType().GetProperties();
            foreach (var property in properties)
            {
                string name = property.Name;
                // Skipping names already mapped lets collectProperties run again without throwing
                // on duplicate keys; only new properties are added.
                if (persistentSettings.ContainsKey(name) || nestedFields.ContainsKey(name) || notPersistentFields.ContainsKey(name))
                    continue;
                Attribute attrPersist = property.GetCustomAttribute(typeof(Persistent));
                Attribute attrNested = property.GetCustomAttribute(typeof(Nested));
                Attribute attrNotPersist = property.GetCustomAttribute(typeof(NotPersistent));
                if (attrPersist != null)
                {
                    // Example: property Exposure maps to field exposure.
                    string fieldName = name.Substring(0, 1).ToLower() + name.Substring(1);
                    FieldInfo field = getField(property, fieldName);
                    if (field == null)
                    {
                        throw new Exception("Field " + fieldName + " not found in Settings");
                    }
                    ISetting setting = (ISetting)field.GetValue(this);
                    // A field still null at this point leaves the property unmapped until
                    // collectProperties runs again after the field is assigned.
                    if (setting == null) continue;
                    setting.setCallbacks(this);
                    setting.key = name;
                    persistentSettings.Add(name, setting);
                }
                else if (attrNested != null)
                {
                    // Backing field of a get-only auto-property, e.g. <Child>k__BackingField for
                    // property Child.
                    string fieldName = "<" + name + ">k__BackingField";
                    FieldInfo field = getField(property, fieldName);
                    if (field == null)
                    {
                        Utils.saveBreak();
                        throw new Exception();
                    }
                    nestedFields.Add(name, field);
                }
                else if (attrNotPersist != null)
                {
                    // Example: property IsBusy maps to field isBusy_.
                    string fieldName = name.Substring(0, 1).ToLower() + name.Substring(1) + "_";
                    FieldInfo field = getField(property, fieldName);
                    if (field == null)
                    {
                        var ex = new Exception("The nonpersistent setting " + name + " is missing it's field " + fieldName);
                        Utils.saveBreak(ex);
                        throw ex;
                    }
                    notPersistentFields.Add(name, field);
                }
            }
        }

        /// <summary>
        /// Values go through the public property setters, so setter logic runs as for any other
        /// assignment. Keys that are not persistent settings, such as nested entries, are ignored
        /// here. Every persistent setting ends marked initialized, whether it was loaded or
        /// defaulted.
        /// </summary>
        public virtual void init(Dictionary<string, object> dicSettings)
        {
            foreach (var kvp in persistentSettings)
            {
                // A key absent from the dictionary gets the setting's default.
                if (dicSettings.ContainsKey(kvp.Key))
                {
                    PropertyInfo prop = this.GetType().GetProperty(kvp.Key);
                    if (prop != null)
                    {
                        try
                        {
                            // A stored value the setter rejects lands in the catch and falls back
                            // to the default, and the remaining settings still load.
                            prop.SetValue(this, dicSettings[kvp.Key]);
                        }
                        catch (Exception ex)
                        {
                            Utils.saveBreak(ex);
                            persistentSettings[kvp.Key].setDefaultValue(kvp.Key);
                        }
                    }
                }
                else
                {
                    persistentSettings[kvp.Key].setDefaultValue(kvp.Key);
                }
                persistentSettings[kvp.Key].isInitialized = true;
            }
        }

        /// <summary>
        /// Resets persistent settings only; nested and non-persistent fields are left as they are.
        /// </summary>
        public virtual void applyDefaultValues()
        {
            foreach (var kvp in persistentSettings)
            {
                kvp.Value.setDefaultValue(kvp.Key);
            }
        }

        /// <summary>
        /// Unlike init, only keys present in dic are touched and nothing falls back to a default.
        /// The "typeName" entry from getPersistentDic is a field, not a property, so GetProperty
        /// returns null and that entry is skipped.
        /// </summary>
        public void addOrReplace(Dictionary<string, object> dic)
        {
            foreach (var kvp in dic)
            {
                PropertyInfo prop = this.GetType().GetProperty(kvp.Key);
                if (prop != null)
                {
                    Attribute attrNested = prop.GetCustomAttribute(typeof(Nested));
                    // Nested properties are skipped because they are get-only; a failed setter is
                    // logged and the loop goes on.
                    if (attrNested == null)
                    {
                        try
                        {
                            prop.SetValue(this, kvp.Value);
                        }
                        catch (Exception ex)
                        {
                            Utils.saveBreak(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the current value of every collected entry to the new handler synchronously before
        /// subscribing it, so a listener starts in step. Later changes arrive on pool threads.
        /// </summary>
        public void hookSettingChanged(SettingChangedDelegate settingChangedHandler)
        {
            foreach (var kvp in persistentSettings)
            {
                settingChangedHandler?.Invoke(kvp.Key, kvp.Value.sourceValObj);
            }
            foreach (var kvp in nestedFields)
            {
                settingChangedHandler?.Invoke(kvp.Key, kvp.Value.GetValue(this));
            }
            foreach (var kvp in notPersistentFields)
            {
                settingChangedHandler?.Invoke(kvp.Key, kvp.Value.GetValue(this));
            }
            settingChanged_ += new SettingChangedDelegate(settingChangedHandler);
        }

        public void unhookSettingChanged(SettingChangedDelegate settingChangedHandler)
        {
            settingChanged_ -= settingChangedHandler;
        }

        /// <summary>
        /// Keys found in neither map, nested keys included, are ignored.
        /// </summary>
        public void revalidate(string key)
        {
            if (persistentSettings.ContainsKey(key))
            {
                persistentSettings[key].revalidate(key);
            }
            else if (notPersistentFields.ContainsKey(key))
            {
                // a value computed elsewhere (ConnectionState, RegisterConfigs) is announced as changed
                raisePropertyChanged(key);
                // Reads through the property getter rather than the field, so listeners receive
                // whatever the getter returns.
                raiseSettingChanged(key, GetType().GetProperty(key).GetValue(this));
            }
        }

        public void raisePropertyChanged(string key)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }

        public void raiseSettingChanged(string key, object value)
        {
            // Each notice is queued separately, so two quick changes may reach handlers in either
            // order. key and value are captured at call time.
            ThreadPool.QueueUserWorkItem(_ => settingChanged_?.Invoke(key, value));
        }

        public void raiseErrorsChanged(string key)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(key));
        }

        /// <summary>
        /// For NotPersistent setters that pass their backing field by ref; the calling member's
        /// name becomes the key. Equal values, including null against null, raise nothing. A
        /// valueNew of the wrong type throws InvalidCastException before any notice goes out.
        /// </summary>
        protected void setNotPersistent<T>(ref T value, object valueNew, [System.Runtime.CompilerServices.CallerMemberName] string key = null)
        {
            if (!Equals(value, valueNew))
            {
                value = (T)valueNew;
                raisePropertyChanged(key);
                raiseSettingChanged(key, valueNew);
            }
        }

        // INotifyDataErrorInfo
        public bool HasErrors { get => persistentSettings.Any(x => !string.IsNullOrEmpty(x.Value.error)); }

        /// <summary>
        /// Returns null rather than an empty sequence when there is no error, and for nested and
        /// non-persistent names too.
        /// </summary>
        public System.Collections.IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName) || !persistentSettings.ContainsKey(propertyName) || string.IsNullOrEmpty(persistentSettings[propertyName].error))
                return null;
            return new string[] { persistentSettings[propertyName].error };
        }

        public bool hasError(string key)
        {
            // Uppercases the first letter, so exposure finds key Exposure. An empty key throws
            // ArgumentOutOfRangeException from Substring, and an unknown key throws
            // KeyNotFoundException.
            key = key.Substring(0, 1).ToUpper() + key.Substring(1);
            return !string.IsNullOrEmpty(persistentSettings[key].error);
        }

        public bool hasError(string key, out string error)
        {
            // Expects the exact property name, without the case adjustment of the single-argument
            // overload; unknown keys throw KeyNotFoundException.
            if (string.IsNullOrEmpty(persistentSettings[key].error))
            {
                error = null;
                return false;
            }
            else
            {
                error = persistentSettings[key].error;
                return true;
            }
        }

        public bool hasError(out List<string> errors)
        {
            errors = new List<string>();
            foreach (var x in persistentSettings)
            {
                if (!string.IsNullOrEmpty(x.Value.error))
                {
                    // Each line reads Key: 'target value': error, e.g. Gain: '12': out of range.
                    errors.Add(x.Key + ": '" + persistentSettings[x.Key].targetValObj.ToString() + "': " + x.Value.error);
                }
            }
            return errors.Count > 0;
        }

        /// <summary>
        /// Nested enumerables become lists of dictionaries and nested Settings become one
        /// dictionary, recursively. The result therefore holds dictionaries, lists and setting
        /// values, which is the shape PlainDataBinder expects when the file is read back.
        /// </summary>
        public Dictionary<string, object> getPersistentDic()
        {
            var dic = new Dictionary<string, object> { { "typeName", typeName } };
            foreach (var kvp in persistentSettings)
            {
                dic.Add(kvp.Key, kvp.Value.targetValObjClone);
            }
            foreach (var kvp in nestedFields)
            {
                if (kvp.Value.FieldType.GetInterfaces().Contains(typeof(IEnumerable)))
                {
                    var lst = new List<Dictionary<string, object>>();
                    // Each element is cast to Settings; any other element type throws
                    // InvalidCastException.
                    foreach (var settings in (IEnumerable)kvp.Value.GetValue(this))
                    {
                        lst.Add(((Settings)settings).getPersistentDic());
                    }
                    dic.Add(kvp.Key, lst);
                }
                else if (kvp.Value.FieldType == typeof(Settings) || kvp.Value.FieldType.IsSubclassOf(typeof(Settings)))
                {
                    dic.Add(kvp.Key, ((Settings)kvp.Value.GetValue(this)).getPersistentDic());
                }
                else Utils.saveBreak();
            }
            return dic;
        }

        /// <summary>
        /// Writes to a fixed subfolder of the user's application data folder, the folder
        /// loadFromAppData reads. To pair with loadFromAppData(Type), pass the type name plus
        /// ".settings".
        /// </summary>
        public void saveToAppData(string filename)
        {
            var dic = getPersistentDic();
            var folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro");
            var pathAndFilename = System.IO.Path.Combine(folder, filename);
            save(dic, pathAndFilename);
        }

        public bool containsKey(string key)
        {
            return persistentSettings.ContainsKey(key) || nestedFields.ContainsKey(key) || notPersistentFields.ContainsKey(key);
        }

        // caution pointer
        public Object get(string key)
        {
            // Persistent lookups return the source value, while getPersistentDic and hasError use
            // the target value.
            if (persistentSettings.ContainsKey(key))
            {
                return persistentSettings[key].sourceValObj;
            }
            else if (nestedFields.ContainsKey(key))
            {
                return nestedFields[key].GetValue(this);
            }
            else if (notPersistentFields.ContainsKey(key))
            {
                return notPersistentFields[key].GetValue(this);
            }
            return null;
        }

        /// <summary>
        /// Example: a type named CameraSettings reads CameraSettings.settings.
        /// </summary>
        public static Dictionary<string, object> loadFromAppData(Type type)
        { return loadFromAppData(type.Name + ".settings"); }

        public static Dictionary<string, object> loadFromAppData(string filename)
        {
            var folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyveTro");
            var pathAndFilename = System.IO.Path.Combine(folder, filename);
            Dictionary<string, object> dic = load(pathAndFilename);
            return dic;
        }

        /// <summary>
        /// A missing file and a failed read both yield an empty dictionary, which init then turns
        /// into all defaults. A type the binder refuses counts as a failed read.
        /// </summary>
        public static Dictionary<string, object> load(string folderAndFilename)
        {
            if (!File.Exists(folderAndFilename))
            {
                return new Dictionary<string, object>();
            }
            try
            {
                Byte[] bytes = File.ReadAllBytes(folderAndFilename);
                // The binder is asked about every type named in the stream, so one refused type
                // anywhere aborts the whole load.
                IFormatter formatter = new BinaryFormatter { Binder = new PlainDataBinder() };
                Stream stream = new MemoryStream(bytes);
                return (Dictionary<string, object>)formatter.Deserialize(stream);
            }
            catch (Exception ex)
            {
                Utils.saveBreak(ex);
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Lets a settings file name only what save writes: the dictionaries of getPersistentDic
        /// and serializable types that are plain data (lists, enums, a Roi), which run no code of
        /// their own while they are read. Any other type fails the load like a damaged file.
        /// </summary>
        private class PlainDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError true, an unknown type raises, and load catches that like any
                // other failure.
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (type == typeof(Dictionary<string, object>) || isPlainData(type))
                    return type;
                throw new SerializationException(type + " is no settings value");
            }

            private static bool isPlainData(Type type)
            {
                // Refuses types that deserialize through a special constructor, replace themselves
                // with another object or get a callback once reading ends.
                if (!type.IsSerializable || typeof(ISerializable).IsAssignableFrom(type) || typeof(IObjectReference).IsAssignableFrom(type) || typeof(IDeserializationCallback).IsAssignableFrom(type))
                    return false;
                // Walks base types as well, because DeclaredOnly sees one level only and an
                // inherited OnDeserializing or OnDeserialized method would still run.
                for (Type t = type; t != null; t = t.BaseType)
                    if (t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => m.IsDefined(typeof(OnDeserializingAttribute)) || m.IsDefined(typeof(OnDeserializedAttribute))))
                        return false;
                return true;
            }
        }

        public static void save(Dictionary<string, object> dic, string folderAndFilename)
        {
            // An empty dictionary deletes the file instead of writing one, and a failed delete is
            // ignored. Output of getPersistentDic always contains typeName, so it never takes this
            // path.
            if (dic.Count == 0)
            {
                try
                {
                    File.Delete(folderAndFilename);
                }
                catch { }
                return;
            }
            IFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            // Serializing into memory first means a serialization error throws before the existing
            // file is touched.
            formatter.Serialize(stream, dic);

            // WriteAllBytes does not create missing folders, so the directory is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(folderAndFilename));
            File.WriteAllBytes(folderAndFilename, stream.ToArray());
        }

        /// <summary>
        /// Returns the stored value even if it is null or of an unexpected type; tryGetSetting
        /// checks the type.
        /// </summary>
        public static object select(string key, Dictionary<string, object> dicSettings, object defaultValue)
        {
            if (dicSettings.ContainsKey(key))
                return dicSettings[key];
            return defaultValue;
        }

        public static T tryGetSetting<T>(string key, Dictionary<string, object> dicSettings, T defaultValue)
        {
            // Falls back to defaultValue when the key is missing or the value is not a T, e.g. an
            // int stored under a key read as string. A stored null also yields the default, since
            // null matches no type pattern.
            return dicSettings.TryGetValue(key, out object value) && value is T t ? t : defaultValue;
        }
    }
}
