/*
 * Holds application settings as one shared instance per settings type and stores them as
 * config.json in a folder under the user's application-data folder. Values live in each item's
 * key/value body, and nested setting groups are stored as child items. Constructing any instance
 * loads the file, or applies attribute defaults when the file is missing or unreadable. Changes
 * are made on an edit copy and merged into the shared instance one property at a time. A vetoable
 * event fires before each change and a notification after it, and the shared instance is then
 * written back to the file.
 */
namespace GARLEZO.Basic.Services.Optional
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.IO;

    public abstract class Optional<TOptional> : OptionalItem<TOptional> where TOptional : IOptionalItem, new()
    {
        public static event EventHandler<PrevPropertyChangeEventArgs> PrevPropertyChange;
        public static event EventHandler<PropertyChangedEventArgs> PropertyChanged;
        /// <summary>
        /// Created on first use of the type, and its constructor runs Init, so the shared instance
        /// is loaded from the file at that point.
        /// </summary>
        private static readonly TOptional _current = new TOptional();
        public static TOptional Current => _current;

        public void ResetToDefault()
        {
            // Skips the shared instance once it exists. While that instance is still being
            // constructed the field is null, so it does receive its own defaults.
            if (this.Equals(_current))
                return;
            ResetToDefault(this);
        }
 
        private void ResetToDefault(IOptionalItem optionalItem)
        {
            foreach (var prop in optionalItem.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if(prop.Name == "dataBody") continue;
                // A nested group is replaced by a new instance of the property's type carrying its
                // own defaults.
                if(typeof(IOptionalItem).IsAssignableFrom(prop.PropertyType))
                {
                    var faceItem = prop.PropertyType.Assembly.CreateInstance(prop.PropertyType.FullName) as IOptionalItem;
                    ResetToDefault(faceItem);
                    optionalItem.GetBodyData()[prop.Name] = faceItem;
                }else
                {
                    var attr = prop.GetCustomAttribute<OptionalPropertyAttribute>();
                    // Properties without an attribute default keep their current body entry; when
                    // none exists, the getter returns the type's default.
                    if(attr != null && attr.Default != null)
                        optionalItem.GetBodyData()[prop.Name] = attr.Default;
                }
            }
        }

        protected Optional()
        {
            Init();
        }

        public void Init()
        {
            var configFile= this.GetConfigFile();
            // A read or parse error falls through to the defaults, as does text that parses to
            // something other than a JSON object.
            if(File.Exists(configFile))
            {
                using (var stream = new StreamReader(configFile))
                {
                    try
                    {
                        var jObject = this.JsonDeserialize(stream.ReadToEnd()) as JObject;
                        if(jObject != null)
                        {
                            // Loaded values replace body entries key by key. Settings absent from
                            // the file get no attribute default on this path.
                            this.Init(this, jObject);
                            return;
                        }
                    } catch (Exception) { }
                }
            }
            ResetToDefault();
        }

        /// <summary>
        /// A JSON object becomes a child group of the property's declared type. Any other token
        /// stores its raw value, so integers come back as long and decimals as double, which the
        /// getters convert. An object key with no matching property throws, and Init's catch then
        /// applies defaults over whatever was loaded so far.
        /// </summary>
        private void Init(IOptionalItem optionalItem, JObject jObject)
        {
            foreach (var child in jObject.Children())
            {
                var childJProp = (JProperty)child;
                if (childJProp.Value.Type == JTokenType.Object)
                {
                    var propInfo = optionalItem.GetType().GetProperty(childJProp.Name);
                    var childItem = propInfo.PropertyType.Assembly.CreateInstance(propInfo.PropertyType.FullName) as IOptionalItem;
                    optionalItem.GetBodyData()[childJProp.Name] = childItem;
                    Init(childItem, childJProp.Value as JObject);
                }
                else
                {

                    optionalItem.GetBodyData()[childJProp.Name] = (childJProp.Value as JValue).Value;
                }
            }
        }

        public void Save()
        {
            // Overwrites the file with the body flattened into nested dictionaries, the same shape
            // that Init reads back.
            using (var outfile = new StreamWriter(this.GetConfigFile()))
            {
                var savaData = new Dictionary<string, object>();
                CreateSave(ref savaData, this);
                outfile.Write(JsonConvert.SerializeObject(savaData));
            }
        }

        private void CreateSave(ref Dictionary<string, object> save, IOptionalItem optional)
        {
            foreach (var item in optional.GetBodyData())
            {
                if (item.Value is IOptionalItem)
                {
                    var child = new Dictionary<string, object>();
                    CreateSave(ref child, item.Value as IOptionalItem);
                    save[item.Key] = child;
                }
                else
                {
                    save[item.Key] = item.Value;
                }
            }

        }

        public TOptional CopyEditObject()
        {
            // Hides the base copy so that the settings type is returned; the copy is marked
            // non-current, so its setters write to its body.
            return (TOptional)base.CopyEditObject();
        }

        public void SaveToCurrent()
        {
            // Only edit copies merge. Called on the shared instance itself, the method does
            // nothing and does not save.
            if (this.Equals(_current))
                return;
            SaveToCurrent(_current, this);
            // Current is saved, so values vetoed in the events are not written to the file.
            (_current as Optional<TOptional>)?.Save();
        }

        private void SaveToCurrent(IOptionalItem to, IOptionalItem from)
        {
            // Walks the edit copy's body, so keys present only in Current are kept. A null or
            // equal value raises no events when Current already has the key. Example: Current has
            // Width 800 and the copy has 1024. PrevPropertyChange handlers see old 800 and new
            // 1024 and may set Revert to keep 800. Otherwise the body takes 1024 and
            // PropertyChanged receives the same args.
            foreach (var item in from.GetBodyData())
            {
                if (item.Value is IOptionalItem)
                {
                    // Current gets a fresh group of the same type when it has none under this key.
                    if (!to.GetBodyData().ContainsKey(item.Key))
                        to.GetBodyData()[item.Key] = Activator.CreateInstance(item.Value.GetType());
                    SaveToCurrent(to.GetBodyData()[item.Key] as IOptionalItem, item.Value as IOptionalItem);
                    continue;
                }
                if (to.GetBodyData().ContainsKey(item.Key) && (item.Value == null || item.Value.Equals(to.GetBodyData()[item.Key])))
                    continue;
                // The attribute's EventType tags both events, so handlers can filter changes by
                // it.
                var attr = from.GetType().GetProperty(item.Key).GetCustomAttribute<OptionalPropertyAttribute>();
                var prevArgs = new PrevPropertyChangeEventArgs()
                {
                    EventType = attr?.EventType,
                    PropertyName = item.Key,
                    ValueType = null,
                    PropertyNewValue = item.Value,
                    PropertyOldValue = to.GetBodyData().ContainsKey(item.Key) ? to.GetBodyData()[item.Key] : null
                };
                // The sender of both events is always the shared instance, not the edit copy.
                PrevPropertyChange?.Invoke(_current, prevArgs);
                if (prevArgs.Revert)
                    continue;
                to.GetBodyData()[item.Key] = item.Value;
                PropertyChanged?.Invoke(_current, prevArgs);
            }
        }

        private string GetConfigFile()
        {
            // The folder is the entry assembly's simple name, the text before the first comma of
            // its full name. A full name starting "MyApp," gives AppData\MyApp\config.json, and
            // the folder is created when it is missing.
            var AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var entryAssemblyFullName = Assembly.GetEntryAssembly().FullName;
            var subStrEndIndex = entryAssemblyFullName.IndexOf(",");
            string cfgConfigFile = Path.Combine(AppDataPath, entryAssemblyFullName.Substring(0, subStrEndIndex), "config.json");
            if (!Directory.Exists(Path.GetDirectoryName(cfgConfigFile)))
                Directory.CreateDirectory(Path.GetDirectoryName(cfgConfigFile));
            return cfgConfigFile;
        }
    }
}
