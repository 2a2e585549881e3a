/*
 * Messages print only once settings are loaded and verbose logging is on. Warnings and errors
 * always print.
 */
using Verse;

namespace RimworldScenarioBackstory
{
    public static class RsbLog
    {
        public static void Message(string msg)
        {
            if (RimworldScenarioBackstoryMod.Settings != null && RimworldScenarioBackstoryMod.Settings.verboseLogging)
                Log.Message(msg);
        }

        public static void Warning(string msg) => Log.Warning(msg);
        public static void Error(string msg) => Log.Error(msg);
    }
}
