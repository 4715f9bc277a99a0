/*
 * Tracks a creature's gestation in its persisted CreatureState alongside the game's native
 * Procreation component. At conception it records the network time, the component's pregnancy
 * duration and a sire id found by scanning nearby creatures of the same prefab. Birth and the
 * mother's death clear those fields. SynchronizeState reconciles them with the native pregnant
 * value stored in the ZDO, for example after a load. Each method that writes state first returns
 * unless the state reports this client as owner.
 */
using System;
using System.Linq;
using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;

namespace TameCraft.Subsystems.Pregnancy
{
    public static class PregnancySubsystem
    {
        /// <summary>
        /// Clamped at zero: with a start of 1000, a duration of 600 and a current time of 1300, the
        /// result is 300. It is also 0 when the creature is not pregnant, no start was recorded, or
        /// there is no network time.
        /// </summary>
        public static float GetRemainingGestationSeconds(CreatureState? state)
        {
            if (state == null || !state.IsPregnant || state.PregnancyStart <= 0)
            {
                return 0f;
            }

            if (ZNet.instance == null)
            {
                return 0f;
            }

            // Uses the same network clock that OnConceptionDetected stamps PregnancyStart with.
            double elapsed = ZNet.instance.GetTimeSeconds() - state.PregnancyStart;
            double remaining = state.PregnancyDuration - elapsed;
            return remaining > 0.0 ? (float)remaining : 0f;
        }

        public static void OnConceptionDetected(Procreation? procreation, CreatureProfile? profile)
        {
            if (procreation == null || profile == null) return;

            Character? character = procreation.GetComponent<Character>();
            if (!PersistenceSystem.TryGetState(character, out var creatureState) || creatureState == null) return;
            if (!creatureState.IsOwner) return;

            // Used only in log text; "unknown" when the state has no ZDO.
            string stableId = creatureState.ZDO?.m_uid.ToString() ?? "unknown";
            // Without ZNet the start becomes 0, which GetRemainingGestationSeconds treats as no
            // pregnancy recorded.
            long now = ZNet.instance != null ? (long)ZNet.instance.GetTimeSeconds() : 0L;

            // Use native pregnancy duration parameter
            float durationSec = procreation.m_pregnancyDuration;

            // Attempt to resolve the sire partner at the moment of conception
            string sireId = ResolveMatingPartnerId(procreation, profile);

            creatureState.IsPregnant = true;
            creatureState.PregnancyStart = now;
            creatureState.PregnancyDuration = durationSec;
            // Empty when zero or several eligible partners were found.
            creatureState.ParentId = sireId;

            string sireDisplay = string.IsNullOrEmpty(sireId) ? "<none/ambiguous>" : sireId;
            SubsystemLogger.LogInfo(Subsystem.Pregnancy, $"{profile.DisplayName} <{stableId}> conception detected. Sire={sireDisplay} Duration={durationSec:0.#}s");
        }

        public static void OnBirthDetected(Procreation? procreation, CreatureProfile? profile)
        {
            if (procreation == null || profile == null) return;

            Character? character = procreation.GetComponent<Character>();
            if (!PersistenceSystem.TryGetState(character, out var creatureState) || creatureState == null) return;
            if (!creatureState.IsOwner) return;

            string stableId = creatureState.ZDO?.m_uid.ToString() ?? "unknown";

            // Completely clean its own gestation metadata
            creatureState.IsPregnant = false;
            creatureState.PregnancyStart = 0;
            creatureState.PregnancyDuration = 0f;

            SubsystemLogger.LogInfo(Subsystem.Pregnancy, $"{profile.DisplayName} <{stableId}> birth detected. Native pregnancy completed.");
        }

        /// <summary>
        /// Unlike OnBirthDetected, this also clears ParentId. If no registry profile is found, the
        /// method returns without clearing anything, even though the profile is used only for the
        /// log name.
        /// </summary>
        public static void OnMotherDeath(Character? character)
        {
            if (character == null) return;

            if (!CreatureRegistry.TryGetProfile(character.gameObject, out var profile) || profile == null) return;
            if (!PersistenceSystem.TryGetState(character, out var state) || state == null) return;
            if (!state.IsOwner) return;

            if (state.IsPregnant)
            {
                string stableId = state.ZDO?.m_uid.ToString() ?? "unknown";
                
                // If the pregnant mother dies, cleanly clear gestation metadata so the record state stays consistent and doesn't linger in persistence
                state.IsPregnant = false;
                state.PregnancyStart = 0;
                state.PregnancyDuration = 0f;
                state.ParentId = string.Empty;

                SubsystemLogger.LogInfo(Subsystem.Pregnancy, $"Mother {profile.DisplayName} <{stableId}> died; pregnancy metadata cleared.");
            }
        }

        public static void SynchronizeState(Procreation? procreation, CreatureProfile? profile)
        {
            if (procreation == null || profile == null) return;

            Character? character = procreation.GetComponent<Character>();
            if (!PersistenceSystem.TryGetState(character, out var creatureState) || creatureState == null) return;
            if (!creatureState.IsOwner) return;

            var nview = procreation.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            // Any positive stored value counts as native pregnancy, and 0 is the default when the
            // key is absent.
            long nativePregnantTicks = nview.GetZDO().GetLong(ZDOVars.s_pregnant, 0L);
            bool isNativePregnant = nativePregnantTicks > 0;

            // Handle cases where native state is pregnant but our mod says it isn't (e.g. after save load)
            if (isNativePregnant && !creatureState.IsPregnant)
            {
                // Converts the stored tick count to whole seconds, for example 50,000,000 ticks
                // give 5. A result of zero or less falls back to the current network time.
                long startUnix = new DateTime(nativePregnantTicks).Ticks / TimeSpan.TicksPerSecond;
                if (startUnix <= 0 && ZNet.instance != null)
                {
                    startUnix = (long)ZNet.instance.GetTimeSeconds();
                }

                creatureState.IsPregnant = true;
                creatureState.PregnancyStart = startUnix;
                // The duration is taken from the component as it is now, not from any value stored
                // at conception.
                creatureState.PregnancyDuration = procreation.m_pregnancyDuration;

                SubsystemLogger.LogDebug(Subsystem.Pregnancy, $"{profile.DisplayName} <{creatureState.ZDO?.m_uid}> state restored from native ZDO.");
            }
            // Handle cases where native state is no longer pregnant but our mod still shows pregnant
            else if (!isNativePregnant && creatureState.IsPregnant)
            {
                // ParentId is left as it was, as at birth.
                creatureState.IsPregnant = false;
                creatureState.PregnancyStart = 0;
                creatureState.PregnancyDuration = 0f;
                SubsystemLogger.LogDebug(Subsystem.Pregnancy, $"{profile.DisplayName} <{creatureState.ZDO?.m_uid}> state cleared (native is not pregnant).");
            }
        }

        /// <summary>
        /// No owner check here, since this only reads state for a debug log.
        /// </summary>
        public static void LogGestationProgress(Procreation? procreation, CreatureProfile? profile)
        {
            if (procreation == null || profile == null) return;

            Character? character = procreation.GetComponent<Character>();
            if (!PersistenceSystem.TryGetState(character, out var state) || state == null) return;

            float remaining = GetRemainingGestationSeconds(state);
            string creatureId = state.ZDO?.m_uid.ToString() ?? "unknown";
            string sire = string.IsNullOrEmpty(state.ParentId) ? "<none/ambiguous>" : state.ParentId;

            SubsystemLogger.LogDebug(Subsystem.Pregnancy, $"{profile.DisplayName} <{creatureId}> gestation: {remaining:0.0}s / {state.PregnancyDuration:0.0}s remaining (Sire: {sire})");
        }

        /// <summary>
        /// Returns the partner's ZDO uid only when exactly one candidate qualifies. Otherwise it
        /// returns empty, including when that one candidate has no valid network view.
        /// </summary>
        public static string ResolveMatingPartnerId(Procreation? procreation, CreatureProfile? profile)
        {
            if (procreation == null || profile == null) return string.Empty;

            var myPos = procreation.transform.position;
            float range = procreation.m_partnerCheckRange;

            // Reconstruct native internal vanilla partner detection logic to find eligible single partners
            var candidates = new System.Collections.Generic.List<Character>();
            // A candidate is any other BaseAI object with the same prefab name (ignoring case),
            // within m_partnerCheckRange, with a living Character. Objects without a Procreation
            // component are not filtered out by readiness.
            var instances = BaseAI.BaseAIInstances;
            if (instances != null)
            {
                foreach (var ai in instances)
                {
                    if (ai == null) continue;
                    if (ai.gameObject == procreation.gameObject) continue;
                    if (!string.Equals(Utils.GetPrefabName(ai.gameObject), profile.PrefabName, StringComparison.OrdinalIgnoreCase)) continue;
                    if (UnityEngine.Vector3.Distance(myPos, ai.transform.position) > range) continue;

                    var otherProcreation = ai.GetComponent<Procreation>();
                    if (otherProcreation != null && !otherProcreation.ReadyForProcreation()) continue;

                    var otherCharacter = ai.GetComponent<Character>();
                    if (otherCharacter != null && !otherCharacter.IsDead())
                    {
                        candidates.Add(otherCharacter);
                    }
                }
            }

            if (candidates.Count == 1)
            {
                var nview = candidates[0].GetComponent<ZNetView>();
                if (nview != null && nview.IsValid())
                {
                    return nview.GetZDO()?.m_uid.ToString() ?? string.Empty;
                }
            }
            else if (candidates.Count > 1)
            {
                SubsystemLogger.LogDebug(Subsystem.Pregnancy, $"Ambiguous sire detection for {profile.DisplayName}: {candidates.Count} eligible partners within {range}m. Leaving ParentId empty to prevent incorrect lineage.");
            }

            return string.Empty;
        }
    }
}
