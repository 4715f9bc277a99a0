namespace TameCraft.Subsystems.Affection
{
    /// <summary>
    /// Affection tiers in rising order, reached at the Affection thresholds.
    /// </summary>
    public enum AffectionTier
    {
        Distant,
        Neutral,
        Bonded,
        Devoted
    }
}
