/*
 * Declares the BepInEx-bound settings for breeding: a master switch, speed multipliers for partner
 * checks and gestation, the chance and love-point count needed for pregnancy, an optional
 * affection gate, and multipliers for search radius, enclosure radius and population cap. The
 * constructor binds every entry under the "Breeding" section. It then builds the nested advanced
 * settings from the same ConfigFile. The multiplier descriptions all state their effect relative
 * to a species' native value.
 */
using BepInEx.Configuration;
using System;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Grouped configuration for the Breeding subsystem.
    /// </summary>
    public class GlobalBreedingConfig
    {
        /// <summary>
        /// All keys bound in this class share this section. Advanced settings are bound inside
        /// BreedingAdvancedConfig.
        /// </summary>
        private const string Section = "Breeding";

        public ConfigEntry<bool> Enabled { get; }
        public ConfigEntry<float> BreedingCheckSpeedMultiplier { get; }
        public ConfigEntry<float> PregnancySpeedMultiplier { get; }
        public ConfigEntry<float> PregnancyChance { get; }
        public ConfigEntry<int> RequiredLovePoints { get; }
        public ConfigEntry<bool> RequireAffectionForBreeding { get; }
        public ConfigEntry<int> BreedingAffectionThreshold { get; }
        public ConfigEntry<float> PartnerCheckRangeMultiplier { get; }
        public ConfigEntry<float> EnclosureCheckRangeMultiplier { get; }
        public ConfigEntry<float> CreatureLimitMultiplier { get; }

        public BreedingAdvancedConfig Advanced { get; }

        /// <summary>
        /// A null ConfigFile throws before anything is bound.
        /// </summary>
        public GlobalBreedingConfig(ConfigFile config)
        {
            if (config == null)
                throw new System.ArgumentNullException(nameof(config));

            Enabled = config.Bind<bool>(
                Section,
                "Enabled",
                true,
                "Master switch for TameCraft breeding subsystem. If false, vanilla Procreation runs completely unaltered.");

            // Per its description, a multiplier of 2 halves the check interval, e.g. a 30 s
            // baseline becomes about 15 s. The 0.1 lower bound keeps the multiplier above zero.
            BreedingCheckSpeedMultiplier = config.Bind<float>(
                Section,
                "BreedingCheckSpeedMultiplier",
                2.0f,
                new ConfigDescription(
                    "Speed multiplier for how frequently creatures check for partners and attempt to breed. 1.0 = vanilla (~30s check interval). 2.0 = twice as frequent (~15s check interval).",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // The description gives the scaling by example: at 2.0 a 120 s Lox gestation becomes
            // about 60 s. Egg-layers with a native 0 s duration are described as kept at 0.
            PregnancySpeedMultiplier = config.Bind<float>(
                Section,
                "PregnancySpeedMultiplier",
                2.0f,
                new ConfigDescription(
                    "Speed multiplier for pregnancy/gestation duration relative to each creature's native Valheim pregnancy duration. " +
                    "1.0 = native Valheim value (Boar/Wolf 60s, Lox 120s; egg-layers preserved at 0s). 2.0 = approximately twice as fast (Boar/Wolf ~30s, Lox ~60s).",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // Stored as a probability and clamped to 0 to 1. By its description, 0 stops
            // progression entirely and 1 lets every qualifying interaction progress.
            PregnancyChance = config.Bind<float>(
                Section,
                "PregnancyChance",
                0.8f,
                new ConfigDescription(
                    "Probability (0.0 to 1.0) of a breeding interaction progressing when conditions are satisfied. (Vanilla: 0.33, TameCraft default: 0.80).",
                    new AcceptableValueRange<float>(0.0f, 1.0f)));

            // The range enforces at least one love point, so a saved 0 is clamped up to 1.
            RequiredLovePoints = config.Bind<int>(
                Section,
                "RequiredLovePoints",
                2,
                new ConfigDescription(
                    "Number of successful love-point interactions required to trigger pregnancy. (Vanilla: Boar/Wolf/Hen/Asksvin 3, Lox 4; TameCraft default: 2).",
                    new AcceptableValueRange<int>(1, 10)));

            RequireAffectionForBreeding = config.Bind<bool>(
                Section,
                "RequireAffectionForBreeding",
                true,
                "Whether creatures require reaching the breeding affection threshold before they can procreate.");

            // Described as taking effect only while RequireAffectionForBreeding is true. It is
            // compared against the affection score, which the affection settings cap at
            // MaxAffection.
            BreedingAffectionThreshold = config.Bind<int>(
                Section,
                "BreedingAffectionThreshold",
                5,
                new ConfigDescription(
                    "Minimum affection score required for creatures to mate when RequireAffectionForBreeding is enabled. (Default: 5).",
                    new AcceptableValueRange<int>(0, 100)));

            // Worked from the description: 2.0 on a native Lox radius of 8 m gives 16 m, and 0.5
            // on a Boar's 3 m gives 1.5 m.
            PartnerCheckRangeMultiplier = config.Bind<float>(
                Section,
                "PartnerCheckRangeMultiplier",
                1.0f,
                new ConfigDescription(
                    "Multiplier for partner mating search radius relative to creature native baseline (Native: Boar 3m, Wolf 3m, Hen 4m, Asksvin 4m, Lox 8m). 1.0 = native baseline.",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            EnclosureCheckRangeMultiplier = config.Bind<float>(
                Section,
                "EnclosureCheckRangeMultiplier",
                1.0f,
                new ConfigDescription(
                    "Multiplier for enclosure population check radius relative to creature native baseline (Native: Boar/Wolf/Hen/Asksvin 10m, Lox 20m). 1.0 = native baseline.",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // Scales an integer count, e.g. 2.0 on the described native Boar limit of 5 would
            // allow 10.
            CreatureLimitMultiplier = config.Bind<float>(
                Section,
                "CreatureLimitMultiplier",
                1.0f,
                new ConfigDescription(
                    "Multiplier for maximum creatures of this species allowed in enclosure check range before breeding stops (Native: Boar 5, Wolf 4, Lox 4, Hen 10, Asksvin 10). 1.0 = native baseline.",
                    new AcceptableValueRange<float>(0.1f, 20.0f)));

            // Advanced options are delegated to BreedingAdvancedConfig, which receives the same
            // ConfigFile and is built after every entry above.
            Advanced = new BreedingAdvancedConfig(config);
        }
    }
}
