/*
 * Takes over the taming update for enabled registered creatures whose prefab allows taming while
 * alerted or ignores hunger; in all other cases vanilla runs unchanged. When it takes over, only
 * the owner of the networked object acts. An untamed creature that passes the hunger and alert
 * checks has its despawn and event flags cleared and its remaining taming time cut by 3. It is
 * tamed once that time reaches zero; otherwise the soothe effect plays. Vanilla is skipped on
 * every takeover path.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Taming;
using UnityEngine;
using TameCraft.Common;

namespace TameCraft.Patches
{
    /// <summary>
    /// Tameable.TamingUpdate patch to override the vanilla taming rules.
    /// When taming while alerted is allowed or hunger is ignored for a creature,
    /// this prefix replaces the vanilla update, allowing a player to tame an alerted creature.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "TamingUpdate")]
    public static class TameableTamingUpdatePatch
    {
        /// <summary>
        /// Private Tameable methods are bound once as delegates, and each one is null-checked where
        /// it is called.
        /// </summary>
        private static readonly System.Action<Tameable, float> s_decreaseRemainingTime =
            AccessTools.MethodDelegate<System.Action<Tameable, float>>(
                AccessTools.Method(typeof(Tameable), "DecreaseRemainingTime"));

        private static readonly System.Func<Tameable, float> s_getRemainingTime =
            AccessTools.MethodDelegate<System.Func<Tameable, float>>(
                AccessTools.Method(typeof(Tameable), "GetRemainingTime"));

        private static readonly System.Action<Tameable> s_tame =
            AccessTools.MethodDelegate<System.Action<Tameable>>(
                AccessTools.Method(typeof(Tameable), "Tame"));

        [HarmonyPrefix]
        public static bool Prefix(Tameable __instance)
        {
            if (!ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value) return true;

            if (!CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) || profile == null || !profile.Enabled)
            {
                return true;
            }

            // Settings are applied before the rule checks, on every update this prefix handles.
            TamingSubsystem.ConfigureCreature(__instance, profile);

            bool isOverridden = ModConfig.Taming.Advanced.TryGetAllowTamingWhileAlertedOverride(profile.PrefabName, out var overrideVal);
            bool allowWhileAlerted = isOverridden ? overrideVal : ModConfig.Taming.AllowTamingWhileAlerted.Value;
            bool ignoreHunger = ModConfig.Taming.Advanced.IsHungerIgnored(profile.PrefabName);

            // With neither rule relaxed for the prefab, vanilla keeps full control.
            if (!allowWhileAlerted && !ignoreHunger)
            {
                return true;
            }

            ZNetView nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid() || !nview.IsOwner())
            {
                // Returning false also skips vanilla, so a non-owner does nothing in this update.
                return false;
            }

            if (__instance.IsTamed())
            {
                return false;
            }

            // If creature is hungry and we do NOT ignore hunger, do not progress taming (vanilla behavior)
            if (__instance.IsHungry() && !ignoreHunger)
            {
                return false;
            }

            MonsterAI monsterAI = __instance.GetComponent<MonsterAI>();
            // This matters only when hunger is ignored but alerts are not allowed; a creature with
            // no MonsterAI passes the check.
            if (!allowWhileAlerted && monsterAI != null && monsterAI.IsAlerted())
            {
                return false;
            }

            // Manually execute vanilla actions without using late-bound DynamicMethod.Invoke
            monsterAI?.SetDespawnInDay(false);
            monsterAI?.SetEventCreature(false);

            if (s_decreaseRemainingTime != null)
            {
                // Each update removes a fixed 3 from the remaining time; for example, 1800
                // remaining needs 600 more updates before taming completes.
                s_decreaseRemainingTime(__instance, 3f);
            }

            // If the getter is unbound, the remaining time reads as 0 and the creature is tamed in
            // this update.
            float remainingTime = s_getRemainingTime != null ? s_getRemainingTime(__instance) : 0f;
            if (remainingTime <= 0f)
            {
                // Completed! Tame it
                if (s_tame != null)
                {
                    s_tame(__instance);
                }
                Common.SubsystemLogger.LogDebug(Subsystem.Taming, $"{profile.DisplayName} completed taming!");
            }
            else
            {
                // Play spawn/soothe effect feedback
                __instance.m_sootheEffect?.Create(
                    __instance.transform.position, 
                    __instance.transform.rotation, 
                    null, 
                    1f
                );
            }

            // Vanilla is skipped on all takeover paths, including the one that completes taming.
            return false; // Skip vanilla TamingUpdate
        }
    }
}
