/*
 * Reads an older configuration file as plain text into a case-insensitive map of sections to keys.
 * It then pulls out the settings whose values differ from their defaults, producing one dictionary
 * per setting, keyed by species. Parse builds the model line by line, pairing each key with the "#
 * Default value:" comment before it so that RawEntry can tell whether the value was customized.
 * The typed getters build on GetValue and return null when a key is missing or does not parse.
 * Each Extract method walks the fixed species list, reads the "Breeding.<Species>" or
 * "Taming.<Species>" section, and keeps only the values that count as overrides under its own
 * rule.
 */
using System;
using System.Collections.Generic;

namespace TameCraft.Configuration
{
    public class LegacyConfigModel
    {
        /// <summary>
        /// The Extract methods visit these species in this order; Hen is skipped by the two range
        /// extractors and the limit extractor but read by all the others.
        /// </summary>
        public static readonly string[] LegacySpecies = new string[]
        {
            "Boar", "Wolf", "Lox", "Hen", "Asksvin"
        };

        public class RawEntry
        {
            public string Section { get; set; } = string.Empty;
            public string Key { get; set; } = string.Empty;
            public string Value { get; set; } = string.Empty;
            public string? DefaultValue { get; set; }

            /// <summary>
            /// False whenever no default was seen for the key. The comparison is on trimmed
            /// strings, ignoring case, not on parsed numbers, so "3" against a default of "3.0"
            /// counts as custom.
            /// </summary>
            public bool IsCustom => DefaultValue != null && !string.Equals(Value.Trim(), DefaultValue.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both levels ignore case, so "[breeding.boar]" and "Breeding.Boar" land in one section.
        /// </summary>
        public Dictionary<string, Dictionary<string, RawEntry>> Sections { get; } = new Dictionary<string, Dictionary<string, RawEntry>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns true only when both the section and the key exist; on false, entry is null.
        /// </summary>
        public bool TryGetEntry(string section, string key, out RawEntry? entry)
        {
            entry = null;
            if (Sections.TryGetValue(section, out var sec) && sec.TryGetValue(key, out entry))
            {
                return true;
            }
            return false;
        }

        public string? GetValue(string section, string key)
        {
            if (TryGetEntry(section, key, out var entry) && entry != null)
            {
                return entry.Value;
            }
            return null;
        }

        /// <summary>
        /// Parses with the invariant culture, so "3.5" works under any machine locale, while "3,5"
        /// returns null.
        /// </summary>
        public float? GetFloat(string section, string key)
        {
            var val = GetValue(section, key);
            if (val != null && float.TryParse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f))
            {
                return f;
            }
            return null;
        }

        public int? GetInt(string section, string key)
        {
            var val = GetValue(section, key);
            if (val != null && int.TryParse(val, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i))
            {
                return i;
            }
            return null;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case; anything else, such as "1" or
        /// "yes", gives null.
        /// </summary>
        public bool? GetBool(string section, string key)
        {
            var val = GetValue(section, key);
            if (val != null && bool.TryParse(val, out var b))
            {
                return b;
            }
            return null;
        }

        /// <summary>
        /// Empty or whitespace-only text yields an empty model rather than null.
        /// </summary>
        public static LegacyConfigModel Parse(string rawText)
        {
            var model = new LegacyConfigModel();
            if (string.IsNullOrWhiteSpace(rawText)) return model;

            // Splitting on '\r' and '\n' separately leaves an empty string between the two
            // characters of a CRLF pair; empty lines match none of the branches below and are
            // skipped.
            var lines = rawText.Split(new[] { '\r', '\n' }, StringSplitOptions.None);
            string currentSection = string.Empty;
            string? currentPendingDefault = null;

            foreach (var line in lines)
            {
                var trimmed = line.Trim();

                if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                {
                    // A repeated header reuses the existing dictionary, so keys from both
                    // occurrences are merged.
                    currentSection = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    if (!model.Sections.ContainsKey(currentSection))
                    {
                        model.Sections[currentSection] = new Dictionary<string, RawEntry>(StringComparer.OrdinalIgnoreCase);
                    }
                    // A header clears any pending default so it cannot attach to a key in the new
                    // section.
                    currentPendingDefault = null;
                    continue;
                }

                // Other comment lines leave the pending default in place, so description lines
                // between the default comment and its key do not break the pairing.
                if (trimmed.StartsWith("# Default value:"))
                {
                    currentPendingDefault = trimmed.Substring("# Default value:".Length).Trim();
                    continue;
                }

                // Lines before the first header, comment lines and lines without '=' are ignored.
                if (!string.IsNullOrEmpty(currentSection) && !trimmed.StartsWith("#") && trimmed.Contains("="))
                {
                    // Splits at the first '=', so a value may itself contain '='; for example,
                    // "AllowedFoods = A,B" gives key "AllowedFoods" and value "A,B".
                    int idx = trimmed.IndexOf('=');
                    string k = trimmed.Substring(0, idx).Trim();
                    string v = trimmed.Substring(idx + 1).Trim();

                    var entry = new RawEntry
                    {
                        Section = currentSection,
                        Key = k,
                        Value = v,
                        DefaultValue = currentPendingDefault
                    };

                    if (!model.Sections.ContainsKey(currentSection))
                    {
                        model.Sections[currentSection] = new Dictionary<string, RawEntry>(StringComparer.OrdinalIgnoreCase);
                    }
                    // A repeated key in the same section overwrites the earlier entry, so the last
                    // occurrence wins.
                    model.Sections[currentSection][k] = entry;
                    // Each default comment applies to one key only; a key with no default comment
                    // before it gets a null DefaultValue and is never IsCustom.
                    currentPendingDefault = null;
                }
            }

            return model;
        }

        /// <summary>
        /// Keeps a value if its entry is marked custom. Otherwise, which includes the case where no
        /// default comment was found, it keeps the value only if it differs by more than 0.01 from
        /// 3.0, or from 4.0 for Asksvin. Example: Wolf with value 5 and no default line is kept;
        /// Wolf with value 3 and no default line is dropped.
        /// </summary>
        public Dictionary<string, float> ExtractPartnerCheckRangeOverrides()
        {
            var result = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                if (species.Equals("Hen", StringComparison.OrdinalIgnoreCase)) continue;

                var val = GetFloat("Breeding." + species, "PartnerCheckRange");
                // The second lookup fetches the RawEntry for its IsCustom flag; GetFloat
                // succeeding already shows the entry exists.
                if (val.HasValue && TryGetEntry("Breeding." + species, "PartnerCheckRange", out var entry) && entry != null)
                {
                    if (entry.IsCustom)
                    {
                        result[species] = val.Value;
                    }
                    else
                    {
                        float defaultVal = species.Equals("Asksvin", StringComparison.OrdinalIgnoreCase) ? 4.0f : 3.0f;
                        if (Math.Abs(val.Value - defaultVal) > 0.01f)
                        {
                            result[species] = val.Value;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern with a single fallback of 10.0 for every species, so a value of
        /// 10 is kept only if its entry is marked custom.
        /// </summary>
        public Dictionary<string, float> ExtractEnclosureCheckRangeOverrides()
        {
            var result = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                if (species.Equals("Hen", StringComparison.OrdinalIgnoreCase)) continue;

                var val = GetFloat("Breeding." + species, "EnclosureCheckRange");
                if (val.HasValue && TryGetEntry("Breeding." + species, "EnclosureCheckRange", out var entry) && entry != null)
                {
                    if (entry.IsCustom || Math.Abs(val.Value - 10.0f) > 0.01f)
                    {
                        result[species] = val.Value;
                    }
                }
            }
            return result;
        }

        public Dictionary<string, int> ExtractCreatureLimitOverrides()
        {
            var result = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                if (species.Equals("Hen", StringComparison.OrdinalIgnoreCase)) continue;

                var val = GetInt("Breeding." + species, "MaxCreaturesLimit");
                if (val.HasValue && TryGetEntry("Breeding." + species, "MaxCreaturesLimit", out var entry) && entry != null)
                {
                    if (entry.IsCustom)
                    {
                        result[species] = val.Value;
                    }
                    else
                    {
                        // The fallback default is 5 for Boar and 4 for the rest, compared exactly
                        // because the values are integers.
                        int defaultVal = species.Equals("Boar", StringComparison.OrdinalIgnoreCase) ? 5 : 4;
                        if (val.Value != defaultVal)
                        {
                            result[species] = val.Value;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Includes Hen. Only a parsed false is recorded; true or unparseable values leave the
        /// species out, whatever the default.
        /// </summary>
        public Dictionary<string, bool> ExtractBreedingEnabledOverrides()
        {
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                var val = GetBool("Breeding." + species, "BreedingEnabled");
                if (val.HasValue && val.Value == false)
                {
                    result[species] = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads only entries marked custom. Items are split on commas, trimmed, and de-duplicated
        /// with a case-sensitive check that keeps first-seen order; a list that ends up empty is
        /// not added.
        /// </summary>
        public Dictionary<string, List<string>> ExtractAllowedFoodsOverrides()
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                if (TryGetEntry("Taming." + species, "AllowedFoods", out var entry) && entry != null && entry.IsCustom)
                {
                    var rawItems = entry.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var list = new List<string>();
                    foreach (var raw in rawItems)
                    {
                        var t = raw.Trim();
                        if (!string.IsNullOrEmpty(t) && !list.Contains(t))
                        {
                            list.Add(t);
                        }
                    }
                    if (list.Count > 0)
                    {
                        result[species] = list;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Needs both an entry marked custom and a value that parses as a boolean; either true or
        /// false can then be recorded.
        /// </summary>
        public Dictionary<string, bool> ExtractAllowTamingWhileAlertedOverrides()
        {
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                if (TryGetEntry("Taming." + species, "AllowTamingWhileAlerted", out var entry) && entry != null && entry.IsCustom)
                {
                    var val = GetBool("Taming." + species, "AllowTamingWhileAlerted");
                    if (val.HasValue)
                    {
                        result[species] = val.Value;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Records only true, so a file that sets IgnoreHunger to false adds nothing.
        /// </summary>
        public Dictionary<string, bool> ExtractIgnoreHungerOverrides()
        {
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                var val = GetBool("Taming." + species, "IgnoreHunger");
                if (val.HasValue && val.Value == true)
                {
                    result[species] = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors the breeding extractor: only a parsed false is recorded, and Hen is included.
        /// </summary>
        public Dictionary<string, bool> ExtractTamingEnabledOverrides()
        {
            var result = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var species in LegacySpecies)
            {
                var val = GetBool("Taming." + species, "TamingEnabled");
                if (val.HasValue && val.Value == false)
                {
                    result[species] = false;
                }
            }
            return result;
        }
    }
}
