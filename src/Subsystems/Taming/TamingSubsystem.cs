/*
 * Applies configured taming settings to a creature's native Tameable and MonsterAI components.
 * Tame time and feeding interval come from a per-prefab override, or else from a cached vanilla
 * baseline divided by a global multiplier. The food list is rebuilt from override item names or
 * from the baseline. Baselines are read through VanillaBaselineCache by prefab name rather than
 * from the component fields this code overwrites. Accepted feedings are passed on to the affection
 * subsystem as affection gains.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;

namespace TameCraft.Subsystems.Taming
{
    public static class TamingSubsystem
    {
        /// <summary>
        /// Keys are ZDO uid hash codes or Unity instance ids. The set only gates the one-time debug
        /// log and grows by one entry per newly seen key.
        /// </summary>
        private static readonly HashSet<int> _configuredCreatureZdos = new HashSet<int>();

        public static void ConfigureCreature(Tameable? tameable, CreatureProfile? profile)
        {
            if (tameable == null || profile == null) return;
            if (!ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value)
            {
                return;
            }

            // Check if vanilla taming is enabled for this creature via individual override
            string prefab = profile.PrefabName;
            // An override of true behaves the same as having no override.
            if (ModConfig.Taming.Advanced.TryGetTamingEnabledOverride(prefab, out var tamingEnabled) && !tamingEnabled)
            {
                return; // Vanilla taming disabled for this creature
            }

            // Key used to log the configuration only once per creature, taken from the native ZDO UID when available
            ZNetView? nview = tameable.GetComponent<ZNetView>();
            // Falls back to the Unity instance id when there is no valid network view.
            int zdoId = nview != null && nview.IsValid() ? nview.GetZDO().m_uid.GetHashCode() : tameable.GetInstanceID();

            // Configure Tame Time (taming progression speed)
            float vanillaTameTime = VanillaBaselineCache.GetOrCreateTamingTime(prefab, tameable.m_tamingTime);
            float targetTameTime;

            if (ModConfig.Taming.Advanced.TryGetTameDurationOverride(prefab, out float overriddenTameTime))
            {
                targetTameTime = overriddenTameTime;
            }
            else
            {
                // The floor of 0.01 keeps a zero or negative setting from dividing by zero. For
                // example, a vanilla time of 1800s with a multiplier of 2 gives 900s, and a
                // multiplier of 0 gives 180000s.
                float speedMultiplier = MathF.Max(0.01f, ModConfig.Taming.TamingSpeedMultiplier.Value);
                targetTameTime = vanillaTameTime / speedMultiplier;
            }

            tameable.m_tamingTime = targetTameTime;

            // Clamp the in-progress taming time left in native vanilla state to the new duration
            if (nview != null && nview.IsValid() && nview.IsOwner() && !tameable.IsTamed())
            {
                var zdo = nview.GetZDO();
                float currentTame = zdo.GetFloat(ZDOVars.s_tameTimeLeft, -1f);
                if (currentTame < 0f || currentTame > targetTameTime)
                {
                    zdo.Set(ZDOVars.s_tameTimeLeft, targetTameTime);
                }
            }

            // Configure Feed Frequency (feeding interval)
            float vanillaFedDuration = VanillaBaselineCache.GetOrCreateFedDuration(prefab, tameable.m_fedDuration);
            float targetFedDuration;

            if (ModConfig.Taming.Advanced.TryGetFeedingIntervalOverride(prefab, out float overriddenFedDuration))
            {
                targetFedDuration = overriddenFedDuration;
            }
            else
            {
                // A larger multiplier shortens the interval between feedings in the same way, with
                // the same 0.01 floor.
                float frequencyMultiplier = MathF.Max(0.01f, ModConfig.Taming.FeedingIntervalMultiplier.Value);
                targetFedDuration = vanillaFedDuration / frequencyMultiplier;
            }

            tameable.m_fedDuration = targetFedDuration;

            // Configure allowed foods for eating behavior (MonsterAI)
            MonsterAI? monsterAI = tameable.GetComponent<MonsterAI>();
            if (monsterAI != null)
            {
                ConfigureAllowedFoods(monsterAI, profile);
            }

            // Add returns true only the first time a key is seen.
            if (_configuredCreatureZdos.Add(zdoId))
            {
                bool allowAlert;
                if (ModConfig.Taming.Advanced.TryGetAllowTamingWhileAlertedOverride(prefab, out bool alert))
                    allowAlert = alert;
                else
                    allowAlert = ModConfig.Taming.AllowTamingWhileAlerted.Value;

                bool ignoreHunger = ModConfig.Taming.Advanced.IsHungerIgnored(prefab);

                SubsystemLogger.LogDebug(Subsystem.Taming, $"Configured {profile.DisplayName}: " +
                    $"duration={targetTameTime:F1}s, consumptionInterval={targetFedDuration:F1}s, alertTaming={allowAlert}, ignoreHunger={ignoreHunger}");
            }
        }

        public static void ConfigureAllowedFoods(MonsterAI monsterAI, CreatureProfile profile)
        {
            if (ObjectDB.instance == null || monsterAI == null) return;

            // Use vanilla baseline cache to prevent infinite duplication
            var nativeConsume = VanillaBaselineCache.GetOrCreateNativeConsumeItems(profile.PrefabName, monsterAI.m_consumeItems);

            // Override names are trimmed, and names that resolve to no item with an ItemDrop are
            // skipped. If none resolve, m_consumeItems is left as it is rather than reset to the
            // baseline.
            if (ModConfig.Taming.Advanced.TryGetAllowedFoodsOverride(profile.PrefabName, out var overriddenPrefabNames) && overriddenPrefabNames != null && overriddenPrefabNames.Count > 0)
            {
                var resolvedItems = new List<ItemDrop>();
                foreach (var p in overriddenPrefabNames)
                {
                    var itemPrefab = ObjectDB.instance.GetItemPrefab(p.Trim());
                    if (itemPrefab != null)
                    {
                        var itemDrop = itemPrefab.GetComponent<ItemDrop>();
                        if (itemDrop != null)
                        {
                            resolvedItems.Add(itemDrop);
                        }
                    }
                }

                if (resolvedItems.Count > 0)
                {
                    monsterAI.m_consumeItems = resolvedItems;
                }
            }
            else
            {
                // Use native baseline list safely
                if (nativeConsume != null && nativeConsume.Count > 0)
                {
                    // Assigns a new list, so later edits to m_consumeItems do not change the
                    // cached baseline list.
                    monsterAI.m_consumeItems = new List<ItemDrop>(nativeConsume);
                }
            }
        }

        public static void OnFeedAccepted(Tameable? tameable, CreatureProfile? profile, ItemDrop? item)
        {
            if (tameable == null || profile == null) return;
            if (!ModConfig.Enabled.Value || !ModConfig.Taming.Enabled.Value) return;
            if (!PersistenceSystem.TryGetState(tameable.GetComponent<Character>(), out var creatureState) || creatureState == null) return;
            if (!creatureState.IsOwner) return;

            // A value of zero or less records nothing. The item, which may be null, is passed
            // through unchanged.
            int affectionGain = ModConfig.Affection.AffectionPerFeed.Value;

            // Delegate Affection to AffectionSubsystem decoupling completely
            if (affectionGain > 0)
            {
                Affection.AffectionSubsystem.RecordFeeding(creatureState, profile, item, affectionGain);
            }
        }
    }
}
