/*
 * Carries a juvenile's persisted identity across the growth update that replaces it with an adult.
 * The prefix runs only on the owning instance and checks whether the juvenile's age exceeds its
 * grow time. If so, it snapshots the juvenile's stored state and puts that state in the shared
 * offspring context. It also clears the adult slot, so the Character Awake postfix captures the
 * spawned adult. The postfix passes the snapshot and the adult, captured or found by profile, to
 * adulthood handling, and always clears the context. The state tuple carries the prefix's result
 * into the postfix.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Offspring;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// Growup.GrowUpdate patch to detect when a juvenile creature is ready to mature
    /// into an adult, capture its affection/identity state, and coordinate adulthood completion.
    /// </summary>
    [HarmonyPatch(typeof(Growup), "GrowUpdate")]
    public static class GrowupGrowUpdatePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Growup __instance, out (bool WasMaturing, JuvenileSnapshot Snapshot) __state)
        {
            // Default state meaning nothing is armed; every early return below leaves the postfix
            // with nothing to hand over.
            __state = (false, null);

            if (__instance == null) return true;
            if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value) return true;

            // Only execute on server/owner instance
            ZNetView nview = __instance.GetComponent<ZNetView>();
            // Non-owners and invalid network objects run vanilla with no capture armed.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return true;

            BaseAI baseAI = __instance.GetComponent<BaseAI>();
            if (baseAI == null) return true;

            // Age is the time since spawn that the AI reports; for example, with m_growTime 3000
            // and 3000.5 s elapsed, the juvenile counts as maturing in this update.
            System.TimeSpan lifeTime = baseAI.GetTimeSinceSpawned();

            // Record state before maturation begins
            if (lifeTime.TotalSeconds > __instance.m_growTime)
            {
                CreatureState state = PersistenceSystem.TryGetState(__instance.GetComponent<Character>(), out var s) ? s : null;
                JuvenileSnapshot snapshot = null;
                // Without a valid stored state the snapshot stays null, so the postfix skips
                // adulthood handling even if an adult gets captured.
                if (state != null && state.IsValid)
                {
                    // The fields are read into the snapshot before the vanilla update runs, and
                    // the postfix uses only the snapshot, never the juvenile's state object.
                    snapshot = new JuvenileSnapshot
                    {
                        ZdoId = state.ZDO?.m_uid.ToString() ?? "unknown",
                        Generation = state.Generation,
                        Affection = state.Affection,
                        MotherId = state.MotherId,
                        ParentId = state.ParentId,
                        GeneticStarLevel = state.GeneticStarLevel,
                        GeneticGeneration = state.GeneticGeneration,
                        GeneticTraits = state.GeneticTraits,
                        Profile = state.Profile
                    };
                }

                __state = (true, snapshot);
                // A non-null value here makes the Character Awake postfix store the next woken
                // Character as the adult, unless a mother is also armed, because that case is
                // checked first.
                OffspringContext.ActiveMaturingJuvenile = state;
                OffspringContext.ActiveJuvenileSnapshot = snapshot;
                // Awake fills this slot only when it is empty, so it must be cleared before
                // vanilla spawns the adult.
                OffspringContext.CapturedAdult = null;

                string zdoId = snapshot?.ZdoId ?? state?.ZDO?.m_uid.ToString() ?? "unknown";
                Common.SubsystemLogger.LogDebug(
                    Common.Subsystem.Offspring,
                    $"[Offspring] Juvenile <{zdoId}> ready to mature ({lifeTime.TotalSeconds:F1}s > {__instance.m_growTime:F1}s). Arming adult capture...");
            }
            else if (ModConfig.DebugLogging.Value)
            {
                // Runs only while age is at or below grow time; for example, grow time 3000 with
                // 1200 s elapsed logs 1800.0 s remaining.
                float remainingTime = Mathf.Max(0f, __instance.m_growTime - (float)lifeTime.TotalSeconds);
                string zdoId = nview.GetZDO()?.m_uid.ToString() ?? "unknown";
                Common.SubsystemLogger.LogDebug(
                    Common.Subsystem.Offspring,
                    $"[Offspring] Growth update: {__instance.gameObject.name} <{zdoId}>: {remainingTime:F1}s / {__instance.m_growTime:F1}s remaining.");
            }

            // The prefix never skips the vanilla update; it only observes it and arms capture.
            return true;
        }

        [HarmonyPostfix]
        public static void Postfix(Growup __instance, (bool WasMaturing, JuvenileSnapshot Snapshot) __state)
        {
            try
            {
                if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value) return;
                // Handling needs both the maturing flag and a snapshot; the prefix leaves Snapshot
                // null when no valid state existed.
                if (__state.WasMaturing && __state.Snapshot != null)
                {
                    Character captured = OffspringContext.CapturedAdult;
                    // The fallback search runs only when Awake captured nothing and the snapshot
                    // has a profile to match against.
                    if (captured == null && __instance != null && __state.Snapshot.Profile != null)
                    {
                        captured = OffspringSubsystem.ResolveFallbackAdult(__instance, __state.Snapshot.Profile);
                    }

                    if (captured != null)
                    {
                        OffspringSubsystem.OnAdulthoodReached(__state.Snapshot, captured);
                    }
                }
            }
            finally
            {
                // Cleared in finally even if handling throws, so a later Character Awake is not
                // taken as this juvenile's adult.
                OffspringContext.ActiveMaturingJuvenile = null;
                OffspringContext.ActiveJuvenileSnapshot = null;
                OffspringContext.CapturedAdult = null;
            }
        }
    }
}
