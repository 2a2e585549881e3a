/*
 * At game startup the static constructor applies every Harmony patch class in this assembly once.
 * Any failure is logged as an error instead of escaping.
 */
using System;
using HarmonyLib;
using Verse;

namespace RimworldScenarioBackstory
{
    [StaticConstructorOnStartup]
    public static class RimworldScenarioBackstoryHarmonyInit
    {
        static RimworldScenarioBackstoryHarmonyInit()
        {
            try
            {
                var harmony = new Harmony("fenrivel.rimworld.scenariobackstory");
                harmony.PatchAll();
                RsbLog.Message("[RimworldScenarioBackstory] Harmony patched successfully.");
            }
            catch (Exception e)
            {
                Log.Error("[RimworldScenarioBackstory] Failed to patch Harmony: " + e);
            }
        }
    }
}
