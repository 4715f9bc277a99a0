/*
 * Hashes of the keys under which TameCraft keeps its per-object state in a ZDO. Each hash is
 * computed once, when the class is first used.
 */
namespace TameCraft.Core
{
    /// <summary>
    /// ZDO keys of the TameCraft state stored on each creature and egg, hashed as Valheim hashes its own keys.
    /// </summary>
    public static class ZDOKeys
    {
        public static readonly int StateVersionHash = "TameCraft_StateVersion".GetStableHashCode();
        public static readonly int AffectionHash = "TameCraft_Affection".GetStableHashCode();
        public static readonly int IsPregnantHash = "TameCraft_IsPregnant".GetStableHashCode();
        public static readonly int PregnancyStartHash = "TameCraft_PregnancyStart".GetStableHashCode();
        public static readonly int PregnancyDurationHash = "TameCraft_PregnancyDuration".GetStableHashCode();
        public static readonly int ParentIdHash = "TameCraft_ParentId".GetStableHashCode();
        public static readonly int MotherIdHash = "TameCraft_MotherId".GetStableHashCode();
        public static readonly int GenerationHash = "TameCraft_Generation".GetStableHashCode();
        public static readonly int LastPetTimeHash = "TameCraft_LastPetTime".GetStableHashCode();
        /// <summary>
        /// Key strings need not match field names, as here. Changing a string changes its hash, and
        /// values saved under the old key are then no longer found.
        /// </summary>
        public static readonly int GeneticStarLevelHash = "TameCraft_GeneticStar".GetStableHashCode();
        public static readonly int GeneticGenerationHash = "TameCraft_GeneticGen".GetStableHashCode();
        public static readonly int GeneticTraitsHash = "TameCraft_GeneticTraits".GetStableHashCode();
    }
}
