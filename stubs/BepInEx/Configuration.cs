// Stand-in for BepInEx's configuration (ConfigFile, ConfigEntry, ConfigDefinition, ConfigDescription):
// keeps a real "key = value" file under [Section] headers at ConfigFilePath. Save rewrites the value
// of each bound key on its own line, so other lines keep their place, and appends keys not yet there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    /// <summary>
    /// There is no Equals or GetHashCode here, so the entries dictionary keys definitions by
    /// reference; BepInEx's ConfigDefinition compares them by section and key.
    /// </summary>
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public ConfigDescription(string description) { Description = description; }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract object BoxedValue { get; set; }
        internal string Text => BoxedValue.ToString();
        internal void Parse(string text)
        {
            Type type = BoxedValue.GetType();
            try { BoxedValue = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException) { }
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile file;
        private T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            this.file = file;
            Definition = definition;
            Description = description;
            value = defaultValue;
        }
        public T Value
        {
            get => value;
            // Saves on every set, even of the same value, and raises no SettingChanged event;
            // BepInEx's setter returns early on an equal value and raises SettingChanged before
            // saving.
            set { this.value = value; if (file.SaveOnConfigSet) file.Save(); }
        }
        public override object BoxedValue { get => value; set => this.value = (T)value; }
    }

    public class ConfigFile
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;
        public ICollection<ConfigDefinition> Keys => entries.Keys;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (saveOnInit && !File.Exists(configPath)) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description = null)
        {
            var existing = entries.Values.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
            if (existing != null) return existing;
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, description);
            entries[entry.Definition] = entry;
            string text = Read().FirstOrDefault(l => l.section == section && l.key == key).value;
            if (text != null) entry.Parse(text);
            Save();
            return entry;
        }

        /// <summary>Reads the file's key lines with the section each stands under.</summary>
        private List<(int line, string section, string key, string value)> Read()
        {
            var found = new List<(int, string, string, string)>();
            if (!File.Exists(ConfigFilePath)) return found;
            string section = "";
            string[] lines = File.ReadAllLines(ConfigFilePath);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                {
                    int at = line.IndexOf('=');
                    found.Add((i, section, line.Substring(0, at).Trim(), line.Substring(at + 1).Trim()));
                }
            }
            return found;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            var lines = File.Exists(ConfigFilePath) ? File.ReadAllLines(ConfigFilePath).ToList() : new List<string>();
            var present = Read();
            foreach (ConfigEntryBase entry in entries.Values)
            {
                var at = present.FirstOrDefault(l => l.section == entry.Definition.Section && l.key == entry.Definition.Key);
                string line = $"{entry.Definition.Key} = {entry.Text}";
                if (at.key != null) { lines[at.line] = line; continue; }
                int header = lines.IndexOf($"[{entry.Definition.Section}]");
                if (header < 0)
                {
                    if (lines.Count > 0) lines.Add("");
                    lines.Add($"[{entry.Definition.Section}]");
                    header = lines.Count - 1;
                }
                // Only the description is written above a new key; BepInEx's Save rewrites the
                // whole file, with setting type and default value lines for each entry.
                if (entry.Description != null) lines.Insert(++header, $"# {entry.Description.Description}");
                lines.Insert(header + 1, line);
                File.WriteAllLines(ConfigFilePath, lines);
                present = Read();
            }
            File.WriteAllLines(ConfigFilePath, lines);
        }

        /// <summary>
        /// Raises no ConfigReloaded event here, unlike BepInEx's Reload.
        /// </summary>
        public void Reload()
        {
            foreach (var line in Read())
            {
                var entry = entries.Values.FirstOrDefault(e => e.Definition.Section == line.section && e.Definition.Key == line.key);
                entry?.Parse(line.value);
            }
        }
    }
}
