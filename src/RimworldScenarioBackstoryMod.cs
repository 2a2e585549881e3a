/*
 * Mod entry class. It loads the saved settings into the static Settings field, which RsbLog and
 * ScenPart_ForceBackstory read. It also draws the settings window: a radio choice between title
 * and def-name display, and a verbose-logging checkbox.
 */
using UnityEngine;
using Verse;

namespace RimworldScenarioBackstory
{
    public class RimworldScenarioBackstoryMod : Mod
    {
        public static RimworldScenarioBackstorySettings Settings;

        public RimworldScenarioBackstoryMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<RimworldScenarioBackstorySettings>();
        }

        public override string SettingsCategory() => "RSB_SettingsCategory".Translate();

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);

            listing.Label("RSB_DisplayLabel".Translate());

            if (listing.RadioButton("RSB_DisplayTitle".Translate(), Settings.displayMode == BackstoryDisplayMode.Title))
                Settings.displayMode = BackstoryDisplayMode.Title;

            if (listing.RadioButton("RSB_DisplayDefName".Translate(), Settings.displayMode == BackstoryDisplayMode.DefName))
                Settings.displayMode = BackstoryDisplayMode.DefName;

            listing.Gap();

            listing.CheckboxLabeled("RSB_VerboseLogging".Translate(), ref Settings.verboseLogging);

            listing.End();
            // Saves each time the window contents are drawn, so a change persists without a
            // separate save step.
            Settings.Write();
        }
    }
}
