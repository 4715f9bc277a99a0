using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Core;
using UnityEngine;

namespace TameCraft.Subsystems.Affection
{
    /// <summary>
    /// Manages creature affection (the unified relationship meter), petting interaction,
    /// and level thresholds (4 Tiers: Distant, Neutral, Bonded, Devoted).
    /// </summary>
    public static class AffectionSubsystem
    {
        /// <summary>
        /// Resolves the current affection tier of the creature.
        /// </summary>
        public static AffectionTier GetTier(CreatureState state, CreatureProfile profile)
        {
            // Missing state or profile reads as the lowest tier. Thresholds are tested in
            // ascending order and assume Neutral < Bonded < Devoted; with 10/50/100, 49 is Neutral
            // and 100 is Devoted.
            if (state == null || profile == null) return AffectionTier.Distant;

            int val = state.Affection;

            if (val < ModConfig.Affection.NeutralThreshold.Value) return AffectionTier.Distant;
            if (val < ModConfig.Affection.BondedThreshold.Value) return AffectionTier.Neutral;
            if (val < ModConfig.Affection.DevotedThreshold.Value) return AffectionTier.Bonded;
            return AffectionTier.Devoted;
        }

        /// <summary>
        /// Checks if the creature's CreatureState affection meets the required units.
        /// </summary>
        public static bool IsAffectionSufficient(CreatureState state, int requiredPoints)
        {
            if (state == null) return false;
            // The comparison is inclusive, so affection equal to the requirement passes.
            return state.Affection >= requiredPoints;
        }

        /// <summary>
        /// Checks if the creature's CreatureState affection meets the breeding affection threshold.
        /// </summary>
        public static bool IsAffectionSufficientForBreeding(CreatureState state, CreatureProfile profile)
        {
            if (state == null || profile == null) return false;
            return state.Affection >= ModConfig.Breeding.BreedingAffectionThreshold.Value;
        }

        /// <summary>
        /// Invoked on the client when a player interacts with a tame creature.
        /// Intercepts the local owner interaction and dispatches an RPC to the owner if remote.
        /// </summary>
        public static void OnPetInteraction(Tameable tameable, CreatureProfile profile, Humanoid user)
        {
            if (tameable == null || profile == null || user == null) return;

            // Check configuration master switches
            if (!ModConfig.Enabled.Value || !ModConfig.Affection.Enabled.Value || !ModConfig.Affection.PettingAffectionEnabled.Value)
                return;

            // Without a stored state the press is dropped here, before any RPC is sent.
            if (!PersistenceSystem.TryGetState(tameable.GetComponent<Character>(), out var state) || state == null)
                return;

            ZNetView znv = tameable.GetComponent<ZNetView>();
            if (znv == null || !znv.IsValid()) return;

            string userName = user.GetHoverName();

            // Only the ZDO owner writes affection; other peers send the player name for the owner
            // to apply.
            if (znv.IsOwner())
            {
                // We own this creature, process immediately and clearly
                RecordPetting(state, profile, userName);
            }
            else
            {
                // Remote client: forward request to the creature's ZDO owner
                znv.InvokeRPC("TameCraft_Pet", userName);
            }
        }

        /// <summary>
        /// Records a local petting interaction, deriving cooldown from centralized CreatureState.
        /// </summary>
        public static void RecordPetting(CreatureState state, CreatureProfile profile, string playerName)
        {
            if (state == null || profile == null) return;

            // Only mutate state or write to ZDO if we own the creature
            if (!state.IsOwner) return;

            // Re-verify configuration values on the owner to prevent client trickery
            if (!ModConfig.Enabled.Value || !ModConfig.Affection.Enabled.Value || !ModConfig.Affection.PettingAffectionEnabled.Value)
                return;

            // Time is truncated to whole seconds. A LastPetTime of 0 is treated as never petted,
            // so the first pet skips the cooldown.
            long now = (long)(ZNet.instance != null ? ZNet.instance.GetTimeSeconds() : 0.0);
            float cooldown = ModConfig.Affection.PettingCooldownSeconds.Value;

            long lastPetTime = state.LastPetTime;
            if (lastPetTime > 0 && (now - lastPetTime) < cooldown)
            {
                return; // Still on cooldown
            }

            // The timestamp is stored before the gain check, so a pet with zero or negative
            // configured gain still starts the cooldown.
            state.LastPetTime = now;

            int gain = ModConfig.Affection.AffectionPerPet.Value;
            if (gain <= 0) return;

            int capMax = ModConfig.Affection.MaxAffection.Value;

            // Read sequentially (No shared TameCraft ZDO flush operation occurs here)
            int currentAff = state.Affection;
            AffectionTier oldTier = GetTier(state, profile);

            // Mutate CreatureState (single shared writer: SaveToZdo)
            state.Affection = Mathf.Clamp(currentAff + gain, 0, capMax);

            AffectionTier newTier = GetTier(state, profile);

            SubsystemLogger.LogDebug(Subsystem.Affection,
                $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> petted by {playerName}; affection {currentAff} -> {state.Affection} (Tier: {newTier})");

            // Tiers are compared before and after the change, so the tier message appears only on
            // the pet that crosses a threshold.
            if (newTier > oldTier)
            {
                SubsystemLogger.LogInfo(Subsystem.Affection, $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> reached {newTier} affection tier ({state.Affection} points)!");
            }
        }

        /// <summary>
        /// Records affection gains due to feeding the creature.
        /// Only applied when the local peer owns the creature.
        /// </summary>
        public static void RecordFeeding(CreatureState state, CreatureProfile profile, ItemDrop item, int gain)
        {
            if (state == null || profile == null) return;
            if (!state.IsOwner) return;

            int capMax = ModConfig.Affection.MaxAffection.Value;

            int currentAff = state.Affection;
            AffectionTier oldTier = GetTier(state, profile);

            // Gain may be negative here, and the clamp keeps the result at or above 0, e.g. 5 +
            // (-10) stores 0.
            state.Affection = Mathf.Clamp(currentAff + gain, 0, capMax);

            AffectionTier newTier = GetTier(state, profile);

            string itemName = item?.m_itemData?.m_shared?.m_name ?? item?.name ?? "Food";

            SubsystemLogger.LogDebug(Subsystem.Affection,
                $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> fed with {itemName}; affection {currentAff} -> {state.Affection} (Tier: {newTier})");

            if (newTier > oldTier)
            {
                SubsystemLogger.LogInfo(Subsystem.Affection, $"{profile.DisplayName} <{state.ZDO?.m_uid.ToString() ?? "unknown"}> reached {newTier} affection tier ({state.Affection} points)!");
            }
        }
    }
}
