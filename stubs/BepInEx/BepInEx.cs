// Stand-in for the mod loader (BepInEx): plug-in attributes, the plug-in base class, the config file
// and the log sources.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        /// <summary>
        /// Kept as the raw text, whereas BepInEx parses the version string into a System.Version.
        /// </summary>
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// Both arguments are dropped in this stub, while BepInEx's attribute keeps them as
        /// DependencyGUID and Flags, and its loader reads them to order plug-ins and check
        /// dependencies.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
        }

        [Flags]
        public enum DependencyFlags
        {
            HardDependency = 1,
            SoftDependency = 2
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>Set by the loader while it creates a plug-in, as the constructor reads it.</summary>
        internal static PluginInfo loading;
        internal static string configDirectory = ".";

        protected BaseUnityPlugin()
        {
            Info = loading;
            Logger = new ManualLogSource(Info.Metadata.Name);
            Config = new ConfigFile(Path.Combine(configDirectory, Info.Metadata.GUID + ".cfg"), true, Info.Metadata);
        }

        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console with a padded level tag, while BepInEx's ManualLogSource
        /// raises a log event and leaves the writing to its registered listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);

        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        public void LogFatal(object data) => Log("Fatal", data);
        public void LogInfo(object data) => Log("Info", data);
        public void LogMessage(object data) => Log("Message", data);
        public void LogWarning(object data) => Log("Warning", data);
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers { get; }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(string section, string key, object defaultValue, string description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public string Description { get; }
        public abstract object BoxedValue { get; set; }
        public abstract Type SettingType { get; }

        internal string Serialize() => Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);

        /// <summary>Text that does not convert to the setting's type leaves the value as it was.</summary>
        internal void Deserialize(string text)
        {
            try
            {
                BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromString(null, CultureInfo.InvariantCulture, text.Trim());
            }
            catch (Exception)
            {
            }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        internal ConfigEntry(string section, string key, T defaultValue, string description) : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        /// <summary>
        /// A plain property here, so setting it neither raises a change event nor saves the file;
        /// in BepInEx the setter raises SettingChanged, and the file is saved when SaveOnConfigSet
        /// is on.
        /// </summary>
        public T Value { get; set; }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        public override Type SettingType => typeof(T);
    }

    /// <summary>
    /// Settings in an ini-like file: "[Section]" headers, "## description" comments and "Key = value"
    /// lines. Values already in the file win over the defaults; the file is rewritten on each bind.
    /// </summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        private readonly BepInPlugin owner;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            owner = ownerMetadata;
            Reload();
            if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntryBase existing = entries.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (existing != null) return (ConfigEntry<T>)existing;
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (fileValues.TryGetValue(section + "\n" + key, out string text)) entry.Deserialize(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file again; entries already bound take the values found in it.</summary>
        public void Reload()
        {
            fileValues.Clear();
            if (!File.Exists(ConfigFilePath)) return;
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int split = line.IndexOf('=');
                if (split <= 0) continue;
                fileValues[section + "\n" + line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
            }
            foreach (ConfigEntryBase entry in entries)
            {
                if (fileValues.TryGetValue(entry.Section + "\n" + entry.Key, out string text)) entry.Deserialize(text);
            }
        }

        public void Save()
        {
            StringBuilder text = new StringBuilder();
            if (owner != null) text.Append("## Settings file was created by plugin " + owner.Name + " v" + owner.Version + "\n## Plugin GUID: " + owner.GUID + "\n");
            foreach (IGrouping<string, ConfigEntryBase> section in entries.GroupBy(e => e.Section))
            {
                text.Append("\n[" + section.Key + "]\n");
                foreach (ConfigEntryBase entry in section)
                {
                    text.Append("\n## " + entry.Description.Replace("\n", "\n## ") + "\n");
                    text.Append("# Setting type: " + entry.SettingType.Name + "\n");
                    text.Append("# Default value: " + Convert.ToString(entry.DefaultValue, CultureInfo.InvariantCulture) + "\n");
                    text.Append(entry.Key + " = " + entry.Serialize() + "\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
