using BepInEx.Logging;
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Offspring;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// Character lifecycle patches for detecting spawn and hatch completion operations.
    /// Captures newborns and juveniles during the precise window between Instantiate() and Awake().
    /// </summary>
    [HarmonyPatch(typeof(Character), "Awake")]
    public static class CharacterLifecyclePatches
    {
        /// <summary>
        /// The order of the cases matters. An armed spawn context claims the first Character that
        /// awakens inside it and returns early, so a captured newborn, adult or hatchling never
        /// reaches the persistence step below.
        /// </summary>
        [HarmonyPostfix]
        public static void AwakePostfix(Character __instance)
        {
            if (!ModConfig.Enabled.Value || __instance == null) return;

            // Case 1: Captured during Procreation.Procreate() spawn of a mammalian newborn.
            if (OffspringContext.ActiveMother != null && OffspringContext.CapturedNewborn == null)
            {
                // Only the first Awake while a mother is armed is taken. Later ones fall through
                // to the other cases.
                OffspringContext.CapturedNewborn = __instance;
                return;
            }

            // Case 2: Instantiated during Growup.GrowUpdate() triggering adult spawn.
            if (OffspringContext.ActiveMaturingJuvenile != null && OffspringContext.CapturedAdult == null)
            {
                OffspringContext.CapturedAdult = __instance;
                return;
            }

            // Case 3: Spawned during EggGrow.GrowUpdate() triggering adult hatched spawn.
            if (OffspringContext.ActiveEgg != null && OffspringContext.CapturedHatchedNewborn == null)
            {
                OffspringContext.CapturedHatchedNewborn = __instance;
                return;
            }

            // Case 4: Normal lifecycle Character loaded/spawned — Build Persistence!
            if (CreatureRegistry.TryGetProfile(__instance, out var profile) && profile != null && profile.Enabled)
            {
                // Only registered creatures with an enabled profile get persistence state.
                PersistenceSystem.OnCreatureLoaded(__instance, profile);
            }
        }
    }

    /// <summary>
    /// ItemDrop lifecycle patches for detecting egg drop instantiation.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop), "Awake")]
    public static class ItemDropLifecyclePatches
    {
        /// <summary>
        /// The first ItemDrop that awakens while a mother is armed is taken as her egg. Nothing is
        /// captured when no mother is armed.
        /// </summary>
        [HarmonyPostfix]
        public static void AwakePostfix(ItemDrop __instance)
        {
            if (!ModConfig.Enabled.Value || __instance == null) return;

            // Captured during egg-layer birth (e.g. Hen laying an egg)
            if (OffspringContext.ActiveMother != null && OffspringContext.CapturedEgg == null)
            {
                OffspringContext.CapturedEgg = __instance;
            }
        }
    }
}
