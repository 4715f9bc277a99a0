/*
 * Per-thread holders for the creatures, eggs and juvenile data involved in a birth, maturity or
 * hatching step, plus a snapshot type carrying a juvenile's parent ids, generation, affection and
 * genetic values. Because each field is [ThreadStatic], every thread sees its own copy.
 */
using System;
using TameCraft.Core;

namespace TameCraft.Subsystems.Offspring
{
    public class JuvenileSnapshot
    {
        public string ZdoId { get; set; } = string.Empty;
        public string MotherId { get; set; } = string.Empty;
        public string ParentId { get; set; } = string.Empty;
        public int Generation { get; set; }
        public int Affection { get; set; }
        public string GeneticTraits { get; set; } = string.Empty;
        public int GeneticStarLevel { get; set; }
        public int GeneticGeneration { get; set; }
        public CreatureProfile? Profile { get; set; }
    }

    public static class OffspringContext
    {
        [ThreadStatic]
        public static Character? ActiveMother;

        [ThreadStatic]
        public static Character? CapturedNewborn;

        [ThreadStatic]
        public static CreatureState? ActiveMaturingJuvenile;

        [ThreadStatic]
        public static JuvenileSnapshot? ActiveJuvenileSnapshot;

        [ThreadStatic]
        public static Character? CapturedAdult;

        [ThreadStatic]
        public static ItemDrop? CapturedEgg;

        [ThreadStatic]
        public static EggGrow? ActiveEgg;

        [ThreadStatic]
        public static Character? CapturedHatchedNewborn;

        /// <summary>
        /// Only the four Active fields are checked, so a set Captured field alone does not count as
        /// being in a transition.
        /// </summary>
        public static bool IsInBirthOrMaturityTransition =>
            ActiveMother != null ||
            ActiveMaturingJuvenile != null ||
            ActiveJuvenileSnapshot != null ||
            ActiveEgg != null;
    }
}
