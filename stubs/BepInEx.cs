// Stand-in for the BepInEx loader (BepInEx, BepInEx.Configuration), which can't run here: the plugin
// attributes, BaseUnityPlugin and a ConfigFile at BepInEx/config/<GUID>.cfg under the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin() =>
            Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    /// <summary>Sections of "Key = value" lines; bool, float, enums and Color (hex RRGGBBAA) are read and written.</summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string Section, string Key), string> texts = new Dictionary<(string, string), string>();
        readonly Dictionary<(string, string), string> descriptions = new Dictionary<(string, string), string>();

        public ConfigFile(string path)
        {
            this.path = Path.GetFullPath(path);
            if (!File.Exists(this.path)) return;
            string section = "";
            foreach (string line in File.ReadAllLines(this.path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (!line.StartsWith("#") && line.Split('=', 2) is [string key, string value])
                    texts[(section, key.Trim())] = value.Trim();
            }
        }

        /// <summary>Returns the saved value, or writes the default into the file.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            descriptions[(section, key)] = description;
            var entry = new ConfigEntry<T>(this, section, key);
            // A saved float or enum text that does not parse throws here, whereas BepInEx ignores
            // such a value and keeps the default.
            if (texts.TryGetValue((section, key), out string text))
                entry.value = (T)(typeof(T) == typeof(Color) ? (ColorUtility.TryParseHtmlString("#" + text, out Color c) ? c : defaultValue)
                    : typeof(T).IsEnum ? Enum.Parse(typeof(T), text) : Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
            else
                entry.Value = defaultValue;
            return entry;
        }

        internal void Save(string section, string key, object value)
        {
            texts[(section, key)] = value is Color color ? ColorUtility.ToHtmlStringRGBA(color) : Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Only description lines and keys are written, without the setting-type, default-value
            // and plugin header comments BepInEx writes.
            File.WriteAllLines(path, texts.GroupBy(t => t.Key.Section).SelectMany(g => g.SelectMany(t =>
                (descriptions.TryGetValue(t.Key, out string d) ? d.Split('\n').Select(l => "## " + l) : Enumerable.Empty<string>())
                .Append($"{t.Key.Key} = {t.Value}").Append("")).Prepend($"[{g.Key}]")));
        }
    }

    public class ConfigEntry<T>
    {
        readonly ConfigFile file;
        readonly string section, key;
        internal T value;

        internal ConfigEntry(ConfigFile file, string section, string key) { this.file = file; this.section = section; this.key = key; }

        /// <summary>Setting the value saves the file.</summary>
        public T Value
        {
            get => value;
            // Every set saves, even an unchanged value, and no SettingChanged event is raised,
            // unlike BepInEx.
            set { this.value = value; file.Save(section, key, value); }
        }
    }
}
