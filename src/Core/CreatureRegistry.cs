using System;
using System.Collections.Generic;
using UnityEngine;

namespace TameCraft.Core
{
    /// <summary>
    /// Registry mapping unmodded creature prefabs to their TameCraft modding profiles.
    /// </summary>
    public static class CreatureRegistry
    {
        /// <summary>
        /// Both maps compare names case-insensitively and are guarded by the same lock on
        /// _profilesByName.
        /// </summary>
        private static readonly Dictionary<string, CreatureProfile> _profilesByName;
        private static readonly Dictionary<string, CreatureProfile> _profilesByOffspringName;

        static CreatureRegistry()
        {
            _profilesByName = new Dictionary<string, CreatureProfile>(StringComparer.OrdinalIgnoreCase);
            _profilesByOffspringName = new Dictionary<string, CreatureProfile>(StringComparer.OrdinalIgnoreCase);
            // Runs once before first use, so the default profiles exist before any lookup or
            // RegisterProfile call.
            InitializeDefaultProfiles();
        }

        private static void InitializeDefaultProfiles()
        {
            // Default registrations for unmodded creatures
            RegisterProfile(new CreatureProfile("Boar", "Boar", true, true, false, "Boar_piggy"));         // Mammal breeding validation
            RegisterProfile(new CreatureProfile("Wolf", "Wolf", true, true, false, "Wolf_cub"));           // Mammal breeding validation
            RegisterProfile(new CreatureProfile("Lox", "Lox", true, true, false, "Lox_calf"));            // Mammal breeding validation
            // The Hen profile's offspring prefab is "Chicken", so a lookup for "Chicken" resolves
            // to the Hen profile.
            RegisterProfile(new CreatureProfile("Hen", "Hen", true, false, true, "Chicken"));             // Egg-laying validation (Taming parity only)
            RegisterProfile(new CreatureProfile("Asksvin", "Asksvin", true, false, true, "Asksvin_hatchling")); // Egg-laying validation (Taming parity only)
        }

        /// <summary>
        /// Registers or updates a modding profile for a creature prefab.
        /// </summary>
        public static void RegisterProfile(CreatureProfile profile)
        {
            if (profile == null) throw new ArgumentNullException(nameof(profile));

            // One lock covers both maps, so a reader never sees a profile in one map but not yet
            // in the other.
            lock (_profilesByName)
            {
                // Registering a prefab name that already exists replaces its profile.
                _profilesByName[profile.PrefabName] = profile;
                if (!string.IsNullOrEmpty(profile.OffspringPrefabName))
                {
                    _profilesByOffspringName[profile.OffspringPrefabName] = profile;
                }
            }
        }

        public static bool TryGetProfileByOffspring(string offspringPrefab, out CreatureProfile profile)
        {
            profile = null;
            if (string.IsNullOrEmpty(offspringPrefab)) return false;

            lock (_profilesByName)
            {
                // Only the offspring map is consulted here, so an adult prefab name returns false.
                return _profilesByOffspringName.TryGetValue(offspringPrefab, out profile);
            }
        }

        /// <summary>
        /// Attempts to find the modding profile for a specific creature prefab name.
        /// </summary>
        public static bool TryGetProfile(string prefabName, out CreatureProfile profile)
        {
            profile = null;
            if (string.IsNullOrEmpty(prefabName))
            {
                return false;
            }

            // A match by prefab name wins over a match by offspring name. A juvenile prefab such
            // as Boar_piggy resolves to its adult's profile, so one profile covers both stages.
            lock (_profilesByName)
            {
                // First, check if the creature is registered by its prefab name
                if (_profilesByName.TryGetValue(prefabName, out profile))
                {
                    return true;
                }
                
                // Second, check if the creature is registered by its offspring prefab name
                if (_profilesByOffspringName.TryGetValue(prefabName, out profile))
                {
                    return true;
                }
                
                // Unregistered creatures have no profile and stay vanilla
                return false;
            }
        }

        /// <summary>
        /// Attempts to find the modding profile for a Unity GameObject based on its name.
        /// </summary>
        public static bool TryGetProfile(GameObject gameObject, out CreatureProfile profile)
        {
            profile = null;
            if (gameObject == null)
            {
                return false;
            }

            return TryGetProfile(Utils.GetPrefabName(gameObject), out profile);
        }

        /// <summary>
        /// Attempts to find the modding profile for a Valheim Character.
        /// </summary>
        public static bool TryGetProfile(Character character, out CreatureProfile profile)
        {
            profile = null;
            if (character == null)
            {
                return false;
            }

            return TryGetProfile(character.gameObject, out profile);
        }

        /// <summary>
        /// Checks if a specific creature prefab is registered and enabled for TameCraft modding.
        /// </summary>
        public static bool IsSupported(string prefabName)
        {
            // Disabled profiles count as unsupported, even though TryGetProfile still finds them.
            return TryGetProfile(prefabName, out var profile) && profile != null && profile.Enabled;
        }

        /// <summary>
        /// Checks if a GameObject instance matches an enabled TameCraft creature profile.
        /// </summary>
        public static bool IsSupported(GameObject gameObject)
        {
            return TryGetProfile(gameObject, out var profile) && profile != null && profile.Enabled;
        }

        /// <summary>
        /// Checks if a Character instance matches an enabled TameCraft creature profile.
        /// </summary>
        public static bool IsSupported(Character character)
        {
            return TryGetProfile(character, out var profile) && profile != null && profile.Enabled;
        }
    }
}
