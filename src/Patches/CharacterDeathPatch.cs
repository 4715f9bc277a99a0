using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Subsystems.Pregnancy;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// Character death patch for resolving gestating mother creatures.
    /// Prevents unborn offspring loss in pregnancy ledger when a pregnant mother is slain.
    /// </summary>
    [HarmonyPatch(typeof(Character), "OnDeath")]
    public static class CharacterDeathPatch
    {
        /// <summary>
        /// Runs after vanilla death handling and does nothing while the mod is disabled.
        /// </summary>
        [HarmonyPostfix]
        public static void Postfix(Character __instance)
        {
            if (__instance == null || !ModConfig.Enabled.Value) return;

            PregnancySubsystem.OnMotherDeath(__instance);
        }
    }
}
