/*
 * Detects which layout the mod's BepInEx config file uses by scanning its raw text. For older
 * layouts, it copies the old values into a MigrationData object before the live config is wiped.
 * CheckAndPrepareMigration reads the file and picks a migrate path by version, which parses the
 * text with LegacyConfigModel, backs the file up under a name from GetUniqueBackupPath, deletes it
 * and empties the in-memory ConfigFile. The returned data is later passed to ApplyMigrationData,
 * which writes it into the ModConfig entries and stamps the target version. The two calls must run
 * in that order, and every ModConfig entry that ApplyMigrationData writes must exist by the time
 * it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using TameCraft.Common;

namespace TameCraft.Configuration
{
    /// <summary>
    /// Service orchestrating migration from legacy configurations (v1.0.x and v1.1.0/v2)
    /// to the new unified v1.2 "Max" configuration structure (v3).
    /// </summary>
    public static class ConfigMigrationService
    {
        /// <summary>
        /// Target configuration version (v1.2.0 / v3).
        /// </summary>
        public const int TargetConfigVersion = 3;

        /// <summary>
        /// Data holder for migrated values, decoupled from live BepInEx ConfigEntries.
        /// </summary>
        public class MigrationData
        {
            /// <summary>
            /// A freshly constructed instance has this false. Only the two migrate methods set it
            /// true, and ApplyMigrationData returns at once for any instance where it is false.
            /// </summary>
            public bool IsActive { get; set; }
            /// <summary>
            /// ApplyMigrationData writes TargetConfigVersion directly and never reads this
            /// property, so changing it on an instance does not change what gets saved.
            /// </summary>
            public int ConfigVersion { get; set; } = TargetConfigVersion;

            // General
            public bool Enabled { get; set; } = true;
            public bool DebugLogging { get; set; } = false;

            // Taming
            public bool TamingEnabled { get; set; } = true;
            /// <summary>
            /// The ?? fallbacks in MigrateV1ToV3 and MigrateV2ToV3 repeat these same starting
            /// values. A changed default here must also be changed there, or a missing key and an
            /// untouched field will give different results.
            /// </summary>
            public float TamingSpeedMultiplier { get; set; } = 3.0f;
            public float FeedingIntervalMultiplier { get; set; } = 2.0f;
            public bool AllowTamingWhileAlerted { get; set; } = false;
            /// <summary>
            /// Override strings stay empty unless a migrate path fills them. The Save helpers write
            /// an override entry only when its string is non-empty, so an empty string leaves that
            /// entry at whatever value it was bound with.
            /// </summary>
            public string AllowedFoodsOverrides { get; set; } = string.Empty;
            public string AllowTamingWhileAlertedOverrides { get; set; } = string.Empty;
            public string IgnoreHungerOverrides { get; set; } = string.Empty;
            public string TamingEnabledOverrides { get; set; } = string.Empty;
            public string TameDurationOverrides { get; set; } = string.Empty;
            public string FeedingIntervalOverrides { get; set; } = string.Empty;

            // Breeding
            public bool BreedingEnabled { get; set; } = true;
            public float BreedingCheckSpeedMultiplier { get; set; } = 2.0f;
            public float PregnancySpeedMultiplier { get; set; } = 2.0f;
            /// <summary>
            /// Values read from old files are copied as parsed, with no clamping, so a stored
            /// PregnancyChance of 1.5 arrives here as 1.5.
            /// </summary>
            public float PregnancyChance { get; set; } = 0.8f;
            public int RequiredLovePoints { get; set; } = 2;
            public bool RequireAffectionForBreeding { get; set; } = true;
            public int BreedingAffectionThreshold { get; set; } = 5;
            /// <summary>
            /// Neither migrate path reads these three multipliers, so they always reach
            /// ApplyMigrationData as 1.0 and are written that way.
            /// </summary>
            public float PartnerCheckRangeMultiplier { get; set; } = 1.0f;
            public float EnclosureCheckRangeMultiplier { get; set; } = 1.0f;
            public float CreatureLimitMultiplier { get; set; } = 1.0f;
            public string PartnerCheckRangeOverrides { get; set; } = string.Empty;
            public string EnclosureCheckRangeOverrides { get; set; } = string.Empty;
            public string CreatureLimitOverrides { get; set; } = string.Empty;
            public string BreedingEnabledOverrides { get; set; } = string.Empty;
            public string UpdateIntervalOverrides { get; set; } = string.Empty;
            public string PregnancyDurationOverrides { get; set; } = string.Empty;
            public string PregnancyChanceOverrides { get; set; } = string.Empty;
            public string RequiredLovePointsOverrides { get; set; } = string.Empty;

            // Offspring
            public bool OffspringEnabled { get; set; } = true;
            public float GrowthSpeedMultiplier { get; set; } = 5.0f;
            public float InheritAffectionPercentage { get; set; } = 0.5f;
            public bool JuvenilePettingAllowed { get; set; } = true;
            public string GrowTimeOverrides { get; set; } = string.Empty;
            public string InheritAffectionPercentageOverrides { get; set; } = string.Empty;
            public string JuvenilePettingAllowedOverrides { get; set; } = string.Empty;
            public string OffspringEnabledOverrides { get; set; } = string.Empty;

            // Affection
            public bool AffectionEnabled { get; set; } = true;
            public bool PettingAffectionEnabled { get; set; } = true;
            public float PettingCooldownSeconds { get; set; } = 15.0f;
            public int AffectionPerFeed { get; set; } = 2;
            public int AffectionPerPet { get; set; } = 2;
            public int MaxAffection { get; set; } = 20;
            public int NeutralThreshold { get; set; } = 1;
            public int BondedThreshold { get; set; } = 5;
            public int DevotedThreshold { get; set; } = 10;
            public float AffectionDecayIntervalSeconds { get; set; } = 0.0f;

            // Genetics
            public bool GeneticsEnabled { get; set; } = true;
            /// <summary>
            /// default is the enum's zero value. The migrate methods replace it only when the
            /// stored text parses, ignoring case, as a member name or number of the enum.
            /// </summary>
            public StarInheritanceMode StarInheritanceMode { get; set; } = default;
            public float MotherWeight { get; set; } = 50.0f;
            public float SireWeight { get; set; } = 50.0f;
            public bool MutationEnabled { get; set; } = false;
            public float MutationChance { get; set; } = 0.0f;
            public int MutationMaxStar { get; set; } = 2;
            public MutationDirection MutationDirection { get; set; } = default;
            public GeneticsParentResolutionFallback ParentResolutionFallback { get; set; } = default;
        }

        /// <summary>
        /// Checks configuration state, copies legacy files to side backups 
        /// to prevent cross-linking collisions, clears the legacy configuration, and constructs pending migration data.
        /// </summary>
        public static MigrationData? CheckAndPrepareMigration(ConfigFile config)
        {
            // A null config returns null, the same value that means there is nothing to migrate.
            if (config is null) return null;

            string configPath = config.ConfigFilePath;
            // With no file on disk there is no old content to read, so null is returned before any
            // parsing.
            if (!File.Exists(configPath))
            {
                return null;
            }

            // Any exception from reading, detecting or either migrate method lands in the catch
            // below and yields null. File steps a migrate method had already completed, such as a
            // backup copy, are not undone there.
            try
            {
                string rawConfig = File.ReadAllText(configPath);
                // Example: text holding 'ConfigVersion = 2' yields 2 and goes to MigrateV2ToV3. A
                // file with no version line but a [Taming.Boar] section yields 1 and goes to
                // MigrateV1ToV3.
                int detectedVersion = DetectConfigVersion(rawConfig);

                // Version 3 or any higher number needs no work and is left as it is.
                if (detectedVersion >= TargetConfigVersion)
                {
                    return null;
                }

                if (detectedVersion == 2) // v1.1.0
                {
                    return MigrateV2ToV3(config, configPath, rawConfig);
                }

                // Version 0 lands here as well. DetectConfigVersion returns 0 for blank text and
                // for text with neither a version line nor a known legacy header, so such a file
                // is treated as v1.0.x.
                if (detectedVersion <= 1) // v1.0.x
                {
                    return MigrateV1ToV3(config, configPath, rawConfig);
                }
            }
            catch (Exception ex)
            {
                // A failure before any copy or delete leaves the config file on disk exactly as it
                // was read.
                SubsystemLogger.LogError(Subsystem.Husbandry, 
                    $"Configuration migration check failed: {ex.Message}. Preserving existing configuration to prevent data loss.", ex);
            }

            // The three version tests above cover every integer, so this line is reached only
            // after the catch has run.
            return null;
        }

        /// <summary>
        /// Detects config version from raw cfg content.
        /// </summary>
        public static int DetectConfigVersion(string rawConfig)
        {
            // Blank or whitespace-only text gives 0, which the caller routes to the v1.0.x
            // migration.
            if (string.IsNullOrWhiteSpace(rawConfig)) return 0;

            // Matching is by plain substring, tested from 3 down to 1, so the highest marker wins
            // when several appear. The spacing must be exactly ' = ' or '=': a line written
            // 'ConfigVersion =3' matches none of these tests.
            if (rawConfig.Contains("ConfigVersion = 3") || rawConfig.Contains("ConfigVersion=3"))
            {
                return 3;
            }
            if (rawConfig.Contains("ConfigVersion = 2") || rawConfig.Contains("ConfigVersion=2"))
            {
                return 2;
            }
            if (rawConfig.Contains("ConfigVersion = 1") || rawConfig.Contains("ConfigVersion=1"))
            {
                return 1;
            }

            // Fallback to legacy section header heuristics for v1.0.x
            if (rawConfig.Contains("[Taming.Boar]") || rawConfig.Contains("[Breeding.Boar]"))
            {
                // Text with no version line still counts as v1.0.x if it contains either of these
                // per-creature section headers.
                return 1;
            }

            // Any other non-blank text, whatever its contents, also returns 0.
            return 0;
        }

        /// <summary>
        /// Migrate v1.0.x ([Taming.CreatureName]) directly to flat Max.
        /// </summary>
        private static MigrationData MigrateV1ToV3(ConfigFile config, string configPath, string rawConfig)
        {
            // Global switches come from the plain section names and per-creature values come from
            // the Extract* calls. Every missing key falls back to the MigrationData default. The
            // file is backed up, deleted and cleared only after all parsing is done, so a parse
            // failure leaves it untouched.
            SubsystemLogger.LogInfo(Subsystem.Husbandry, "Detected legacy v1.0.x configuration. Initiating migration to v3...");

            LegacyConfigModel legacy = LegacyConfigModel.Parse(rawConfig);
            // IsActive must be true here, or ApplyMigrationData will discard this instance.
            MigrationData migration = new MigrationData { IsActive = true };

            // General
            migration.Enabled = legacy.GetBool("General", "Enabled") ?? true;
            migration.DebugLogging = legacy.GetBool("General", "DebugLogging") ?? false;

            // Taming
            migration.TamingEnabled = legacy.GetBool("Taming", "Enabled") ?? true;
            // The global AllowTamingWhileAlerted flag is taken from the Wolf creature section
            // rather than from the plain Taming section.
            migration.AllowTamingWhileAlerted = legacy.GetBool("Taming.Wolf", "AllowTamingWhileAlerted") ?? false;

            // Each Extract* result is serialized into the single string that the matching Advanced
            // override entry stores. An empty string means the entry is later left at its bound
            // value.
            migration.AllowedFoodsOverrides = OverrideParser.SerializeFoodListMap(legacy.ExtractAllowedFoodsOverrides());
            migration.AllowTamingWhileAlertedOverrides = OverrideParser.SerializeMap(legacy.ExtractAllowTamingWhileAlertedOverrides());
            migration.IgnoreHungerOverrides = OverrideParser.SerializeMap(legacy.ExtractIgnoreHungerOverrides());
            migration.TamingEnabledOverrides = OverrideParser.SerializeMap(legacy.ExtractTamingEnabledOverrides());

            // Breeding
            migration.BreedingEnabled = legacy.GetBool("Breeding", "Enabled") ?? true;
            migration.RequireAffectionForBreeding = legacy.GetBool("Breeding", "RequireAffectionForBreeding") ?? true;

            migration.PartnerCheckRangeOverrides = OverrideParser.SerializeMap(legacy.ExtractPartnerCheckRangeOverrides());
            migration.EnclosureCheckRangeOverrides = OverrideParser.SerializeMap(legacy.ExtractEnclosureCheckRangeOverrides());
            migration.CreatureLimitOverrides = OverrideParser.SerializeMap(legacy.ExtractCreatureLimitOverrides());
            migration.BreedingEnabledOverrides = OverrideParser.SerializeMap(legacy.ExtractBreedingEnabledOverrides());

            // Offspring
            migration.OffspringEnabled = legacy.GetBool("Offspring", "Enabled") ?? true;

            // Affection
            migration.AffectionEnabled = legacy.GetBool("Affection", "Enabled") ?? true;
            migration.PettingAffectionEnabled = legacy.GetBool("Affection", "PettingAffectionEnabled") ?? true;
            // Only these affection keys are read from a v1.0.x file. The per-feed, per-pet,
            // maximum and threshold values keep their MigrationData defaults.
            migration.PettingCooldownSeconds = legacy.GetFloat("Affection", "PettingCooldownSeconds") ?? 15.0f;
            migration.AffectionDecayIntervalSeconds = legacy.GetFloat("Affection", "AffectionDecayIntervalSeconds") ?? 0.0f;

            // Genetics
            migration.GeneticsEnabled = legacy.GetBool("Genetics", "Enabled") ?? true;
            string? starMode = legacy.GetValue("Genetics", "StarInheritanceMode");
            // An enum is assigned only when its key exists and parses. A missing or unparseable
            // value keeps the field's default instead of failing the migration.
            if (starMode != null && Enum.TryParse(starMode, true, out StarInheritanceMode inheritanceMode)) migration.StarInheritanceMode = inheritanceMode;
            migration.MotherWeight = legacy.GetFloat("Genetics", "MotherWeight") ?? 50.0f;
            migration.SireWeight = legacy.GetFloat("Genetics", "SireWeight") ?? 50.0f;
            migration.MutationEnabled = legacy.GetBool("Genetics", "MutationEnabled") ?? false;
            migration.MutationChance = legacy.GetFloat("Genetics", "MutationChance") ?? 0.0f;
            migration.MutationMaxStar = legacy.GetInt("Genetics", "MutationMaxStar") ?? 2;
            string? mutDir = legacy.GetValue("Genetics", "MutationDirection");
            if (mutDir != null && Enum.TryParse(mutDir, true, out MutationDirection mutationDirection)) migration.MutationDirection = mutationDirection;
            string? parFallback = legacy.GetValue("Genetics", "ParentResolutionFallback");
            if (parFallback != null && Enum.TryParse(parFallback, true, out GeneticsParentResolutionFallback parentFallback)) migration.ParentResolutionFallback = parentFallback;

            // Copy original file as backup before deleting original config file
            string backupPath = GetUniqueBackupPath(configPath, ".v1.0.bak");
            // overwrite: false makes Copy throw if the chosen backup name has been taken by now.
            // That exception reaches CheckAndPrepareMigration's catch before the Delete runs, so
            // the original file stays on disk.
            File.Copy(configPath, backupPath, overwrite: false);
            // Delete runs only after a successful copy. From here on, the old content exists only
            // in the backup file.
            File.Delete(configPath);

            // Also empties the in-memory ConfigFile, so keys loaded from the deleted file do not
            // remain in it.
            ClearConfigFile(config);

            SubsystemLogger.LogInfo(Subsystem.Husbandry, $"Successfully migrated v1.0.x config to v3. Backed up original to '{Path.GetFileName(backupPath)}'.");

            return migration;
        }

        /// <summary>
        /// Migrate v1.1.0 (v2) Flat structure to v1.2 (v3) Max Taming & Breeding + Legacy Overrides.
        /// </summary>
        private static MigrationData MigrateV2ToV3(ConfigFile config, string configPath, string rawConfig)
        {
            // Reads the v2 layout, which holds one flat value per setting, into MigrationData. It
            // then tries to pull per-creature overrides from a .v1.0.bak file next to the config,
            // if one exists. It ends with the same backup, delete and clear steps as the v1 path.
            SubsystemLogger.LogInfo(Subsystem.Husbandry, "Detected v1.1.0 (v2) configuration. Initiating compatibility repair migration to v3...");

            // Parse current v2 flat config
            LegacyConfigModel v2 = LegacyConfigModel.Parse(rawConfig);
            MigrationData migration = new MigrationData { IsActive = true };

            // Core
            migration.Enabled = v2.GetBool("General", "Enabled") ?? true;
            migration.DebugLogging = v2.GetBool("General", "DebugLogging") ?? false;

            // Taming (v2 Flat)
            migration.TamingEnabled = v2.GetBool("Taming", "Enabled") ?? true;
            // Unlike the v1 path, the speed multipliers and the affection amounts are read here,
            // so only keys absent from the v2 file keep their defaults.
            migration.TamingSpeedMultiplier = v2.GetFloat("Taming", "TamingSpeedMultiplier") ?? 3.0f;
            migration.FeedingIntervalMultiplier = v2.GetFloat("Taming", "FeedingIntervalMultiplier") ?? 2.0f;
            migration.AllowTamingWhileAlerted = v2.GetBool("Taming", "AllowTamingWhileAlerted") ?? false;

            // Breeding (v2 Flat)
            migration.BreedingEnabled = v2.GetBool("Breeding", "Enabled") ?? true;
            migration.BreedingCheckSpeedMultiplier = v2.GetFloat("Breeding", "BreedingCheckSpeedMultiplier") ?? 2.0f;
            migration.PregnancySpeedMultiplier = v2.GetFloat("Breeding", "PregnancySpeedMultiplier") ?? 2.0f;
            migration.PregnancyChance = v2.GetFloat("Breeding", "PregnancyChance") ?? 0.8f;
            migration.RequiredLovePoints = v2.GetInt("Breeding", "RequiredLovePoints") ?? 2;
            migration.RequireAffectionForBreeding = v2.GetBool("Breeding", "RequireAffectionForBreeding") ?? true;
            migration.BreedingAffectionThreshold = v2.GetInt("Breeding", "BreedingAffectionThreshold") ?? 5;

            // Offspring (v2 Flat)
            migration.OffspringEnabled = v2.GetBool("Offspring", "Enabled") ?? true;
            migration.GrowthSpeedMultiplier = v2.GetFloat("Offspring", "GrowthSpeedMultiplier") ?? 5.0f;
            migration.InheritAffectionPercentage = v2.GetFloat("Offspring", "InheritAffectionPercentage") ?? 0.5f;
            migration.JuvenilePettingAllowed = v2.GetBool("Offspring", "JuvenilePettingAllowed") ?? true;

            // Affection (v2 Flat)
            migration.AffectionEnabled = v2.GetBool("Affection", "Enabled") ?? true;
            migration.PettingAffectionEnabled = v2.GetBool("Affection", "PettingAffectionEnabled") ?? true;
            migration.PettingCooldownSeconds = v2.GetFloat("Affection", "PettingCooldownSeconds") ?? 15.0f;
            migration.AffectionPerFeed = v2.GetInt("Affection", "AffectionPerFeed") ?? 2;
            migration.AffectionPerPet = v2.GetInt("Affection", "AffectionPerPet") ?? 2;
            migration.MaxAffection = v2.GetInt("Affection", "MaxAffection") ?? 20;
            migration.NeutralThreshold = v2.GetInt("Affection", "NeutralThreshold") ?? 1;
            migration.BondedThreshold = v2.GetInt("Affection", "BondedThreshold") ?? 5;
            migration.DevotedThreshold = v2.GetInt("Affection", "DevotedThreshold") ?? 10;
            migration.AffectionDecayIntervalSeconds = v2.GetFloat("Affection", "AffectionDecayIntervalSeconds") ?? 0.0f;

            // Genetics (v2 Flat)
            migration.GeneticsEnabled = v2.GetBool("Genetics", "Enabled") ?? true;
            string? starMode = v2.GetValue("Genetics", "StarInheritanceMode");
            if (starMode != null && Enum.TryParse(starMode, true, out StarInheritanceMode inheritanceMode)) migration.StarInheritanceMode = inheritanceMode;
            migration.MotherWeight = v2.GetFloat("Genetics", "MotherWeight") ?? 50.0f;
            migration.SireWeight = v2.GetFloat("Genetics", "SireWeight") ?? 50.0f;
            migration.MutationEnabled = v2.GetBool("Genetics", "MutationEnabled") ?? false;
            migration.MutationChance = v2.GetFloat("Genetics", "MutationChance") ?? 0.0f;
            migration.MutationMaxStar = v2.GetInt("Genetics", "MutationMaxStar") ?? 2;
            string? mutDir = v2.GetValue("Genetics", "MutationDirection");
            if (mutDir != null && Enum.TryParse(mutDir, true, out MutationDirection mutationDirection)) migration.MutationDirection = mutationDirection;
            string? parFallback = v2.GetValue("Genetics", "ParentResolutionFallback");
            if (parFallback != null && Enum.TryParse(parFallback, true, out GeneticsParentResolutionFallback parentFallback)) migration.ParentResolutionFallback = parentFallback;

            // ---------------------- LEGACY v1.0.x OVERRIDES RECOVERY ----------------------
            // Standard v1.0.x backup file naming convention: com.tamecraft.valheim.cfg.v1.0.bak
            string v1BackupPath = configPath + ".v1.0.bak";
            // The first name tried is the config path plus '.v1.0.bak', which is what
            // MigrateV1ToV3 produces when no backup of that name exists yet. If that is absent, a
            // fixed file name in the same directory is tried. Numbered backups such as
            // '.v1.0.bak.1' are not looked for.
            if (!File.Exists(v1BackupPath))
            {
                // Alternative suffix variations
                string alternativeBackupPath = Path.Combine(Path.GetDirectoryName(configPath) ?? string.Empty, "com.tamecraft.valheim.cfg.v1.0.bak");
                if (File.Exists(alternativeBackupPath))
                {
                    v1BackupPath = alternativeBackupPath;
                }
            }

            if (File.Exists(v1BackupPath))
            {
                SubsystemLogger.LogInfo(Subsystem.Husbandry, $"Found legacy backup '{Path.GetFileName(v1BackupPath)}'. Recovering custom legacy capabilities...");
                // A failure reading or parsing the backup is only logged as a warning, and the v2
                // values stand. Overrides assigned before the failing line keep their recovered
                // values.
                try
                {
                    string v1Content = File.ReadAllText(v1BackupPath);
                    LegacyConfigModel v1 = LegacyConfigModel.Parse(v1Content);

                    // Port all legacy per-creature overrides into v3 overrides parameters safely
                    migration.PartnerCheckRangeOverrides = OverrideParser.SerializeMap(v1.ExtractPartnerCheckRangeOverrides());
                    migration.EnclosureCheckRangeOverrides = OverrideParser.SerializeMap(v1.ExtractEnclosureCheckRangeOverrides());
                    migration.CreatureLimitOverrides = OverrideParser.SerializeMap(v1.ExtractCreatureLimitOverrides());
                    migration.BreedingEnabledOverrides = OverrideParser.SerializeMap(v1.ExtractBreedingEnabledOverrides());
                    migration.AllowedFoodsOverrides = OverrideParser.SerializeFoodListMap(v1.ExtractAllowedFoodsOverrides());
                    migration.AllowTamingWhileAlertedOverrides = OverrideParser.SerializeMap(v1.ExtractAllowTamingWhileAlertedOverrides());
                    migration.IgnoreHungerOverrides = OverrideParser.SerializeMap(v1.ExtractIgnoreHungerOverrides());
                    migration.TamingEnabledOverrides = OverrideParser.SerializeMap(v1.ExtractTamingEnabledOverrides());

                    SubsystemLogger.LogInfo(Subsystem.Husbandry, $"Recovered legacy overrides: PartnerRanges='{migration.PartnerCheckRangeOverrides}', Limits='{migration.CreatureLimitOverrides}', AllowedFoods='{migration.AllowedFoodsOverrides}'.");
                }
                catch (Exception ex)
                {
                    SubsystemLogger.LogWarning(Subsystem.Husbandry, $"Could not parse '{Path.GetFileName(v1BackupPath)}': {ex.Message}. Proceeding with clean v3 migration.");
                }
            }
            else
            {
                SubsystemLogger.LogInfo(Subsystem.Husbandry, "No .v1.0.bak found. Upgrading clean v2 configuration to v3.");
            }

            // Copy original v2 file as backup before deleting original config file
            string backupPathV2 = GetUniqueBackupPath(configPath, ".v2.0.bak");
            // Same copy-then-delete order as the v1 path. The v2 file gets its own '.v2.0.bak'
            // series of names, so it never takes the name the v1.0.x lookup above searches for.
            File.Copy(configPath, backupPathV2, overwrite: false);
            File.Delete(configPath);

            ClearConfigFile(config);

            SubsystemLogger.LogInfo(Subsystem.Husbandry, $"Successfully migrated v2 config to v3. Backed up v2 to '{Path.GetFileName(backupPathV2)}'.");

            return migration;
        }

        /// <summary>
        /// Applies validated migration data safely to all newly initialized v3 ConfigEntries.
        /// </summary>
        public static void ApplyMigrationData(MigrationData data)
        {
            // Returns at once for null or inactive data, so the result of CheckAndPrepareMigration
            // can be passed straight in. If an entry below is null, the assignment throws and the
            // catch logs it; entries written before that point keep their new values.
            if (data is null || !data.IsActive) return;

            try
            {
                // The version is written first, before any other entry, so it is set even when a
                // later assignment throws.
                ModConfig.ConfigVersion.Value = TargetConfigVersion;
                ModConfig.Enabled.Value = data.Enabled;
                ModConfig.DebugLogging.Value = data.DebugLogging;
                // Taming, breeding and offspring go through helpers that skip empty override
                // strings. Affection and genetics below are plain scalar copies.
                SavePendingTamingUpdatesFromMigration(data);
                SavePendingBreedingUpdatesFromMigration(data);
                SavePendingOffspringUpdatesFromMigration(data);

                // Copied as stored. The defaults are 1, 5 and 10 for the three thresholds with a
                // MaxAffection of 20, but values from an old file pass through unchanged.
                ModConfig.Affection.Enabled.Value = data.AffectionEnabled;
                ModConfig.Affection.PettingAffectionEnabled.Value = data.PettingAffectionEnabled;
                ModConfig.Affection.PettingCooldownSeconds.Value = data.PettingCooldownSeconds;
                ModConfig.Affection.AffectionPerFeed.Value = data.AffectionPerFeed;
                ModConfig.Affection.AffectionPerPet.Value = data.AffectionPerPet;
                ModConfig.Affection.MaxAffection.Value = data.MaxAffection;
                ModConfig.Affection.NeutralThreshold.Value = data.NeutralThreshold;
                ModConfig.Affection.BondedThreshold.Value = data.BondedThreshold;
                ModConfig.Affection.DevotedThreshold.Value = data.DevotedThreshold;
                ModConfig.Affection.AffectionDecayIntervalSeconds.Value = data.AffectionDecayIntervalSeconds;

                // Enum entries receive the parsed values, or the enum defaults when the old key
                // was missing or did not parse.
                ModConfig.Genetics.EnabledEntry.Value = data.GeneticsEnabled;
                ModConfig.Genetics.StarInheritanceModeEntry.Value = data.StarInheritanceMode;
                ModConfig.Genetics.MotherWeightEntry.Value = data.MotherWeight;
                ModConfig.Genetics.SireWeightEntry.Value = data.SireWeight;
                ModConfig.Genetics.MutationEnabledEntry.Value = data.MutationEnabled;
                ModConfig.Genetics.MutationChanceEntry.Value = data.MutationChance;
                ModConfig.Genetics.MutationMaxStarEntry.Value = data.MutationMaxStar;
                ModConfig.Genetics.MutationDirectionEntry.Value = data.MutationDirection;
                ModConfig.Genetics.ParentResolutionFallbackEntry.Value = data.ParentResolutionFallback;
            }
            catch (Exception ex)
            {
                SubsystemLogger.LogError(Subsystem.Husbandry, $"Error applying migration data to configuration entries: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Scalars are always written. Each override entry is written only when its string is
        /// non-empty, so an empty string leaves that entry as bound rather than overwriting it with
        /// an empty value.
        /// </summary>
        private static void SavePendingTamingUpdatesFromMigration(MigrationData data)
        {
            ModConfig.Taming.Enabled.Value = data.TamingEnabled;
            ModConfig.Taming.TamingSpeedMultiplier.Value = data.TamingSpeedMultiplier;
            ModConfig.Taming.FeedingIntervalMultiplier.Value = data.FeedingIntervalMultiplier;
            ModConfig.Taming.AllowTamingWhileAlerted.Value = data.AllowTamingWhileAlerted;

            if (!string.IsNullOrEmpty(data.AllowedFoodsOverrides))
            {
                ModConfig.Taming.Advanced.AllowedFoodsOverrides.Value = data.AllowedFoodsOverrides;
            }
            if (!string.IsNullOrEmpty(data.AllowTamingWhileAlertedOverrides))
            {
                ModConfig.Taming.Advanced.AllowTamingWhileAlertedOverrides.Value = data.AllowTamingWhileAlertedOverrides;
            }
            if (!string.IsNullOrEmpty(data.IgnoreHungerOverrides))
            {
                ModConfig.Taming.Advanced.IgnoreHungerOverrides.Value = data.IgnoreHungerOverrides;
            }
            if (!string.IsNullOrEmpty(data.TamingEnabledOverrides))
            {
                ModConfig.Taming.Advanced.TamingEnabledOverrides.Value = data.TamingEnabledOverrides;
            }
            if (!string.IsNullOrEmpty(data.TameDurationOverrides))
            {
                ModConfig.Taming.Advanced.TameDurationOverrides.Value = data.TameDurationOverrides;
            }
            if (!string.IsNullOrEmpty(data.FeedingIntervalOverrides))
            {
                ModConfig.Taming.Advanced.FeedingIntervalOverrides.Value = data.FeedingIntervalOverrides;
            }
        }

        /// <summary>
        /// Same pattern as the taming helper. The partner range, enclosure range and creature limit
        /// multipliers are written unconditionally, so after either migrate path they end at 1.0.
        /// </summary>
        private static void SavePendingBreedingUpdatesFromMigration(MigrationData data)
        {
            ModConfig.Breeding.Enabled.Value = data.BreedingEnabled;
            ModConfig.Breeding.BreedingCheckSpeedMultiplier.Value = data.BreedingCheckSpeedMultiplier;
            ModConfig.Breeding.PregnancySpeedMultiplier.Value = data.PregnancySpeedMultiplier;
            ModConfig.Breeding.PregnancyChance.Value = data.PregnancyChance;
            ModConfig.Breeding.RequiredLovePoints.Value = data.RequiredLovePoints;
            ModConfig.Breeding.RequireAffectionForBreeding.Value = data.RequireAffectionForBreeding;
            ModConfig.Breeding.BreedingAffectionThreshold.Value = data.BreedingAffectionThreshold;
            ModConfig.Breeding.PartnerCheckRangeMultiplier.Value = data.PartnerCheckRangeMultiplier;
            ModConfig.Breeding.EnclosureCheckRangeMultiplier.Value = data.EnclosureCheckRangeMultiplier;
            ModConfig.Breeding.CreatureLimitMultiplier.Value = data.CreatureLimitMultiplier;

            if (!string.IsNullOrEmpty(data.PartnerCheckRangeOverrides))
            {
                ModConfig.Breeding.Advanced.PartnerCheckRangeOverrides.Value = data.PartnerCheckRangeOverrides;
            }
            if (!string.IsNullOrEmpty(data.EnclosureCheckRangeOverrides))
            {
                ModConfig.Breeding.Advanced.EnclosureCheckRangeOverrides.Value = data.EnclosureCheckRangeOverrides;
            }
            if (!string.IsNullOrEmpty(data.CreatureLimitOverrides))
            {
                ModConfig.Breeding.Advanced.CreatureLimitOverrides.Value = data.CreatureLimitOverrides;
            }
            if (!string.IsNullOrEmpty(data.BreedingEnabledOverrides))
            {
                ModConfig.Breeding.Advanced.BreedingEnabledOverrides.Value = data.BreedingEnabledOverrides;
            }
            if (!string.IsNullOrEmpty(data.UpdateIntervalOverrides))
            {
                ModConfig.Breeding.Advanced.UpdateIntervalOverrides.Value = data.UpdateIntervalOverrides;
            }
            if (!string.IsNullOrEmpty(data.PregnancyDurationOverrides))
            {
                ModConfig.Breeding.Advanced.PregnancyDurationOverrides.Value = data.PregnancyDurationOverrides;
            }
            if (!string.IsNullOrEmpty(data.PregnancyChanceOverrides))
            {
                ModConfig.Breeding.Advanced.PregnancyChanceOverrides.Value = data.PregnancyChanceOverrides;
            }
            if (!string.IsNullOrEmpty(data.RequiredLovePointsOverrides))
            {
                ModConfig.Breeding.Advanced.RequiredLovePointsOverrides.Value = data.RequiredLovePointsOverrides;
            }
        }

        /// <summary>
        /// Same pattern for offspring: the four scalars are always written, and each override entry
        /// only when its string is non-empty.
        /// </summary>
        private static void SavePendingOffspringUpdatesFromMigration(MigrationData data)
        {
            ModConfig.Offspring.Enabled.Value = data.OffspringEnabled;
            ModConfig.Offspring.GrowthSpeedMultiplier.Value = data.GrowthSpeedMultiplier;
            ModConfig.Offspring.InheritAffectionPercentage.Value = data.InheritAffectionPercentage;
            ModConfig.Offspring.JuvenilePettingAllowed.Value = data.JuvenilePettingAllowed;

            if (!string.IsNullOrEmpty(data.GrowTimeOverrides))
            {
                ModConfig.Offspring.Advanced.GrowTimeOverrides.Value = data.GrowTimeOverrides;
            }
            if (!string.IsNullOrEmpty(data.InheritAffectionPercentageOverrides))
            {
                ModConfig.Offspring.Advanced.InheritAffectionPercentageOverrides.Value = data.InheritAffectionPercentageOverrides;
            }
            if (!string.IsNullOrEmpty(data.JuvenilePettingAllowedOverrides))
            {
                ModConfig.Offspring.Advanced.JuvenilePettingAllowedOverrides.Value = data.JuvenilePettingAllowedOverrides;
            }
            if (!string.IsNullOrEmpty(data.OffspringEnabledOverrides))
            {
                ModConfig.Offspring.Advanced.OffspringEnabledOverrides.Value = data.OffspringEnabledOverrides;
            }
        }

        /// <summary>
        /// Returns basePath plus extension if no file has that name; otherwise it appends .1, .2
        /// and so on until a name is free. Example: with 'a.cfg.v2.0.bak' and 'a.cfg.v2.0.bak.1'
        /// present, the result is 'a.cfg.v2.0.bak.2'. The name is only known free when checked, and
        /// callers copy with overwrite: false so a name taken in between throws rather than being
        /// replaced.
        /// </summary>
        private static string GetUniqueBackupPath(string basePath, string extension)
        {
            string candidate = basePath + extension;
            if (!File.Exists(candidate)) return candidate;

            int counter = 1;
            while (true)
            {
                candidate = $"{basePath}{extension}.{counter}";
                if (!File.Exists(candidate)) return candidate;
                counter++;
            }
        }

        /// <summary>
        /// Empties the in-memory ConfigFile after its file was deleted: it removes bound entries,
        /// reloads, then clears the orphaned-entry dictionary. Every failure here is swallowed, so
        /// the migration still returns its data even when the config could not be emptied.
        /// </summary>
        private static void ClearConfigFile(ConfigFile config)
        {
            try
            {
                // Clear removes every entry currently bound in this ConfigFile.
                config.Clear();
                // Reload runs after the file has been deleted. Any exception it throws is
                // discarded so that the orphaned entries below still get cleared.
                try { config.Reload(); } catch { /* Ignore parsing error since legacy keys are no longer defined */ }

                // OrphanedEntries holds values read from the file that have no bound entry, and
                // BepInEx writes them back when the config is saved. The dictionary is reached
                // through the property's private backing field, looked up by name. If that field
                // is not found, the lookup yields null and nothing is cleared.
                var orphanedField = typeof(ConfigFile).GetField("<OrphanedEntries>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                var orphaned = orphanedField?.GetValue(config) as System.Collections.IDictionary;
                orphaned?.Clear();
            }
            catch
            {
                // Silently ignore
            }
        }
    }
}
