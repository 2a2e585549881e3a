/*
 * Scenario part holding one forced childhood and one adulthood def name, a target pawn index and
 * an overwriteEmpty flag. These are saved through ExposeData and read by ForceBackstoryApplier. It
 * also builds the scenario summary sentence and the editor UI. The UI has a stepper for the target
 * pawn, menus that pick backstories filtered by slot, and a red conflict hint from
 * RsbScenarioValidation. Backstory labels follow the mod's title or def-name display setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace RimworldScenarioBackstory
{
    public class ScenPart_ForceBackstory : ScenPart
    {
        /// <summary>
        /// An empty string means this slot is not forced. Names are trimmed whenever they are
        /// looked up.
        /// </summary>
        public string childhoodDefName = "";
        public string adulthoodDefName = "";
        /// <summary>
        /// -1 targets every starting pawn; otherwise a 0-based list position, shown 1-based in the
        /// UI.
        /// </summary>
        public int targetPawnIndex = -1;
        /// <summary>
        /// When true, an unset slot is cleared rather than left alone: childhood gets the
        /// empty-childhood def and adulthood becomes null.
        /// </summary>
        public bool overwriteEmpty = false;

        /// <summary>
        /// Falls back to Title while the mod settings are not yet loaded.
        /// </summary>
        private static BackstoryDisplayMode DisplayMode
        {
            get
            {
                if (RimworldScenarioBackstoryMod.Settings == null)
                    return BackstoryDisplayMode.Title;
                return RimworldScenarioBackstoryMod.Settings.displayMode;
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref childhoodDefName, "childhoodDefName", "");
            Scribe_Values.Look(ref adulthoodDefName, "adulthoodDefName", "");
            Scribe_Values.Look(ref targetPawnIndex, "targetPawnIndex", -1);
            Scribe_Values.Look(ref overwriteEmpty, "overwriteEmpty", false);
        }

        /// <summary>
        /// Builds one sentence from the target phrase plus up to two clauses. Example: index 1,
        /// childhood set, adulthood blank and overwriteEmpty true give "pawn 2" with a have-child
        /// clause and a no-adult clause joined by the translated "and". A name that no longer
        /// resolves still produces a have-clause, using the missing label.
        /// </summary>
        public override string Summary(Scenario scen)
        {
            string pawn = targetPawnIndex < 0
                ? "RSB_Summary_TargetAll".Translate()
                : "RSB_Summary_TargetPawnNo".Translate((targetPawnIndex + 1).ToString());

            var clauses = new List<string>(2);

            if (!string.IsNullOrWhiteSpace(childhoodDefName))
            {
                var def = DefDatabase<BackstoryDef>.GetNamedSilentFail(childhoodDefName.Trim());
                string label = def != null ? FormatBackstoryLabel(def) : (string)"RSB_MissingBackstory".Translate();
                clauses.Add("RSB_Summary_ClauseHaveChild".Translate(label));
            }
            else if (overwriteEmpty)
            {
                clauses.Add("RSB_Summary_ClauseNoChild".Translate());
            }

            if (!string.IsNullOrWhiteSpace(adulthoodDefName))
            {
                var def = DefDatabase<BackstoryDef>.GetNamedSilentFail(adulthoodDefName.Trim());
                string label = def != null ? FormatBackstoryLabel(def) : (string)"RSB_MissingBackstory".Translate();
                clauses.Add("RSB_Summary_ClauseHaveAdult".Translate(label));
            }
            else if (overwriteEmpty)
            {
                clauses.Add("RSB_Summary_ClauseNoAdult".Translate());
            }

            if (clauses.Count == 0)
                return "RSB_Summary_NoEffect".Translate(pawn);

            string joined;
            if (clauses.Count == 1)
            {
                joined = clauses[0];
            }
            else
            {
                joined = clauses[0] + " " + "RSB_And".Translate() + " " + clauses[1];
            }

            return "RSB_Summary_Sentence".Translate(pawn, joined);
        }

        public override void DoEditInterface(Listing_ScenEdit listing)
        {
            // Reserves thirteen rows of height for the whole editor block.
            var rect = listing.GetScenPartRect(this, RowHeight * 13f);

            var inner = new Listing_Standard();
            inner.Begin(rect);

            float rowHeight = 32f;
            var row = inner.GetRect(rowHeight);

            var pawnLabelRect = new Rect(row.x, row.y, row.width * 0.55f, row.height);
            Widgets.Label(pawnLabelRect, "RSB_TargetPawn".Translate());

            float rightPad = 8f;

            float stepperWidth = 40f;
            // Sits at xMax + 8 - 40, that is 32 px left of the label's right edge. The three
            // buttons then span 34 + 6 + 80 + 6 + 34 = 160 px.
            float stepperX = pawnLabelRect.xMax + rightPad - stepperWidth;

            float stepW = 34f;
            float valueW = 80f;
            float gap = 6f;

            var leftBtn = new Rect(stepperX, row.y, stepW, row.height);
            var valueBtn = new Rect(leftBtn.xMax + gap, row.y, valueW, row.height);
            var rightBtn = new Rect(valueBtn.xMax + gap, row.y, stepW, row.height);

            if (Widgets.ButtonText(leftBtn, "-", active: true))
            {
                // Minus goes from 0 to -1 (all) and has no effect at -1.
                if (targetPawnIndex >= 0)
                    targetPawnIndex = (targetPawnIndex == 0) ? -1 : targetPawnIndex - 1;
            }

            string allText = "RSB_All".Translate();
            string valueText = targetPawnIndex < 0 ? allText : (targetPawnIndex + 1).ToString();
            if (Widgets.ButtonText(valueBtn, valueText, active: true))
            {
                // The value button toggles between all pawns and the first pawn.
                targetPawnIndex = (targetPawnIndex < 0) ? 0 : -1;
            }

            if (Widgets.ButtonText(rightBtn, "+", active: true))
            {
                // Plus moves from all to 0 and has no upper limit. The applier skips indices at or
                // beyond the pawn count.
                if (targetPawnIndex < 0)
                    targetPawnIndex = 0;
                else
                    targetPawnIndex++;
            }

            inner.Gap(10f);

            inner.Label("RSB_ChildhoodLabel".Translate());
            string childLabel = BackstoryLabelOrNone(childhoodDefName);
            if (inner.ButtonText(childLabel))
            {
                // The callback runs later, when a menu option is chosen, and writes into this
                // part's field. Choosing None stores "".
                OpenBackstoryMenu("Childhood", defName =>
                {
                    childhoodDefName = defName ?? "";
                });
            }

            inner.Gap(8f);

            inner.Label("RSB_AdulthoodLabel".Translate());
            string adultLabel = BackstoryLabelOrNone(adulthoodDefName);
            if (inner.ButtonText(adultLabel))
            {
                OpenBackstoryMenu("Adulthood", defName =>
                {
                    adulthoodDefName = defName ?? "";
                });
            }

            inner.Gap(10f);

            inner.CheckboxLabeled("RSB_OverwriteEmpty".Translate(), ref overwriteEmpty);

            // If another ForceBackstory part targets the same pawns, show a hint under the checkbox.
            try
            {
                // Checks the scenario from Find.Scenario. Exceptions are swallowed so the rest of
                // the editor still draws.
                if (RsbScenarioValidation.TryGetConflictMessage(Find.Scenario, out var conflictMsg))
                {
                    inner.Gap(8f);
                    // The previous color is restored afterwards so later widgets are not drawn
                    // red.
                    var prev = GUI.color;
                    GUI.color = Color.red;
                    inner.Label("RSB_ConflictHintTitle".Translate());
                    inner.Label(conflictMsg);
                    GUI.color = prev;
                }
            }
            catch
            {
                // ignore UI validation issues
            }

            inner.End();
        }

        /// <summary>
        /// A blank name shows the None label; a name with no loaded def shows the missing label.
        /// </summary>
        private static string BackstoryLabelOrNone(string defName)
        {
            if (string.IsNullOrWhiteSpace(defName))
                return "RSB_None".Translate();

            var def = DefDatabase<BackstoryDef>.GetNamedSilentFail(defName.Trim());
            if (def == null)
                return "RSB_MissingBackstory".Translate();

            return FormatBackstoryLabel(def);
        }

        /// <summary>
        /// In DefName mode this always returns the def name. In Title mode it returns the title,
        /// falling back to the def name when the title is blank.
        /// </summary>
        private static string FormatBackstoryLabel(BackstoryDef def)
        {
            if (def == null)
                return "RSB_None".Translate();

            if (DisplayMode == BackstoryDisplayMode.DefName)
                return def.defName;

            string title = GetBackstoryTitle(def);

            if (string.IsNullOrWhiteSpace(title))
                return def.defName;

            return title;
        }

        /// <summary>
        /// The None entry comes first, followed by every backstory that fits the slot, sorted by
        /// its displayed label ignoring case. Each option's lambda captures that iteration's def.
        /// </summary>
        private void OpenBackstoryMenu(string slotName, Action<string> onPick)
        {
            var all = DefDatabase<BackstoryDef>.AllDefsListForReading;

            var options = new List<FloatMenuOption>
            {
                new FloatMenuOption("RSB_None".Translate(), () => onPick(""), MenuOptionPriority.Default)
            };

            foreach (var def in all.OrderBy(d => FormatBackstoryLabel(d), StringComparer.OrdinalIgnoreCase))
            {
                if (!BackstoryMatchesSlot(def, slotName))
                    continue;

                string label = FormatBackstoryLabel(def);
                options.Add(new FloatMenuOption(label, () => onPick(def.defName), MenuOptionPriority.Default));
            }

            Find.WindowStack.Add(new FloatMenu(options));
        }

        /// <summary>
        /// Compares the def's slot value, read as text, with "Childhood" or "Adulthood", ignoring
        /// case. If the slot is null or cannot be read, the def is kept, so the menu never loses
        /// entries for lack of slot data.
        /// </summary>
        private static bool BackstoryMatchesSlot(BackstoryDef def, string slotName)
        {
            try
            {
                object slot = Traverse.Create(def).Field("slot").GetValue()
                              ?? Traverse.Create(def).Property("slot").GetValue();

                if (slot == null) return true;

                return slot.ToString().Equals(slotName, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the title, or titleShort when the title is blank; any exception gives null.
        /// </summary>
        private static string GetBackstoryTitle(BackstoryDef def)
        {
            try
            {
                var t = Traverse.Create(def);

                string title = t.Field("title").GetValue<string>() ?? t.Property("title").GetValue<string>();
                if (!string.IsNullOrWhiteSpace(title))
                    return title;

                return t.Field("titleShort").GetValue<string>() ?? t.Property("titleShort").GetValue<string>();
            }
            catch
            {
                return null;
            }
        }
    }
}
