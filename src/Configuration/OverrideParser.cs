/*
 * Turns comma-separated 'Key:Value' strings into case-insensitive dictionaries and back. Each
 * public parse method passes a TryParse-style delegate to ParseMap, which splits on commas, cuts
 * each entry at its first colon, trims both sides and keeps only entries with a non-empty key and
 * a value that parses; a later duplicate key replaces an earlier one. The serializers do the
 * reverse with invariant formatting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Reads and writes the per-creature override strings of the Advanced sections,
    /// e.g. 'Boar:6,Wolf:6' or, for food lists, 'Boar:Carrot|Turnip,Wolf:RawMeat'.
    /// Keys are case-insensitive; an entry whose value does not parse is skipped.
    /// </summary>
    public static class OverrideParser
    {
        /// <summary>
        /// A custom delegate is needed because Func cannot declare an out parameter, which the
        /// TryParse-shaped lambdas require.
        /// </summary>
        private delegate bool ValueParser<T>(string text, out T value);

        public static Dictionary<string, float> ParseFloatMap(string raw)
        {
            return ParseMap(raw, (string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value));
        }

        public static Dictionary<string, int> ParseIntMap(string raw)
        {
            return ParseMap(raw, (string text, out int value) => int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value));
        }

        public static Dictionary<string, bool> ParseBoolMap(string raw)
        {
            return ParseMap(raw, (string text, out bool value) => bool.TryParse(text, out value));
        }

        public static Dictionary<string, List<string>> ParseFoodListMap(string raw)
        {
            return ParseMap(raw, (string text, out List<string> value) =>
            {
                // Blank items are dropped: 'Carrot| |Turnip' gives [Carrot, Turnip]; an all-blank
                // list returns false, so the entry is skipped.
                value = text.Split('|').Select(food => food.Trim()).Where(food => food.Length > 0).ToList();
                return value.Count > 0;
            });
        }

        public static string SerializeMap<T>(Dictionary<string, T> map)
        {
            return string.Join(",", map.Select(pair => $"{pair.Key}:{FormatValue(pair.Value)}"));
        }

        public static string SerializeFoodListMap(Dictionary<string, List<string>> map)
        {
            return string.Join(",", map.Select(pair => $"{pair.Key}:{string.Join("|", pair.Value)}"));
        }

        private static string FormatValue<T>(T value)
        {
            // Convert.ToString would give 'True'; lowercase matches the file's style, and
            // bool.TryParse reads either.
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static Dictionary<string, T> ParseMap<T>(string raw, ValueParser<T> parse)
        {
            var result = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrWhiteSpace(raw)) return result;

            foreach (string entry in raw.Split(','))
            {
                // The first colon splits the entry, so 'Boar:a:b' has the value 'a:b'; an index of
                // 0 or -1 means no key or no colon, and the entry is skipped.
                int idx = entry.IndexOf(':');
                if (idx <= 0) continue;

                string key = entry.Substring(0, idx).Trim();
                if (key.Length > 0 && parse(entry.Substring(idx + 1).Trim(), out T value))
                {
                    result[key] = value;
                }
            }
            return result;
        }
    }
}
