// Stand-in for the BepInEx mod loader (not served by any registry), a small working replacement: the
// plug-in attributes, BaseUnityPlugin with its config file, config entries that are read back from and
// written to BepInEx/config/<GUID>.cfg under the working folder, and console log sources. Loading the
// plug-ins is the host's part.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped; BepInEx keeps both on the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The dependency GUID is ignored, and the host loads plug-ins in its own order; BepInEx
        /// uses these attributes to load a dependency first.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new Configuration.ConfigFile(Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", guid + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string path;
        /// <summary>Every value of the file by section and key, in file order, bound or not.</summary>
        private readonly List<(string section, string key, string value)> values = new List<(string, string, string)>();
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path))
                return;
            string section = "";
            foreach (var line in File.ReadAllLines(path))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Contains(" = ") && !line.StartsWith("#"))
                    values.Add((section, line.Substring(0, line.IndexOf(" = ")), line.Substring(line.IndexOf(" = ") + 3)));
            }
        }

        /// <summary>Returns the one entry of this section and key; a new one takes the value saved in the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // An entry bound earlier with another type does not match here, so a second entry for
            // the same key is made; BepInEx throws instead.
            if (entries.FirstOrDefault(e => e.Section == section && e.Key == key) is ConfigEntry<T> bound)
                return bound;
            // The description is never stored or written; BepInEx writes it into the .cfg file as
            // a comment above the key.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue);
            int index = values.FindIndex(v => v.section == section && v.key == key);
            if (index >= 0)
                entry.SetSerializedValue(values[index].value);
            entries.Add(entry);
            Write(entry);
            return entry;
        }

        internal void Write(ConfigEntryBase entry)
        {
            int index = values.FindIndex(v => v.section == entry.Section && v.key == entry.Key);
            if (index >= 0)
                values[index] = (entry.Section, entry.Key, entry.GetSerializedValue());
            else
                values.Add((entry.Section, entry.Key, entry.GetSerializedValue()));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, values.GroupBy(v => v.section).SelectMany(g =>
                new[] { "[" + g.Key + "]" }.Concat(g.Select(v => v.key + " = " + v.value)).Append("")));
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }

        public event EventHandler SettingChanged;

        protected ConfigEntryBase(string section, string key)
        {
            Section = section;
            Key = key;
        }

        internal abstract string GetSerializedValue();
        internal abstract void SetSerializedValue(string value);

        protected void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue) : base(section, key)
        {
            this.file = file;
            value = defaultValue;
        }

        public T Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                    return;
                this.value = value;
                file.Write(this);
                OnSettingChanged();
            }
        }

        internal override string GetSerializedValue() => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);

        internal override void SetSerializedValue(string text)
        {
            try
            {
                value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            }
            catch (Exception)
            {
                // A value that cannot be read keeps the default, as the loader does.
            }
        }
    }
}

namespace BepInEx.Logging
{
    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }

    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName}] {data}");
        public void LogDebug(object data) => Console.WriteLine($"[Debug  :{sourceName}] {data}");
    }
}
