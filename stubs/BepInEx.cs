// Stand-in for the BepInEx 5 plug-in loader: the plug-in attributes, BaseUnityPlugin and its
// config file. Only the members that FrostChat calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// The name and version are dropped, where BepInEx keeps them as Name and a parsed Version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
        }

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInProcess : Attribute
    {
        /// <summary>
        /// The process name is ignored, so the plugin loads in any process, where BepInEx skips a
        /// plugin whose listed processes don't match.
        /// </summary>
        public BepInProcess(string processName)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            // BepInEx/config/<GUID>.cfg under the game's folder, the working directory.
            string guid = GetType().GetCustomAttribute<BepInPlugin>().GUID;
            Config = new ConfigFile(Path.GetFullPath(Path.Combine("BepInEx", "config", guid + ".cfg")));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        internal ConfigEntry(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Value is read-only here, where in BepInEx it can also be set.
        /// </summary>
        public T Value { get; }
    }

    /// <summary>
    /// A .cfg file of [Section] headers, Key = Value lines and # comments.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _read = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, object Value)> _bound =
            new List<(string, string, string, object)>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (!line.StartsWith("#") && eq > 0)
                    _read[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        /// <summary>
        /// The file's value for the key under [section], else the default. The file is written
        /// anew with every bound entry.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = _read.TryGetValue(section + "." + key, out string text)
                ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture)
                : defaultValue;
            // Binding the same section and key twice adds a second entry and writes the key twice,
            // where BepInEx hands back the entry already bound.
            _bound.Add((section, key, description, value));
            Save();
            return new ConfigEntry<T>(value);
        }

        private void Save()
        {
            var sb = new StringBuilder();
            foreach (var group in _bound.GroupBy(e => e.Section))
            {
                sb.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var e in group)
                    sb.Append("# ").Append(e.Description).Append('\n')
                        .Append(e.Key).Append(" = ").Append(e.Value).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, sb.ToString());
        }
    }
}
