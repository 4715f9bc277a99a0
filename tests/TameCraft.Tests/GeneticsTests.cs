/*
 * Tests for star inheritance: how offspring stars come from the parents' stars under each
 * inheritance mode, through mutation and through the fallback when the sire can't be found, and
 * how a creature's stored genetic state is created and read back. Most tests call the
 * GeneticsSubsystem methods directly, with a freshly tamed boar's state as the mother and the live
 * ModConfig.Genetics entries as settings. The entries are changed in code after Start, so one
 * world can check several settings in turn.
 */
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Genetics;
using Xunit;

namespace TameCraft.Tests
{
    public class GeneticsTests : FarmTest
    {
        /// <summary>
        /// Each row is mode, mother weight, mother star, sire star and expected star; with a mother
        /// star of 0 and a sire star of 2, a weight of 100 on the mother gives 0 and a weight of 0
        /// gives 2.
        /// </summary>
        [Theory]
        [InlineData(StarInheritanceMode.Weighted, 100f, 0, 2, 0)]
        [InlineData(StarInheritanceMode.Weighted, 0f, 0, 2, 2)]
        [InlineData(StarInheritanceMode.HigherParent, 50f, 0, 2, 2)]
        [InlineData(StarInheritanceMode.LowerParent, 50f, 1, 2, 1)]
        [InlineData(StarInheritanceMode.Vanilla, 50f, 0, 2, 0)]
        public void InheritanceModes_PickTheirParentsStar(StarInheritanceMode mode, float motherWeight, int motherStar, int sireStar, int star)
        {
            Start();
            // These entries are set after Start has loaded the game, so the inheritance calls
            // below read the new values.
            ModConfig.Genetics.StarInheritanceModeEntry.Value = mode;
            ModConfig.Genetics.MotherWeightEntry.Value = motherWeight;
            // The sire's weight is the rest of 100, so both weights always add up to 100.
            ModConfig.Genetics.SireWeightEntry.Value = 100f - motherWeight;

            GeneticsState genetics = Inherit(motherStar, sireStar);

            Assert.Equal(star, genetics.FinalGeneticStar);
            // The visible level is expected to be one more than the genetic star, e.g. star 2
            // shows as level 3.
            Assert.Equal(star + 1, genetics.FinalVisibleLevel);
            Assert.Equal(1, genetics.Generation);
        }

        [Fact]
        public void Mutation_MovesTheStarInItsDirection_AndNeverPastTheCapOrTwoStars()
        {
            // A mutation chance of 1 makes every inheritance mutate, so each result shows only the
            // direction and the caps.
            Start("[Genetics]\nStarInheritanceMode = Vanilla\nMutationEnabled = true\nMutationChance = 1\n");

            // With the default direction, two 0-star parents give 1, while two 2-star parents stay
            // at 2.
            Assert.Equal(1, Inherit(0, 0).FinalGeneticStar);
            Assert.Equal(2, Inherit(2, 2).FinalGeneticStar);
            ModConfig.Genetics.MutationMaxStarEntry.Value = 1;
            // With the cap lowered to 1, a mutation from 1 is expected to stay at 1.
            Assert.Equal(1, Inherit(1, 1).FinalGeneticStar);

            ModConfig.Genetics.MutationMaxStarEntry.Value = 2;
            ModConfig.Genetics.MutationDirectionEntry.Value = MutationDirection.Bidirectional;
            GeneticsState genetics = Inherit(1, 1);
            Assert.True(genetics.MutationTriggered);
            // Either way the final star is the parents' shared star plus the reported delta.
            Assert.Equal(1 + genetics.MutationDelta, genetics.FinalGeneticStar);
            Assert.Contains(genetics.MutationDelta, new[] { -1, 1 });
        }

        [Theory]
        [InlineData(GeneticsParentResolutionFallback.FallbackToMother, 2, 2)]
        [InlineData(GeneticsParentResolutionFallback.FallbackToLowerParent, 0, 2)]
        [InlineData(GeneticsParentResolutionFallback.AbortInheritance, 0, 0)]
        public void UnresolvedSire_FollowsTheConfiguredFallback(GeneticsParentResolutionFallback fallback, int sireStar, int star)
        {
            Start($"[Genetics]\nStarInheritanceMode = HigherParent\nParentResolutionFallback = {fallback}\n");
            // A level 3 tamed boar has a genetic star of 2, which becomes the mother's star below.
            CreatureState mother = State(Tamed("Boar", level: 3));
            // No loaded creature has this id, so the sire can't be resolved and the configured
            // fallback decides its star.
            mother.ParentId = "1:999";

            GeneticsSubsystem.ResolveParentStars(mother, ModConfig.Genetics, out int motherStar, out int resolvedSire, out string sireId, out bool fellBack);
            GeneticsState genetics = GeneticsSubsystem.DetermineOffspringGenetics(mother, motherStar, resolvedSire, sireId, fellBack, ModConfig.Genetics);

            Assert.True(fellBack);
            // FallbackToMother copies the mother's 2 as the sire's star; the other fallbacks leave
            // 0. Under HigherParent that gives 2 for the first two, while AbortInheritance yields
            // 0.
            Assert.Equal((2, sireStar), (motherStar, resolvedSire));
            Assert.Equal(star, genetics.FinalGeneticStar);
        }

        [Fact]
        public void CreatureLoadedWithoutGeneticData_GetsItsStarsFromItsLevel_OthersKeepTheirs()
        {
            Start();
            // No genetic key is set in the ZDO, so the star is taken from the saved level, 3 − 1 =
            // 2, and this is logged.
            string log = CaptureLog(() => Load("Boar", level: 3));
            ZDO bred = ZDOMan.instance!.CreateNewZDO();
            bred.Set(ZDOVars.s_level, 3);
            // A stored genetic star takes precedence over the level: this boar shows level 3 but
            // keeps star 1.
            bred.Set(ZDOKeys.GeneticStarLevelHash, 1);
            Character stored = World.Load("Boar", bred, 10f).GetComponent<Character>()!;

            Assert.Contains("Legacy creature initialized from vanilla star level: 2★", log);
            Assert.Equal(1, State(stored).GeneticStarLevel);
        }

        [Fact]
        public void CreatureState_IsInitialisedOnce_AndReadBackWhenTheCreatureWakesAgain()
        {
            Start();
            Character boar = Spawn("Boar");
            CreatureState state = State(boar);
            Assert.Equal(PersistenceSystem.CurrentStateVersion, state.StateVersion);
            (state.Affection, state.Generation, state.MotherId) = (7, 2, "1:40");

            ZDO saved = boar.GetComponent<ZNetView>()!.GetZDO();
            UnityEngine.Object.Destroy(boar.gameObject);
            CreatureState reloaded = State(World.Load("Boar", saved, 0f).GetComponent<Character>()!);

            // The reloaded creature gets a new state object, so the values must have passed
            // through the ZDO.
            Assert.NotSame(state, reloaded);
            Assert.Equal((1, 7, 2, "1:40"), (reloaded.StateVersion, reloaded.Affection, reloaded.Generation, reloaded.MotherId));

            var player = new UnityEngine.GameObject("Player");
            player.AddComponent<ZNetView>();
            // A player's Humanoid is not a tameable creature, so no state is found for it.
            Assert.False(PersistenceSystem.TryGetState(player.AddComponent<Humanoid>(), out _));
        }

        /// <summary>
        /// Uses a fresh tamed boar's state as the mother with a fixed sire id, reported as resolved
        /// without fallback.
        /// </summary>
        private GeneticsState Inherit(int motherStar, int sireStar)
        {
            CreatureState mother = State(Tamed("Boar"));
            return GeneticsSubsystem.DetermineOffspringGenetics(mother, motherStar, sireStar, "1:2", false, ModConfig.Genetics);
        }
    }
}
