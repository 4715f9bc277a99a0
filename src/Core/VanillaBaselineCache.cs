/*
 * Records, per creature prefab name, the first value seen for each tuned property and returns that
 * first value on every later call. The properties are taming time, fed duration, check interval,
 * pregnancy duration, grow time, partner and enclosure ranges, creature limit and consumable
 * items. Every GetOrCreate method follows one pattern: an empty name bypasses the cache, a
 * non-positive input becomes a fixed fallback, and lookup-then-insert runs under one shared lock.
 * Once a name is stored, later inputs are ignored, so passing in an already scaled value leaves
 * the baseline unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TameCraft.Core
{
    /// <summary>
    /// Thread-safe cache storing the native Valheim vanilla baseline properties
    /// captured the first time each creature species is seen.
    /// This cache is never polluted by TameCraft multipliers, preventing stacking
    /// when configuration values change.
    /// </summary>
    public static class VanillaBaselineCache
    {
        /// <summary>
        /// One lock guards all nine dictionaries, so the check and insert in each method cannot
        /// interleave with another call.
        /// </summary>
        private static readonly object _lock = new object();

        // Cached Vanilla Baselines (keyed by creature Prefab Name)
        private static readonly Dictionary<string, float> _tamingTimes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys compare case-insensitively, so "boar" and "Boar" share one baseline.
        /// </summary>
        private static readonly Dictionary<string, float> _fedDurations = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, float> _checkIntervals = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, float> _pregnancyDurations = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, float> _growTimes = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, float> _partnerCheckRanges = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, float> _enclosureCheckRanges = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> _creatureLimits = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds a copy of the first item list seen for each name, taken when the entry is
        /// inserted.
        /// </summary>
        private static readonly Dictionary<string, List<ItemDrop>> _nativeConsumeItems = new Dictionary<string, List<ItemDrop>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the sanitized native prefab name for a GameObject
        /// (e.g. "Boar", "Wolf", "Lox").
        /// </summary>
        public static string GetCleanPrefabName(GameObject obj)
        {
            // A null object yields an empty string, which every GetOrCreate method treats as
            // uncached.
            if (obj == null)
                return string.Empty;

            return Utils.GetPrefabName(obj);
        }

        public static float GetOrCreateTamingTime(string prefabName, float originalValue)
        {
            // An empty or null name skips the cache and only applies the fallback, so the result
            // follows the input on every call.
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : 1800f;

            lock (_lock)
            {
                // First value wins: GetOrCreateTamingTime("Boar", 0) stores the 1800 fallback, and
                // a later call with 600 still returns 1800.
                if (!_tamingTimes.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : 1800f;
                    _tamingTimes[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreateFedDuration(string prefabName, float originalValue)
        {
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : 120f;

            lock (_lock)
            {
                if (!_fedDurations.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : 120f;
                    _fedDurations[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreateCheckInterval(string prefabName, float originalValue)
        {
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : 30f;

            lock (_lock)
            {
                if (!_checkIntervals.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : 30f;
                    _checkIntervals[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreatePregnancyDuration(string prefabName, float originalValue)
        {
            // Pregnancy duration has no positive fallback. Negatives clamp to 0 and 0 itself is
            // kept, so a species first seen with 0 stays at 0.
            if (string.IsNullOrEmpty(prefabName))
                return Mathf.Max(0f, originalValue);

            lock (_lock)
            {
                if (!_pregnancyDurations.TryGetValue(prefabName, out float val))
                {
                    val = Mathf.Max(0f, originalValue);
                    _pregnancyDurations[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreateGrowTime(string prefabName, float originalValue)
        {
            // The fallback is picked by name before the empty check: "Egg" or "AsksvinEgg", in any
            // case, gets 1800 and every other name gets 3000. string.Equals accepts a null name
            // here.
            float fallback = (string.Equals(prefabName, "Egg", StringComparison.OrdinalIgnoreCase) ||
                             string.Equals(prefabName, "AsksvinEgg", StringComparison.OrdinalIgnoreCase))
                             ? 1800f : 3000f;

            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : fallback;

            lock (_lock)
            {
                if (!_growTimes.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : fallback;
                    _growTimes[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreatePartnerCheckRange(string prefabName, float originalValue)
        {
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : 3f;

            lock (_lock)
            {
                if (!_partnerCheckRanges.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : 3f;
                    _partnerCheckRanges[prefabName] = val;
                }
                return val;
            }
        }

        public static float GetOrCreateEnclosureCheckRange(string prefabName, float originalValue)
        {
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0f ? originalValue : 10f;

            lock (_lock)
            {
                if (!_enclosureCheckRanges.TryGetValue(prefabName, out float val))
                {
                    val = originalValue > 0f ? originalValue : 10f;
                    _enclosureCheckRanges[prefabName] = val;
                }
                return val;
            }
        }

        /// <summary>
        /// Same pattern with integers: a first-seen limit of 0 or less is stored as 5.
        /// </summary>
        public static int GetOrCreateCreatureLimit(string prefabName, int originalValue)
        {
            if (string.IsNullOrEmpty(prefabName))
                return originalValue > 0 ? originalValue : 5;

            lock (_lock)
            {
                if (!_creatureLimits.TryGetValue(prefabName, out int val))
                {
                    val = originalValue > 0 ? originalValue : 5;
                    _creatureLimits[prefabName] = val;
                }
                return val;
            }
        }

        public static List<ItemDrop> GetOrCreateNativeConsumeItems(string prefabName, List<ItemDrop> originalItems)
        {
            // With no name, the caller's own list is returned as is, or a new empty list when it
            // is null.
            if (string.IsNullOrEmpty(prefabName))
                return originalItems ?? new List<ItemDrop>();

            lock (_lock)
            {
                if (!_nativeConsumeItems.TryGetValue(prefabName, out List<ItemDrop>? val))
                {
                    // Copying at first storage means later changes to the caller's list do not
                    // reach the cache.
                    val = originalItems != null ? new List<ItemDrop>(originalItems) : new List<ItemDrop>();
                    _nativeConsumeItems[prefabName] = val;
                }
                // The stored list itself is returned, so a caller that modifies it changes the
                // baseline every later caller receives.
                return val;
            }
        }
    }
}
