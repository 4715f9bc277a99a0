/*
 * Wraps each procreation tick of enabled registered creatures. The prefix records love points and
 * pregnancy before vanilla runs, applies breeding settings again and syncs the pregnancy flags.
 * While the creature is pregnant, it arms the shared mother context so that the Character and
 * ItemDrop Awake postfixes capture the newborn or the egg. Otherwise it can skip vanilla when the
 * breeding eligibility check fails. The postfix compares pregnancy before and after the tick to
 * detect birth or conception, routes a birth to offspring or egg handling and sends any other tick
 * to breeding bookkeeping. It always clears the mother context.
 */
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Breeding;
using TameCraft.Subsystems.Offspring;
using TameCraft.Subsystems.Pregnancy;

namespace TameCraft.Patches
{
    /// <summary>
    /// Procreation.Procreate postfix to log gestation progress and execute offspring attribute
    /// inheritance after offspring has been instantiated.
    /// </summary>
    [HarmonyPatch(typeof(Procreation), "Procreate")]
    public static class ProcreationProcreatePatch
    {
        [HarmonyPrefix]
        public static bool Prefix(Procreation __instance, out (int LovePoints, bool WasPregnant) __state)
        {
            // These defaults reach the postfix only for a null instance; the real values are read
            // before the config checks, so they are recorded even when the mod is off.
            __state = (0, false);

            if (__instance == null) return true;

            // Capture pre-state
            __state = (__instance.GetLovePoints(), BreedingSubsystem.IsPregnant(__instance));

            if (!ModConfig.Enabled.Value || !ModConfig.Breeding.Enabled.Value) return true;

            if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
            {
                // Settings are applied on every tick, not only at Awake.
                BreedingSubsystem.ConfigureCreature(__instance, profile);

                // Synchronize pregnancy flags from ZDO
                PregnancySubsystem.SynchronizeState(__instance, profile);

                // If the creature is actively carrying pregnancy, trace gestation progress
                if (BreedingSubsystem.IsPregnant(__instance))
                {
                    if (ModConfig.DebugLogging.Value)
                    {
                        PregnancySubsystem.LogGestationProgress(__instance, profile);
                    }
                    
                    // Arm mother tracking context for spawn capture
                    OffspringContext.ActiveMother = __instance.GetComponent<Character>();
                    // Both slots are cleared because the Awake postfixes fill only empty slots;
                    // this way the first Character or ItemDrop that wakes during vanilla's spawn
                    // is taken.
                    OffspringContext.CapturedNewborn = null;
                    OffspringContext.CapturedEgg = null;

                    // Pregnant creatures always continue to vanilla; the eligibility check below
                    // applies only to creatures that are not pregnant.
                    return true;
                }

                if (!BreedingSubsystem.CheckBreedingEligibility(__instance, profile))
                {
                    // Skipping the original still lets the Harmony postfix run; with no pregnancy
                    // before or after the tick, it takes the bookkeeping branch.
                    return false; // Skip vanilla progression
                }
            }

            return true;
        }

        [HarmonyPostfix]
        public static void Postfix(Procreation __instance, (int LovePoints, bool WasPregnant) __state)
        {
            try
            {
                if (__instance == null) return;
                if (!ModConfig.Enabled.Value || !ModConfig.Breeding.Enabled.Value) return;

                if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
                {
                    // Birth and conception are inferred only from the change in the flag across
                    // this tick; for example, true before and false after counts as a birth.
                    bool wasPregnant = __state.WasPregnant;
                    bool isPregnant = BreedingSubsystem.IsPregnant(__instance);

                    if (wasPregnant && !isPregnant)
                    {
                        // Birth detected!
                        PregnancySubsystem.OnBirthDetected(__instance, profile);

                        // Claim offspring processing
                        Character mother = __instance.GetComponent<Character>();
                        Character captured = OffspringContext.CapturedNewborn;

                        // Egg layers skip the newborn fallback and so fall to the egg branch; a
                        // captured Character is still treated as a live birth for either kind of
                        // creature.
                        if (captured == null && !profile.IsEggLayer)
                        {
                            captured = OffspringSubsystem.ResolveFallbackNewborn(__instance, profile);
                        }

                        if (captured != null)
                        {
                            OffspringSubsystem.OnOffspringBorn(captured, mother);
                        }
                        else if (profile.IsEggLayer)
                        {
                            ItemDrop egg = OffspringContext.CapturedEgg;
                            if (egg == null)
                            {
                                // Used only when no ItemDrop woke during vanilla's spawn.
                                egg = OffspringSubsystem.ResolveFallbackEgg(__instance, profile);
                            }
                            if (egg != null)
                            {
                                OffspringSubsystem.OnEggLaid(egg, mother);
                            }
                        }
                    }
                    else if (!wasPregnant && isPregnant)
                    {
                        // Conception detected!
                        PregnancySubsystem.OnConceptionDetected(__instance, profile);
                    }
                    else
                    {
                        // Covers ticks with no change in pregnancy, including those where the
                        // prefix skipped vanilla, and passes the love points recorded before the
                        // tick.
                        BreedingSubsystem.OnProcreationCompleted(
                            __instance, 
                            profile, 
                            __state.LovePoints,
                            __state.WasPregnant
                        );
                    }
                }
            }
            finally
            {
                // Cleared in finally so that a Character or ItemDrop woken later is not credited
                // to this mother.
                OffspringContext.ActiveMother = null;
                OffspringContext.CapturedNewborn = null;
                OffspringContext.CapturedEgg = null;
            }
        }
    }
}
