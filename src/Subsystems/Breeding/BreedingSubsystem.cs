/*
 * Rewrites native Procreation tuning from configuration, gates breeding on affection and logs
 * breeding outcomes. ConfigureCreature treats the interval, gestation, both check ranges and the
 * creature limit alike: a per-prefab override is used as given; otherwise a baseline from
 * VanillaBaselineCache is scaled by a multiplier floored at 0.01. Chance and love points come
 * either from an override or straight from global settings. CheckBreedingEligibility returns false
 * only when the affection gate blocks. OnProcreationCompleted compares pregnancy and love points
 * with values its caller captured before native processing. A set of instance IDs and a reflected
 * IsPregnant delegate are shared across all calls.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Affection;
using UnityEngine;

namespace TameCraft.Subsystems.Breeding
{
    /// <summary>
    /// Handles adult breeding timers, affection, and auditing logic.
    /// </summary>
    public static class BreedingSubsystem
    {
        /// <summary>
        /// Tracks Procreation instances that have already been reported, so the configured
        /// timing is logged only once per instance even though configuration is reapplied.
        /// </summary>
        private static readonly HashSet<int> _configuredProcreationInstances = new HashSet<int>();

        /// <summary>
        /// Procreation state accessor. Kept local so TameCraft does not depend on optional
        /// stability wrapper interfaces that may be absent or stale in modpack/server builds.
        /// </summary>
        private static readonly Func<Procreation, bool> s_isPregnant =
            AccessTools.MethodDelegate<Func<Procreation, bool>>(
                AccessTools.Method(typeof(Procreation), "IsPregnant"),
                null,
                true
            );

        /// <summary>
        /// Applies TameCraft timing values immediately before native Procreation processes breeding.
        /// This intentionally does not schedule Growup.Grow; native Growup owns adult replacement timing.
        /// </summary>
        public static void ConfigureCreature(Procreation procreation, CreatureProfile profile)
        {
            if (procreation == null || profile == null)
                return;

            if (!ModConfig.Enabled.Value || !ModConfig.Breeding.Enabled.Value)
                return;

            string prefabName = profile.PrefabName;

            // Only an override explicitly set to false stops the method here, which leaves every
            // Procreation field untouched. A missing override or a true one continues with normal
            // configuration.
            if (ModConfig.Breeding.Advanced.TryGetBreedingEnabledOverride(prefabName, out bool breedingEnabledOverride) && !breedingEnabledOverride)
                return;

            // The live field is passed in alongside the prefab name, and scaling below uses the
            // returned baseline rather than the live field. Reapplying configuration therefore
            // starts from the cached value for that prefab.
            float baseCheckInterval = VanillaBaselineCache.GetOrCreateCheckInterval(
                prefabName,
                procreation.m_updateInterval
            );

            if (ModConfig.Breeding.Advanced.TryGetUpdateIntervalOverride(prefabName, out float updateIntervalOverride))
            {
                procreation.m_updateInterval = updateIntervalOverride;
            }
            else
            {
                // The interval is divided by the multiplier, so a larger multiplier means more
                // frequent checks. For example, a 30s baseline with multiplier 2 gives 15s. A
                // multiplier of 0 is raised to 0.01, turning 30s into 3000s instead of dividing by
                // zero.
                float checkSpeedMult = Mathf.Max(0.01f, ModConfig.Breeding.BreedingCheckSpeedMultiplier.Value);
                procreation.m_updateInterval = baseCheckInterval / checkSpeedMult;
            }

            float basePregnancyDuration = VanillaBaselineCache.GetOrCreatePregnancyDuration(
                prefabName,
                procreation.m_pregnancyDuration
            );

            if (ModConfig.Breeding.Advanced.TryGetPregnancyDurationOverride(prefabName, out float pregnancyDurationOverride))
            {
                procreation.m_pregnancyDuration = pregnancyDurationOverride;
            }
            else if (basePregnancyDuration > 0.0f)
            {
                // Gestation also divides, so a 300s baseline with multiplier 3 becomes 100s. This
                // branch only runs for a positive baseline.
                float pregnancySpeedMult = Mathf.Max(0.01f, ModConfig.Breeding.PregnancySpeedMultiplier.Value);
                procreation.m_pregnancyDuration = basePregnancyDuration / pregnancySpeedMult;
            }
            else
            {
                // Unknown creatures preserve vanilla zero/missing gestation.
                procreation.m_pregnancyDuration = 0.0f;
            }

            if (ModConfig.Breeding.Advanced.TryGetPregnancyChanceOverride(prefabName, out float pregnancyChanceOverride))
            {
                procreation.m_pregnancyChance = pregnancyChanceOverride;
            }
            else
            {
                // Chance is not scaled from a baseline. Without an override, every prefab gets the
                // same global value, which the debug log below prints multiplied by 100 as a
                // percent.
                procreation.m_pregnancyChance = ModConfig.Breeding.PregnancyChance.Value;
            }

            if (ModConfig.Breeding.Advanced.TryGetRequiredLovePointsOverride(prefabName, out int requiredLovePointsOverride))
            {
                procreation.m_requiredLovePoints = requiredLovePointsOverride;
            }
            else
            {
                // Love points also take the global value directly, with no baseline or multiplier
                // involved.
                procreation.m_requiredLovePoints = ModConfig.Breeding.RequiredLovePoints.Value;
            }

            float basePartnerRange = VanillaBaselineCache.GetOrCreatePartnerCheckRange(
                prefabName,
                procreation.m_partnerCheckRange
            );

            if (ModConfig.Breeding.Advanced.TryGetPartnerCheckRangeOverride(prefabName, out float partnerRangeOverride))
            {
                procreation.m_partnerCheckRange = partnerRangeOverride;
            }
            else
            {
                // Ranges multiply rather than divide, so a larger multiplier widens the search. A
                // 4m baseline with multiplier 1.5 gives 6m.
                float partnerMult = Mathf.Max(0.01f, ModConfig.Breeding.PartnerCheckRangeMultiplier.Value);
                procreation.m_partnerCheckRange = basePartnerRange * partnerMult;
            }

            float baseEnclosureRange = VanillaBaselineCache.GetOrCreateEnclosureCheckRange(
                prefabName,
                procreation.m_totalCheckRange
            );

            if (ModConfig.Breeding.Advanced.TryGetEnclosureCheckRangeOverride(prefabName, out float enclosureRangeOverride))
            {
                procreation.m_totalCheckRange = enclosureRangeOverride;
            }
            else
            {
                // The enclosure range follows the same multiply rule as the partner range. It sets
                // m_totalCheckRange, which CheckBreedingEligibility later uses to count the
                // population.
                float enclosureMult = Mathf.Max(0.01f, ModConfig.Breeding.EnclosureCheckRangeMultiplier.Value);
                procreation.m_totalCheckRange = baseEnclosureRange * enclosureMult;
            }

            int baseCreatureLimit = VanillaBaselineCache.GetOrCreateCreatureLimit(
                prefabName,
                procreation.m_maxCreatures
            );

            if (ModConfig.Breeding.Advanced.TryGetCreatureLimitOverride(prefabName, out int creatureLimitOverride))
            {
                procreation.m_maxCreatures = creatureLimitOverride;
            }
            else
            {
                // The limit is scaled, rounded and floored at 1. A baseline of 4 with multiplier
                // 0.3 gives 1.2, which rounds to 1. A baseline of 4 with multiplier 0.01 gives
                // 0.04, which rounds to 0 and is raised to 1, so the limit never drops to zero
                // through the multiplier.
                float creatureLimitMult = Mathf.Max(0.01f, ModConfig.Breeding.CreatureLimitMultiplier.Value);
                procreation.m_maxCreatures = Mathf.Max(1, Mathf.RoundToInt(baseCreatureLimit * creatureLimitMult));
            }

            int procreationId = procreation.GetInstanceID();
            // HashSet.Add returns false for an ID already present. The summary is therefore logged
            // the first time each Procreation instance is configured, even though the fields are
            // rewritten on every call.
            if (_configuredProcreationInstances.Add(procreationId))
            {
                SubsystemLogger.LogDebug(Subsystem.Breeding,
                    $"Configured {profile.DisplayName} Procreation: interval={procreation.m_updateInterval:F1}s, chance={procreation.m_pregnancyChance * 100f:0}%, lovePointsReq={procreation.m_requiredLovePoints}, gestation={procreation.m_pregnancyDuration:F1}s, partnerRange={procreation.m_partnerCheckRange:F1}m, enclosureRange={procreation.m_totalCheckRange:F1}m, limit={procreation.m_maxCreatures}");
            }
        }

        /// <summary>
        /// Prefers the reflected native IsPregnant when the delegate was built. Otherwise it reads
        /// the pregnancy value from the creature's ZDO.
        /// </summary>
        public static bool IsPregnant(Procreation procreation)
        {
            if (procreation == null)
                return false;

            if (s_isPregnant != null)
                return s_isPregnant(procreation);

            ZNetView nview = procreation.GetComponent<ZNetView>();
            // A stored value above zero counts as pregnant. A missing or invalid network view
            // counts as not pregnant.
            return nview != null && nview.IsValid() && nview.GetZDO().GetLong(ZDOVars.s_pregnant, 0L) > 0L;
        }

        public static bool CheckBreedingEligibility(Procreation procreation, CreatureProfile profile)
        {
            // Missing inputs or a creature without TameCraft state return true, so the affection
            // gate only blocks when it can actually read an affection value.
            if (procreation == null || profile == null)
                return true;

            var character = procreation.GetComponent<Character>();
            if (!PersistenceSystem.TryGetState(character, out var state) || state == null)
                return true;

            // 1. Affection requirement (if breeding affection threshold gate is enabled)
            if (ModConfig.Breeding.RequireAffectionForBreeding.Value)
            {
                // The threshold comes from the global breeding setting, not from the profile. For
                // example, affection 40 against a threshold of 50 blocks breeding and logs 40/50.
                bool hasSufficientAffection = AffectionSubsystem.IsAffectionSufficientForBreeding(state, profile);
                int currentAffection = state.Affection;
                int thresholdAffection = ModConfig.Breeding.BreedingAffectionThreshold.Value;

                if (!hasSufficientAffection)
                {
                    SubsystemLogger.LogDebug(
                        Subsystem.Breeding,
                            $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> breeding blocked: Affection={currentAffection}/{thresholdAffection} (Insufficient Affection)");
                    return false;
                }
            }

            // 2. Debug audit log (optional detailed valid log if debug is toggled)
            if (ModConfig.DebugLogging.Value)
            {
                // Audit-only block. It gathers feed, alert and population details for the log and
                // never changes the return value.
                Vector3 pos = procreation.transform.position;
                var tameable = procreation.GetComponent<Tameable>();
                var baseAI = procreation.GetComponent<BaseAI>();

                bool isFed = tameable != null && !tameable.IsHungry();
                bool isAlerted = baseAI != null && baseAI.IsAlerted();

                GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(profile.PrefabName) : null;
                // Both counts are zero when the prefab cannot be found or ZNetScene is absent. The
                // Partner flag in the log is true when at least two matching instances are inside
                // the partner range.
                int nearbyPartners = prefab != null ? SpawnSystem.GetNrOfInstances(prefab, pos, procreation.m_partnerCheckRange, false, false) : 0;
                int total = prefab != null ? SpawnSystem.GetNrOfInstances(prefab, pos, procreation.m_totalCheckRange, false, false) : 0;
                int thresholdAffection = ModConfig.Breeding.BreedingAffectionThreshold.Value;

                SubsystemLogger.LogDebug(Subsystem.Breeding,
                        $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> check: " +
                        $"Affection={state.Affection}/{thresholdAffection}, Partner={nearbyPartners >= 2}, Fed={isFed}, Alerted={isAlerted}, Population={total}/{procreation.m_maxCreatures}");
            }

            return true;
        }

        /// <summary>
        /// The caller supplies the love points and pregnancy flag from before native processing. A
        /// switch from not pregnant to pregnant is logged as conception; otherwise, a rise in love
        /// points is logged as mating. For example, old 1 and new 2 with 3 required logs "1 -&gt;
        /// 2/3". When neither happens, nothing is logged.
        /// </summary>
        public static void OnProcreationCompleted(Procreation procreation, CreatureProfile profile, int oldLovePoints, bool wasPregnant)
        {
            if (procreation == null || profile == null)
                return;

            var nview = procreation.GetComponent<ZNetView>();
            // Falls back to "unknown" when there is no network view or ZDO, so logging still works
            // for creatures without a valid network identity.
            string creatureId = nview?.GetZDO()?.m_uid.ToString() ?? "unknown";

            bool conceived = IsPregnant(procreation);

            if (conceived && !wasPregnant)
            {
                SubsystemLogger.LogInfo(Subsystem.Breeding, $"{profile.DisplayName} <{creatureId}> conceived successfully! Native pregnancy initiated.");
            }
            else
            {
                int newLP = procreation.GetLovePoints();
                if (newLP > oldLovePoints)
                {
                    SubsystemLogger.LogInfo(Subsystem.Breeding, $"{profile.DisplayName} <{creatureId}> mated with partner; love points {oldLovePoints} -> {newLP}/{procreation.m_requiredLovePoints}.");
                }
            }
        }
    }
}
