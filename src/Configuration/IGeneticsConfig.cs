/*
 * Declares the read-only genetics settings that the global and per-creature configurations share,
 * plus the enums that select the inheritance mode, mutation direction and parent-resolution
 * fallback.
 */
namespace TameCraft.Configuration
{
    /// <summary>
    /// Genetics settings read by the GeneticsSubsystem, shared by the global and per-creature configurations.
    /// </summary>
    public interface IGeneticsConfig
    {
        bool Enabled { get; }
        StarInheritanceMode StarInheritanceMode { get; }
        bool MutationEnabled { get; }
        float MutationChance { get; }
        int MutationMaxStar { get; }
        MutationDirection MutationDirection { get; }
        GeneticsParentResolutionFallback ParentResolutionFallback { get; }

        void GetNormalizedWeights(out float normMotherWeight, out float normSireWeight);
    }

    /// <summary>
    /// Enum settings are stored in the config file by member name, so renaming a member makes a
    /// saved value fail to parse.
    /// </summary>
    public enum StarInheritanceMode
    {
        Weighted,
        HigherParent,
        LowerParent,
        Vanilla
    }

    public enum MutationDirection
    {
        PositiveOnly,
        Bidirectional
    }

    public enum GeneticsParentResolutionFallback
    {
        FallbackToMother,
        FallbackToLowerParent,
        AbortInheritance,
        UseMotherStarAndMutation
    }
}
