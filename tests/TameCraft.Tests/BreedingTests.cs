/*
 * Drives breeding through the game's Procreation component on tamed creatures placed along the x
 * axis, with the mod set up from INI text passed to Start and the world clock moved by
 * World.Advance. Each test reads the result back through the creature's state record, the game's
 * love points and pregnancy flag, captured log text, or the Boar_piggy characters left in the
 * scene. Partners sit a couple of units apart, and a second group near x = 30 is kept away from
 * the pair at x = 0.
 */
using System.Linq;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Offspring;
using Xunit;

namespace TameCraft.Tests
{
    public class BreedingTests : FarmTest
    {
        /// <summary>
        /// With a chance of 1 and one required love point, a single Procreate call with a partner
        /// in range conceives, so most tests reach pregnancy in one step.
        /// </summary>
        private const string SureBreeding = "[Breeding]\nPregnancyChance = 1\nRequiredLovePoints = 1\n";

        [Fact]
        public void SetUp_AppliesTheMultipliersToTheVanillaBaseline_WithoutStacking()
        {
            Start("[Breeding]\nPartnerCheckRangeMultiplier = 2\nCreatureLimitMultiplier = 1.5\n");
            Procreation boar = Tamed("Boar").GetComponent<Procreation>()!;
            // Procreate runs twice before the check, so the multiplied values must stay the same
            // however often setup runs: range 6 under the 2× range multiplier and limit 8 under
            // the 1.5× limit multiplier.
            boar.Procreate();
            boar.Procreate();

            Assert.Equal((15f, 30f, 0.8f, 2, 6f, 10f, 8), Settings(boar));
            // The Hen, placed away from the boar, has a pregnancy duration of 0 here as in the
            // override test.
            Assert.Equal(0f, Tamed("Hen", 20f).GetComponent<Procreation>()!.m_pregnancyDuration);
        }

        [Fact]
        public void SetUp_OverridesWin_AndBreedingDisabledForACreatureLeavesItVanilla()
        {
            // Each Boar override is set to a value no multiplier gives, so the next tuple shows
            // every field was replaced; only breeding is switched off for Hen.
            Start("[Breeding.Advanced]\nUpdateIntervalOverrides = Boar:5\nPregnancyDurationOverrides = Boar:12\n" +
                "PregnancyChanceOverrides = Boar:0.5\nRequiredLovePointsOverrides = Boar:4\nPartnerCheckRangeOverrides = Boar:6\n" +
                "EnclosureCheckRangeOverrides = Boar:20\nCreatureLimitOverrides = Boar:9\nBreedingEnabledOverrides = Hen:false\n");

            Assert.Equal((5f, 12f, 0.5f, 4, 6f, 20f, 9), Settings(Tamed("Boar").GetComponent<Procreation>()!));
            // With breeding off, the Hen keeps the game's own values, in tuple order: 30 s
            // interval, 0 duration, 0.33 chance, 3 love points, range 4, enclosure 10, limit 10.
            Assert.Equal((30f, 0f, 0.33f, 3, 4f, 10f, 10), Settings(Tamed("Hen", 20f).GetComponent<Procreation>()!));
        }

        [Fact]
        public void AffectionBelowTheThreshold_StopsProgressTowardPregnancy()
        {
            Start("[Breeding]\nPregnancyChance = 1\nRequiredLovePoints = 2\nBreedingAffectionThreshold = 5\n");
            Character sow = Tamed("Boar");
            // The second boar at x = 2 is the partner in range.
            Tamed("Boar", 2f);
            Procreation procreation = sow.GetComponent<Procreation>()!;

            // Affection 4 is one short of the threshold of 5, so this call adds no love point.
            State(sow).Affection = 4;
            procreation.Procreate();
            Assert.Equal(0, procreation.GetLovePoints());

            // At exactly 5 progress resumes: one point now, and the next call reaches the required
            // 2 and conceives.
            State(sow).Affection = 5;
            procreation.Procreate();
            Assert.Equal(1, procreation.GetLovePoints());
            procreation.Procreate();
            Assert.True(procreation.IsPregnant());
        }

        [Fact]
        public void Conception_RecordsStartDurationAndSire_ProgressIsLogged_AndBirthClearsIt()
        {
            // Debug logging is on so that the gestation progress line is written.
            Start("DebugLogging = true\n" + SureBreeding);
            Character sow = Bred("Boar", 0f);
            Character boar = Bred("Boar", 2f);
            Procreation procreation = sow.GetComponent<Procreation>()!;

            procreation.Procreate();
            CreatureState state = State(sow);
            Assert.True(state.IsPregnant);
            // The start is stored as whole world seconds.
            Assert.Equal((long)World.Time, state.PregnancyStart);
            Assert.Equal(30f, state.PregnancyDuration);
            // The sire is kept as its ZDOID string, "UserID:ID".
            Assert.Equal(boar.GetZDOID().ToString(), state.ParentId);

            // After 20 of 30 seconds the progress line reports 10.0 s left.
            World.Advance(20);
            Assert.Contains("gestation: 10.0s / 30.0s remaining", CaptureLog(procreation.Procreate));
            // Another 11 s makes 31 s, past the 30 s duration, so the next call gives birth,
            // clears the record and leaves one piglet.
            World.Advance(11);
            procreation.Procreate();
            Assert.False(state.IsPregnant);
            Assert.Equal(0L, state.PregnancyStart);
            Assert.Single(Piglets());
        }

        [Fact]
        public void Sire_IsTheOnlyAdultPartnerInRange_AndIsLeftEmptyWhenThereAreMore()
        {
            Start(SureBreeding);
            Character sow = Bred("Boar", 0f);
            Character boar = Bred("Boar", 2f);
            // The piglet between the sow and the boar is not an adult and must not count as a
            // second partner.
            Tamed("Boar_piggy", 1f);
            // The boar at x = 30 has adults at both 28 and 32, two candidates in range.
            Character crowded = Bred("Boar", 30f);
            Bred("Boar", 32f);
            Bred("Boar", 28f);

            sow.GetComponent<Procreation>()!.Procreate();
            crowded.GetComponent<Procreation>()!.Procreate();

            Assert.Equal(boar.GetZDOID().ToString(), State(sow).ParentId);
            Assert.True(State(crowded).IsPregnant);
            // With more than one candidate it still conceives, but the sire is left empty.
            Assert.Equal(string.Empty, State(crowded).ParentId);
        }

        [Fact]
        public void PregnancyState_FollowsTheGamesBothWays_AndAMothersDeathClearsIt()
        {
            Start();
            Character restored = Bred("Boar", 0f);
            // Sets the game's pregnant key in ticks: ZNet.GetTime turns world seconds into a
            // DateTime, so Ticks is seconds × 10,000,000.
            restored.GetComponent<ZNetView>()!.GetZDO().Set(ZDOVars.s_pregnant, ZNet.instance!.GetTime().Ticks);
            Character stale = Bred("Boar", 20f);
            // The opposite case: the mod's record says pregnant while the game's ZDO has no
            // pregnant value, so Procreate clears the record.
            State(stale).IsPregnant = true;

            restored.GetComponent<Procreation>()!.Procreate();
            stale.GetComponent<Procreation>()!.Procreate();
            Assert.True(State(restored).IsPregnant);
            // The game's ticks come back as whole world seconds, and the duration is set to 30 s.
            Assert.Equal((long)World.Time, State(restored).PregnancyStart);
            Assert.Equal(30f, State(restored).PregnancyDuration);
            Assert.False(State(stale).IsPregnant);

            // The mother's death clears both the pregnancy flag and its duration.
            restored.OnDeath();
            Assert.False(State(restored).IsPregnant);
            Assert.Equal(0f, State(restored).PregnancyDuration);
        }

        [Fact]
        public void LiveBirth_GivesThePigletLineageInheritedAffectionAndTheGeneticLevel()
        {
            Start(SureBreeding + "[Genetics]\nStarInheritanceMode = HigherParent\n");
            Character sow = Bred("Boar", 0f);
            State(sow).Affection = 9;
            // The sire is level 3, above the level-1 sow, so HigherParent takes the sire's level.
            Character sire = Bred("Boar", 2f, level: 3);
            Procreation procreation = sow.GetComponent<Procreation>()!;
            procreation.Procreate();
            World.Advance(31);
            procreation.Procreate();

            Character piglet = Piglets().Single();
            CreatureState state = State(piglet);
            Assert.Equal(sow.GetZDOID().ToString(), state.MotherId);
            Assert.Equal(sire.GetZDOID().ToString(), state.ParentId);
            Assert.Equal(1, state.Generation);
            // The piglet gets affection 4 from its mother's 9.
            Assert.Equal(4, state.Affection);
            Assert.Equal(3, piglet.GetLevel());
            // The genetic star level is 2, one below the inherited level 3.
            Assert.Equal(2, state.GeneticStarLevel);
        }

        [Fact]
        public void FallbackNewbornResolution_TakesOnlyASingleFreshTamedNewbornBesideTheMother()
        {
            Start();
            Procreation sow = Tamed("Boar").GetComponent<Procreation>()!;
            CreatureRegistry.TryGetProfile("Boar", out CreatureProfile profile);
            // Spawn places an untamed piglet; SetTamed makes it a candidate.
            Character first = Spawn("Boar_piggy", 1f);
            first.SetTamed(true);

            // A single fresh tamed newborn beside the mother is taken as hers.
            Assert.Same(first, OffspringSubsystem.ResolveFallbackNewborn(sow, profile));
            // A second fresh newborn at x = -1 makes two candidates, so none is chosen.
            Spawn("Boar_piggy", -1f).SetTamed(true);
            Assert.Null(OffspringSubsystem.ResolveFallbackNewborn(sow, profile));
            // Three seconds later the first two no longer count as fresh, so the new piglet at x =
            // 2 is again the only candidate.
            World.Advance(3);
            Character fresh = Spawn("Boar_piggy", 2f);
            fresh.SetTamed(true);
            Assert.Same(fresh, OffspringSubsystem.ResolveFallbackNewborn(sow, profile));
        }

        /// <summary>A tamed, fed adult with the affection breeding asks for.</summary>
        private Character Bred(string prefab, float x, int level = 1)
        {
            Character creature = Tamed(prefab, x, level);
            // Sets affection exactly at the configured threshold, the lowest value at which
            // breeding progresses.
            State(creature).Affection = ModConfig.Breeding.BreedingAffectionThreshold.Value;
            return creature;
        }

        /// <summary>
        /// Matches by prefab name with any "(Clone)" suffix removed.
        /// </summary>
        private static Character[] Piglets() => Character.GetAllCharacters().Where(c => Utils.GetPrefabName(c.gameObject) == "Boar_piggy").ToArray();

        private static (float, float, float, int, float, float, int) Settings(Procreation p)
        {
            // The field order fixes how the tests read the tuple: interval, duration, chance, love
            // points, partner range, enclosure range, creature limit.
            return (p.m_updateInterval, p.m_pregnancyDuration, p.m_pregnancyChance, p.m_requiredLovePoints, p.m_partnerCheckRange, p.m_totalCheckRange, p.m_maxCreatures);
        }
    }
}
