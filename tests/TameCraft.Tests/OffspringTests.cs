/*
 * Tests the offspring path: a tamed hen conceives and lays an egg, the egg hatches into a chick,
 * and a juvenile grows into an adult. Lineage, genetic star and affection are expected to travel
 * from parent to egg item data and egg ZDO, then to the hatched chick's state. The tests move the
 * world clock forward and call GrowUpdate by hand, checking that nothing happens at exactly the
 * grow time and that the change comes one second later. Grow-time and offspring overrides from the
 * config are checked on freshly spawned objects.
 */
using System.Linq;
using TameCraft.Core;
using UnityEngine;
using Xunit;

namespace TameCraft.Tests
{
    public class OffspringTests : FarmTest
    {
        /// <summary>
        /// A pregnancy chance of 1 and one required love point make a single procreation attempt
        /// succeed. HigherParent makes the offspring star the higher of the two parents' stars.
        /// </summary>
        private const string SureHigherBreeding = "[Breeding]\nPregnancyChance = 1\nRequiredLovePoints = 1\n[Genetics]\nStarInheritanceMode = HigherParent\n";

        [Fact]
        public void HensBirth_LaysAnEggCarryingItsStarLineageAndAffection()
        {
            Start(SureHigherBreeding);
            (ItemDrop egg, Character hen, Character sire) = LayEgg();

            // The hen is level 1 (star 0) and the sire level 3 (star 2), so HigherParent gives
            // star 2, and the egg's quality is star + 1 = 3.
            Assert.Equal(3, egg.m_itemData.m_quality);
            Assert.Equal("2", egg.m_itemData.m_customData["TameCraft_GeneticStar"]);
            Assert.Equal("1", egg.m_itemData.m_customData["TameCraft_GeneticGen"]);
            Assert.Equal(hen.GetZDOID().ToString(), egg.m_itemData.m_customData["TameCraft_MotherId"]);
            Assert.Equal(sire.GetZDOID().ToString(), egg.m_itemData.m_customData["TameCraft_ParentId"]);
            // The hen has 10 affection and the egg is expected to carry 5.
            Assert.Equal("5", egg.m_itemData.m_customData["TameCraft_Affection"]);
            ZDO zdo = egg.GetComponent<ZNetView>()!.GetZDO();
            // The same values are also expected in the egg's ZDO, and −1 is the default that would
            // show a missing key.
            Assert.Equal(2, zdo.GetInt(ZDOKeys.GeneticStarLevelHash, -1));
            Assert.Equal(hen.GetZDOID().ToString(), zdo.GetString(ZDOKeys.MotherIdHash));
            Assert.Equal(5, zdo.GetInt(ZDOKeys.AffectionHash));
        }

        [Fact]
        public void Egg_HatchesAfterItsIncubation_IntoATamedChickWithTheEggsLineage()
        {
            Start(SureHigherBreeding);
            (ItemDrop egg, Character hen, Character sire) = LayEgg();
            EggGrow eggGrow = egg.GetComponent<EggGrow>()!;
            Assert.Equal(360f, eggGrow.m_growTime);

            // At exactly the 360 second grow time the egg hasn't hatched yet; it hatches only one
            // second later.
            World.Advance(360);
            eggGrow.GrowUpdate();
            Assert.Empty(Chicks());
            World.Advance(1);
            eggGrow.GrowUpdate();

            Character chick = Chicks().Single();
            CreatureState state = State(chick);
            Assert.True(chick.IsTamed());
            Assert.Equal(3, chick.GetLevel());
            // The chick keeps the egg's star 2 (so level 3), generation 1 and affection 5.
            Assert.Equal((1, 5, 2), (state.Generation, state.Affection, state.GeneticStarLevel));
            Assert.Equal((hen.GetZDOID().ToString(), sire.GetZDOID().ToString()), (state.MotherId, state.ParentId));
        }

        /// <summary>
        /// Neither egg has genetic keys in its ZDO, so hatching falls back to the item's custom
        /// data, or else to its quality.
        /// </summary>
        [Fact]
        public void EggWithoutGeneticsInItsZdo_HatchesFromItsItemData_OrElseFromItsQuality()
        {
            Start();
            ItemDrop tagged = World.Drop("Egg", new Vector3(0f, 0f, 0f));
            tagged.m_itemData.m_customData["TameCraft_GeneticStar"] = "1";
            tagged.m_itemData.m_customData["TameCraft_GeneticGen"] = "4";
            tagged.m_itemData.m_customData["TameCraft_MotherId"] = "1:77";
            tagged.m_itemData.m_customData["TameCraft_ParentId"] = "1:78";
            tagged.m_itemData.m_customData["TameCraft_Affection"] = "6";
            ItemDrop plain = World.Drop("Egg", new Vector3(20f, 0f, 0f));
            // This egg has no custom data, so its quality of 3 becomes the chick's level.
            plain.SetQuality(3);

            // 361 seconds is one past the default 360 second incubation, so both eggs hatch on
            // this update.
            World.Advance(361);
            tagged.GetComponent<EggGrow>()!.GrowUpdate();
            plain.GetComponent<EggGrow>()!.GrowUpdate();

            // Each chick appears where its egg lay, so its x position tells the two apart.
            Character fromData = Chicks().Single(c => c.transform.position.x == 0f);
            // Genetic star 1 from the custom data gives level 2.
            Assert.Equal(2, fromData.GetLevel());
            Assert.Equal((4, 6, "1:77", "1:78"), (State(fromData).Generation, State(fromData).Affection, State(fromData).MotherId, State(fromData).ParentId));
            Assert.Equal(3, Chicks().Single(c => c.transform.position.x == 20f).GetLevel());
        }

        [Fact]
        public void Juvenile_GrowsUpAfterItsGrowTime_IntoAnAdultKeepingItsLineageAndStars()
        {
            Start();
            // A level 2 piglet loaded without genetic data gets star 1 from its level.
            Character piglet = Tamed("Boar_piggy", level: 2);
            CreatureState young = State(piglet);
            (young.Generation, young.Affection, young.MotherId, young.ParentId) = (2, 7, "1:50", "1:51");
            Growup growup = piglet.GetComponent<Growup>()!;
            Assert.Equal(600f, growup.m_growTime);

            World.Advance(600);
            growup.GrowUpdate();
            // At exactly 600 seconds the piglet is still there; it grows up one second later.
            Assert.Contains(piglet, Character.GetAllCharacters());
            World.Advance(1);
            growup.GrowUpdate();

            // The grown boar replaces the piglet as a new object, so it is found by its prefab
            // name.
            Character adult = Character.GetAllCharacters().Single(c => Utils.GetPrefabName(c.gameObject) == "Boar");
            CreatureState state = State(adult);
            Assert.True(adult.IsTamed());
            Assert.Equal(2, adult.GetLevel());
            Assert.Equal((2, 7, "1:50", "1:51", 1), (state.Generation, state.Affection, state.MotherId, state.ParentId, state.GeneticStarLevel));
        }

        [Fact]
        public void GrowTimes_FollowTheOverrides_AndOffspringDisabledLeavesAJuvenileVanilla()
        {
            // Egg and Chicken take their override times, while offspring turned off for Boar_piggy
            // leaves its own grow time alone.
            Start("[Offspring.Advanced]\nGrowTimeOverrides = Egg:100,Chicken:50\nOffspringEnabledOverrides = Boar_piggy:false\n");

            Assert.Equal(100f, World.Drop("Egg", new Vector3(0f, 0f, 0f)).GetComponent<EggGrow>()!.m_growTime);
            Assert.Equal(50f, Spawn("Chicken", 10f).GetComponent<Growup>()!.m_growTime);
            // 3000 is the piglet's time with no override, unlike the 600 it gets in the juvenile
            // test above.
            Assert.Equal(3000f, Spawn("Boar_piggy", 20f).GetComponent<Growup>()!.m_growTime);
        }

        // A level 1 hen with 10 affection and a level 3 partner; the hen conceives, then lays.
        private (ItemDrop Egg, Character Hen, Character Sire) LayEgg()
        {
            Character hen = Tamed("Hen");
            Character sire = Tamed("Hen", 2f, level: 3);
            State(hen).Affection = 10;
            Procreation procreation = hen.GetComponent<Procreation>()!;
            // The first call only makes the hen pregnant; after one second the second call lays
            // the egg.
            procreation.Procreate();
            World.Advance(1);
            procreation.Procreate();
            // The only EggGrow in the scene is the new egg, so Single also checks that exactly one
            // egg was laid.
            ItemDrop egg = Object.FindObjectsByType<EggGrow>(FindObjectsSortMode.None).Single().GetComponent<ItemDrop>()!;
            return (egg, hen, sire);
        }

        /// <summary>
        /// Hatched chicks are found by their prefab name "Chicken", since the test holds no
        /// reference to them.
        /// </summary>
        private static Character[] Chicks() => Character.GetAllCharacters().Where(c => Utils.GetPrefabName(c.gameObject) == "Chicken").ToArray();
    }
}
