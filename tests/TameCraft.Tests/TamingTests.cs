/*
 * Tests taming and affection on live boars, hens and piglets: how taming and feeding times are set
 * up, how a fed creature's remaining time falls, how alerted or hungry creatures are handled, and
 * how affection comes from food and petting up to the cap. Step stands in for one game update by
 * running the creature's AI for 3 seconds and then its taming update. Petting goes through
 * Tameable.Interact with one player made once per test. Override entries are changed in code
 * between steps to check that they take effect on the next update.
 */
using System.Linq;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Affection;
using UnityEngine;
using Xunit;

namespace TameCraft.Tests
{
    public class TamingTests : FarmTest
    {
        /// <summary>
        /// Created on first use by Viking and kept for the rest of the test.
        /// </summary>
        private Humanoid? _viking;

        [Fact]
        public void SetUp_DividesTheVanillaTimes_WithoutStacking_AndClampsTheTimeLeft()
        {
            Start();
            ZDO saved = ZDOMan.instance!.CreateNewZDO();
            saved.Set(ZDOVars.s_tameTimeLeft, 1500f);
            Tameable boar = World.Load("Boar", saved, 0f).GetComponent<Tameable>()!;
            boar.TamingUpdate();
            // A second update must not divide the times again; the boar stays at 600, not 200.
            boar.TamingUpdate();

            // The default setup gives 600 out of the vanilla 1800 seconds.
            Assert.Equal(600f, boar.m_tamingTime);
            Assert.Equal(60f, boar.m_fedDuration);
            // The saved 1500 seconds left is more than the new 600 second taming time, so it is
            // clamped down to 600.
            Assert.Equal(600f, boar.GetRemainingTime());
            Assert.Equal(600f, Spawn("Boar", 5f).GetComponent<Tameable>()!.m_tamingTime);
        }

        [Fact]
        public void SetUp_OverridesWin_AndTamingDisabledForACreatureLeavesItVanilla()
        {
            Start("[Taming.Advanced]\nTameDurationOverrides = Boar:90\nFeedingIntervalOverrides = Boar:30\n" +
                "AllowedFoodsOverrides = Boar:Mushroom|Acorn\nTamingEnabledOverrides = Hen:false\n");
            Character boar = Spawn("Boar");
            Character hen = Spawn("Hen", 20f);

            Assert.Equal(90f, boar.GetComponent<Tameable>()!.m_tamingTime);
            Assert.Equal(30f, boar.GetComponent<Tameable>()!.m_fedDuration);
            // The allowed-foods override is expected to leave only Mushroom on the boar.
            Assert.Equal(new[] { "Mushroom" }, boar.GetComponent<MonsterAI>()!.m_consumeItems.Select(i => i.name));
            // Taming turned off for the hen keeps its vanilla 1800 and 120 seconds.
            Assert.Equal(1800f, hen.GetComponent<Tameable>()!.m_tamingTime);
            Assert.Equal(120f, hen.GetComponent<Tameable>()!.m_fedDuration);
        }

        [Fact]
        public void FedBoar_IsTamedAfterItsTameTimeInThreeSecondUpdates_AndThatIsLogged()
        {
            Start("[Taming.Advanced]\nTameDurationOverrides = Boar:30\n");
            Tameable boar = Load("Boar").GetComponent<Tameable>()!;
            // Load marks the boar fed, so each update takes 3 seconds off its 30; nine updates
            // take 27 and leave 3.
            for (int i = 0; i < 9; i++)
            {
                boar.TamingUpdate();
            }
            Assert.False(boar.IsTamed());

            // The tenth update uses up the last 3 seconds, so the boar becomes tamed.
            string log = CaptureLog(boar.TamingUpdate);
            Assert.True(boar.IsTamed());
            Assert.Contains("became tamed", log);
        }

        [Fact]
        public void AlertedOrHungryBoars_KeepTheVanillaRules_UnlessTheirOverridesAllowTaming()
        {
            Start("[Taming.Advanced]\nTameDurationOverrides = Boar:30\n");
            Character alerted = Spawn("Boar");
            alerted.GetComponent<MonsterAI>()!.SetAlerted(true);
            Character hungry = Spawn("Boar", 20f);
            // The raspberry lies beside the alerted boar only; the other boar has nothing to eat.
            World.Drop("Raspberry", alerted.transform.position);

            Step(alerted);
            Step(hungry);
            Assert.True(alerted.GetComponent<Tameable>()!.IsHungry());
            // The vanilla rules hold: the alerted boar doesn't eat, and no time passes for either
            // unfed boar.
            Assert.Equal(30f, alerted.GetComponent<Tameable>()!.GetRemainingTime());
            Assert.Equal(30f, hungry.GetComponent<Tameable>()!.GetRemainingTime());

            // With both overrides set, the alerted boar eats and the hungry one counts down even
            // though it stays hungry; each loses one 3 second step.
            ModConfig.Taming.Advanced.AllowTamingWhileAlertedOverrides.Value = "Boar:true";
            ModConfig.Taming.Advanced.IgnoreHungerOverrides.Value = "Boar:true";
            Step(alerted);
            Step(hungry);
            Assert.False(alerted.GetComponent<Tameable>()!.IsHungry());
            Assert.Equal(27f, alerted.GetComponent<Tameable>()!.GetRemainingTime());
            Assert.True(hungry.GetComponent<Tameable>()!.IsHungry());
            Assert.Equal(27f, hungry.GetComponent<Tameable>()!.GetRemainingTime());
        }

        [Fact]
        public void EachFoodEaten_AddsAffectionToTheZdo_UpToTheCap()
        {
            Start("[Affection]\nMaxAffection = 5\n");
            Character boar = Spawn("Boar");
            var affection = new int[3];
            // Each meal is followed by 61 seconds, one past the boar's 60 second fed duration, so
            // the boar is hungry and eats again.
            for (int meal = 0; meal < 3; meal++)
            {
                World.Drop("Mushroom", boar.transform.position);
                Step(boar);
                affection[meal] = boar.GetComponent<ZNetView>()!.GetZDO().GetInt(ZDOKeys.AffectionHash);
                World.Advance(61);
            }

            // Each meal adds 2, and the third is cut back to the cap of 5.
            Assert.Equal(new[] { 2, 4, 5 }, affection);
        }

        [Fact]
        public void Petting_AddsAffectionOncePerCooldown_UpToTheCap_AndLogsNewTiers()
        {
            Start("[Affection]\nMaxAffection = 5\n");
            Character boar = Tamed("Boar");

            // The first pet gives 2 affection, which reaches the Neutral tier.
            string log = CaptureLog(() => Pet(boar));
            Assert.Contains("reached Neutral affection tier", log);
            // Petting again at once, and again 14 seconds later, still falls in the cooldown, so
            // neither adds affection.
            Pet(boar);
            World.Advance(14);
            Pet(boar);
            Assert.Equal(2, State(boar).Affection);
            // At 15 seconds from the first pet the cooldown has passed, so 2 more are added.
            World.Advance(1);
            Pet(boar);
            Assert.Equal(4, State(boar).Affection);
            World.Advance(15);
            Pet(boar);
            Assert.Equal(5, State(boar).Affection);

            Character wild = Spawn("Boar", 20f);
            // Interact on a wild boar returns false and gives no affection.
            Assert.False(wild.GetComponent<Tameable>()!.Interact(Viking(), false, false));
            Assert.Equal(0, State(wild).Affection);
        }

        [Fact]
        public void JuvenilePetting_FollowsTheSetting_AndItsOverride()
        {
            Start("[Offspring]\nJuvenilePettingAllowed = false\n");
            Character piglet = Tamed("Boar_piggy");

            Pet(piglet);
            Assert.Equal(0, State(piglet).Affection);

            // The override uses the adult's prefab name Boar, and it also governs the Boar_piggy
            // juvenile.
            ModConfig.Offspring.Advanced.JuvenilePettingAllowedOverrides.Value = "Boar:true";
            Pet(piglet);
            Assert.Equal(2, State(piglet).Affection);
        }

        [Fact]
        public void PettingOnAPeerThatDoesNotOwnTheCreature_SendsTheRpcToItsOwner()
        {
            Start();
            Character boar = Tamed("Boar");
            // This peer's session id stays 1 while the owner is set to 2, so the petting must
            // reach the owner as an RPC.
            boar.GetComponent<ZNetView>()!.GetZDO().SetOwner(2L);

            Pet(boar);

            // The +2 is expected to reach the ZDO even though this peer doesn't own the creature.
            Assert.Equal(2, boar.GetComponent<ZNetView>()!.GetZDO().GetInt(ZDOKeys.AffectionHash));
            Assert.Equal(1L, ZDOMan.GetSessionID());
        }

        /// <summary>
        /// Default thresholds: 0 is Distant, 1 to 4 Neutral, 5 Bonded and 10 Devoted.
        /// </summary>
        [Theory]
        [InlineData(0, AffectionTier.Distant)]
        [InlineData(1, AffectionTier.Neutral)]
        [InlineData(4, AffectionTier.Neutral)]
        [InlineData(5, AffectionTier.Bonded)]
        [InlineData(10, AffectionTier.Devoted)]
        public void Tiers_RiseAtTheirThresholds(int affection, AffectionTier tier)
        {
            Start();
            CreatureState state = State(Tamed("Boar"));
            state.Affection = affection;

            Assert.Equal(tier, AffectionSubsystem.GetTier(state, state.Profile));
        }

        // One update of the game: the creature's AI (it eats when it can) and its taming.
        private static void Step(Character creature)
        {
            // The AI runs first so a creature can eat before its taming update reads whether it is
            // fed.
            creature.GetComponent<MonsterAI>()!.UpdateAI(3f);
            creature.GetComponent<Tameable>()!.TamingUpdate();
        }

        private void Pet(Character creature) => creature.GetComponent<Tameable>()!.Interact(Viking(), false, false);

        // The player, created once per test.
        private Humanoid Viking()
        {
            if (_viking == null)
            {
                var player = new GameObject("Player");
                // The ZNetView is added before the Humanoid, which the petting code can then reach
                // on the player.
                player.AddComponent<ZNetView>();
                _viking = player.AddComponent<Humanoid>();
                _viking.m_name = "Viking";
            }
            return _viking;
        }
    }
}
