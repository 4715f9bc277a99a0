/*
 * Binds the server-wide genetics settings under the fixed "Genetics" section with hard-coded
 * defaults. It exposes them in the same shape as the per-creature genetics config: raw ConfigEntry
 * properties plus value properties read live from them. GetNormalizedWeights converts the mother
 * and sire weights into percentages that sum to 100.
 */
using BepInEx.Configuration;
using System;

namespace TameCraft.Configuration
{
    public class GlobalGeneticsConfig : IGeneticsConfig
    {
        /// <summary>
        /// Public so other code can name this section; the per-creature sections in
        /// CreatureGeneticsConfig use the same text followed by a dot and the creature name.
        /// </summary>
        public const string Section = "Genetics";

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
        /// Each property reads through to its entry on every access, so a changed setting applies
        /// to the next call.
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

        public GlobalGeneticsConfig(ConfigFile config)
        {
            if (config == null) throw new ArgumentNullException(nameof(config));

            EnabledEntry = config.Bind(Section, "Enabled", true,
                "Enables TameCraft server-authoritative genetics and star inheritance.");

            StarInheritanceModeEntry = config.Bind(Section, "StarInheritanceMode", StarInheritanceMode.Weighted,
                "Algorithm used to inherit stars from parents (Weighted, HigherParent, LowerParent, Vanilla).");

            // The defaults of 50 and 50 give an even split after normalization; only the ratio
            // matters, so 1 and 1 behave the same as 500 and 500.
            MotherWeightEntry = config.Bind(Section, "MotherWeight", 50f,
                new ConfigDescription("Relative weight/probability for offspring inheriting mother's star level (Normalized against SireWeight).",
                    new AcceptableValueRange<float>(0f, 1000f)));

            SireWeightEntry = config.Bind(Section, "SireWeight", 50f,
                new ConfigDescription("Relative weight/probability for offspring inheriting sire's star level (Normalized against MotherWeight).",
                    new AcceptableValueRange<float>(0f, 1000f)));

            MutationEnabledEntry = config.Bind(Section, "MutationEnabled", false,
                "Enables chance of post-inheritance genetic mutation.");

            MutationChanceEntry = config.Bind(Section, "MutationChance", 0.0f,
                new ConfigDescription("Probability of mutation occurring [0.0 to 1.0].",
                    new AcceptableValueRange<float>(0f, 1f)));

            // Values read from the file are clamped into 0 through 10 by the range check.
            MutationMaxStarEntry = config.Bind(Section, "MutationMaxStar", 2,
                new ConfigDescription("Maximum star level that mutation can produce (clamped to creature native cap).",
                    new AcceptableValueRange<int>(0, 10)));

            MutationDirectionEntry = config.Bind(Section, "MutationDirection", MutationDirection.PositiveOnly,
                "Mutation direction: PositiveOnly (+1 star) or Bidirectional (+1 or -1 star).");

            ParentResolutionFallbackEntry = config.Bind(Section, "ParentResolutionFallback", GeneticsParentResolutionFallback.FallbackToMother,
                "Action to take if sire ZDO cannot be resolved from pregnancy lineage (FallbackToMother, FallbackToLowerParent, AbortInheritance).");
        }

        /// <summary>
        /// Uses the same computation as the per-creature version: negative weights count as zero,
        /// the rest are scaled to percentages, and a total at or below 0.0001 falls back to 50/50.
        /// Example: mother 0 and sire 200 give 0 and 100.
        /// </summary>
        public void GetNormalizedWeights(out float normMotherWeight, out float normSireWeight)
        {
            float motherWeight = Math.Max(0f, MotherWeight);
            float sireWeight = Math.Max(0f, SireWeight);
            float total = motherWeight + sireWeight;

            // Guards the division; with both weights zero, 0 divided by 0 would yield NaN for both
            // outputs.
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
