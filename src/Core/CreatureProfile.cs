/*
 * Holds the settings for one creature prefab: a prefab name and a display name, both required and
 * fixed, an optional offspring prefab name, and two independent birth-mode flags. Only Enabled can
 * be changed after construction.
 */
using System;

namespace TameCraft.Core
{
    /// <summary>
    /// Defines modding behavior settings for a specific creature prefab.
    /// Determines whether vanilla systems are replaced or supplemented by TameCraft.
    /// </summary>
    public class CreatureProfile
    {
        public string PrefabName { get; }
        public string OffspringPrefabName { get; }
        public string DisplayName { get; }
        /// <summary>
        /// The only settable property; the registry's support checks and the patches read it on
        /// each lookup, so a change takes effect on the next check.
        /// </summary>
        public bool Enabled { get; set; }
        public bool IsMammalianProcreation { get; }
        public bool IsEggLayer { get; }

        public CreatureProfile(
            string prefabName,
            string displayName,
            bool enabled = true,
            bool isMammalianProcreation = true,
            bool isEggLayer = false,
            string offspringPrefabName = null)
        {
            // A null prefab or display name throws ArgumentNullException. offspringPrefabName may
            // stay null, and the registry then records no offspring lookup for this profile.
            PrefabName = prefabName ?? throw new ArgumentNullException(nameof(prefabName));
            DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
            Enabled = enabled;
            IsMammalianProcreation = isMammalianProcreation;
            IsEggLayer = isEggLayer;
            OffspringPrefabName = offspringPrefabName;
        }

        public override string ToString()
        {
            return $"CreatureProfile[{PrefabName} ({DisplayName}), Enabled={Enabled}, Mammal={IsMammalianProcreation}, Egg={IsEggLayer}]";
        }
    }
}
