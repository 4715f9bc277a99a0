/*
 * Binds the taming settings of one BepInEx ConfigFile: four global entries in the Taming section
 * and, through TamingAdvancedConfig, six per-creature override strings in Taming.Advanced. Callers
 * get the ConfigEntry objects themselves, so they read the current value rather than one taken at
 * construction. Each override lookup hands the raw string to OverrideParser on every call and
 * searches the resulting case-insensitive map, so a species that is missing, malformed or empty
 * reports no override.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Grouped configuration for the Taming subsystem.
    /// </summary>
    public class GlobalTamingConfig
    {
        /// <summary>
        /// Changing this name leaves values saved under the old section unbound.
        /// </summary>
        private const string Section = "Taming";

        public ConfigEntry<bool> Enabled { get; }
        public ConfigEntry<float> TamingSpeedMultiplier { get; }
        public ConfigEntry<float> FeedingIntervalMultiplier { get; }
        public ConfigEntry<bool> AllowTamingWhileAlerted { get; }
        public TamingAdvancedConfig Advanced { get; }

        /// <summary>
        /// A null file throws before any entry is bound; the advanced settings are bound last,
        /// after the four global ones.
        /// </summary>
        public GlobalTamingConfig(ConfigFile config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            Enabled = config.Bind(Section, "Enabled", true,
                "Master switch for TameCraft taming subsystem. If false, vanilla Tameable runs completely unaltered.");

            // A value outside 0.1 to 20 is clamped by the range rather than rejected. Nothing here
            // applies the multiplier; per its description, 3.0 on a native 1800 s taming time
            // gives about 600 s.
            TamingSpeedMultiplier = config.Bind(Section, "TamingSpeedMultiplier", 3.0f,
                new ConfigDescription(
                    "Speed multiplier for taming progress relative to each creature's native taming time (native Tameable.m_tamingTime; Vanilla: Boar/Wolf 1800s). " +
                    "1.0 = vanilla. 3.0 = three times faster (Boar/Wolf ~600s).",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // A larger value means a shorter fed time: per its description, 2.0 halves the native
            // fed duration, so 600 s becomes 300 s. A value outside 0.1 to 20 is clamped.
            FeedingIntervalMultiplier = config.Bind(Section, "FeedingIntervalMultiplier", 2.0f,
                new ConfigDescription(
                    "Multiplier for how often a creature gets hungry and eats again, relative to its native fed duration (native Tameable.m_fedDuration). " +
                    "1.0 = vanilla. 2.0 = twice as often (half the fed duration).",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // Global default; per its description, a species listed in
            // AllowTamingWhileAlertedOverrides uses that entry instead.
            AllowTamingWhileAlerted = config.Bind(Section, "AllowTamingWhileAlerted", false,
                "Whether an alerted creature still eats and makes taming progress. Vanilla: false.");

            Advanced = new TamingAdvancedConfig(config);
        }
    }

    /// <summary>
    /// Holds each per-creature override as one free-text entry; the methods below give a typed view
    /// of them and return false when a species has no usable entry.
    /// </summary>
    public class TamingAdvancedConfig
    {
        private const string Section = "Taming.Advanced";

        public ConfigEntry<string> AllowedFoodsOverrides { get; }
        public ConfigEntry<string> AllowTamingWhileAlertedOverrides { get; }
        public ConfigEntry<string> IgnoreHungerOverrides { get; }
        public ConfigEntry<string> TamingEnabledOverrides { get; }
        public ConfigEntry<string> TameDurationOverrides { get; }
        public ConfigEntry<string> FeedingIntervalOverrides { get; }

        public TamingAdvancedConfig(ConfigFile config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            // Every override defaults to an empty string, which parses to an empty map, so no
            // species is overridden until the user adds entries.
            AllowedFoodsOverrides = config.Bind(Section, "AllowedFoodsOverrides", string.Empty,
                "Per-creature allowed food item prefabs (e.g. 'Boar:Carrot|Turnip,Wolf:RawMeat|DeerMeat').\n" +
                "Replaces the foods a creature eats (native MonsterAI.m_consumeItems) with the listed item prefabs known to ObjectDB.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:ItemA|ItemB,CreatureB:ItemC'.");

            AllowTamingWhileAlertedOverrides = config.Bind(Section, "AllowTamingWhileAlertedOverrides", string.Empty,
                "Per-creature alerted taming overrides (e.g. 'Wolf:true,Lox:false').\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:true,CreatureB:false'. Overrides global AllowTamingWhileAlerted when set.");

            IgnoreHungerOverrides = config.Bind(Section, "IgnoreHungerOverrides", string.Empty,
                "Per-creature overrides letting a hungry creature make taming progress (e.g. 'Lox:true').\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:true,CreatureB:false'.");

            TamingEnabledOverrides = config.Bind(Section, "TamingEnabledOverrides", string.Empty,
                "Per-creature taming enabled overrides (e.g. 'Hen:false,Boar:true').\n" +
                "Set to false to disable TameCraft taming modifications for a specific creature and leave it 100% vanilla.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:false,CreatureB:true'.");

            TameDurationOverrides = config.Bind(Section, "TameDurationOverrides", string.Empty,
                "Per-creature taming duration overrides in seconds (e.g. 'Boar:300,Wolf:600,Lox:900').\n" +
                "Configures the total taming time (native Tameable.m_tamingTime; Vanilla: Boar/Wolf 1800s).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Seconds,CreatureB:Seconds'. Overrides global TamingSpeedMultiplier when set.");

            FeedingIntervalOverrides = config.Bind(Section, "FeedingIntervalOverrides", string.Empty,
                "Per-creature fed duration overrides in seconds before a creature is hungry again (e.g. 'Boar:120,Wolf:300').\n" +
                "Configures the fed duration (native Tameable.m_fedDuration).\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Seconds,CreatureB:Seconds'. Overrides global FeedingIntervalMultiplier when set.");
        }

        /// <summary>
        /// Parses the whole string on each call, without caching, so a changed Value takes effect
        /// at the next lookup. Species match case-insensitively: with 'Boar:Carrot|Turnip', asking
        /// for 'boar' gives true and [Carrot, Turnip]. The item names are not checked here.
        /// </summary>
        public bool TryGetAllowedFoodsOverride(string species, out List<string> value)
        {
            var map = OverrideParser.ParseFoodListMap(AllowedFoodsOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// False covers both an absent species and a value that bool.TryParse rejects: 'Wolf:yes'
        /// is skipped, so the caller sees no override rather than false.
        /// </summary>
        public bool TryGetAllowTamingWhileAlertedOverride(string species, out bool value)
        {
            var map = OverrideParser.ParseBoolMap(AllowTamingWhileAlertedOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Unlike the Try methods, treats 'absent' and 'false' alike: only an entry parsing to
        /// true, such as 'Lox:true' or 'Lox:TRUE', gives true.
        /// </summary>
        public bool IsHungerIgnored(string species)
        {
            var map = OverrideParser.ParseBoolMap(IgnoreHungerOverrides.Value);
            return map.TryGetValue(species, out bool value) && value;
        }

        public bool TryGetTamingEnabledOverride(string species, out bool value)
        {
            var map = OverrideParser.ParseBoolMap(TamingEnabledOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Numbers use the invariant culture, so the decimal mark is a point. A decimal comma
        /// splits the entry: 'Boar:300,5' yields Boar 300 and a fragment '5' without a colon, which
        /// is skipped. No range check is made, so zero or negative seconds pass through.
        /// </summary>
        public bool TryGetTameDurationOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(TameDurationOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// A repeated species keeps its last value: 'Boar:120,Boar:60' gives 60.
        /// </summary>
        public bool TryGetFeedingIntervalOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(FeedingIntervalOverrides.Value);
            return map.TryGetValue(species, out value);
        }
    }
}
