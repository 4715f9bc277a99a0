/*
 * BepInEx entry point that loads configuration and sets up logging. Unless the mod is disabled, it
 * then applies every Harmony patch in the assembly, and it removes those patches under the same id
 * when the plugin object is destroyed.
 */
using BepInEx;
using HarmonyLib;
using TameCraft.Common;
using TameCraft.Configuration;

namespace TameCraft
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class TameCraftPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.tamecraft.valheim";
        public const string PluginName = "TameCraft";
        public const string PluginVersion = "1.1.6";

        private Harmony? _harmony;
        public static TameCraftPlugin? Instance { get; private set; }

        private void Awake()
        {
            // Set before the enabled check, so Instance exists even when the mod is disabled.
            Instance = this;

            // Initialize configuration
            ModConfig.Initialize(Config);

            // Configure SubsystemLogger
            SubsystemLogger.Initialize(Logger, () => ModConfig.DebugLogging?.Value ?? false);

            if (!ModConfig.Enabled.Value)
            {
                SubsystemLogger.LogInfo(Subsystem.Husbandry, $"{PluginName} v{PluginVersion} is disabled in configuration.");
                return;
            }

            _harmony = new Harmony(PluginGUID);
            _harmony.PatchAll();

            SubsystemLogger.LogInfo(Subsystem.Husbandry, $"{PluginName} v{PluginVersion} initialized and patched successfully.");
            
            if (ModConfig.DebugLogging.Value)
            {
                SubsystemLogger.LogDebug(Subsystem.Husbandry, "Verbose debug logging is enabled.");
            }
        }

        private void OnDestroy()
        {
            // Null-conditional because _harmony stays null when Awake returned early with the mod
            // disabled.
            _harmony?.UnpatchAll(PluginGUID);
            _harmony = null;
            SubsystemLogger.LogInfo(Subsystem.Husbandry, $"{PluginName} unloaded.");
            Instance = null;
        }
    }
}
