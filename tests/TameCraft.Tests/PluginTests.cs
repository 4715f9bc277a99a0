/*
 * Tests loading and unloading the plug-in as a whole: the written config file, the user's value
 * kept, the Harmony patches applied and removed, and the disabled switch.
 */
using System.IO;
using HarmonyLib;
using TameCraft.Configuration;
using Xunit;

namespace TameCraft.Tests
{
    public class PluginTests : FarmTest
    {
        [Fact]
        public void Load_WritesEverySection_ReadsTheUsersValues_AndPatchesUntilDestroyed()
        {
            Start("[Taming]\nTamingSpeedMultiplier = 6\n");

            string text = File.ReadAllText(ConfigPath);
            // Every section is expected to be written out, even though the user's file held only
            // General and Taming.
            foreach (string section in new[] { "General", "Taming", "Taming.Advanced", "Affection", "Breeding", "Breeding.Advanced", "Offspring", "Offspring.Advanced", "Genetics" })
            {
                Assert.Contains($"[{section}]", text);
            }
            Assert.Contains("ConfigVersion = 3", text);
            Assert.Contains("TamingSpeedMultiplier = 6", text);
            // No backup file is expected, since the v3 config written by Start needs no migration.
            Assert.Empty(Directory.GetFiles(Folder, "*.bak", SearchOption.AllDirectories));
            // The multiplier of 6 takes the boar's vanilla 1800 seconds down to 300.
            Assert.Equal(300f, Spawn("Boar").GetComponent<Tameable>()!.m_tamingTime);

            World.Dispose();
            Assert.False(Harmony.HasAnyPatches(TameCraftPlugin.PluginGUID));
        }

        [Fact]
        public void Disabled_LogsItAndPatchesNothing()
        {
            // Start puts this line after its own ConfigVersion line, so Enabled is read from the
            // General section.
            string log = CaptureLog(() => Start("Enabled = false\n"));

            Assert.Contains("is disabled in configuration", log);
            Assert.False(ModConfig.Enabled.Value);
            Assert.False(Harmony.HasAnyPatches(TameCraftPlugin.PluginGUID));
            // With no patches the boar keeps its vanilla 1800 second taming time.
            Assert.Equal(1800f, Spawn("Boar").GetComponent<Tameable>()!.m_tamingTime);
        }
    }
}
