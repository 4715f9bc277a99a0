/*
 * Applies taming settings to each enabled registered creature right after its Tameable wakes, when
 * the mod and its taming feature are enabled; the taming-update prefix applies them again on each
 * update it handles.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Taming;

namespace TameCraft.Patches
{
    /// <summary>
    /// Tameable.Awake patch to initialize modded taming start and times on instantiation.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "Awake")]
    public static class TameableAwakePatch
    {
        [HarmonyPostfix]
        public static void Postfix(Tameable __instance)
        {
            if (__instance == null || !ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value) return;

            if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
            {
                TamingSubsystem.ConfigureCreature(__instance, profile);
            }
        }
    }
}
