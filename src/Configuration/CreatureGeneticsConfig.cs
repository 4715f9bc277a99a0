/*
 * Binds one creature's genetics settings into a config section of its own, named after the
 * creature. Each setting is exposed twice: as the live ConfigEntry and as a plain value property
 * that reads the entry on every access, so edits to the config are seen without rebuilding the
 * object. The constructor does all the binding, using defaults supplied by the caller.
 * GetNormalizedWeights turns the two parent weights into percentages.
 */
using BepInEx.Configuration;
using System;

namespace TameCraft.Configuration
{
    public class CreatureGeneticsConfig : IGeneticsConfig
    {
        public string CreatureName { get; }

        /// <summary>
        /// These entries are public so callers can read or change the raw ConfigEntry; the value
        /// properties below only read them.
        /// </summary>
        public ConfigEntry<bool> EnabledEntry { get; }
        public ConfigEntry<StarInheritanceMode> StarInheritanceModeEntry { get; }
        public ConfigEntry<float> MotherWeightEntry { get; }
        public ConfigEntry<float> SireWeightEntry { get; }
        public ConfigEntry<bool> MutationEnabledEntry { get; }
        public ConfigEntry<float> MutationChanceEntry { get; }
        public ConfigEntry<int> MutationMaxStarEntry { get; }
        public ConfigEntry<MutationDirection> MutationDirectionEntry { get; }
        public ConfigEntry<GeneticsParentResolutionFallback> ParentResolutionFallbackEntry { get; }

        /// <summary>
        /// Each property reads Value at call time rather than caching it, so a changed setting
        /// takes effect on the next read.
        /// </summary>
        public bool Enabled => EnabledEntry.Value;
        public StarInheritanceMode StarInheritanceMode => StarInheritanceModeEntry.Value;
        public float MotherWeight => MotherWeightEntry.Value;
        public float SireWeight => SireWeightEntry.Value;
        public bool MutationEnabled => MutationEnabledEntry.Value;
        public float MutationChance => MutationChanceEntry.Value;
        public int MutationMaxStar => MutationMaxStarEntry.Value;
        public MutationDirection MutationDirection => MutationDirectionEntry.Value;
        public GeneticsParentResolutionFallback ParentResolutionFallback => ParentResolutionFallbackEntry.Value;

        public CreatureGeneticsConfig(ConfigFile config, string creatureName,
            bool defaultEnabled = true,
            StarInheritanceMode defaultMode = StarInheritanceMode.Weighted,
            float defaultMotherWeight = 50f,
            float defaultSireWeight = 50f,
            bool defaultMutationEnabled = false,
            float defaultMutationChance = 0.0f,
            int defaultMutationMaxStar = 2,
            MutationDirection defaultDirection = MutationDirection.PositiveOnly,
            GeneticsParentResolutionFallback defaultFallback = GeneticsParentResolutionFallback.FallbackToMother)
        {
            // config is checked before creatureName, so a call passing both as null reports
            // config.
            if (config == null) throw new ArgumentNullException(nameof(config));
            CreatureName = creatureName ?? throw new ArgumentNullException(nameof(creatureName));

            // For example, creatureName "Wolf" binds every key under section "Genetics.Wolf", kept
            // apart from the global "Genetics" section.
            string section = "Genetics." + creatureName;

            EnabledEntry = config.Bind(section, "Enabled", defaultEnabled,
                "Enables genetics subsystem specifically for " + creatureName + ".");

            StarInheritanceModeEntry = config.Bind(section, "StarInheritanceMode", defaultMode,
                "Star inheritance algorithm for " + creatureName + ".");

            // AcceptableValueRange makes BepInEx clamp a value read from the file into 0 to 1000;
            // GetNormalizedWeights still clamps negatives to zero on its own.
            MotherWeightEntry = config.Bind(section, "MotherWeight", defaultMotherWeight,
                new ConfigDescription("Relative weight for " + creatureName + " offspring inheriting mother's star.",
                    new AcceptableValueRange<float>(0f, 1000f)));

            SireWeightEntry = config.Bind(section, "SireWeight", defaultSireWeight,
                new ConfigDescription("Relative weight for " + creatureName + " offspring inheriting sire's star.",
                    new AcceptableValueRange<float>(0f, 1000f)));

            MutationEnabledEntry = config.Bind(section, "MutationEnabled", defaultMutationEnabled,
                "Enables genetic mutation for " + creatureName + ".");

            // Stored as a fraction between 0 and 1, not a percent, unlike the weights, which are
            // relative numbers.
            MutationChanceEntry = config.Bind(section, "MutationChance", defaultMutationChance,
                new ConfigDescription("Mutation chance for " + creatureName + " [0.0 to 1.0].",
                    new AcceptableValueRange<float>(0f, 1f)));

            // The range check limits the star cap to 0 through 10 whatever the caller passes as
            // default.
            MutationMaxStarEntry = config.Bind(section, "MutationMaxStar", defaultMutationMaxStar,
                new ConfigDescription("Max mutation star level for " + creatureName + ".",
                    new AcceptableValueRange<int>(0, 10)));

            MutationDirectionEntry = config.Bind(section, "MutationDirection", defaultDirection,
                "Mutation direction for " + creatureName + ".");

            ParentResolutionFallbackEntry = config.Bind(section, "ParentResolutionFallback", defaultFallback,
                "Fallback strategy for " + creatureName + " if sire ZDO cannot be resolved.");
        }

        /// <summary>
        /// Clamps each weight at zero, then scales both so they add up to 100. Example: mother 30
        /// and sire 90 give a total of 120, so the results are 25 and 75. If both weights are zero,
        /// or the total is at most 0.0001, it returns 50 and 50 instead of dividing by nearly zero.
        /// </summary>
        public void GetNormalizedWeights(out float normMotherWeight, out float normSireWeight)
        {
            float motherWeight = Math.Max(0f, MotherWeight);
            float sireWeight = Math.Max(0f, SireWeight);
            float total = motherWeight + sireWeight;

            if (total <= 0.0001f)
            {
                normMotherWeight = 50f;
                normSireWeight = 50f;
            }
            else
            {
                normMotherWeight = (motherWeight / total) * 100f;
                normSireWeight = (sireWeight / total) * 100f;
            }
        }
    }
}
