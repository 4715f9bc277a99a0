/*
 * Sets up the host: a BepInEx manager GameObject with TameCraftPlugin, the game singletons with a
 * clock starting at 1000 s, and prefab templates for boars, hens and their young. Spawn, Load and
 * Drop make live copies of those templates. Time reads the clock and Advance moves it, and nothing
 * else in this class advances it. Dispose destroys the plug-in object, the live characters and
 * items, and every template.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using TameCraft;
using UnityEngine;

namespace TameCraft.Example
{
    /// <summary>
    /// The host's part around TameCraft: BepInEx's chainloader loads the plug-in, and the game (the Valheim
    /// stand-in in stubs/) holds the world clock, the prefabs with their vanilla values and the live objects.
    /// </summary>
    public sealed class World : IDisposable
    {
        private readonly GameObject _chainloader;

        public World(string folder)
        {
            // Set before the plug-in is added, because on this active GameObject AddComponent runs
            // the plug-in's Awake at once.
            Paths.ConfigPath = Path.Combine(folder, "BepInEx", "config");
            _chainloader = new GameObject("BepInEx_Manager");
            _chainloader.AddComponent<TameCraftPlugin>();

            // RegisterPrefabs adds to ZNetScene.instance and ObjectDB.instance, so these must
            // exist first.
            new ZNet { m_netTime = 1000.0 };
            new ZDOMan(1L);
            new ZNetScene();
            new ObjectDB();
            RegisterPrefabs();
        }

        public static string ConfigFile(string folder) => Path.Combine(folder, "BepInEx", "config", TameCraftPlugin.PluginGUID + ".cfg");

        public double Time => ZNet.instance!.GetTimeSeconds();

        /// <summary>
        /// Moves the clock only. No creature method runs, so callers drive the game loop
        /// themselves.
        /// </summary>
        public void Advance(double seconds) => ZNet.instance!.m_netTime += seconds;

        public GameObject Spawn(string prefab, float x, float z = 0f)
        {
            return UnityEngine.Object.Instantiate(ZNetScene.instance!.GetPrefab(prefab)!, new Vector3(x, 0f, z), Quaternion.identity);
        }

        /// <summary>Wakes a creature stored in the world save under this ZDO.</summary>
        public GameObject Load(string prefab, ZDO saved, float x, float z = 0f)
        {
            // Set before Instantiate, which runs the clone's Awake methods, where Character and
            // BaseAI read their ZDO. BaseAI keeps a saved spawn time and sets one only if it is
            // missing.
            ZNetView.m_initZDO = saved;
            return Spawn(prefab, x, z);
        }

        public ItemDrop Drop(string item, Vector3 at)
        {
            return UnityEngine.Object.Instantiate(ObjectDB.instance!.GetItemPrefab(item)!, at, Quaternion.identity).GetComponent<ItemDrop>()!;
        }

        public void Dispose()
        {
            UnityEngine.Object.Destroy(_chainloader);
            // Gathered into one list first, because each Destroy removes objects from the lists
            // being read. A GameObject listed twice does no harm, as Destroy calls OnDestroy only
            // on its first removal.
            var live = Character.GetAllCharacters().Select(c => c.gameObject)
                .Concat(UnityEngine.Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None).Select(i => i.gameObject))
                .Concat(ZNetScene.instance!.m_prefabs).Concat(ObjectDB.instance!.m_items).ToList();
            live.ForEach(UnityEngine.Object.Destroy);
        }

        // Vanilla values as TameCraft's config descriptions quote them.
        private static void RegisterPrefabs()
        {
            // Boar and piglet share one food list, and Instantiate copies the list reference, so
            // every copy eats the same foods.
            List<ItemDrop> boarFoods = new[] { Item("Raspberry"), Item("Mushroom") }.ToList();
            List<ItemDrop> henFoods = new[] { Item("Barley") }.ToList();

            GameObject boar = Creature("Boar", boarFoods);
            GameObject piggy = Creature("Boar_piggy", boarFoods);
            Juvenile(piggy, boar);
            Breeder(boar, piggy, partnerRange: 3f, limit: 5, gestation: 60f);

            GameObject hen = Creature("Hen", henFoods);
            GameObject chicken = Creature("Chicken", henFoods);
            Juvenile(chicken, hen);
            GameObject egg = Item("Egg").gameObject;
            egg.GetComponent<ItemDrop>()!.m_itemData.m_shared.m_name = "$item_chicken_egg";
            EggGrow eggGrow = egg.AddComponent<EggGrow>();
            eggGrow.m_growTime = 1800f;
            eggGrow.m_grownPrefab = chicken;
            // With gestation 0, the hen lays its egg at the first Procreate after becoming
            // pregnant. The offspring is an item with no Character, so it is neither tamed nor
            // levelled at birth.
            Breeder(hen, egg, partnerRange: 4f, limit: 10, gestation: 0f);
        }

        private static GameObject Template(string name)
        {
            var prefab = new GameObject(name);
            // Deactivated before any component is added, so templates get no Awake or Start and
            // FindObjectsByType never returns them.
            prefab.SetActive(false);
            prefab.AddComponent<ZNetView>();
            return prefab;
        }

        private static ItemDrop Item(string name)
        {
            GameObject prefab = Template(name);
            ItemDrop item = prefab.AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            ObjectDB.instance!.m_items.Add(prefab);
            return item;
        }

        private static GameObject Creature(string name, List<ItemDrop> foods)
        {
            GameObject prefab = Template(name);
            prefab.AddComponent<Humanoid>().m_name = name;
            prefab.AddComponent<MonsterAI>().m_consumeItems = foods;
            Tameable tameable = prefab.AddComponent<Tameable>();
            tameable.m_tamingTime = 1800f;
            tameable.m_fedDuration = 120f;
            ZNetScene.instance!.m_prefabs.Add(prefab);
            return prefab;
        }

        private static void Juvenile(GameObject juvenile, GameObject adult)
        {
            Growup growup = juvenile.AddComponent<Growup>();
            growup.m_growTime = 3000f;
            growup.m_grownPrefab = adult;
        }

        private static void Breeder(GameObject adult, GameObject offspring, float partnerRange, int limit, float gestation)
        {
            Procreation procreation = adult.AddComponent<Procreation>();
            procreation.m_updateInterval = 30f;
            procreation.m_pregnancyChance = 0.33f;
            procreation.m_requiredLovePoints = 3;
            procreation.m_partnerCheckRange = partnerRange;
            procreation.m_totalCheckRange = 10f;
            procreation.m_maxCreatures = limit;
            procreation.m_pregnancyDuration = gestation;
            procreation.m_offspring = offspring;
        }
    }
}
