/*
 * Forwards the mod's log lines to the logger handed to Init. Until Init runs, the null-conditional
 * calls drop every message without error.
 */
using BepInEx.Logging;

namespace OldSchoolRain
{
    // The mod's log lines go through the plug-in's logger.
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource source) => logSource = source;

        internal static void Info(string data) => logSource?.LogInfo(data);
        internal static void Warning(string data) => logSource?.LogWarning(data);
        internal static void Error(string data) => logSource?.LogError(data);
    }
}
