/*
 * Harmony postfix on Tameable.Interact that turns a successful single press on a tamed creature
 * into a petting event. It filters out held or alternate presses, disabled switches, untamed or
 * ridden creatures, creatures without an enabled profile, and juveniles that are not allowed to be
 * petted, then passes the creature, profile and user to AffectionSubsystem.OnPetInteraction.
 */
using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Affection;
using UnityEngine;

namespace TameCraft.Patches
{
    [HarmonyPatch(typeof(Tameable), nameof(Tameable.Interact))]
    public static class TameableInteractPatch
    {
        [HarmonyPostfix]
        public static void Postfix(
            Tameable __instance,
            Humanoid user,
            bool hold,
            bool alt,
            bool __result)
        {
            // __result is the return value of the native Interact, so petting only counts when the
            // vanilla interaction itself succeeded.
            if (!__result) return;
            if (__instance == null || user == null) return;

            if (hold) return;
            if (alt) return;

            if (!ModConfig.Enabled.Value || !ModConfig.Affection.Enabled.Value || !ModConfig.Affection.PettingAffectionEnabled.Value)
                return;

            if (!__instance.IsTamed()) return;

            if (__instance.HaveRider()) return;

            if (!CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) || profile == null || !profile.Enabled)
                return;

            if (__instance.GetComponent<Growup>() != null)
            {
                // A Growup component marks a juvenile. A per-prefab override, when present,
                // replaces the global juvenile petting setting.
                bool allowedWhileJuvenile = ModConfig.Offspring.Advanced.TryGetJuvenilePettingAllowedOverride(profile.PrefabName, out bool petOverride)
                    ? petOverride
                    : ModConfig.Offspring.JuvenilePettingAllowed.Value;

                if (!allowedWhileJuvenile)
                    return;
            }

            AffectionSubsystem.OnPetInteraction(__instance, profile, user);
        }
    }
}
