/*
 * Checks how the mod's config file moves from older layouts to version 3, and how per-creature
 * override strings are read and written. The migration tests write text to ConfigPath and run
 * LoadGame, then inspect the log, the .bak copies and the values ModConfig loaded. A second load
 * after World.Dispose shows what the migrated file itself holds. The other tests call version
 * detection, legacy parsing and the override parser directly on strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Emit;
using TameCraft.Common;
using TameCraft.Configuration;
using Xunit;

namespace TameCraft.Tests
{
    public class ConfigTests : FarmTest
    {
        // A v1.0.x file as BepInEx wrote it: per-creature sections, each value after its default.
        private const string V1Config =
            "[General]\n# Setting type: Boolean\n# Default value: true\nEnabled = true\n\n" +
            "[Taming.Boar]\n# Default value: Raspberry,Mushroom\nAllowedFoods = Carrot,Turnip\n# Default value: false\nIgnoreHunger = true\n\n" +
            "[Taming.Hen]\n# Default value: true\nTamingEnabled = false\n\n" +
            "[Breeding.Boar]\n# Default value: 3\nPartnerCheckRange = 6\n# Default value: 5\nMaxCreaturesLimit = 20\n\n" +
            "[Breeding.Lox]\n# Default value: true\nBreedingEnabled = false\n\n" +
            "[Affection]\n# Default value: 15\nPettingCooldownSeconds = 30\n";

        [Fact]
        public void V1File_IsBackedUp_AndBecomesAV3FileWithItsOverrides()
        {
            WriteConfig(V1Config);
            // The logger as the game starts, before Initialize: its static initializer run again
            // (reflection's TypeInitializer.Invoke skips a type that is already initialised).
            var reset = new DynamicMethod("ResetSubsystemLogger", null, null, typeof(SubsystemLogger), true);
            ILGenerator il = reset.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(SubsystemLogger).TypeInitializer!);
            il.Emit(OpCodes.Ret);
            reset.Invoke(null, null);
            // CaptureLog returns the text logged while LoadGame runs, so the migration message can
            // be matched.
            string log = CaptureLog(LoadGame);

            Assert.Contains("Successfully migrated v1.0.x config to v3", log);
            // The backup must hold the v1 text byte for byte.
            Assert.Equal(V1Config, File.ReadAllText(ConfigPath + ".v1.0.bak"));
            Assert.Contains("ConfigVersion = 3", File.ReadAllText(ConfigPath));

            // The reload reads only the migrated file. Per-creature sections now appear as
            // "Creature:value" overrides, and a comma-separated food list is joined with '|' so
            // that commas stay between creatures.
            World.Dispose();
            LoadGame();
            Assert.Equal("Boar:6", ModConfig.Breeding.Advanced.PartnerCheckRangeOverrides.Value);
            Assert.Equal("Boar:20", ModConfig.Breeding.Advanced.CreatureLimitOverrides.Value);
            Assert.Equal("Lox:false", ModConfig.Breeding.Advanced.BreedingEnabledOverrides.Value);
            Assert.Equal("Boar:Carrot|Turnip", ModConfig.Taming.Advanced.AllowedFoodsOverrides.Value);
            Assert.Equal("Boar:true", ModConfig.Taming.Advanced.IgnoreHungerOverrides.Value);
            Assert.Equal("Hen:false", ModConfig.Taming.Advanced.TamingEnabledOverrides.Value);
            // A plain value in a shared section carries over unchanged.
            Assert.Equal(30f, ModConfig.Affection.PettingCooldownSeconds.Value);
            // No second backup appears, so loading a v3 file does not migrate it again.
            Assert.False(File.Exists(ConfigPath + ".v1.0.bak.1"));
        }

        [Fact]
        public void V2File_KeepsItsValues_AndRecoversOverridesFromTheV1Backup()
        {
            WriteConfig("[General]\nConfigVersion = 2\n[Taming]\nTamingSpeedMultiplier = 5\n[Breeding]\nRequiredLovePoints = 4\n");
            // A v2 file next to a v1 backup: the v2 values stay, and the per-creature overrides
            // come from the backup.
            WriteConfig(V1Config, ".v1.0.bak");
            LoadGame();

            Assert.True(File.Exists(ConfigPath + ".v2.0.bak"));
            Assert.Equal(5f, ModConfig.Taming.TamingSpeedMultiplier.Value);
            Assert.Equal(4, ModConfig.Breeding.RequiredLovePoints.Value);
            Assert.Equal("Boar:6", ModConfig.Breeding.Advanced.PartnerCheckRangeOverrides.Value);
            Assert.Equal("Boar:Carrot|Turnip", ModConfig.Taming.Advanced.AllowedFoodsOverrides.Value);
            Assert.Contains("ConfigVersion = 3", File.ReadAllText(ConfigPath));
        }

        [Fact]
        public void NoFile_IsWrittenFresh_WithoutMigration()
        {
            LoadGame();

            // With no file there are no .bak copies, and the default taming speed of 3 is loaded.
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(ConfigPath)!, "*.bak"));
            Assert.Equal(3f, ModConfig.Taming.TamingSpeedMultiplier.Value);
        }

        [Theory]
        [InlineData("[General]\nConfigVersion = 3\n", 3)]
        [InlineData("[General]\nConfigVersion=2\n", 2)]
        [InlineData("[General]\nConfigVersion = 1\n", 1)]
        [InlineData("[Breeding.Boar]\nPartnerCheckRange = 3\n", 1)]
        [InlineData("[General]\nEnabled = true\n", 0)]
        [InlineData("", 0)]
        public void DetectConfigVersion_ReadsTheVersionOrTheLegacySections(string text, int version)
        {
            // Spacing around '=' does not matter. Without ConfigVersion, per-creature legacy
            // sections mean 1, and anything else, empty text included, means 0.
            Assert.Equal(version, ConfigMigrationService.DetectConfigVersion(text));
        }

        [Fact]
        public void LegacyExtraction_KeepsCustomValues_AndDefaultsThatDifferFromVanilla()
        {
            var legacy = LegacyConfigModel.Parse(
                "[Breeding.Boar]\n# Default value: 3\nPartnerCheckRange = 3\n" +
                "[Breeding.Wolf]\n# Default value: 3\nPartnerCheckRange = 5\n" +
                "[Breeding.Asksvin]\n# Default value: 4\nPartnerCheckRange = 4\n" +
                "[Breeding.Lox]\n# Default value: 12\nPartnerCheckRange = 12\n" +
                "[Taming.Boar]\n# Default value: Raspberry\nAllowedFoods = raspberry\n" +
                "[Taming.Wolf]\n# Default value: RawMeat\nAllowedFoods = RawMeat, DeerMeat,RawMeat\n");

            // Boar 3 and Asksvin 4 are dropped, Wolf 5 is kept, and Lox 12 is kept though it
            // equals its own file default, so the comparison is with a built-in baseline rather
            // than the file's default line.
            Assert.Equal(new Dictionary<string, float> { ["Wolf"] = 5f, ["Lox"] = 12f }, legacy.ExtractPartnerCheckRangeOverrides());
            // Food lists are trimmed and deduplicated in order. Boar's "raspberry" is dropped like
            // its default "Raspberry", so that comparison ignores case.
            Assert.Equal(new[] { "RawMeat", "DeerMeat" }, legacy.ExtractAllowedFoodsOverrides().Single(f => f.Key == "Wolf").Value);
            Assert.Single(legacy.ExtractAllowedFoodsOverrides());
        }

        [Fact]
        public void OverrideParser_ReadsBackWhatItWrites_AndSkipsWhatDoesNotParse()
        {
            var ranges = new Dictionary<string, float> { ["Boar"] = 6.5f, ["Lox"] = 10f };
            var flags = new Dictionary<string, bool> { ["Hen"] = false, ["Boar"] = true };
            var foods = new Dictionary<string, List<string>> { ["Boar"] = new() { "Carrot", "Turnip" }, ["Wolf"] = new() { "RawMeat" } };

            // Serialization keeps insertion order, writes 10f as "10" and 6.5f as "6.5", and
            // writes booleans in lower case.
            Assert.Equal("Boar:6.5,Lox:10", OverrideParser.SerializeMap(ranges));
            Assert.Equal(ranges, OverrideParser.ParseFloatMap(OverrideParser.SerializeMap(ranges)));
            Assert.Equal("Hen:false,Boar:true", OverrideParser.SerializeMap(flags));
            Assert.Equal(flags, OverrideParser.ParseBoolMap(OverrideParser.SerializeMap(flags)));
            Assert.Equal("Boar:Carrot|Turnip,Wolf:RawMeat", OverrideParser.SerializeFoodListMap(foods));
            Assert.Equal(foods, OverrideParser.ParseFoodListMap(OverrideParser.SerializeFoodListMap(foods)));

            // Of these five entries only " wolf : 6" parses: "abc" and "2.5" are not integers,
            // ":3" has no name and "Hen" has no colon.
            var limits = OverrideParser.ParseIntMap("Boar:abc, wolf : 6,Lox:2.5,:3,Hen");
            Assert.Equal(6, Assert.Single(limits).Value);
            // Names are trimmed, and keys are found without regard to case.
            Assert.True(limits.ContainsKey("WOLF"));
            // Null input gives an empty map instead of an exception.
            Assert.Empty(OverrideParser.ParseFloatMap(null!));
        }
    }
}
