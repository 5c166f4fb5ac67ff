// Stand-in for BepInEx, the plug-in loader: plug-in attributes, BaseUnityPlugin with its config file and log,
// the config file under BepInEx/config of the game folder (the current folder), and the loader part that
// creates each plug-in class on its own GameObject.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// The dependency arguments are dropped in this stub; BepInEx's loader uses them to order
        /// plug-ins and to skip one whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string guid, DependencyFlags flags = DependencyFlags.HardDependency) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        public BepInProcess(string processName) { }
    }

    public static class Paths
    {
        /// <summary>
        /// The game root here is the current folder; in BepInEx it is the folder of the game's
        /// executable.
        /// </summary>
        public static string GameRootPath => Directory.GetCurrentDirectory();
        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
            Logger = new ManualLogSource(info.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Creates each [BepInPlugin] class of the assembly on its own GameObject.</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            var plugins = new List<BaseUnityPlugin>();
            foreach (var type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
            {
                var go = new GameObject(type.FullName);
                UnityEngine.Object.DontDestroyOnLoad(go);
                plugins.Add((BaseUnityPlugin)go.AddComponent(type));
            }
            return plugins;
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; protected set; }
        public string Key { get; protected set; }
        public string Description { get; protected set; }
        public abstract string DefaultText { get; }
        public abstract string ValueText { get; }
        public abstract void SetText(string text);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly T defaultValue;
        public T Value { get; set; }

        public ConfigEntry(string section, string key, T defaultValue, string description)
        {
            Section = section;
            Key = key;
            Description = description;
            this.defaultValue = defaultValue;
            Value = defaultValue;
        }

        public override string DefaultText => Format(defaultValue);
        public override string ValueText => Format(Value);

        private static string Format(T value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>A value that does not parse leaves the entry as it was.</summary>
        public override void SetText(string text)
        {
            try { Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
            catch (FormatException) { }
        }
    }

    /// <summary>A .cfg file: "[Section]" headers, "## description", "# Default value: …" and "Key = value" lines.</summary>
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        public string ConfigFilePath { get; }

        /// <summary>The values in the file, bound or not; those not bound yet are kept when the file is saved.</summary>
        private Dictionary<string, string> fileValues;

        /// <summary>
        /// saveOnInit is ignored in this stub, so nothing is written until the first Bind; BepInEx
        /// writes the file at construction when it is true.
        /// </summary>
        public ConfigFile(string path, bool saveOnInit)
        {
            ConfigFilePath = path;
            fileValues = Read();
        }

        /// <summary>
        /// A repeated section and key adds a second entry in this stub, and both are then saved;
        /// BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (fileValues.TryGetValue(section + "\n" + key, out string text)) entry.SetText(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        public void Reload()
        {
            fileValues = Read();
            foreach (var e in entries)
                if (fileValues.TryGetValue(e.Section + "\n" + e.Key, out string text)) e.SetText(text);
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var group in entries.GroupBy(e => e.Section))
            {
                lines.Add("[" + group.Key + "]");
                lines.Add("");
                foreach (var e in group)
                {
                    lines.Add("## " + e.Description);
                    lines.Add("# Default value: " + e.DefaultText);
                    lines.Add(e.Key + " = " + e.ValueText);
                    lines.Add("");
                }
            }
            var bound = new HashSet<string>(entries.Select(e => e.Section + "\n" + e.Key));
            foreach (var kv in fileValues.Where(kv => !bound.Contains(kv.Key)))
            {
                string[] sectionKey = kv.Key.Split('\n');
                lines.Add("[" + sectionKey[0] + "]");
                lines.Add(sectionKey[1] + " = " + kv.Value);
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        private Dictionary<string, string> Read()
        {
            var values = new Dictionary<string, string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Length > 0 && !line.StartsWith("#") && line.Contains("="))
                {
                    int eq = line.IndexOf('=');
                    values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return values;
        }
    }
}

namespace BepInEx.Logging
{
    /// <summary>Prints to the console as BepInEx does: "[Info   :Source] message".</summary>
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
