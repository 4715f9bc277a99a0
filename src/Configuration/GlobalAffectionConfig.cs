/*
 * Declares the BepInEx-bound settings for affection: a master switch, a petting toggle and
 * cooldown, points per feed and per pet, a score cap, three tier thresholds and a decay interval.
 * The constructor binds each setting once under the shared "Affection" section and exposes it as a
 * ConfigEntry. Readers therefore see the entry's current value, not a snapshot taken at
 * construction.
 */
using BepInEx.Configuration;
using System;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Grouped configuration for the Affection subsystem.
    /// </summary>
    public class GlobalAffectionConfig
    {
        /// <summary>
        /// Every Bind call below uses this section name, so all affection keys are grouped in one
        /// config section. Renaming it makes Bind look up new keys, and values saved under the old
        /// section are not read back.
        /// </summary>
        private const string Section = "Affection";

        public ConfigEntry<bool> Enabled { get; }
        public ConfigEntry<bool> PettingAffectionEnabled { get; }
        public ConfigEntry<float> PettingCooldownSeconds { get; }
        public ConfigEntry<int> AffectionPerFeed { get; }
        public ConfigEntry<int> AffectionPerPet { get; }
        public ConfigEntry<int> MaxAffection { get; }
        public ConfigEntry<int> NeutralThreshold { get; }
        public ConfigEntry<int> BondedThreshold { get; }
        public ConfigEntry<int> DevotedThreshold { get; }
        public ConfigEntry<float> AffectionDecayIntervalSeconds { get; }

        /// <summary>
        /// A null ConfigFile throws before any entry is bound, so no partially bound instance is
        /// returned.
        /// </summary>
        public GlobalAffectionConfig(ConfigFile config)
        {
            if (config == null)
                throw new System.ArgumentNullException(nameof(config));

            Enabled = config.Bind<bool>(
                Section,
                "Enabled",
                true,
                "Master switch for the Affection subsystem. If false, affection mechanics remain inactive.");

            PettingAffectionEnabled = config.Bind<bool>(
                Section,
                "PettingAffectionEnabled",
                true,
                "Enables persistent affection gain when petting a tamed creature.");

            // The AcceptableValueRange makes BepInEx clamp values into 1 to 300, e.g. a saved 0.5
            // becomes 1 and 900 becomes 300.
            PettingCooldownSeconds = config.Bind<float>(
                Section,
                "PettingCooldownSeconds",
                15f,
                new ConfigDescription(
                    "Cooldown in seconds between petting interactions for a creature. (Default: 15s).",
                    new AcceptableValueRange<float>(1f, 300f)));

            // A value of 0 is allowed, which makes feeding award no affection at all.
            AffectionPerFeed = config.Bind<int>(
                Section,
                "AffectionPerFeed",
                2,
                new ConfigDescription(
                    "Affection points awarded each time a creature consumes food. (Default: 2).",
                    new AcceptableValueRange<int>(0, 50)));

            AffectionPerPet = config.Bind<int>(
                Section,
                "AffectionPerPet",
                2,
                new ConfigDescription(
                    "Affection points awarded each time a creature is petted. (Default: 2).",
                    new AcceptableValueRange<int>(0, 50)));

            // The cap must be at least 1. Points per feed or pet may be as large as 50, so a
            // single interaction can exceed the default cap of 20.
            MaxAffection = config.Bind<int>(
                Section,
                "MaxAffection",
                20,
                new ConfigDescription(
                    "Maximum affection score a creature can accumulate. (Default: 20).",
                    new AcceptableValueRange<int>(1, 100)));

            // This threshold and the two below carry no range, so any integer is stored exactly as
            // written in the config file.
            NeutralThreshold = config.Bind<int>(
                Section,
                "NeutralThreshold",
                1,
                "Affection score required to reach Neutral tier.");

            BondedThreshold = config.Bind<int>(
                Section,
                "BondedThreshold",
                5,
                "Affection score required to reach Bonded tier.");

            DevotedThreshold = config.Bind<int>(
                Section,
                "DevotedThreshold",
                10,
                "Affection score required to reach Devoted tier.");

            // The default of 0 turns decay off. No range is attached, so any float is stored as
            // given.
            AffectionDecayIntervalSeconds = config.Bind<float>(
                Section,
                "AffectionDecayIntervalSeconds",
                0f,
                "World seconds of neglect after which affection decreases by 1 point. Set to 0 to disable affection decay entirely (stress-free default).");
        }
    }
}
