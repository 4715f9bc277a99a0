/*
 * After each AI update of an enabled registered creature, runs the game's private item-consumption
 * step an extra time. This happens only when the creature is alerted and hungry and taming while
 * alerted is allowed for its prefab. The extra call comes in addition to whatever vanilla's own
 * update did in that frame.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Taming;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// MonsterAI.UpdateAI patch to force feeding alerted creatures when AllowTamingWhileAlerted is true.
    /// This postfix runs UpdateConsumeItem manually for a hungry, alerted creature.
    /// </summary>
    [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
    public static class MonsterAIUpdateAIPatch
    {
        /// <summary>
        /// Bound once, when the class is first used, to the private UpdateConsumeItem, so per-frame
        /// calls need no reflection lookup.
        /// </summary>
        private static readonly System.Func<MonsterAI, Humanoid, float, bool> s_updateConsumeItem =
            AccessTools.MethodDelegate<System.Func<MonsterAI, Humanoid, float, bool>>(
                AccessTools.Method(typeof(MonsterAI), "UpdateConsumeItem"));

        [HarmonyPostfix]
        public static void Postfix(MonsterAI __instance, float dt)
        {
            if (__instance == null || !ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value) return;

            if (!CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) || profile == null || !profile.Enabled)
            {
                return;
            }

            // A per-prefab override, when present, wins over the global setting; for example,
            // global true with an override of false for a prefab disables the extra feeding for
            // that prefab.
            bool isOverridden = ModConfig.Taming.Advanced.TryGetAllowTamingWhileAlertedOverride(profile.PrefabName, out var overrideVal);
            bool allowWhileAlerted = isOverridden ? overrideVal : ModConfig.Taming.AllowTamingWhileAlerted.Value;
            if (!allowWhileAlerted)
            {
                return;
            }

            if (__instance.IsAlerted())
            {
                Tameable tameable = __instance.GetComponent<Tameable>();
                if (tameable != null && tameable.IsHungry())
                {
                    // Force item consumption even if alerted!
                    Humanoid humanoid = __instance.GetComponent<Humanoid>();
                    if (humanoid != null)
                    {
                        // The boolean result is discarded; the call passes this frame's dt.
                        s_updateConsumeItem?.Invoke(__instance, humanoid, dt);
                    }
                }
            }
        }
    }
}
