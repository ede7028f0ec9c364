// Stand-in for BepInEx: the plug-in base class, its attributes, the config folder, .cfg config files
// and the console log source.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        public BepInDependency(string guid)
        {
            DependencyGUID = guid;
        }

        public string DependencyGUID { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// BepInEx sets this to a folder under its own root and gives it no public setter; here it
        /// is a relative path that the host may change.
        /// </summary>
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private readonly Dictionary<(string, string), string> stored = new Dictionary<(string, string), string>();
        private bool loading;

        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (File.Exists(path)) Reload();
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Unlike BepInEx, which throws for a type it cannot convert and for a section or key
        /// holding characters such as '=' or '[', this stub accepts both. An unsupported type
        /// simply keeps its default value.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            ConfigEntry<T> entry = entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;
            T value = defaultValue;
            if (stored.TryGetValue((section, key), out string text) && ConfigText.TryParse(text, out T parsed)) value = parsed;
            entry = new ConfigEntry<T>(this, section, key, value, description);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// BepInEx also writes a header naming the plug-in and, for each setting, its type and
        /// default value. It writes back values read from the file that nothing has bound yet. This
        /// stub writes only the descriptions and bound keys, so unbound values are lost on the next
        /// save.
        /// </summary>
        public void Save()
        {
            if (loading) return;
            StringBuilder text = new StringBuilder();
            foreach (string section in entries.Select(e => e.Section).Distinct())
            {
                text.AppendLine("[" + section + "]");
                foreach (ConfigEntryBase entry in entries.Where(e => e.Section == section))
                {
                    text.AppendLine();
                    if (!string.IsNullOrEmpty(entry.Description)) text.AppendLine("## " + entry.Description);
                    text.AppendLine(entry.Key + " = " + entry.Text);
                }
                text.AppendLine();
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        public void Reload()
        {
            stored.Clear();
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int equals = line.IndexOf('=');
                if (line.StartsWith("#") || equals <= 0) continue;
                stored[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
            loading = true;
            try
            {
                foreach (ConfigEntryBase entry in entries)
                {
                    if (stored.TryGetValue((entry.Section, entry.Key), out string text)) entry.SetText(text);
                }
            }
            finally
            {
                loading = false;
            }
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigEntryBase(ConfigFile file, string section, string key, string description)
        {
            ConfigFile = file;
            Section = section;
            Key = key;
            Description = description;
        }

        internal ConfigFile ConfigFile { get; }
        internal string Section { get; }
        internal string Key { get; }
        internal string Description { get; }
        internal abstract string Text { get; }
        internal abstract void SetText(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T current;

        internal ConfigEntry(ConfigFile file, string section, string key, T value, string description)
            : base(file, section, key, description)
        {
            current = value;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get { return current; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                current = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => ConfigText.Format(current);

        internal override void SetText(string text)
        {
            if (ConfigText.TryParse(text, out T parsed)) Value = parsed;
        }
    }

    internal static class ConfigText
    {
        internal static string Format(object value)
        {
            if (value is bool flag) return flag ? "true" : "false";
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }

        internal static bool TryParse<T>(string text, out T value)
        {
            object parsed = null;
            if (typeof(T) == typeof(string)) parsed = text;
            else if (typeof(T) == typeof(bool) && bool.TryParse(text, out bool flag)) parsed = flag;
            else if (typeof(T) == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number)) parsed = number;
            else if (typeof(T) == typeof(KeyboardShortcut)) parsed = KeyboardShortcut.Deserialize(text);
            value = parsed == null ? default : (T)parsed;
            return parsed != null;
        }
    }

    public struct KeyboardShortcut
    {
        private readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => modifiers ?? Array.Empty<KeyCode>();

        public bool IsDown()
        {
            // BepInEx gives false when the main key is None and also fails when a modifier key
            // that is not part of the shortcut is held. This stub checks neither.
            return Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
        }

        public static KeyboardShortcut Deserialize(string text)
        {
            List<KeyCode> keys = new List<KeyCode>();
            // BepInEx splits on spaces, ',', ';' and '|' as well as '+', and it skips empty parts.
            // Here only '+' separates, and an empty part gives the None shortcut.
            foreach (string part in (text ?? "").Split('+'))
            {
                if (!Enum.TryParse(part.Trim(), true, out KeyCode key) || !Enum.IsDefined(key)) return new KeyboardShortcut(KeyCode.None);
                keys.Add(key);
            }
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString()
        {
            return string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
        }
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

        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }

        private void Log(string level, object data)
        {
            System.Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data);
        }
    }
}
