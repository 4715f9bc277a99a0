/*
 * Drives TameCraft through a scripted game. Main builds the World and a player character, then
 * runs the boar farm and the hen farm, and disposes the world at the end. Each step calls
 * RunUntil, which moves the shared clock one second at a time and calls the creatures' game-loop
 * methods until a condition holds. The step then prints what the objects hold, using State and
 * Describe. _world and _viking are set in Main before anything else reads them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TameCraft.Core;
using UnityEngine;

namespace TameCraft.Example
{
    /// <summary>
    /// Loads TameCraft as BepInEx does and plays the game around a small farm: two wild boars tamed,
    /// petted and bred, their piglet grown up and a pregnant sow killed; two hens tamed and bred, their egg
    /// hatched and the chick grown up. Lines starting with "==" are what the game objects hold after each step.
    /// Usage: dotnet run --project example -- [folder]; the config file is written to folder/BepInEx/config.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Last food dropped for each creature. Feed drops a new one only once this one is no
        /// longer live, whichever creature ate it.
        /// </summary>
        private static readonly Dictionary<Character, ItemDrop> Meals = new();
        private static World _world = null!;
        private static Humanoid _viking = null!;

        private static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
            using (_world = new World(folder))
            {
                Say($"Config file: {World.ConfigFile(folder)}");
                var player = new GameObject("Player");
                // ZNetView is added before Humanoid because the GameObject is active. Character's
                // Awake runs inside AddComponent and looks the ZNetView up there.
                player.AddComponent<ZNetView>();
                _viking = player.AddComponent<Humanoid>();
                _viking.m_name = "Viking";

                BoarFarm();
                HenFarm();
            }
            Say("Done.");
        }

        private static void BoarFarm()
        {
            Character boarA = Spawn("Boar", 0f);
            ZDO saved = ZDOMan.instance!.CreateNewZDO();
            saved.Set(ZDOVars.s_level, 3);
            // The saved ZDO carries level 3, which the message reports as 2 stars. Boar B stands 2
            // units from boar A, inside the boar partner range of 3.
            Character boarB = _world.Load("Boar", saved, 2f).GetComponent<Character>()!;
            Tameable tameable = boarA.GetComponent<Tameable>()!;
            Say($"Boar A spawned, boar B (2 stars) loaded from the world save with genetic star {State(boarB).GeneticStarLevel}.");
            Say($"Two wild boars: tame time {tameable.m_tamingTime:0.#}s, fed duration {tameable.m_fedDuration:0.#}s, taming time left {tameable.GetRemainingTime():0.#}s.");

            // An alerted creature neither eats in UpdateAI nor progresses in TamingUpdate, so boar
            // A stays wild while boar B tames.
            boarA.GetComponent<MonsterAI>()!.SetAlerted(true);
            Say("Boar A is alerted; both are fed every time they are hungry.");
            RunUntil(() => boarB.IsTamed(), "boar B tamed");
            Say($"Boar B tamed: {Describe(boarB)}");
            Say($"Boar A (alerted): tamed={boarA.IsTamed()}, taming time left {tameable.GetRemainingTime():0.#}s, {Describe(boarA)}");
            boarA.GetComponent<MonsterAI>()!.SetAlerted(false);
            RunUntil(() => boarA.IsTamed(), "boar A tamed");
            Say($"Boar A tamed: {Describe(boarA)}");

            RunUntil(() => Pregnant(boarA) || Pregnant(boarB), "a boar pregnant");
            Character sow = Pregnant(boarA) ? boarA : boarB;
            CreatureState state = State(sow);
            Say($"Sow pregnant: gestation {state.PregnancyDuration:0.#}s, sire <{state.ParentId}>, {Describe(sow)}");

            RunUntil(() => Find("Boar_piggy") != null, "a piglet born");
            Character piglet = Find("Boar_piggy")!;
            Say($"Piglet born: {Describe(piglet)}");
            Say($"Sow after birth: pregnant={Pregnant(sow)}");
            // The first two pets happen at the same game time, and the third comes after the clock
            // moves 15 s. Advance only moves the clock, so no creature update runs in between.
            Pet(piglet);
            Pet(piglet);
            _world.Advance(15);
            Pet(piglet);


            RunUntil(() => Pregnant(boarA) || Pregnant(boarB), "a boar pregnant again");
            sow = Pregnant(boarA) ? boarA : boarB;
            // OnDeath destroys the GameObject, which takes the sow out of
            // Character.GetAllCharacters, so later loops no longer feed or update it.
            sow.OnDeath();
            state = State(sow);
            Say($"Pregnant sow killed: pregnant={state.IsPregnant}, sire <{state.ParentId}>");

            Say($"Piglet grow time {piglet.GetComponent<Growup>()!.m_growTime:0.#}s.");
            Say($"Piglet grown up: {Describe(GrownUp(piglet, "Boar"))}");
        }

        private static void HenFarm()
        {
            // The hens stand 50 units from the boars, beyond the total check range of 10. They are
            // 2 units from each other, inside the hen partner range of 4.
            Character henA = Spawn("Hen", 50f);
            Character henB = Spawn("Hen", 52f);
            RunUntil(() => henA.IsTamed() && henB.IsTamed(), "the hens tamed");
            Say($"Hens tamed: {Describe(henA)}; {Describe(henB)}");

            // FindObjectsByType skips inactive GameObjects, so it finds only laid eggs and never
            // the Egg prefab template.
            RunUntil(() => UnityEngine.Object.FindObjectsByType<EggGrow>(FindObjectsSortMode.None).Length > 0, "an egg laid");
            EggGrow eggGrow = UnityEngine.Object.FindObjectsByType<EggGrow>(FindObjectsSortMode.None)[0];
            ItemDrop.ItemData egg = eggGrow.GetComponent<ItemDrop>()!.m_itemData;
            Say($"Egg laid: quality {egg.m_quality}, incubation {eggGrow.m_growTime:0.#}s, data {string.Join(", ", egg.m_customData.Select(d => $"{d.Key}={d.Value}"))}");
            // At x = 80, hen B is 30 units from hen A, past both the partner range of 4 and the
            // total range of 10.
            henB.transform.position = new Vector3(80f, 0f, 0f);
            Say("Hen B is led away: no more eggs.");

            RunUntil(() => Find("Chicken") != null, "the egg hatched");
            Character chick = Find("Chicken")!;
            Say($"Egg hatched: {Describe(chick)}, grow time {chick.GetComponent<Growup>()!.m_growTime:0.#}s");

            Say($"Chick grown up: {Describe(GrownUp(chick, "Hen"))}");
        }

        // The game loop: every second the clock moves on; every 3 s hungry creatures get food, eat and tame;
        // each Procreation runs at its interval; juveniles and eggs check their growth every 10 s.
        private static void RunUntil(Func<bool> done, string what)
        {
            double start = _world.Time;
            while (!done())
            {
                // Every goal gets at most 7200 s of game time. Past that, the run stops with an
                // exception instead of looping forever.
                if (_world.Time - start > 7200)
                {
                    throw new InvalidOperationException($"Not reached within two hours of game time: {what}.");
                }
                _world.Advance(1);
                // Timers key off this whole-second count. With a Procreation interval of 30,
                // Procreate runs whenever now is a multiple of 30.
                long now = (long)_world.Time;
                // The list is copied because births, growing up and deaths change the live
                // character list during the loop. The player is left out because it has no
                // MonsterAI or Tameable.
                foreach (Character creature in Character.GetAllCharacters().Where(c => c != _viking).ToList())
                {
                    if (now % 3 == 0)
                    {
                        // The order Feed, UpdateAI, TamingUpdate lets food dropped now be eaten at
                        // once, so the creature is no longer hungry when TamingUpdate checks.
                        Feed(creature);
                        creature.GetComponent<MonsterAI>()!.UpdateAI(3f);
                        creature.GetComponent<Tameable>()!.TamingUpdate();
                    }
                    Procreation? procreation = creature.GetComponent<Procreation>();
                    // Math.Max keeps the modulus at least 1. An interval under 0.5 s rounds to 0,
                    // so it runs every second instead of dividing by zero.
                    if (procreation != null && now % Math.Max(1L, (long)Math.Round(procreation.m_updateInterval)) == 0)
                    {
                        procreation.Procreate();
                    }
                    if (now % 10 == 0)
                    {
                        creature.GetComponent<Growup>()?.GrowUpdate();
                    }
                }
                if (now % 10 == 0)
                {
                    // Eggs are items, not characters, so they grow here rather than in the loop
                    // above.
                    UnityEngine.Object.FindObjectsByType<EggGrow>(FindObjectsSortMode.None).ToList().ForEach(e => e.GrowUpdate());
                }
            }
            Say($"[{_world.Time - start:0}s later] {what}.");
        }

        // Runs until the juvenile is replaced by the adult of its prefab that now holds its lineage.
        private static Character GrownUp(Character juvenile, string adultPrefab)
        {
            // Read while the juvenile is still live. The search below matches the adult's MotherId
            // against it.
            CreatureState young = State(juvenile);
            // Characters present before growing up are excluded, so existing adults of the same
            // prefab, such as boars A and B, cannot match.
            List<Character> before = Character.GetAllCharacters().ToList();
            RunUntil(() => !Character.GetAllCharacters().Contains(juvenile), $"{juvenile.name} grown up");
            return Character.GetAllCharacters().First(c => !before.Contains(c) && Utils.GetPrefabName(c.gameObject) == adultPrefab &&
                State(c).MotherId == young.MotherId);
        }

        // The player drops a food the creature eats beside it when it is hungry and has nothing left to eat.
        private static void Feed(Character creature)
        {
            // FindObjectsByType lists only live, active items, and an eaten meal has been
            // destroyed.
            bool left = Meals.TryGetValue(creature, out ItemDrop? meal) &&
                UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Contains(meal);
            if (!left && creature.GetComponent<Tameable>()!.IsHungry())
            {
                // This is the first food in the list, for example Raspberry for boars or Barley
                // for hens. It is dropped at the creature's own position, inside its consume
                // search range of 5.
                string food = creature.GetComponent<MonsterAI>()!.m_consumeItems[0].name;
                Meals[creature] = _world.Drop(food, creature.transform.position);
            }
        }

        private static void Pet(Character creature)
        {
            CreatureState state = State(creature);
            int before = state.Affection;
            bool petted = creature.GetComponent<Tameable>()!.Interact(_viking, false, false);
            Say($"Viking pets {creature.name}: interact={petted}, affection {before} -> {state.Affection}");
        }

        private static Character Spawn(string prefab, float x) => _world.Spawn(prefab, x).GetComponent<Character>()!;

        private static Character? Find(string prefab) => Character.GetAllCharacters().FirstOrDefault(c => Utils.GetPrefabName(c.gameObject) == prefab);

        private static bool Pregnant(Character creature) => creature.GetComponent<Procreation>()!.IsPregnant();

        private static CreatureState State(Character creature)
        {
            PersistenceSystem.TryGetState(creature, out CreatureState? state);
            return state!;
        }

        private static string Describe(Character creature)
        {
            CreatureState state = State(creature);
            return $"{creature.name} <{creature.GetZDOID()}> level={creature.GetLevel()} tamed={creature.IsTamed()} affection={state.Affection} " +
                $"generation={state.Generation} mother=<{state.MotherId}> sire=<{state.ParentId}>";
        }

        private static void Say(string line) => Console.WriteLine($"== {line}");
    }
}
