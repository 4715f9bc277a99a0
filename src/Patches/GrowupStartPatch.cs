/*
 * Applies offspring growth settings to each juvenile when its Start runs, only when the mod and
 * its offspring feature are both enabled.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Subsystems.Offspring;

namespace TameCraft.Patches
{
    [HarmonyPatch(typeof(Growup), "Start")]
    public static class GrowupStartPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Growup __instance)
        {
            if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value) return;
            if (__instance == null) return;

            OffspringSubsystem.ConfigureGrowup(__instance);
        }
    }
}
