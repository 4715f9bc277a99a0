/*
 * Holds the mod's settings as static properties and fills them in Initialize, which must run
 * before any of them is read, since each one starts as null. Initialize first checks for a pending
 * migration, then binds the General entries and constructs the five section objects against the
 * same ConfigFile. It applies any active migration after that binding and then tries to save the
 * file.
 */
using BepInEx.Configuration;
using TameCraft.Common;

namespace TameCraft.Configuration
{
    public static class ModConfig
    {
        private const string GeneralSection = "General";

        public static ConfigEntry<int> ConfigVersion { get; private set; } = null!;
        public static ConfigEntry<bool> Enabled { get; private set; } = null!;
        public static ConfigEntry<bool> DebugLogging { get; private set; } = null!;

        public static GlobalTamingConfig Taming { get; private set; } = null!;
        public static GlobalAffectionConfig Affection { get; private set; } = null!;
        public static GlobalBreedingConfig Breeding { get; private set; } = null!;
        public static GlobalOffspringConfig Offspring { get; private set; } = null!;
        public static GlobalGeneticsConfig Genetics { get; private set; } = null!;

        public static void Initialize(ConfigFile config)
        {
            if (config == null) throw new System.ArgumentNullException(nameof(config));

            // Errors from the migration check are logged and swallowed so binding still proceeds;
            // migration then stays null and nothing is migrated.
            ConfigMigrationService.MigrationData? migration = null;
            try
            {
                migration = ConfigMigrationService.CheckAndPrepareMigration(config);
            }
            catch (System.Exception ex)
            {
                SubsystemLogger.LogWarning(Subsystem.Husbandry, $"Config migration check encountered an exception: {ex.Message}");
            }

            // The target version is only the default; a file that already has ConfigVersion keeps
            // its stored value.
            ConfigVersion = config.Bind(GeneralSection, "ConfigVersion", ConfigMigrationService.TargetConfigVersion,
                "Internal configuration version used for automated migration. Do not modify.");

            Enabled = config.Bind(GeneralSection, "Enabled", true,
                "Master switch for TameCraft. If false, the mod remains completely inactive and all vanilla mechanics run unaltered.");

            DebugLogging = config.Bind(GeneralSection, "DebugLogging", false,
                "Enables verbose debug logs for breeding checks, affection calculations, and state changes. Recommended for troubleshooting or testing.");

            Taming = new GlobalTamingConfig(config);
            Affection = new GlobalAffectionConfig(config);
            Breeding = new GlobalBreedingConfig(config);
            Offspring = new GlobalOffspringConfig(config);
            Genetics = new GlobalGeneticsConfig(config);

            // Runs only after all five section objects have been constructed and their entries
            // bound, and only when the check returned data marked active.
            if (migration != null && migration.IsActive)
            {
                ConfigMigrationService.ApplyMigrationData(migration);
            }

            // A failed save is only logged; the bound entries still hold their values in memory,
            // and Initialize completes.
            try
            {
                config.Save();
            }
            catch (System.Exception ex)
            {
                SubsystemLogger.LogWarning(Subsystem.Husbandry, $"Could not immediately save configuration: {ex.Message}");
            }
        }
    }
}
