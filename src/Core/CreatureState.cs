/*
 * Wraps each creature's Character in a CreatureState whose properties read and write TameCraft
 * data directly in the creature's ZDO. The wrapper itself holds only the Character, its ZNetView,
 * its profile and an RPC flag. Wrappers are cached per Character in a weak table.
 * PersistenceSystem.OnCreatureLoaded is the load entry point: it fetches the wrapper, registers
 * the petting RPC once, writes first-time defaults on the owner and runs genetic migration.
 * Setters do nothing unless this client owns the object, and getters fall back to defaults when no
 * ZDO is available.
 */
using System;
using System.Runtime.CompilerServices;
using TameCraft.Common;
using TameCraft.Configuration;
using TameCraft.Subsystems.Genetics;
using UnityEngine;

namespace TameCraft.Core
{
    /// <summary>
    /// Stateless facade class that stores modded states inside Valheim's native ZDO.
    /// Ensures complete survival across logout/login, server save/load cycles.
    /// </summary>
    public class CreatureState
    {
        public Character Character { get; }
        public ZNetView? NetView { get; }
        public CreatureProfile Profile { get; }

        /// <summary>
        /// Re-evaluated on each access, so a view that has become invalid yields null rather than a
        /// stale ZDO.
        /// </summary>
        public ZDO? ZDO
        {
            get
            {
                if (NetView != null && NetView.IsValid())
                {
                    return NetView.GetZDO();
                }

                return null;
            }
        }

        public bool IsValid
        {
            get
            {
                return NetView != null && NetView.IsValid() && ZDO != null;
            }
        }

        /// <summary>
        /// Ownership gates every setter below. On a non-owner client, writes are dropped without an
        /// error.
        /// </summary>
        public bool IsOwner
        {
            get
            {
                return NetView != null && NetView.IsValid() && NetView.IsOwner();
            }
        }

        /// <summary>
        /// Weak keys tie each CreatureState's lifetime to its Character. Once the Character is no
        /// longer referenced elsewhere, the entry can vanish without explicit removal.
        /// </summary>
        private static readonly ConditionalWeakTable<Character, CreatureState> _stateCache = new ConditionalWeakTable<Character, CreatureState>();

        /// <summary>
        /// Set by OnCreatureLoaded after it attempts the petting RPC registration, so later loads
        /// of the same Character skip registration.
        /// </summary>
        public bool IsRpcRegistered { get; set; } = false;

        public CreatureState(Character character, ZNetView? netView, CreatureProfile profile)
        {
            Character = character ?? throw new ArgumentNullException(nameof(character));
            NetView = netView;
            Profile = profile ?? throw new ArgumentNullException(nameof(profile));
        }

        /// <summary>
        /// Lookup only: unlike GetOrCreate and PersistenceSystem.TryGetState, this never creates a
        /// cache entry.
        /// </summary>
        public static bool TryGet(Character character, out CreatureState? state)
        {
            state = null;
            if (character == null)
                return false;
            return _stateCache.TryGetValue(character, out state);
        }

        /// <summary>
        /// The profile from the first call is kept for the life of the cached state, and later
        /// calls ignore their profile argument. The ZNetView, possibly null, is captured once on
        /// creation and never looked up again.
        /// </summary>
        public static CreatureState GetOrCreate(Character character, CreatureProfile profile)
        {
            if (character == null)
                throw new ArgumentNullException(nameof(character));

            if (_stateCache.TryGetValue(character, out CreatureState? existing))
            {
                return existing!;
            }

            ZNetView? netView = character.GetComponent<ZNetView>();
            CreatureState state = new CreatureState(character, netView, profile);
            _stateCache.Add(character, state);
            return state;
        }

        // ----- Persistent Properties -----

        public int StateVersion
        {
            // A value of 0, which is also returned when no ZDO exists, is what OnCreatureLoaded
            // treats as a creature never initialized.
            get { return ZDO?.GetInt(ZDOKeys.StateVersionHash, 0) ?? 0; }
            set
            {
                // Each setter begins with this same owner check, so only the client holding
                // ownership changes the stored value.
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.StateVersionHash, value);
            }
        }

        public int Affection
        {
            get { return ZDO?.GetInt(ZDOKeys.AffectionHash, 0) ?? 0; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.AffectionHash, value);
            }
        }

        public bool IsPregnant
        {
            get { return ZDO?.GetBool(ZDOKeys.IsPregnantHash, false) ?? false; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.IsPregnantHash, value);
            }
        }

        public long PregnancyStart
        {
            get { return ZDO?.GetLong(ZDOKeys.PregnancyStartHash, 0L) ?? 0L; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.PregnancyStartHash, value);
            }
        }

        public float PregnancyDuration
        {
            get { return ZDO?.GetFloat(ZDOKeys.PregnancyDurationHash, 0f) ?? 0f; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.PregnancyDurationHash, value);
            }
        }

        public string ParentId
        {
            get { return ZDO?.GetString(ZDOKeys.ParentIdHash, string.Empty) ?? string.Empty; }
            set
            {
                if (!IsOwner) return;
                // Null is stored as an empty string, matching the getter's empty default.
                ZDO?.Set(ZDOKeys.ParentIdHash, value ?? string.Empty);
            }
        }

        public string MotherId
        {
            get { return ZDO?.GetString(ZDOKeys.MotherIdHash, string.Empty) ?? string.Empty; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.MotherIdHash, value ?? string.Empty);
            }
        }

        public int Generation
        {
            get { return ZDO?.GetInt(ZDOKeys.GenerationHash, 0) ?? 0; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.GenerationHash, value);
            }
        }

        public long LastPetTime
        {
            get { return ZDO?.GetLong(ZDOKeys.LastPetTimeHash, 0L) ?? 0L; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.LastPetTimeHash, value);
            }
        }

        public bool HasGeneticData
        {
            // A stored -1, the default for a missing key, means no genetic data. Any value of 0 or
            // more, including 0, counts as present.
            get { return ZDO != null && ZDO.GetInt(ZDOKeys.GeneticStarLevelHash, -1) >= 0; }
        }

        public int GeneticStarLevel
        {
            get
            {
                int val = ZDO?.GetInt(ZDOKeys.GeneticStarLevelHash, -1) ?? -1;
                if (val >= 0) return val;
                // Without stored genetics the star level is derived from the in-game level, e.g.
                // level 3 gives 2 and level 1 gives 0. Math.Max keeps levels below 1 from going
                // negative.
                return Math.Max(0, Character.GetLevel() - 1);
            }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.GeneticStarLevelHash, value);
            }
        }

        public int GeneticGeneration
        {
            // Falls back to Generation while no genetic generation has been written, so both read
            // the same until this key is set.
            get { return ZDO?.GetInt(ZDOKeys.GeneticGenerationHash, this.Generation) ?? this.Generation; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.GeneticGenerationHash, value);
            }
        }

        public string GeneticTraits
        {
            get { return ZDO?.GetString(ZDOKeys.GeneticTraitsHash, string.Empty) ?? string.Empty; }
            set
            {
                if (!IsOwner) return;
                ZDO?.Set(ZDOKeys.GeneticTraitsHash, value ?? string.Empty);
            }
        }
    }

    /// <summary>
    /// High-level systems executive class that loads modded custom state on spawn.
    /// </summary>
    public static class PersistenceSystem
    {
        /// <summary>
        /// Written to StateVersion on first initialization. Any non-zero stored version is treated
        /// as already initialized.
        /// </summary>
        public const int CurrentStateVersion = 1;

        /// <summary>
        /// Called when a creature is instantiated, synced, or loaded from Nview/ZDO.
        /// Initializes state defaults if this is a fresh creature or creature updated from an older mod version.
        /// </summary>
        public static CreatureState? OnCreatureLoaded(Character character, CreatureProfile profile)
        {
            // Returns null only for missing arguments. A state without a valid ZDO is still
            // returned, so callers always receive the cached wrapper.
            if (character == null || profile == null)
                return null;

            CreatureState state = CreatureState.GetOrCreate(character, profile);
            // With no valid ZDO nothing can be read or written, so RPC registration and defaults
            // are deferred to a later call. IsRpcRegistered stays false until then.
            if (!state.IsValid)
            {
                return state;
            }

            if (!state.IsRpcRegistered && state.NetView != null && state.NetView.IsValid())
            {
                try
                {
                    // Ownership is checked when the RPC arrives, not when it is registered. Only
                    // the client that owns the creature at delivery records the petting.
                    state.NetView.Register<string>("TameCraft_Pet", (sender, playerName) =>
                    {
                        if (state.IsOwner)
                        {
                            TameCraft.Subsystems.Affection.AffectionSubsystem.RecordPetting(state, profile, playerName);
                        }
                    });
                }
                catch (ArgumentException)
                {
                    // RPC already registered on this object
                }
                // The flag is set whether registration succeeded or threw ArgumentException, so
                // registration is not retried on every load.
                state.IsRpcRegistered = true;
            }

            string zdoString = state.ZDO?.m_uid.ToString() ?? "unknown";

            int version = state.StateVersion;
            // Version 0 marks a fresh or unversioned creature. A non-owner leaves it at 0 and
            // writes nothing.
            if (version == 0)
            {
                // Initialize pristine default state ONLY if this client is authoritative (Owner)
                if (state.IsOwner)
                {
                    // The version is written first among the defaults. MotherId and the genetic
                    // fields are not touched here; genetics are handled by the migration step
                    // below.
                    state.StateVersion = CurrentStateVersion;
                    state.Affection = 0;
                    state.IsPregnant = false;
                    state.PregnancyStart = 0L;
                    state.PregnancyDuration = 0f;
                    state.ParentId = string.Empty;
                    state.Generation = 0;
                    state.LastPetTime = 0L;

                    SubsystemLogger.LogDebug(Subsystem.Persistence,
                        $"Initialized {profile.DisplayName} <{zdoString}> with state version {CurrentStateVersion}");
                }
            }
            else
            {
                // Loaded existing state from ZDO
                SubsystemLogger.LogDebug(Subsystem.Persistence,
                    $"Loaded {profile.DisplayName} <{zdoString}>: affection={state.Affection} lastPet={state.LastPetTime} pregnancy={state.IsPregnant} generation={state.Generation}");
            }

            // Legacy migration: write genetic data to the ZDO for creatures that have none yet
            if (state.IsOwner && !state.HasGeneticData && !TameCraft.Subsystems.Offspring.OffspringContext.IsInBirthOrMaturityTransition)
            {
                // Runs on owner loads whenever HasGeneticData is false, after version handling. It
                // is skipped while OffspringContext reports a birth or maturity transition in
                // progress.
                TameCraft.Subsystems.Genetics.GeneticsSubsystem.InitializeLegacyCreature(state);
            }

            return state;
        }

        public static bool TryGetState(Character character, out CreatureState? state)
        {
            state = null;
            if (character == null)
                return false;

            // A cached state is returned even if its profile has since been disabled. The registry
            // is consulted only when no state exists.
            if (CreatureState.TryGet(character, out state))
                return true;

            if (CreatureRegistry.TryGetProfile(character, out CreatureProfile? profile))
            {
                // A missing or disabled profile yields no state, and the out value stays null.
                if (profile != null && profile.Enabled)
                {
                    state = CreatureState.GetOrCreate(character, profile);
                    return true;
                }
            }

            return false;
        }
    }
}
