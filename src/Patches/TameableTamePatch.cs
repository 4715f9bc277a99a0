/*
 * Logs at info level when an enabled registered creature becomes tamed, using its network object
 * id, or "unknown" when none is available. Unlike the other patches it checks no mod or taming
 * toggle, so it logs even when they are off.
 */
using BepInEx.Logging;
using HarmonyLib;
using TameCraft.Configuration;
using TameCraft.Core;
using UnityEngine;

namespace TameCraft.Patches
{
    /// <summary>
    /// Tameable.Tame postfix for universal taming session logging.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "Tame")]
    public static class TameableTamePatch
    {
        [HarmonyPostfix]
        public static void Postfix(Tameable __instance)
        {
            if (__instance == null) return;

            if (CreatureRegistry.TryGetProfile(__instance.gameObject, out var profile) && profile != null && profile.Enabled)
            {
                string zdoId = __instance.GetComponent<ZNetView>()?.GetZDO()?.m_uid.ToString() ?? "unknown";
                Common.SubsystemLogger.LogInfo(Common.Subsystem.Taming, $"Creature {profile.DisplayName} <{zdoId}> became tamed.");
            }
        }
    }
}
