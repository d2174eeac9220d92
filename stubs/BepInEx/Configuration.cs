// Stand-in for BepInEx.Configuration: a small real config file. It reads "[Section]" and
// "Key = value" lines when the file exists, binds typed entries to them and writes every entry
// back with its description and default as "#" comments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public record ConfigDefinition(string Section, string Key);

    public record ConfigDescription(string Description);

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; protected set; }
        public ConfigDescription Description { get; protected set; }
        public abstract Type SettingType { get; }
        public abstract object DefaultValueObject { get; }
        public abstract object BoxedValue { get; }
        public abstract void SetSerializedValue(string value);
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T DefaultValue { get; }
        /// <summary>
        /// Setting Value here only stores it, whereas in BepInEx the setter also raises
        /// SettingChanged and, with SaveOnConfigSet on, saves the file.
        /// </summary>
        public T Value { get; set; }

        public ConfigEntry(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
            DefaultValue = Value = defaultValue;
        }

        public override Type SettingType => typeof(T);
        public override object DefaultValueObject => DefaultValue;
        public override object BoxedValue => Value;

        /// <summary>
        /// A value that does not parse as T leaves the entry as it is.
        /// </summary>
        public override void SetSerializedValue(string value)
        {
            // A failed parse is dropped silently here, where BepInEx logs a warning.
            try
            {
                Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
            }
        }
    }

    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<ConfigDefinition, string> m_fileValues = new Dictionary<ConfigDefinition, string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            m_path = configPath;
            if (File.Exists(configPath))
            {
                string section = string.Empty;
                foreach (string rawLine in File.ReadAllLines(configPath))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                    }
                    else if (!line.StartsWith("#") && line.Contains('='))
                    {
                        int equals = line.IndexOf('=');
                        m_fileValues[new ConfigDefinition(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
                    }
                }
            }

            if (saveOnInit)
            {
                Save();
            }
        }

        /// <summary>
        /// BepInEx saves the file after binding a new entry when SaveOnConfigSet is on, which is
        /// its default. This stub writes the file only through Save or saveOnInit.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription = null)
        {
            if (TryGetEntry(configDefinition, out ConfigEntry<T> entry))
            {
                return entry;
            }

            entry = new ConfigEntry<T>(configDefinition, defaultValue, configDescription);
            if (m_fileValues.TryGetValue(configDefinition, out string text))
            {
                entry.SetSerializedValue(text);
            }
            m_entries.Add(entry);
            return entry;
        }

        public bool TryGetEntry<T>(ConfigDefinition key, out ConfigEntry<T> entry)
        {
            entry = m_entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Definition == key);
            return entry != null;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            var text = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine($"[{section.Key}]").AppendLine();
                foreach (ConfigEntryBase entry in section)
                {
                    if (entry.Description != null)
                    {
                        text.AppendLine("## " + entry.Description.Description);
                    }
                    text.AppendLine("# Setting type: " + entry.SettingType.Name);
                    text.AppendLine("# Default value: " + entry.DefaultValueObject);
                    text.AppendLine($"{entry.Definition.Key} = {entry.BoxedValue}").AppendLine();
                }
            }
            File.WriteAllText(m_path, text.ToString());
        }
    }
}
