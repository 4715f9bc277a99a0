// Stand-in for BepInEx 5's configuration file (namespace BepInEx.Configuration), written from TameCraft's
// calls. It does the real work: it reads the .cfg file, binds typed entries to its values and writes the
// file back in BepInEx's text form ([Section], ## description, # Setting type, # Default value,
// # Acceptable value range, Key = Value), which TameCraft's config migration parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> _entries = new();

        /// <summary>
        /// Takes only a path, unlike BepInEx, whose constructor also takes saveOnInit and can then
        /// write a missing file at once; here nothing is written until Save.
        /// </summary>
        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Reload();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>Values read from the file whose entries are not bound (yet), as text.</summary>
        public Dictionary<(string Section, string Key), string> OrphanedEntries { get; } = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        /// <summary>
        /// Neither saves nor checks the type or the section and key characters, unlike BepInEx,
        /// which throws on unsupported types or names and saves after binding while SaveOnConfigSet
        /// is on.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            if (_entries.TryGetValue((section, key), out ConfigEntryBase? bound))
            {
                return (ConfigEntry<T>)bound;
            }

            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (OrphanedEntries.Remove((section, key), out string? text))
            {
                entry.SetSerializedValue(text);
            }
            _entries[(section, key)] = entry;
            return entry;
        }

        /// <summary>Reads the file again: bound entries take its values, the others stay orphaned.</summary>
        public void Reload()
        {
            string[] lines = File.ReadAllLines(ConfigFilePath);
            OrphanedEntries.Clear();
            string section = string.Empty;
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.StartsWith('#'))
                {
                    continue;
                }
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1].Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }
                var key = (section, line[..eq].Trim());
                string value = line[(eq + 1)..].Trim();
                if (_entries.TryGetValue(key, out ConfigEntryBase? entry))
                {
                    entry.SetSerializedValue(value);
                }
                else
                {
                    OrphanedEntries[key] = value;
                }
            }
        }

        public void Save()
        {
            var text = new StringBuilder();
            // Sections are written in binding order; BepInEx sorts them by name.
            var sections = _entries.Keys.Select(k => k.Section).Concat(OrphanedEntries.Keys.Select(k => k.Section)).Distinct();
            foreach (string section in sections)
            {
                text.AppendLine($"[{section}]").AppendLine();
                foreach (ConfigEntryBase entry in _entries.Values.Where(e => e.Section == section))
                {
                    entry.WriteTo(text);
                }
                foreach (var orphan in OrphanedEntries.Where(o => o.Key.Section == section))
                {
                    text.AppendLine($"{orphan.Key.Key} = {orphan.Value}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath)!);
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        /// <summary>Forgets the bound entries.</summary>
        public void Clear()
        {
            _entries.Clear();
        }
    }

    public abstract class ConfigEntryBase
    {
        private static readonly ManualLogSource s_log = Logger.CreateLogSource("Config");

        protected ConfigEntryBase(string section, string key, Type settingType, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        internal static string Serialize(object value)
        {
            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>Takes the value from the file's text; text that is not of the setting's type is ignored with a warning.</summary>
        internal void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = SettingType.IsEnum
                    ? Enum.Parse(SettingType, text, true)
                    : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException or ArgumentException or OverflowException)
            {
                s_log.LogWarning($"Ignored the value \"{text}\" of setting [{Section}] {Key}, kept {Serialize(BoxedValue)}: {e.Message}");
            }
        }

        internal void WriteTo(StringBuilder text)
        {
            foreach (string line in Description.Description.Split('\n'))
            {
                text.AppendLine($"## {line}");
            }
            text.AppendLine($"# Setting type: {SettingType.Name}");
            text.AppendLine($"# Default value: {Serialize(DefaultValue)}");
            // An enum setting without acceptable values gets no line here; BepInEx lists the
            // enum's names as '# Acceptable values'.
            if (Description.AcceptableValues != null)
            {
                text.AppendLine(Description.AcceptableValues.ToDescriptionString());
            }
            text.AppendLine($"{Key} = {Serialize(BoxedValue)}").AppendLine();
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value = default!;

        internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, typeof(T), defaultValue!, description)
        {
            Value = defaultValue;
        }

        /// <summary>The setting; a value outside the entry's acceptable range is held to it.</summary>
        public T Value
        {
            get => _value;
            // Only a range clamps, and no SettingChanged event or save follows; BepInEx clamps
            // through any acceptable-values kind and raises that event when the value changes.
            set => _value = Description.AcceptableValues is AcceptableValueRange<T> range ? range.Clamp(value) : value;
        }

        public override object BoxedValue
        {
            get => _value!;
            set => Value = (T)value;
        }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase? acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase? AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public T Clamp(T value)
        {
            if (Comparer<T>.Default.Compare(value, MinValue) < 0) return MinValue;
            if (Comparer<T>.Default.Compare(value, MaxValue) > 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString()
        {
            return $"# Acceptable value range: From {ConfigEntryBase.Serialize(MinValue!)} to {ConfigEntryBase.Serialize(MaxValue!)}";
        }
    }
}
