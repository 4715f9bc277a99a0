/*
 * Tracks each egg grow update so that the creature it spawns can be identified. The prefix applies
 * offspring settings and arms a shared context that names the active egg. The Character Awake
 * postfix stores the first Character that wakes while that egg is armed. The postfix hands that
 * character, or one found by a fallback search, to hatch handling, and clears the context in
 * finally so that a later Awake is not misattributed.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Subsystems.Offspring;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// EggGrow.GrowUpdate patch to detect when an egg finishes hatching
    /// and hand the hatched creature to offspring processing.
    /// </summary>
    [HarmonyPatch(typeof(EggGrow), "GrowUpdate")]
    public static class EggGrowGrowUpdatePatch
    {
        [HarmonyPrefix]
        public static void Prefix(EggGrow __instance)
        {
            if (!ModConfig.Enabled.Value || __instance == null) return;
            // The offspring toggle gates only the settings step; the egg is armed for capture
            // whenever the mod is enabled.
            if (ModConfig.Offspring.Enabled.Value)
            {
                OffspringSubsystem.ConfigureEggGrow(__instance);
            }

            OffspringContext.ActiveEgg = __instance;
            // The Awake postfix fills this slot only when it is empty, so clearing it here lets
            // the first Character woken during the vanilla update be captured.
            OffspringContext.CapturedHatchedNewborn = null;
        }

        [HarmonyPostfix]
        public static void Postfix(EggGrow __instance)
        {
            try
            {
                if (!ModConfig.Enabled.Value || __instance == null) return;

                Character captured = OffspringContext.CapturedHatchedNewborn;
                // Nothing was captured if no Character woke during this update; the fallback
                // search is tried instead.
                if (captured == null)
                {
                    captured = OffspringSubsystem.ResolveFallbackHatchedNewborn(__instance);
                }

                if (captured != null)
                {
                    OffspringSubsystem.OnEggHatched(captured, __instance);
                }
            }
            finally
            {
                OffspringContext.ActiveEgg = null;
                OffspringContext.CapturedHatchedNewborn = null;
            }
        }
    }
}
