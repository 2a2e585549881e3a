/*
 * Saved mod settings. The defaults passed in ExposeData match the field initializers, so a missing
 * key loads as Title display with verbose logging off.
 */
using Verse;

namespace RimworldScenarioBackstory
{
    public class RimworldScenarioBackstorySettings : ModSettings
    {
        public BackstoryDisplayMode displayMode = BackstoryDisplayMode.Title;
        public bool verboseLogging = false;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref displayMode, "displayMode", BackstoryDisplayMode.Title);
            Scribe_Values.Look(ref verboseLogging, "verboseLogging", false);
        }
    }
}
