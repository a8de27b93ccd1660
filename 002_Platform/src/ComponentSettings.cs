using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;

namespace Platform
{
    /// <summary>
    /// Base for settings types saved as XML; a single instance per type is cached by GetCurrent and
    /// shared by every caller.
    /// </summary>
    public abstract class ComponentSettings
    {
        /// <summary>
        /// Gives the allowed values either by naming a property that supplies them or as a fixed
        /// list; whichever constructor is not used leaves its member null.
        /// </summary>
        public class AllowedValuesAttribute : Attribute
        {
            public string                    PropertyName   { get; set; }
            public IEnumerable<object>       Values         { get; private set; }

            public AllowedValuesAttribute(string propertyName)
            {
                PropertyName = propertyName;
            }
            public AllowedValuesAttribute(params object[] allowedValues)
            {
                Values = allowedValues;
            }
        }

        /// <summary>
        /// Marks a property as enabled only while another property of the same instance equals the
        /// given value.
        /// </summary>
        public class EnabledIfAttribute : Attribute
        {
            public string        PropertyName  { get; private set; }
            public IComparable   PropertyValue { get; set; }

            public EnabledIfAttribute(string propertyName, object propertyValue)
            {
                PropertyName  = propertyName;
                // The value must implement IComparable or this cast throws, so enum, numeric and
                // string values work here.
                PropertyValue = (IComparable) propertyValue;
            }

            /// <summary>
            /// Check to see if 'property' should be enabled based on values in 'instance'
            /// </summary>
            /// <param name="property">The property to check the status of</param>
            /// <param name="instance">An instance of the object (the Settings class) containing 'property'</param>
            /// <param name="depedentProp">The other property that the value of this property is dependent on</param>
            /// <param name="dependentValue">The value of the dependent property</param>
            /// <returns>True if 'property' is enabled, false otherwise</returns>
            public static bool IsEnabled(PropertyInfo property, object instance, out PropertyInfo depedentProp, out IComparable dependentValue)
            {
                // Every EnabledIf attribute must match for the property to be enabled. The out
                // values hold the last condition checked, which is the failing one when false is
                // returned.
                var type = instance.GetType();
                var enabled_if_conditions = property.GetCustomAttributes(typeof(EnabledIfAttribute), true);

                // With no EnabledIf attributes the result is true, depedentProp stays null and
                // dependentValue stays 0.
                depedentProp   = null;
                dependentValue = 0;
                foreach(EnabledIfAttribute cond in enabled_if_conditions)
                {
                    // GetProperty returns null for a name that does not exist on the type, and the
                    // next line then throws.
                    depedentProp    = type.GetProperty(cond.PropertyName);
                    dependentValue  = (IComparable) depedentProp.GetValue(instance, null);

                    if (cond.PropertyValue.CompareTo(dependentValue) != 0)
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Check to see if 'property' should be enabled based on values in 'instance'
            /// </summary>
            /// <param name="property">The property to check the status of</param>
            /// <param name="instance">An instance of the object (the Settings class) containing 'property'</param>
            /// <returns>True if 'property' is enabled, false otherwise</returns>
            public static bool IsEnabled(PropertyInfo property, object instance)
            {
                PropertyInfo   p;
                IComparable    v;

                return IsEnabled(property, instance, out p, out v);
            }

            /// <summary>
            /// List the properties that influence whether or not 'property' is enabled
            /// </summary>
            /// <param name="property">A property in a class</param>
            /// <returns>A list of properties that the provided property is dependent on</returns>
            public static IEnumerable<string>  DependsOn(PropertyInfo property)
            {
                // Lists names only, in attribute order; the names are not checked against the
                // type.
                var list = new List<string>();
                var enabled_if_conditions = property.GetCustomAttributes(typeof(EnabledIfAttribute), true);

                foreach(EnabledIfAttribute cond in enabled_if_conditions)
                {
                    list.Add(cond.PropertyName);
                }
                return list;
            }
        }

        [XmlIgnore, Browsable(false)]
        public virtual string FriendlyName
        {
            // Removes every "Settings" in the type name, not only a suffix, so "RadioSettings"
            // becomes "Radio".
            get { return Regex.Replace(GetType().Name, "Settings", ""); }
        }

        static readonly TraceSource log = TraceExtensions.CreateSource("Settings");

        public static string SettingsDirectory
        {
            get { return settingsDirectory;  }
            set
            {
                // Setting the same folder again keeps the cache and the instances that callers
                // already hold.
                if (settingsDirectory == value)
                    return;

                // Cached instances were loaded from the old folder, so they are dropped and
                // GetCurrent reloads from the new one.
                settingsDirectory = value;

                // Since we changed the directory, we need to clear the cache
                settingsCache.Clear();
            }
        }

        /// <summary>
        /// The default folder is "Config" under the application base directory.
        /// </summary>
        private static string settingsDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
        static Dictionary<Type, ComponentSettings> settingsCache = new Dictionary<Type, ComponentSettings>();

        /// <summary>
        /// Created on the first Save and kept for later saves.
        /// </summary>
        private XmlSerializer serializer;

        protected virtual XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(GetType());
        }

        /// <summary>
        /// Figure out where we save/load things.
        /// </summary>
        private static string GetSaveFilePath(Type type)
        {
            // A class-level XmlType name, if one is given, sets the file name; otherwise the class
            // name is used. Inherit is false, so a base class's XmlType does not apply to a
            // subclass.
            var settingsAttributes = (XmlTypeAttribute[])type.GetCustomAttributes(typeof(XmlTypeAttribute), false);
            var filename    = settingsAttributes.Length > 0 ? settingsAttributes[0].TypeName : type.Name;
            var result      = Path.Combine(settingsDirectory, filename + ".settings");

            return result;
        }

        public void Save()
        {
            if (serializer == null)
                serializer = CreateSerializer();

            string  path    = GetSaveFilePath(GetType());
            string  dir     = Path.GetDirectoryName(path);

            // if the directory does not exist, create it
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            log.Debug("Saving {0} to {1}", GetType().Name, path);
            // StreamWriter replaces any existing file rather than appending to it.
            using (TextWriter w = new StreamWriter(path))
            {
                serializer.Serialize(w, this);
            }
        }

        /// <summary>
        /// Reads the file again and copies its values into this instance, so references held to the
        /// cached instance stay valid. If no file exists, the properties go back to their defaults.
        /// </summary>
        public void Revert()
        {
            var    savedSettings = Load(GetType(), true);
            var    classProps    = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

            // set each value to the saved one
            foreach(var prop in classProps)
            {
                // Read-only and indexed properties cannot be assigned through SetValue in this
                // way.
                if (!prop.CanWrite || prop.GetIndexParameters().Length > 0)
                    continue;
                // XmlIgnore properties are not in the file, so the default values from the fresh
                // instance would overwrite the live state.
                if (prop.GetCustomAttributes(typeof(XmlIgnoreAttribute), true).Length > 0)
                    continue;
                prop.SetValue(this, prop.GetValue(savedSettings, null), null);
            }
        }

        /// <summary>
        /// Only types already fetched through GetCurrent are saved.
        /// </summary>
        public static void SaveAllCurrentSettings()
        {
            foreach(var settings in settingsCache.Values)
            {
                settings.Save();
            }
        }

        /// <summary>
        /// Always reads the file. useCache has no effect in this body.
        /// </summary>
        public static ComponentSettings Load(Type settingsType, bool useCache = true)
        {
            var        file     = GetSaveFilePath(settingsType);
            var        stopwatch = Stopwatch.StartNew();
            // The default instance is created first so that a missing or unreadable file still
            // yields a usable object.
            var        settings = (ComponentSettings) Activator.CreateInstance(settingsType);

            if (File.Exists(file))
            {
                var serializer = settings.CreateSerializer();

                try
                {
                    using (TextReader r  = new StreamReader(file))
                    using (XmlReader xr = XmlReader.Create(r, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                        settings     = (ComponentSettings) serializer.Deserialize(xr);
                }
                catch (Exception e)
                {
                    // On failure the default instance is returned; nothing is written until Save
                    // is called.
                    log.Warning("Error loading settings file for {0}. Is it an old version? A new file will be created with default values.", settingsType.Name);
                    log.Debug(e);
                }
                log.Debug("{0} loaded from {1} in {2}ms", settingsType.Name, file, stopwatch.ElapsedMilliseconds);
            }
            else
            {
                log.Debug("No settings file exists for {0}. A new instance with default values has been created. [{1}ms]", settingsType.Name, stopwatch.ElapsedMilliseconds);
            }
            return settings;
        }

        public static T GetCurrent<T>() where T : ComponentSettings
        {
            // Lookup and insert happen under the cache lock, so two threads asking for the same
            // type get one instance.
            lock(settingsCache)
            {
                if (settingsCache.ContainsKey(typeof(T)))
                    return (T) settingsCache[typeof(T)];

                var instance = (T) Load(typeof(T));
                settingsCache.Add(typeof(T), instance);
                return instance;
            }
        }

        public static ComponentSettings GetCurrent(Type settingsType)
        {
            lock(settingsCache)
            {
                if (settingsCache.ContainsKey(settingsType))
                    return settingsCache[settingsType];

                var instance = Load(settingsType);
                settingsCache.Add(settingsType, instance);
                return instance;
            }
        }
    }
}
