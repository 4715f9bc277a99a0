/*
 * Forwards each item that an enabled registered creature's Tameable has consumed to taming
 * handling, together with the creature's profile, after the vanilla consumption logic has run.
 * Creatures without an enabled profile, or with the mod or taming turned off, get only vanilla
 * behavior.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Taming;

namespace TameCraft.Patches
{
    /// <summary>
    /// Tameable.OnConsumedItem postfix to hook into item feeding state changes.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "OnConsumedItem")]
    public static class TameableOnConsumedItemPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Tameable __instance, ItemDrop item)
        {
            if (__instance == null || !ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value) return;

            if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
            {
                TamingSubsystem.OnFeedAccepted(__instance, profile, item);
            }
        }
    }
}
