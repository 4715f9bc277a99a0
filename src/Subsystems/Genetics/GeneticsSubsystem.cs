/*
 * Gives each newborn a hidden genetic star and matching visible level, and carries them over when
 * the juvenile becomes an adult. At birth, ApplyGeneticsToNewborn ensures both creatures have
 * state, then calls ResolveParentStars to get mother and sire stars, then
 * DetermineOffspringGenetics to pick a parent, roll a mutation and cap the result, and finally
 * writes the outcome and calls SetLevel. TransferGeneticsToAdult copies the stored values from a
 * snapshot or juvenile state onto the grown adult. InitializeLegacyCreature backfills creatures
 * that lack data from their current level. Writes happen only on a valid state owned by the local
 * peer, and all random rolls share one Random instance.
 */
using System;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Offspring;
using UnityEngine;

namespace TameCraft.Subsystems.Genetics
{
    /// <summary>
    /// Implements creature genetics and Star level inheritance for TameCraft.
    /// Assigns hidden genetic Star values (0-based) and visible level (GeneticStarLevel + 1) at birth,
    /// preserving completely stacked fields across the juvenile-to-adulttransition via native Growup cloning.
    /// </summary>
    public static class GeneticsSubsystem
    {
        /// <summary>
        /// A single generator serves the inheritance roll, the mutation roll and the mutation
        /// direction roll in DetermineOffspringGenetics.
        /// </summary>
        private static readonly System.Random _random = new System.Random();

        // --- Safe parser for ZDOID from string representation ("userID:id") ---
        public static bool TryParseZDOID(string str, out ZDOID zdoid)
        {
            // zdoid is set to None before any return, so callers see None whenever parsing fails.
            zdoid = ZDOID.None;
            if (string.IsNullOrEmpty(str)) return false;

            // Format is usually "userID:id" e.g., "12345678:102"
            string[] parts = str.Split(':');
            // Exactly one colon is required. "5:7" yields ZDOID(5, 7). "5:7:9" has three parts and
            // fails, and "5:-7" fails because uint parsing rejects the sign.
            if (parts.Length == 2)
            {
                if (long.TryParse(parts[0], out long userID) && uint.TryParse(parts[1], out uint id))
                {
                    zdoid = new ZDOID(userID, id);
                    return true;
                }
            }
            return false;
        }

        // --- Parent Star Resolution ---
        public static void ResolveParentStars(
            CreatureState motherState,
            IGeneticsConfig config,
            out int motherStar,
            out int sireStar,
            out string sireId,
            out bool sireFallbackApplied)
        {
            // Unlike the other methods here, missing arguments throw instead of returning quietly.
            if (motherState == null) throw new ArgumentNullException(nameof(motherState));
            if (config == null) throw new ArgumentNullException(nameof(config));

            sireFallbackApplied = false;
            // The sire is looked up through the ID stored in the mother's ParentId. That value is
            // also passed back out for logging and for the GeneticsState record.
            sireId = motherState.ParentId;

            // 1. Ensure Mother is initialized if it's a legacy creature
            if (!motherState.HasGeneticData)
            {
                // Backfills the mother from her current level before her star is read, so a
                // creature bred before genetics existed still supplies a usable star.
                InitializeLegacyCreature(motherState);
            }
            motherStar = motherState.GeneticStarLevel;

            // 2. Resolve Sire (Father)
            bool sireResolved = false;
            sireStar = 0;

            if (!string.IsNullOrEmpty(sireId) && TryParseZDOID(sireId, out ZDOID sireZdoid))
            {
                ZDO sireZdo = ZDOMan.instance?.GetZDO(sireZdoid);
                if (sireZdo != null)
                {
                    // -1 marks a sire ZDO without a TameCraft genetic star. In that case, the
                    // vanilla level is converted instead: level 3 becomes star 2, and a missing
                    // level defaults to 1, giving star 0.
                    int onlineStar = sireZdo.GetInt(ZDOKeys.GeneticStarLevelHash, -1);
                    if (onlineStar >= 0)
                    {
                        sireStar = onlineStar;
                        sireResolved = true;
                    }
                    else
                    {
                        // Native vanilla fallback
                        int vanillaLevel = sireZdo.GetInt(ZDOVars.s_level, 1);
                        sireStar = Math.Max(0, vanillaLevel - 1);
                        sireResolved = true;
                    }
                }
            }

            // 3. Sire Fallback
            if (!sireResolved)
            {
                // Reached when the ID is empty, fails to parse, or names a ZDO that ZDOMan does
                // not currently hold. The sire star is then chosen by the configured fallback, and
                // the flag is raised for DetermineOffspringGenetics.
                sireFallbackApplied = true;
                GeneticsParentResolutionFallback fallback = config.ParentResolutionFallback;
                SubsystemLogger.LogWarning(Subsystem.Genetics, $"WARNING: Sire <{sireId}> could not be resolved; using configured fallback {fallback}.");

                switch (fallback)
                {
                    case GeneticsParentResolutionFallback.FallbackToMother:
                        sireStar = motherStar;
                        break;
                    case GeneticsParentResolutionFallback.FallbackToLowerParent:
                        // Default Sire star = 0 (assumes sire was base / 1★ under lower-parent rule)
                        sireStar = Math.Min(motherStar, 0);
                        break;
                    case GeneticsParentResolutionFallback.AbortInheritance:
                        // Placeholder only. DetermineOffspringGenetics sees the raised fallback
                        // flag together with AbortInheritance and returns star 0 before any parent
                        // selection.
                        sireStar = 0; // Not used, handled in DetermineOffspringGenetics
                        break;
                    case GeneticsParentResolutionFallback.UseMotherStarAndMutation:
                    default:
                        sireStar = motherStar;
                        break;
                }
            }
        }

        // --- Genetic Inheritance Mode Resolution ---
        public static GeneticsState DetermineOffspringGenetics(
            CreatureState motherState,
            int motherStar,
            int sireStar,
            string sireId,
            bool sireFallbackApplied,
            IGeneticsConfig config)
        {
            // Records both parents for logging and sets the generation one above the mother's. A
            // mother of generation 2 yields a generation 3 offspring whichever parent is selected.
            var gs = new GeneticsState
            {
                MotherZdoId = motherState.ZDO?.m_uid.ToString() ?? "unknown",
                MotherStar = motherStar,
                SireZdoId = string.IsNullOrEmpty(sireId) ? "none" : sireId,
                SireStar = sireStar,
                InheritanceMode = config.StarInheritanceMode,
                Generation = motherState.GeneticGeneration + 1,
                GeneticTraits = string.Empty // Deterministically empty in v1.1.6
            };

            // Aborts only when the fallback was actually used. A resolved sire under the
            // AbortInheritance setting still goes through normal inheritance.
            if (sireFallbackApplied && config.ParentResolutionFallback == GeneticsParentResolutionFallback.AbortInheritance)
            {
                gs.SelectedParent = "AbortInheritance";
                gs.InheritedStar = 0; // Force base star 0 (Level 1★)
                gs.InheritanceRoll = 0f;
                gs.FinalGeneticStar = 0;
                gs.FinalVisibleLevel = 1;
                return gs;
            }

            // Weights are recorded for every mode but only drive the Weighted roll. That roll
            // spans 0 to 100, so motherWeight acts as a percentage: with 70, rolls below 70 pick
            // the mother.
            config.GetNormalizedWeights(out float motherWeight, out float sireWeight);
            gs.MotherWeight = motherWeight;
            gs.SireWeight = sireWeight;

            // Resolve phase
            switch (config.StarInheritanceMode)
            {
                // Vanilla mode copies the mother's star and ignores the sire entirely.
                case StarInheritanceMode.Vanilla:
                    gs.InheritedStar = motherStar;
                    gs.SelectedParent = "Mother";
                    gs.InheritanceRoll = 0f;
                    break;

                case StarInheritanceMode.HigherParent:
                    // Ties go to the mother in both HigherParent and LowerParent, so
                    // SelectedParent reads "Mother" when the stars match.
                    if (motherStar >= sireStar)
                    {
                        gs.InheritedStar = motherStar;
                        gs.SelectedParent = "Mother";
                    }
                    else
                    {
                        gs.InheritedStar = sireStar;
                        gs.SelectedParent = "Sire";
                    }
                    gs.InheritanceRoll = 0f;
                    break;

                case StarInheritanceMode.LowerParent:
                    if (motherStar <= sireStar)
                    {
                        gs.InheritedStar = motherStar;
                        gs.SelectedParent = "Mother";
                    }
                    else
                    {
                        gs.InheritedStar = sireStar;
                        gs.SelectedParent = "Sire";
                    }
                    gs.InheritanceRoll = 0f;
                    break;

                case StarInheritanceMode.Weighted:
                default:
                    // With equal stars, either choice gives the same result, so no random number
                    // is drawn. 50 is stored only as a recorded roll value.
                    if (motherStar == sireStar)
                    {
                        // Edge rule: same star, inherit directly without rolling
                        gs.InheritedStar = motherStar;
                        gs.SelectedParent = "BothEqual";
                        gs.InheritanceRoll = 50f; // Representative default
                    }
                    else
                    {
                        // For example, mother star 0, sire star 2 and motherWeight 70: a roll of
                        // 83.4 selects the sire's star 2, while 41.0 selects the mother's star 0.
                        float roll = (float)(_random.NextDouble() * 100.0);
                        gs.InheritanceRoll = roll;

                        if (roll < motherWeight)
                        {
                            gs.InheritedStar = motherStar;
                            gs.SelectedParent = "Mother";
                        }
                        else
                        {
                            gs.InheritedStar = sireStar;
                            gs.SelectedParent = "Sire";
                        }
                    }
                    break;
            }

            // Mutation Phase
            gs.MutationEnabled = config.MutationEnabled;
            // The chance is clamped to 0..1 and compared with a NextDouble roll using <=, so a
            // chance of 0.25 mutates on rolls up to 0.25.
            gs.MutationChance = Mathf.Clamp01(config.MutationChance);
            gs.MutatedStar = gs.InheritedStar;

            if (gs.MutationEnabled && gs.MutationChance > 0.0f)
            {
                float mutRoll = (float)_random.NextDouble();
                gs.MutationRoll = mutRoll;

                if (mutRoll <= gs.MutationChance)
                {
                    gs.MutationTriggered = true;
                    if (config.MutationDirection == MutationDirection.Bidirectional)
                    {
                        // Bidirectional mode picks +1 or -1 with even odds. A -1 from star 0 gives
                        // -1 here, which the cap phase below raises back to 0.
                        int delta = _random.NextDouble() < 0.5 ? 1 : -1;
                        gs.MutationDelta = delta;
                        gs.MutatedStar = gs.InheritedStar + delta;
                    }
                    else
                    {
                        gs.MutationDelta = 1;
                        gs.MutatedStar = gs.InheritedStar + 1;
                    }
                }
            }

            // Tier/Safety/Cap Phase
            const int BaseVanillaStar = 2; // Highest vanilla star
            // The cap is the smaller of MutationMaxStar and 2, never below 0. For example,
            // inherited star 2 plus a +1 mutation gives 3, which clamps to 2 and becomes visible
            // level 3; with MutationMaxStar 1, the same roll ends at star 1 and level 2.
            int cap = Math.Min(config.MutationMaxStar, BaseVanillaStar);
            cap = Math.Max(0, cap);

            gs.FinalGeneticStar = Math.Clamp(gs.MutatedStar, 0, cap);
            gs.FinalVisibleLevel = gs.FinalGeneticStar + 1;

            return gs;
        }

        // --- Birth Initialization & Growup transfer ---
        public static void ApplyGeneticsToNewborn(Character newbornChar, Character motherChar)
        {
            if (newbornChar == null || motherChar == null) return;

            // Retrieve or create state
            if (!CreatureState.TryGet(newbornChar, out CreatureState newbornState) || newbornState == null)
            {
                // Creates newborn state only when the creature has a registry profile. Without
                // one, newbornState stays null and the method stops at the next check.
                if (CreatureRegistry.TryGetProfile(newbornChar, out var profile) && profile != null)
                {
                    newbornState = CreatureState.GetOrCreate(newbornChar, profile);
                }
            }

            // Only the owning peer writes genetics, which keeps the newborn's values from being
            // set by several clients.
            if (newbornState == null || !newbornState.IsValid || !newbornState.IsOwner) return;

            // Idempotency Guard
            if (newbornState.HasGeneticData)
            {
                // Existing genetic data means this newborn was already processed, so a repeated
                // call does not reroll or change its level.
                return;
            }

            if (!CreatureState.TryGet(motherChar, out CreatureState motherState) || motherState == null)
            {
                if (CreatureRegistry.TryGetProfile(motherChar, out var motherProfile) && motherProfile != null)
                {
                    motherState = CreatureState.GetOrCreate(motherChar, motherProfile);
                }
            }

            // The mother only needs valid state, not ownership. Her star and generation are read
            // here, and ResolveParentStars can backfill her through InitializeLegacyCreature,
            // which itself requires ownership.
            if (motherState == null || !motherState.IsValid) return;

            IGeneticsConfig config = ModConfig.Genetics;

            // Fallback if Genetics globally disabled: derive newborn Star from its current level
            if (!config.Enabled)
            {
                // With genetics disabled, the star is derived from whatever level the newborn
                // already has (level 2 gives star 1), and SetLevel is not called.
                newbornState.GeneticStarLevel = Math.Max(0, newbornChar.GetLevel() - 1);
                newbornState.GeneticGeneration = motherState.GeneticGeneration + 1;
                newbornState.GeneticTraits = string.Empty;
                return;
            }

            // Extract sire ID from breeding or fallback to mother star
            ResolveParentStars(motherState, config, out int motherStar, out int sireStar, out string sireId, out bool sireFallbackApplied);

            // Calculate offspring parameters
            GeneticsState gs = DetermineOffspringGenetics(motherState, motherStar, sireStar, sireId, sireFallbackApplied, config);

            // Save state onto newborn
            newbornState.GeneticStarLevel = gs.FinalGeneticStar;
            // The stored star and the visible level set next stay one apart, with level equal to
            // star plus 1, matching how the sire and legacy conversions read levels back.
            newbornState.GeneticGeneration = gs.Generation;
            newbornState.GeneticTraits = gs.GeneticTraits;

            // Visibly adjust newborn level
            newbornChar.SetLevel(gs.FinalVisibleLevel);

            // Debug breakdowns
            if (ModConfig.DebugLogging.Value)
            {
                // These breakdowns only run with debug logging on, and they print the
                // GeneticsState that was just applied, including roll and selected parent.
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Parents:\nMother=<{gs.MotherZdoId}>\nMotherStar={gs.MotherStar}\nSire=<{gs.SireZdoId}>\nSireStar={gs.SireStar}");
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Inheritance:\nMode={gs.InheritanceMode}\nMotherWeight={gs.MotherWeight:0.##}\nSireWeight={gs.SireWeight:0.##}\nRoll={gs.InheritanceRoll:F2}\nSelected={gs.SelectedParent}\nResultStar={gs.InheritedStar}");
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Mutation:\nEnabled={gs.MutationEnabled.ToString().ToLowerInvariant()}\nResultStar={gs.FinalGeneticStar}");
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Final:\nGeneticStar={gs.FinalGeneticStar}\nVisibleLevel={gs.FinalVisibleLevel}");
            }
        }

        // --- Adulthood clone transfer ---
        public static void TransferGeneticsToAdult(JuvenileSnapshot snapshot, Character adultChar)
        {
            if (snapshot == null || adultChar == null) return;

            if (!CreatureRegistry.TryGetProfile(adultChar, out var profile) || profile == null) return;

            // Unlike the newborn path, adult state is created directly from the profile, and the
            // write is skipped unless the adult state is valid and locally owned.
            CreatureState adultState = CreatureState.GetOrCreate(adultChar, profile);
            if (!adultState.IsValid || !adultState.IsOwner) return;

            // Values are copied as stored, without recalculation or capping, so the adult keeps
            // exactly the star, generation and traits the juvenile had.
            adultState.GeneticStarLevel = snapshot.GeneticStarLevel;
            adultState.GeneticGeneration = snapshot.GeneticGeneration;
            adultState.GeneticTraits = snapshot.GeneticTraits;

            // Native cloner Growup.Grow retains m_level and BaseValues.m_level, but we set explicitly as a safety net
            adultChar.SetLevel(snapshot.GeneticStarLevel + 1);

            if (ModConfig.DebugLogging.Value)
            {
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Adulthood: Transferred {snapshot.GeneticStarLevel}★ (Gen {snapshot.GeneticGeneration}) to adult {profile.DisplayName} <{adultChar.GetZDOID()}>");
            }
        }

        /// <summary>
        /// Same transfer as the snapshot overload, reading from a live juvenile CreatureState
        /// instead of a captured JuvenileSnapshot.
        /// </summary>
        public static void TransferGeneticsToAdult(CreatureState juvenileState, Character adultChar)
        {
            if (juvenileState == null || adultChar == null) return;

            if (!CreatureRegistry.TryGetProfile(adultChar, out var profile) || profile == null) return;

            CreatureState adultState = CreatureState.GetOrCreate(adultChar, profile);
            if (!adultState.IsValid || !adultState.IsOwner) return;

            adultState.GeneticStarLevel = juvenileState.GeneticStarLevel;
            adultState.GeneticGeneration = juvenileState.GeneticGeneration;
            adultState.GeneticTraits = juvenileState.GeneticTraits;

            // Native cloner retains level, but we set explicitly as a safety net
            adultChar.SetLevel(juvenileState.GeneticStarLevel + 1);

            if (ModConfig.DebugLogging.Value)
            {
                SubsystemLogger.LogInfo(Subsystem.Genetics, $"Adulthood: Transferred {juvenileState.GeneticStarLevel}★ (Gen {juvenileState.GeneticGeneration}) to adult {profile.DisplayName} <{adultChar.GetZDOID()}>");
            }
        }

        // --- Legacy Backfill ---
        public static void InitializeLegacyCreature(CreatureState state)
        {
            // Does nothing unless the state is valid and locally owned, so a non-owner leaves the
            // creature without genetic data.
            if (state == null || !state.IsValid || !state.IsOwner) return;

            int vanillaLevel = state.Character.GetLevel();
            // Converts level to a 0-based star: level 1 gives 0 and level 3 gives 2. A level of 0
            // or below is raised to 0.
            int derivedStar = Math.Max(0, vanillaLevel - 1);
            state.GeneticStarLevel = derivedStar;
            // Seeds the genetic generation from the creature's existing Generation value, so
            // backfilled creatures keep their recorded depth.
            state.GeneticGeneration = state.Generation; // Existing generation depth
            state.GeneticTraits = string.Empty;

            SubsystemLogger.LogInfo(Subsystem.Genetics, $"Legacy creature initialized from vanilla star level: {derivedStar}★");
        }
    }
}
