/*
 * Rescales juvenile grow times and egg incubation times from configuration. It also carries
 * lineage data through each life stage: mother id, sire id, generation, affection and genetic
 * star. A live birth or a laid egg gets values derived from the mother's persisted state. A laid
 * egg stores them twice, in its ZDO and in its item custom data. OnEggHatched reads the ZDO first,
 * then the custom data, and finally derives a star from the vanilla quality, with an optional
 * mutation roll. On maturation the juvenile's values are copied into a snapshot and then onto the
 * adult. When a hook did not report the spawned object, the ResolveFallback methods search near a
 * position and return a result only when exactly one candidate qualifies.
 */
using System;
using System.Collections.Generic;
using TameCraft.Configuration;
using TameCraft.Core;
using TameCraft.Subsystems.Genetics;
using TameCraft.Common;
using UnityEngine;

namespace TameCraft.Subsystems.Offspring
{
    /// <summary>
    /// OffspringSubsystem modulates growth and maturation speed of eggs and juveniles,
    /// and manages lineage state and affection inheritance.
    /// </summary>
    public static class OffspringSubsystem
    {
        /// <summary>
        /// Rewrites a juvenile's m_growTime. A per-prefab grow-time override wins outright;
        /// otherwise the vanilla baseline is divided by the global speed multiplier. For example, a
        /// 3000 s baseline with multiplier 2 gives 1500 s.
        /// </summary>
        public static void ConfigureGrowup(Growup growup)
        {
            if (growup == null)
            {
                return;
            }

            if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value)
            {
                return;
            }

            // The cleaned prefab name is the key for both the baseline cache and every per-prefab
            // override lookup below.
            string prefabName = VanillaBaselineCache.GetCleanPrefabName(growup.gameObject);

            // Only an explicit override set to false skips the prefab. If no override exists, the
            // prefab falls through to the global behaviour.
            if (ModConfig.Offspring.Advanced.TryGetOffspringEnabledOverride(prefabName, out bool isEnabled) && !isEnabled)
            {
                return;
            }

            // The baseline is read through a cache keyed by prefab name rather than taken straight
            // from m_growTime, because this method overwrites m_growTime below. Dividing an
            // already scaled value again would compound the multiplier.
            float originalGrowTime = VanillaBaselineCache.GetOrCreateGrowTime(prefabName, growup.m_growTime);

            // Get effective growth transition time
            float effectiveGrowTime;
            // The override is used as-is in seconds and is not scaled by the multiplier.
            if (ModConfig.Offspring.Advanced.TryGetGrowTimeOverride(prefabName, out float ageOverride))
            {
                effectiveGrowTime = ageOverride;
            }
            else
            {
                // The multiplier is floored at 0.01 so a zero or negative setting cannot divide by
                // zero or yield a negative time. A setting of 0 becomes 0.01, so a 3000 s baseline
                // turns into 300000 s.
                float multiplier = Mathf.Max(0.01f, ModConfig.Offspring.GrowthSpeedMultiplier.Value);
                effectiveGrowTime = originalGrowTime / multiplier;
            }

            growup.m_growTime = effectiveGrowTime;
            SubsystemLogger.LogDebug(Subsystem.Offspring, $"[Offspring] Growth configured for {prefabName}: growTime={effectiveGrowTime:F1}s (Vanilla: {originalGrowTime:F1}s)");
        }

        /// <summary>
        /// Applies the same rules as ConfigureGrowup to egg incubation. It uses the same override
        /// tables and the same GrowthSpeedMultiplier, keyed by the egg's prefab name, so one
        /// multiplier speeds up eggs and juveniles alike.
        /// </summary>
        public static void ConfigureEggGrow(EggGrow eggGrow)
        {
            if (eggGrow == null)
            {
                return;
            }

            if (!ModConfig.Enabled.Value || !ModConfig.Offspring.Enabled.Value)
            {
                return;
            }

            string prefabName = VanillaBaselineCache.GetCleanPrefabName(eggGrow.gameObject);

            if (ModConfig.Offspring.Advanced.TryGetOffspringEnabledOverride(prefabName, out bool isEnabled) && !isEnabled)
            {
                return;
            }

            // The baseline cache is shared with ConfigureGrowup and keyed only by prefab name.
            float originalGrowTime = VanillaBaselineCache.GetOrCreateGrowTime(prefabName, eggGrow.m_growTime);

            // Get effective growth transition time
            float effectiveGrowTime;
            if (ModConfig.Offspring.Advanced.TryGetGrowTimeOverride(prefabName, out float ageOverride))
            {
                effectiveGrowTime = ageOverride;
            }
            else
            {
                float multiplier = Mathf.Max(0.01f, ModConfig.Offspring.GrowthSpeedMultiplier.Value);
                effectiveGrowTime = originalGrowTime / multiplier;
            }

            eggGrow.m_growTime = effectiveGrowTime;
            SubsystemLogger.LogDebug(Subsystem.Offspring, $"[Offspring] Egg incubation configured for {prefabName}: growTime={effectiveGrowTime:F1}s (Vanilla: {originalGrowTime:F1}s)");
        }

        /// <summary>
        /// Returns the remaining lifetime in seconds before the creature grows into an adult.
        /// </summary>
        public static float GetRemainingGrowthSeconds(Growup growup)
        {
            // A null Growup or a missing BaseAI reports 0, which callers cannot tell apart from a
            // creature that is fully grown.
            if (growup == null)
            {
                return 0f;
            }

            BaseAI baseAI = growup.GetComponent<BaseAI>();
            if (baseAI == null)
            {
                return 0f;
            }

            // Remaining time is the current m_growTime minus the time since spawn, floored at
            // zero. With 1500 s grow time and 1600 s of age the result is 0. The result reflects
            // ConfigureGrowup's rescaling only if that has already run on this component.
            TimeSpan age = baseAI.GetTimeSinceSpawned();
            return Mathf.Max(0f, growup.m_growTime - (float)age.TotalSeconds);
        }

        /// <summary>
        /// Assigns lineage, generation and inherited affection to a newborn
        /// and delegates genetics inheritance from the mother.
        /// </summary>
        public static void OnOffspringBorn(Character offspringChar, Character motherChar)
        {
            // Either character missing means nothing is written to the newborn.
            if (offspringChar == null || motherChar == null)
            {
                return;
            }

            // 1. Extract mother creature state
            PersistenceSystem.TryGetState(motherChar, out CreatureState motherState);

            // 2. Validate offspring profile
            if (!CreatureRegistry.TryGetProfile(offspringChar, out CreatureProfile offspringProfile) || offspringProfile == null || !offspringProfile.Enabled)
            {
                // Offspring whose species has no enabled profile get no lineage at all. The
                // mother-state lookup above ignores its return value, so a missing mother state
                // still proceeds with the defaults below.
                return;
            }

            // 3. Register offspring state
            CreatureState offspringState = PersistenceSystem.OnCreatureLoaded(offspringChar, offspringProfile);
            // Stops before any field is written if the newborn's state could not be registered or
            // is not valid.
            if (offspringState == null || !offspringState.IsValid)
            {
                return;
            }

            // 4. Compile & calculate lineage and affection
            string motherUid = motherState?.ZDO?.m_uid.ToString() ?? string.Empty;
            // The mother's ParentId is read as the newborn's sire, as in the egg path; the log
            // below labels it "Sire".
            string parentId = motherState?.ParentId ?? string.Empty;
            int motherGeneration = motherState?.Generation ?? 0;
            // The generation is always one past the mother's: a mother at generation 3 gives 4,
            // and a missing mother gives 1.
            int offspringGeneration = motherGeneration + 1;

            float inheritPercentage;
            // Here the per-prefab percentage override is keyed by the offspring's prefab.
            // OnEggLaid keys it by the mother's prefab instead.
            if (ModConfig.Offspring.Advanced.TryGetInheritAffectionPercentageOverride(offspringProfile.PrefabName, out float customPct))
            {
                inheritPercentage = customPct;
            }
            else
            {
                inheritPercentage = ModConfig.Offspring.InheritAffectionPercentage.Value;
            }

            int maxAffection = ModConfig.Affection.MaxAffection.Value;
            int motherAffection = motherState?.Affection ?? 0;
            // The percentage is a fraction: 1.0 means all of it, matching the P0 log format.
            // Mother affection 80 at 0.5 gives 40. At 1.5 with a maximum of 100, 120 is clamped to
            // 100, and any negative product becomes 0.
            int inheritedAffection = Mathf.Clamp(Mathf.RoundToInt(motherAffection * inheritPercentage), 0, maxAffection);

            // 5. Assign standard persistent properties
            offspringState.StateVersion = PersistenceSystem.CurrentStateVersion;
            // These values overwrite whatever OnCreatureLoaded returned for the newborn.
            offspringState.MotherId = motherUid;
            offspringState.ParentId = parentId;
            offspringState.Generation = offspringGeneration;
            offspringState.Affection = inheritedAffection;

            // Pregnancy fields are zeroed explicitly so the newborn never starts with a pregnancy,
            // whatever state registration produced.
            offspringState.IsPregnant = false;
            offspringState.PregnancyStart = 0;
            offspringState.PregnancyDuration = 0f;

            // 6. Delegate genetics inheritance, rolls, and mutation to GeneticsSubsystem
            GeneticsSubsystem.ApplyGeneticsToNewborn(offspringChar, motherChar);

            // "unknown" appears only in the log when the state has no ZDO; it is never stored.
            string offspringId = offspringState.ZDO?.m_uid.ToString() ?? "unknown";
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Birth detected: {offspringProfile.DisplayName} offspring <{offspringId}> born from mother <{motherUid}>.");
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Generation assigned: {offspringGeneration} (Mother: {motherGeneration}), Sire: <{(string.IsNullOrEmpty(parentId) ? "<none/ambiguous>" : parentId)}>.");
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Affection inherited: {inheritedAffection}/{maxAffection} (Mother: {motherAffection}, {inheritPercentage:P0}).");
        }

        /// <summary>
        /// Applies genetics, mother/sire lineage, and affection to a newly laid egg.
        /// Injects metadata and sets the egg's quality to match the genetics.
        /// </summary>
        public static void OnEggLaid(ItemDrop egg, Character motherChar)
        {
            // Without the egg or the mother, the egg keeps its vanilla quality and gets no
            // metadata.
            if (egg == null || motherChar == null)
            {
                return;
            }

            // 1. Resolve mother's creature profile
            if (!CreatureRegistry.TryGetProfile(motherChar.gameObject, out CreatureProfile motherProfile) || motherProfile == null || !motherProfile.Enabled)
            {
                // The profile is looked up from the mother's GameObject, so the per-prefab
                // overrides below are keyed by the mother's prefab, not the egg's.
                return;
            }

            // 2. Extract mother state
            if (!PersistenceSystem.TryGetState(motherChar, out CreatureState motherState) || motherState == null)
            {
                // Unlike a live birth, a missing mother state aborts entirely, leaving the egg
                // untouched.
                return;
            }

            string motherId = motherState.ZDO?.m_uid.ToString() ?? string.Empty;
            // The stored sire id is the mother's ParentId as-is. The resolvedSireId produced below
            // is passed only to the genetics roll.
            string sireId = motherState.ParentId ?? string.Empty;

            // 3. Resolve parent affection and inheritance percentage
            float inheritPercentage;
            if (ModConfig.Offspring.Advanced.TryGetInheritAffectionPercentageOverride(motherProfile.PrefabName, out float customPct))
            {
                inheritPercentage = customPct;
            }
            else
            {
                inheritPercentage = ModConfig.Offspring.InheritAffectionPercentage.Value;
            }

            int maxAffection = ModConfig.Affection.MaxAffection.Value;
            // Uses the same rounding and clamp as a live birth: affection 80 at 0.5 gives 40,
            // clamped to 0..maxAffection.
            int inheritedAffection = Mathf.Clamp(Mathf.RoundToInt(motherState.Affection * inheritPercentage), 0, maxAffection);

            // 4. Resolve parent genetic stars
            GlobalGeneticsConfig genCfg = ModConfig.Genetics;
            // The parent star levels and the sire fallback flag come from the genetics subsystem
            // and feed straight into the roll that follows.
            GeneticsSubsystem.ResolveParentStars(motherState, genCfg, out int motherStar, out int sireStar, out string resolvedSireId, out bool isSireFallback);

            // 5. Perform deterministic genetics inheritance on the item
            GeneticsState genState = GeneticsSubsystem.DetermineOffspringGenetics(motherState, motherStar, sireStar, resolvedSireId, isSireFallback, genCfg);

            // 6. Apply genetic visible level as item quality (clamped to 1..3)
            int visualLevel = Mathf.Clamp(genState.FinalVisibleLevel, 1, 3);

            // Set quality and item data
            egg.SetQuality(visualLevel);
            // Both SetQuality and m_quality receive the same level, clamped to 1..3. A
            // FinalVisibleLevel of 5 becomes 3, and 0 becomes 1.
            if (egg.m_itemData != null)
            {
                egg.m_itemData.m_quality = visualLevel;

                // Initialize custom data dictionary if necessary and inject metadata
                if (egg.m_itemData.m_customData == null)
                {
                    // Creates the custom data dictionary if the item has none, so the writes below
                    // cannot hit a null dictionary.
                    egg.m_itemData.m_customData = new Dictionary<string, string>();
                }

                // Values are written as decimal strings and parsed back with int.TryParse in
                // OnEggHatched. These five key strings must stay identical on both sides, or the
                // hatch fallback finds nothing.
                egg.m_itemData.m_customData["TameCraft_GeneticStar"] = genState.FinalGeneticStar.ToString();
                egg.m_itemData.m_customData["TameCraft_GeneticGen"] = genState.Generation.ToString();
                egg.m_itemData.m_customData["TameCraft_MotherId"] = motherId;
                egg.m_itemData.m_customData["TameCraft_ParentId"] = sireId;
                egg.m_itemData.m_customData["TameCraft_Affection"] = inheritedAffection.ToString();
            }

            // Store genetics in ZDO for safety and network-consistency
            ZNetView netView = egg.GetComponent<ZNetView>();
            // The ZDO copy is the source OnEggHatched reads first. Without a valid net view, only
            // the custom data carries the genetics.
            if (netView != null && netView.IsValid())
            {
                ZDO zdo = netView.GetZDO();
                if (zdo != null)
                {
                    // The genetic star is stored here, not the clamped visual level. At hatch it
                    // becomes the newborn's star, and the vanilla level is that star plus 1.
                    zdo.Set(ZDOKeys.GeneticStarLevelHash, genState.FinalGeneticStar);
                    zdo.Set(ZDOKeys.GeneticGenerationHash, genState.Generation);
                    zdo.Set(ZDOKeys.MotherIdHash, motherId);
                    zdo.Set(ZDOKeys.ParentIdHash, sireId);
                    zdo.Set(ZDOKeys.AffectionHash, inheritedAffection);
                }
            }

            // The egg id is used only in the log, and reads "unnetworked" when the egg has no net
            // view or ZDO.
            string eggId = netView?.GetZDO()?.m_uid.ToString() ?? "unnetworked";
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Egg laid: {motherProfile.DisplayName} egg <{eggId}> from mother <{motherId}> (Sire: <{(string.IsNullOrEmpty(sireId) ? "<none/ambiguous>" : sireId)}>).");
            SubsystemLogger.LogInfo(Subsystem.Genetics, $"[Genetics] Egg quality set to Level {visualLevel} ({genState.FinalGeneticStar}★, Gen {genState.Generation}). Mutation={genState.MutationTriggered} (Roll={genState.MutationRoll:F2} <= {genState.MutationChance:F2}).");
        }

        /// <summary>
        /// Hooks into the EggGrow.Grow transformation to assign lineage state and genetics
        /// to the newly spawned newborn with high safety.
        /// </summary>
        public static void OnEggHatched(Character hatchedNewborn, EggGrow eggGrow)
        {
            // Without both objects, the newborn keeps whatever level and state it spawned with.
            if (hatchedNewborn == null || eggGrow == null)
            {
                return;
            }

            // 1. Resolve newborn creature profile
            if (!CreatureRegistry.TryGetProfile(hatchedNewborn, out CreatureProfile newbornProfile) || newbornProfile == null || !newbornProfile.Enabled)
            {
                // Only species with an enabled profile take part in the hatch process.
                return;
            }

            // 2. Register newborn state with persistent runtime container
            CreatureState newbornState = PersistenceSystem.OnCreatureLoaded(hatchedNewborn, newbornProfile);
            // Only the owner of the newborn's state writes lineage. On other peers the method
            // returns without changing anything.
            if (newbornState == null || !newbornState.IsValid || !newbornState.IsOwner)
            {
                return;
            }

            // 3. Resolve genetics stars, lineage, and affection from egg metadata
            int visibleStar = -1;
            // The star starts at -1, meaning "not found". The other defaults are what the newborn
            // keeps when no source supplies a value: generation 1, affection 0 and empty ids.
            int generation = 1;
            int affection = 0;
            string motherId = string.Empty;
            string sireId = string.Empty;

            ZNetView netView = eggGrow.GetComponent<ZNetView>();
            // The egg's ZDO is read only through a valid net view; otherwise the custom-data
            // fallback below is the only source.
            ZDO eggZdo = (netView != null && netView.IsValid()) ? netView.GetZDO() : null;
            if (eggZdo != null)
            {
                // A missing star key returns -1, which keeps the "not found" marker and triggers
                // the fallbacks.
                visibleStar = eggZdo.GetInt(ZDOKeys.GeneticStarLevelHash, -1);
                generation = eggZdo.GetInt(ZDOKeys.GeneticGenerationHash, 1);
                affection = eggZdo.GetInt(ZDOKeys.AffectionHash, 0);
                motherId = eggZdo.GetString(ZDOKeys.MotherIdHash, string.Empty);
                sireId = eggZdo.GetString(ZDOKeys.ParentIdHash, string.Empty);
            }

            // Fallback to item metadata if ZDO is missing
            ItemDrop itemDrop = eggGrow.GetComponent<ItemDrop>();
            // Custom data is consulted only when the ZDO gave no star. Each field then overwrites
            // its current value independently when present and parseable. Ids overwrite only when
            // they are non-empty, so ZDO values already read may be replaced.
            if (visibleStar < 0)
            {
                if (itemDrop != null && itemDrop.m_itemData?.m_customData != null)
                {
                    Dictionary<string, string> customData = itemDrop.m_itemData.m_customData;

                    // Missing or unparseable strings leave the default or ZDO value in place.
                    if (customData.TryGetValue("TameCraft_GeneticStar", out string starStr) && int.TryParse(starStr, out int s))
                    {
                        visibleStar = s;
                    }
                    if (customData.TryGetValue("TameCraft_GeneticGen", out string genStr) && int.TryParse(genStr, out int g))
                    {
                        generation = g;
                    }
                    if (customData.TryGetValue("TameCraft_Affection", out string affStr) && int.TryParse(affStr, out int a))
                    {
                        affection = a;
                    }
                    if (customData.TryGetValue("TameCraft_MotherId", out string motherStr) && !string.IsNullOrEmpty(motherStr))
                    {
                        motherId = motherStr;
                    }
                    if (customData.TryGetValue("TameCraft_ParentId", out string sireStr) && !string.IsNullOrEmpty(sireStr))
                    {
                        sireId = sireStr;
                    }
                }
            }

            // Fallback to minimum safety if none resolved
            if (visibleStar < 0)
            {
                // Fallback to mapping vanilla visual level -1
                int vanillaLevel = (itemDrop != null) ? itemDrop.m_itemData.m_quality : hatchedNewborn.GetLevel();
                // Vanilla level n maps to star n-1, floored at 0: level 1 gives 0 and level 3
                // gives 2. The egg's quality is used when the egg has an ItemDrop; otherwise the
                // newborn's current level is used.
                visibleStar = Math.Max(0, vanillaLevel - 1);

                // Apply optional mutation only once at hatch transformation when no genetics were stored
                GlobalGeneticsConfig genCfg = ModConfig.Genetics;
                // A mutation can happen only in this path, where no stored genetics were found. It
                // needs genetics on, mutation on and a positive chance.
                if (genCfg.Enabled && genCfg.MutationEnabled && genCfg.MutationChance > 0f)
                {
                    // The chance is clamped to 0..1, and the roll lies in [0,1). A roll at or
                    // below the chance triggers, so a chance of 1 always does.
                    float mutationChance = Mathf.Clamp01(genCfg.MutationChance);
                    float roll = (float)new System.Random().NextDouble();
                    if (roll <= mutationChance)
                    {
                        // The star rises by one but is capped at MutationMaxStar. A star already
                        // above the cap is lowered to it: cap 2 with star 3 gives 2.
                        visibleStar = Math.Min(genCfg.MutationMaxStar, visibleStar + 1);
                        // The log reports the vanilla level, which is the star plus 1.
                        SubsystemLogger.LogInfo(Subsystem.Genetics, $"[Genetics] Mutation triggered on hatched egg! Level increased to {visibleStar + 1} (Roll={roll:F2} <= {mutationChance:F2}).");
                    }
                }
            }

            // 4. Assign persistent runtime state to newborn
            newbornState.StateVersion = PersistenceSystem.CurrentStateVersion;
            // The resolved values overwrite the newborn's state, and then the vanilla level is set
            // to the star plus 1.
            newbornState.MotherId = motherId;
            newbornState.ParentId = sireId;
            newbornState.Generation = generation;
            newbornState.Affection = affection;
            newbornState.GeneticStarLevel = visibleStar;
            // GeneticGeneration is set to the same value as Generation, and any genetic traits are
            // cleared.
            newbornState.GeneticGeneration = generation;
            newbornState.GeneticTraits = string.Empty;

            // Pregnancy fields are zeroed so a hatchling never starts pregnant.
            newbornState.IsPregnant = false;
            newbornState.PregnancyStart = 0;
            newbornState.PregnancyDuration = 0f;

            // 5. Apply Vanilla level (Stars + 1)
            hatchedNewborn.SetLevel(visibleStar + 1);

            // The log reads GetLevel after the level has been set, so it shows the applied level.
            string newbornId = newbornState.ZDO?.m_uid.ToString() ?? "unknown";
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Hatch complete: {newbornProfile.DisplayName} <{newbornId}> hatched with {visibleStar}★ (Level {hatchedNewborn.GetLevel()}).");
        }

        /// <summary>
        /// Hooks into the Growup transformation to transfer lineage state and genetics
        /// from the juvenile snapshot to the adult with high safety.
        /// </summary>
        public static void OnAdulthoodReached(JuvenileSnapshot juvenileSnapshot, Character adultChar)
        {
            // Without a snapshot or an adult, nothing is transferred.
            if (juvenileSnapshot == null || adultChar == null)
            {
                return;
            }

            // 1. Resolve adult creature profile
            CreatureProfile profile = juvenileSnapshot.Profile;
            // The snapshot's profile is preferred; the registry is asked about the adult only when
            // the snapshot carries none.
            if (profile == null)
            {
                CreatureRegistry.TryGetProfile(adultChar, out profile);
            }

            if (profile == null || !profile.Enabled)
            {
                return;
            }

            // 2. Register adult state
            CreatureState adultState = PersistenceSystem.OnCreatureLoaded(adultChar, profile);
            // An adult whose state cannot be registered or is not valid receives no lineage.
            if (adultState == null || !adultState.IsValid)
            {
                return;
            }

            // 3. Transfer lineage, metadata, and level genetics
            adultState.StateVersion = PersistenceSystem.CurrentStateVersion;
            // Lineage is copied verbatim: maturing does not increment the generation or change
            // affection.
            adultState.Generation = juvenileSnapshot.Generation;
            adultState.Affection = juvenileSnapshot.Affection;
            adultState.MotherId = juvenileSnapshot.MotherId;
            adultState.ParentId = juvenileSnapshot.ParentId;

            GeneticsSubsystem.TransferGeneticsToAdult(juvenileSnapshot, adultChar);

            // 4. Clear pregnancy state on the adult
            adultState.IsPregnant = false;
            // Pregnancy fields are cleared after the genetics transfer, so the adult never starts
            // pregnant.
            adultState.PregnancyStart = 0;
            adultState.PregnancyDuration = 0f;

            // The juvenile id comes from the snapshot and is "unknown" if the juvenile had no ZDO.
            string juvenileId = juvenileSnapshot.ZdoId;
            string adultId = adultState.ZDO?.m_uid.ToString() ?? "unknown";
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Maturity detected: {profile.DisplayName} juvenile <{juvenileId}> matured into adult <{adultId}>.");
            SubsystemLogger.LogInfo(Subsystem.Offspring, $"[Offspring] Metadata transferred: Generation: {adultState.Generation}, Affection: {adultState.Affection}, Mother: <{adultState.MotherId}>, Sire: <{adultState.ParentId}>.");
        }

        /// <summary>
        /// Hooks into the Growup transformation using a live CreatureState container.
        /// Constructs a pristine JuvenileSnapshot before completing the adult transformation.
        /// </summary>
        public static void OnAdulthoodReached(CreatureState juvenileState, Character adultChar)
        {
            // Copies the live state's values into a snapshot at this moment, so the adult receives
            // the juvenile's values as they stand now. The work is then done by the snapshot
            // overload.
            if (juvenileState == null || adultChar == null)
            {
                return;
            }

            // Construct a snapshot from the live juvenile state
            var snapshot = new JuvenileSnapshot
            {
                ZdoId = juvenileState.ZDO?.m_uid.ToString() ?? "unknown",
                Generation = juvenileState.Generation,
                Affection = juvenileState.Affection,
                MotherId = juvenileState.MotherId,
                ParentId = juvenileState.ParentId,
                GeneticStarLevel = juvenileState.GeneticStarLevel,
                GeneticGeneration = juvenileState.GeneticGeneration,
                GeneticTraits = juvenileState.GeneticTraits,
                Profile = juvenileState.Profile
            };

            // Delegate to the core maturation logic using the snapshot
            OnAdulthoodReached(snapshot, adultChar);
        }

        /// <summary>
        /// Resolves the fallback newborn spawned at mother's location if the Spawn Patch misses it.
        /// Enforces strict safety checks to prevent incorrect lineage corruption.
        /// </summary>
        public static Character ResolveFallbackNewborn(Procreation procreation, CreatureProfile profile)
        {
            // Returns null when there is nothing to search from or nothing to match against.
            if (procreation == null || profile == null)
            {
                return null;
            }

            Vector3 motherPos = procreation.transform.position;
            string offspringPrefab = profile.OffspringPrefabName;
            // Without an offspring prefab name, no character could match, so the search is
            // skipped.
            if (string.IsNullOrEmpty(offspringPrefab))
            {
                return null;
            }

            // Proximity threshold for safety (default limit 2.5m radius)
            const float maxAssociationDistance = 2.5f;
            // Every qualifying character is counted, and the last one seen is kept. Only a count
            // of exactly one is accepted.
            int matchCount = 0;
            Character matchingCharacter = null;

            List<Character> allCharacters = Character.GetAllCharacters();
            for (int i = 0; i < allCharacters.Count; i++)
            {
                Character c = allCharacters[i];
                if (c == null || c.gameObject == null)
                {
                    continue;
                }

                // Only tamed characters count as candidates.
                if (!c.IsTamed())
                {
                    continue;
                }

                string cPrefab = Utils.GetPrefabName(c.gameObject);
                // The prefab name comparison ignores case.
                if (!string.Equals(cPrefab, offspringPrefab, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Calculate distance from mother
                if (Vector3.Distance(motherPos, c.transform.position) > maxAssociationDistance)
                {
                    // Candidates must be within 2.5 m of the mother's current position.
                    continue;
                }

                // Ensure character is truly fresh newborn
                BaseAI baseAI = c.GetComponent<BaseAI>();
                // Candidates must have spawned less than 3 s ago, which excludes established
                // creatures standing nearby.
                if (baseAI == null || baseAI.GetTimeSinceSpawned().TotalSeconds >= 3.0)
                {
                    continue;
                }

                matchingCharacter = c;
                matchCount++;
            }

            // Only return match if exactly ONE match was found within range (strict unambiguity)
            if (matchCount == 1 && matchingCharacter != null)
            {
                // The log includes the mother's ZDO id through null-conditional calls, so a
                // missing net view prints an empty id instead of throwing.
                string newbornId = matchingCharacter.GetComponent<ZNetView>()?.GetZDO()?.m_uid.ToString() ?? "unknown";
                SubsystemLogger.LogWarning(Subsystem.Offspring, $"[Offspring] WARNING: fallback spatial offspring resolution used for mother {profile.DisplayName} <{procreation.GetComponent<ZNetView>()?.GetZDO()?.m_uid}>. Found unique newborn {matchingCharacter.name} <{newbornId}>.");
                return matchingCharacter;
            }
            else if (matchCount > 1)
            {
                // Two or more matches are logged and rejected. Zero matches fall through silently;
                // both cases return null.
                SubsystemLogger.LogWarning(Subsystem.Offspring, $"[Offspring] WARNING: Rejected ambiguous spatial offspring resolution: {matchCount} matching newborns found within {maxAssociationDistance:F1}m of mother. Lineage not assigned to prevent corruption.");
            }

            return null;
        }

        /// <summary>
        /// Resolves the fallback adult character at the Growup location if patch misses it.
        /// Enforces strict safety search to prevent incorrect lineage transferring.
        /// </summary>
        public static Character ResolveFallbackAdult(Growup growup, CreatureProfile profile)
        {
            // Returns null when there is no Growup or profile to search with.
            if (growup == null || profile == null)
            {
                return null;
            }

            Vector3 pos = growup.transform.position;
            // The adult is matched against the profile's own prefab name, whereas the newborn
            // search uses OffspringPrefabName.
            string adultPrefab = profile.PrefabName;

            // The radius is 2.0 m around the transformation point, tighter than the 2.5 m newborn
            // search.
            const float maxAssociationDistance = 2.0f;
            int matchCount = 0;
            Character matchingCharacter = null;

            List<Character> allCharacters = Character.GetAllCharacters();
            for (int i = 0; i < allCharacters.Count; i++)
            {
                Character c = allCharacters[i];
                if (c == null || c.gameObject == null)
                {
                    continue;
                }

                // Only tamed characters count as candidates.
                if (!c.IsTamed())
                {
                    continue;
                }

                string cPrefab = Utils.GetPrefabName(c.gameObject);
                if (!string.Equals(cPrefab, adultPrefab, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Calculate distance from transformation
                if (Vector3.Distance(pos, c.transform.position) > maxAssociationDistance)
                {
                    continue;
                }

                // Ensure character is truly fresh adult transformation
                BaseAI baseAI = c.GetComponent<BaseAI>();
                // Candidates must have spawned less than 3 s ago.
                if (baseAI == null || baseAI.GetTimeSinceSpawned().TotalSeconds >= 3.0)
                {
                    continue;
                }

                matchingCharacter = c;
                matchCount++;
            }

            // Exactly one match is returned. More than one is logged and rejected, and none
            // returns null without logging.
            if (matchCount == 1 && matchingCharacter != null)
            {
                string adultId = matchingCharacter.GetComponent<ZNetView>()?.GetZDO()?.m_uid.ToString() ?? "unknown";
                SubsystemLogger.LogWarning(Subsystem.Offspring, $"[Offspring] WARNING: fallback spatial adult resolution used for maturing juvenile. Found unique adult {matchingCharacter.name} <{adultId}>.");
                return matchingCharacter;
            }
            else if (matchCount > 1)
            {
                SubsystemLogger.LogWarning(Subsystem.Offspring, $"[Offspring] WARNING: Rejected ambiguous spatial adult resolution: {matchCount} matching adults found within {maxAssociationDistance:F1}m of transformation point. Lineage not transferred to prevent corruption.");
            }

            return null;
        }

        /// <summary>
        /// Resolves a single egg ItemDrop near the mother when the laying hook
        /// did not report one.
        /// </summary>
        public static ItemDrop ResolveFallbackEgg(Procreation procreation, CreatureProfile profile)
        {
            // Returns null when there is no mother or profile to search from.
            if (procreation == null || profile == null)
            {
                return null;
            }

            Vector3 motherPos = procreation.transform.position;
            const float maxDistance = 3.5f; // Search radius around mother

            // Using EggGrow components as primary egg identifiers
            EggGrow[] allEggs = UnityEngine.Object.FindObjectsByType<EggGrow>(FindObjectsSortMode.None);
            // The last egg seen is kept, but it is returned only if it was the sole match.
            EggGrow recentEgg = null;
            int matchCount = 0;

            // Any EggGrow within 3.5 m counts, with no species, age or ownership filter. An egg
            // already lying near the mother therefore raises the count, and the method returns
            // null.
            for (int i = 0; i < allEggs.Length; i++)
            {
                EggGrow e = allEggs[i];
                if (e == null || e.gameObject == null)
                {
                    continue;
                }

                // Must be within 3.5m proximity
                if (Vector3.Distance(motherPos, e.transform.position) > maxDistance)
                {
                    continue;
                }

                recentEgg = e;
                matchCount++;
            }

            // Strict single-match constraint
            if (matchCount == 1 && recentEgg != null)
            {
                // Returns the ItemDrop on the same object, which is null if the egg has none.
                return recentEgg.GetComponent<ItemDrop>();
            }

            return null;
        }

        /// <summary>
        /// Resolves the fallback newborn character that spawned after an egg hatched,
        /// if the Character.Awake patch missed it due to timing or infrastructure errors.
        /// </summary>
        public static Character ResolveFallbackHatchedNewborn(EggGrow eggGrow)
        {
            // Returns null without an egg.
            if (eggGrow == null)
            {
                return null;
            }

            Vector3 eggPos = eggGrow.transform.position;
            // The hatchling prefab is needed for matching; without it nothing can be resolved.
            if (eggGrow.m_grownPrefab == null)
            {
                return null;
            }

            // Candidates are compared, ignoring case, against this prefab asset's name.
            string hatchlingPrefab = eggGrow.m_grownPrefab.name;
            // The radius is 3 m around the egg's position.
            const float maxDistance = 3.0f;
            int matchCount = 0;
            Character matchingCharacter = null;

            List<Character> allCharacters = Character.GetAllCharacters();
            for (int i = 0; i < allCharacters.Count; i++)
            {
                Character c = allCharacters[i];
                if (c == null || c.gameObject == null)
                {
                    // Unlike the other character searches, this one does not require the candidate
                    // to be tamed.
                    continue;
                }

                // Must be the egg's hatchling prefab
                if (!string.Equals(Utils.GetPrefabName(c.gameObject), hatchlingPrefab, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Must be within 3m proximity
                if (Vector3.Distance(eggPos, c.transform.position) > maxDistance)
                {
                    continue;
                }

                // Ensure character is truly fresh newborn
                BaseAI baseAI = c.GetComponent<BaseAI>();
                // Candidates must have spawned less than 3 s ago, so older creatures of the same
                // species are ignored.
                if (baseAI == null || baseAI.GetTimeSinceSpawned().TotalSeconds >= 3.0)
                {
                    continue;
                }

                // The last match is kept, but it is returned only when exactly one candidate
                // qualified; otherwise the result is null.
                matchingCharacter = c;
                matchCount++;
            }

            // Strict single-match constraint
            return matchCount == 1 ? matchingCharacter : null;
        }
    }
}
