/*
 * Records the inputs and outcome of one offspring genetics roll as a mutable set of properties.
 * String members start as empty strings rather than null, and numeric and boolean members start at
 * their defaults until a caller fills them in.
 */
namespace TameCraft.Subsystems.Genetics
{
    public class GeneticsState
    {
        public int MotherStar { get; set; }
        public int SireStar { get; set; }
        public string MotherZdoId { get; set; } = string.Empty;
        public string SireZdoId { get; set; } = string.Empty;
        public TameCraft.Configuration.StarInheritanceMode InheritanceMode { get; set; }
        public float MotherWeight { get; set; }
        public float SireWeight { get; set; }
        public float InheritanceRoll { get; set; }
        public int InheritedStar { get; set; }
        public string SelectedParent { get; set; } = string.Empty;
        public bool MutationEnabled { get; set; }
        public float MutationChance { get; set; }
        public float MutationRoll { get; set; }
        public bool MutationTriggered { get; set; }
        public int MutationDelta { get; set; }
        public int MutatedStar { get; set; }
        /// <summary>
        /// OnEggLaid stores FinalGeneticStar in the egg's metadata. It uses FinalVisibleLevel only
        /// as the egg quality, after clamping it to 1..3.
        /// </summary>
        public int FinalGeneticStar { get; set; }
        public int FinalVisibleLevel { get; set; }
        public int Generation { get; set; }
        public string GeneticTraits { get; set; } = string.Empty;

        public GeneticsState()
        {
        }
    }
}
