using System;
using System.IO;
using TameCraft.Core;
using TameCraft.Example;
using Xunit;

// ModConfig, the creature registry, Harmony's patches and the game's live objects are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TameCraft.Tests
{
    /// <summary>
    /// Each test loads TameCraft into a new world as the example does, with its own config folder.
    /// </summary>
    public abstract class FarmTest : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("tamecraft").FullName;
        protected World World = null!;

        protected string ConfigPath => World.ConfigFile(Folder);

        /// <summary>Writes a v3 config file holding these lines, then loads the plug-in and the game.</summary>
        protected void Start(string config = "")
        {
            // The version header keeps migration from running, and lines before another header
            // fall under [General].
            WriteConfig("[General]\nConfigVersion = 3\n" + config);
            LoadGame();
        }

        /// <summary>Loads the plug-in with the config file as it is, and the game.</summary>
        protected void LoadGame() => World = new World(Folder);

        protected void WriteConfig(string text, string suffix = "")
        {
            // The config file's folder may not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(World.ConfigFile(Folder))!);
            File.WriteAllText(World.ConfigFile(Folder) + suffix, text);
        }

        protected Character Spawn(string prefab, float x = 0f) => World.Spawn(prefab, x).GetComponent<Character>()!;

        /// <summary>Wakes a creature from the world save, where it was stored with this level, fed just now.</summary>
        protected Character Load(string prefab, float x = 0f, int level = 1, bool tamed = false)
        {
            ZDO saved = ZDOMan.instance!.CreateNewZDO();
            saved.Set(ZDOVars.s_level, level);
            saved.Set(ZDOVars.s_tamed, tamed);
            // Stamped with the current game time, so the creature counts as just fed.
            saved.Set(ZDOVars.s_tameLastFeeding, ZNet.instance!.GetTime().Ticks);
            return World.Load(prefab, saved, x).GetComponent<Character>()!;
        }

        protected Character Tamed(string prefab, float x = 0f, int level = 1) => Load(prefab, x, level, tamed: true);

        protected static CreatureState State(Character creature)
        {
            PersistenceSystem.TryGetState(creature, out CreatureState? state);
            return state!;
        }

        protected static string CaptureLog(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            // ManualLogSource writes to the console, so redirecting it captures the log lines;
            // finally restores it even if the action throws.
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        public void Dispose()
        {
            // World stays null in a test that never loads the game.
            World?.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
