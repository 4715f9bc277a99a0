/*
 * Applies offspring settings to each egg when its Start runs, only when the mod and its offspring
 * feature are both enabled; the grow-update prefix applies them again on each update.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Subsystems.Offspring;

namespace TameCraft.Patches
{
    [HarmonyPatch(typeof(EggGrow), "Start")]
    public static class EggGrowStartPatch
    {
        [HarmonyPostfix]
        public static void Postfix(EggGrow __instance)
        {
            if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value) return;
            if (__instance == null) return;

            OffspringSubsystem.ConfigureEggGrow(__instance);
        }
    }
}
