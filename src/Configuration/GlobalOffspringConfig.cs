/*
 * Binds the offspring settings in two blocks: a global one under "Offspring", and one of
 * per-species override strings under "Offspring.Advanced", held by a nested object that the
 * constructor builds. The global settings are exposed as ConfigEntry objects. Each override string
 * is turned into a lookup map by OverrideParser on every TryGet call, so the caller learns whether
 * a species has an override or should fall back to the global value. Growth-time and
 * offspring-enable overrides are keyed by juvenile or egg prefab names, while affection and
 * petting overrides are keyed by adult species names.
 */
using BepInEx.Configuration;
using System;

namespace TameCraft.Configuration
{
    public class GlobalOffspringConfig
    {
        private const string Section = "Offspring";

        public ConfigEntry<bool> Enabled { get; }
        public ConfigEntry<float> GrowthSpeedMultiplier { get; }
        public ConfigEntry<float> InheritAffectionPercentage { get; }
        public ConfigEntry<bool> JuvenilePettingAllowed { get; }
        /// <summary>
        /// Built inside this constructor from the same ConfigFile, so the advanced entries are
        /// bound whenever the global ones are.
        /// </summary>
        public OffspringAdvancedConfig Advanced { get; }

        public GlobalOffspringConfig(ConfigFile config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            Enabled = config.Bind(Section, "Enabled", true,
                "Master switch for TameCraft offspring subsystem. If false, vanilla Growup runs completely unaltered.");

            // The range makes BepInEx clamp a file value into 0.1 to 50, so the multiplier can't
            // be zero or negative.
            GrowthSpeedMultiplier = config.Bind(Section, "GrowthSpeedMultiplier", 5.0f,
                new ConfigDescription(
                    "Speed multiplier for juvenile offspring growth and egg incubation duration relative to vanilla. " +
                    "1.0 = vanilla (~50 min for Boar/Wolf/Asksvin, ~100 min for Lox, ~30 min for Egg hatching). " +
                    "5.0 = 5x faster (~10 min for Boar/Wolf/Asksvin, ~20 min for Lox, ~6 min for Egg hatching). " +
                    "10.0 = 10x faster (~5 min for Boar/Wolf/Asksvin, ~10 min for Lox, ~3 min for Egg hatching).",
                    new AcceptableValueRange<float>(0.1f, 50.0f)));

            // Stored as a fraction, not a percent: 0.50 means half of the mother's affection.
            InheritAffectionPercentage = config.Bind(Section, "InheritAffectionPercentage", 0.50f,
                new ConfigDescription(
                    "Percentage (0.0 to 1.0) of the mother's affection score inherited by the newborn juvenile upon birth (Default: 0.50).",
                    new AcceptableValueRange<float>(0.0f, 1.0f)));

            JuvenilePettingAllowed = config.Bind(Section, "JuvenilePettingAllowed", true,
                "Whether players can pet juvenile offspring to build affection before adulthood (Default: true).");

            // Shares the ConfigFile, so its entries live and are saved in the same file as the
            // global offspring settings.
            Advanced = new OffspringAdvancedConfig(config);
        }
    }

    /// <summary>
    /// Holds the per-species overrides as raw text; the TryGet methods below parse that text on
    /// demand.
    /// </summary>
    public class OffspringAdvancedConfig
    {
        private const string Section = "Offspring.Advanced";

        public ConfigEntry<string> GrowTimeOverrides { get; }
        public ConfigEntry<string> InheritAffectionPercentageOverrides { get; }
        public ConfigEntry<string> JuvenilePettingAllowedOverrides { get; }
        public ConfigEntry<string> OffspringEnabledOverrides { get; }

        public OffspringAdvancedConfig(ConfigFile config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            // Values here are total seconds to maturity or hatching, not multipliers, and are
            // keyed by the juvenile or egg prefab name rather than the adult species.
            GrowTimeOverrides = config.Bind(Section, "GrowTimeOverrides", string.Empty,
                "Per-creature juvenile growth and egg incubation duration overrides in seconds (e.g. 'Boar_piggy:60,Wolf_cub:120,Chicken:60,Egg:300').\n" +
                "Configures the total seconds required for a juvenile to mature into an adult via native Growup or an egg to hatch via EggGrow.\n" +
                "Applies directly to juvenile offspring and egg prefabs exposing native Growup or EggGrow components.\n" +
                "Vanilla juvenile offspring keys: Boar_piggy, Wolf_cub, Lox_calf, Asksvin_hatchling, Chicken (use 'Chicken', not 'Hen').\n" +
                "Vanilla egg keys: Egg, AsksvinEgg.\n" +
                "Compatible modded juvenile creatures are supported using their exact juvenile prefab name.\n" +
                "Format: 'Prefab:Seconds'. Overrides global GrowthSpeedMultiplier when set.");

            // BepInEx applies no range check to this string entry, so the 0.0 to 1.0 limit stated
            // for the ratios is not enforced at bind time, unlike the global
            // InheritAffectionPercentage.
            InheritAffectionPercentageOverrides = config.Bind(Section, "InheritAffectionPercentageOverrides", string.Empty,
                "Per-creature inherited affection percentage overrides [0.0 to 1.0] (e.g. 'Boar:0.5,Wolf:0.75,Lox:0.5').\n" +
                "Configures the ratio of mother's affection points transferred to offspring upon birth/hatching.\n" +
                "Evaluated using the adult mother's species key.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:Ratio,CreatureB:Ratio'. Overrides global InheritAffectionPercentage when set.");

            JuvenilePettingAllowedOverrides = config.Bind(Section, "JuvenilePettingAllowedOverrides", string.Empty,
                "Per-creature juvenile petting enabled overrides (e.g. 'Boar:true,Wolf:false').\n" +
                "Controls whether players can pet juveniles of this species to build affection before reaching adulthood.\n" +
                "Evaluated using the creature's canonical species key.\n" +
                "Supported canonical creature keys: Boar, Wolf, Lox, Asksvin, Hen (use 'Hen', not 'Chicken').\n" +
                "Compatible modded creatures are supported using their exact registered prefab name.\n" +
                "Format: 'CreatureA:true,CreatureB:false'. Overrides global JuvenilePettingAllowed when set.");

            OffspringEnabledOverrides = config.Bind(Section, "OffspringEnabledOverrides", string.Empty,
                "Per-creature offspring management enabled overrides (e.g. 'Chicken:false,Boar_piggy:true').\n" +
                "Set to false to disable TameCraft offspring management for a specific juvenile and leave native Growup 100% vanilla.\n" +
                "Applies directly to juvenile offspring prefabs exposing the native Growup component.\n" +
                "Vanilla juvenile offspring keys: Boar_piggy, Wolf_cub, Lox_calf, Asksvin_hatchling, Chicken (use 'Chicken', not 'Hen').\n" +
                "Compatible modded juvenile creatures are supported using their exact juvenile prefab name.\n" +
                "Format: 'JuvenilePrefab:false'.");
        }

        /// <summary>
        /// Re-parses the current string on every call, so an edit takes effect on the next lookup
        /// but each lookup pays for a full parse. On a miss it returns false and value is left at
        /// 0.
        /// </summary>
        public bool TryGetGrowTimeOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(GrowTimeOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Going by the entry's description, callers pass the adult mother's species name here, for
        /// example "Boar", not the juvenile prefab used for grow-time lookups.
        /// </summary>
        public bool TryGetInheritAffectionPercentageOverride(string species, out float value)
        {
            var map = OverrideParser.ParseFloatMap(InheritAffectionPercentageOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// On a miss this returns false with value false, which means no override was found, not
        /// that petting is disallowed.
        /// </summary>
        public bool TryGetJuvenilePettingAllowedOverride(string species, out bool value)
        {
            var map = OverrideParser.ParseBoolMap(JuvenilePettingAllowedOverrides.Value);
            return map.TryGetValue(species, out value);
        }

        /// <summary>
        /// Keyed by juvenile prefab name, for example "Boar_piggy"; a true return with value false
        /// means the species was found and explicitly turned off.
        /// </summary>
        public bool TryGetOffspringEnabledOverride(string species, out bool value)
        {
            var map = OverrideParser.ParseBoolMap(OffspringEnabledOverrides.Value);
            return map.TryGetValue(species, out value);
        }
    }
}
