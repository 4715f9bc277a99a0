using System;
using BepInEx.Logging;

namespace TameCraft.Common
{
    /// <summary>
    /// Writes TameCraft log lines through the plug-in's BepInEx log source, each line naming its subsystem.
    /// Lines logged before Initialize (configuration load and migration) go to a source of the same name.
    /// </summary>
    public static class SubsystemLogger
    {
        /// <summary>
        /// Lets lines logged before Initialize still reach BepInEx. Initialize replaces this source
        /// with the plug-in's own.
        /// </summary>
        private static ManualLogSource _logger = Logger.CreateLogSource("TameCraft");
        /// <summary>
        /// Debug lines stay off until Initialize supplies the real switch.
        /// </summary>
        private static Func<bool> _debugEnabled = () => false;

        public static void Initialize(ManualLogSource logger, Func<bool> debugEnabled)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _debugEnabled = debugEnabled ?? throw new ArgumentNullException(nameof(debugEnabled));
        }

        public static void LogInfo(Subsystem subsystem, string message)
        {
            _logger.LogInfo(Format(subsystem, message));
        }

        public static void LogWarning(Subsystem subsystem, string message)
        {
            _logger.LogWarning(Format(subsystem, message));
        }

        public static void LogDebug(Subsystem subsystem, string message)
        {
            // The switch is checked on every call, so changing the setting takes effect without
            // calling Initialize again.
            if (_debugEnabled())
            {
                _logger.LogDebug(Format(subsystem, message));
            }
        }

        public static void LogError(Subsystem subsystem, string message, Exception exception)
        {
            _logger.LogError($"{Format(subsystem, message)}\n{exception}");
        }

        private static string Format(Subsystem subsystem, string message)
        {
            string tag = $"[{subsystem}]";
            // A message that already starts with its tag is not tagged twice. The check is
            // ordinal, so a tag with different casing gets a second tag.
            return message.StartsWith(tag, StringComparison.Ordinal) ? message : $"{tag} {message}";
        }
    }
}
