using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Breeding;

namespace TameCraft.Patches
{
    /// <summary>
    /// Procreation.Awake patch to initialize modded breeding parameters at spawn,
    /// overriding hardcoded vanilla defaults from inspected values.
    /// </summary>
    [HarmonyPatch(typeof(Procreation), "Awake")]
    public static class ProcreationAwakePatch
    {
        /// <summary>
        /// This is a prefix, so the modded breeding configuration is in place before vanilla Awake
        /// runs. It applies only to registered creatures with an enabled profile.
        /// </summary>
        [HarmonyPrefix]
        public static void Prefix(Procreation __instance)
        {
            if (__instance == null) return;
            if (!ModConfig.Enabled.Value || !ModConfig.Breeding.Enabled.Value) return;

            if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
            {
                BreedingSubsystem.ConfigureCreature(__instance, profile);
            }
        }
    }
}
