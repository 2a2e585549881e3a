/*
 * Checks a scenario's force-backstory parts for overlapping targets and returns a translated
 * message for the scenario editor. It also offers helpers that find a scenario through
 * GameInitData, Find.Scenario, the game, or a configuration page. Every lookup goes through
 * Harmony Traverse with fallbacks and swallows exceptions, returning null or false instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;

namespace RimworldScenarioBackstory
{
    /// <summary>
    /// Lightweight UI-time validation. Currently used to avoid the footgun of multiple
    /// ForceBackstory parts targeting the same pawns (or multiple 'all' parts), which makes
    /// the final result hard to reason about.
    /// </summary>
    public static class RsbScenarioValidation
    {
        /// <summary>
        /// Returns true with msg set when there are two or more force parts and either one of them
        /// targets all pawns or two share an index. With zero or one part it returns false and msg
        /// stays null.
        /// </summary>
        public static bool TryGetConflictMessage(Scenario scen, out string msg)
        {
            msg = null;
            if (scen == null)
                return false;

            // Read the raw parts list first; fall back to Scenario.AllParts.
            List<ScenPart> allScenarioParts = null;
            try
            {
                // If reading the private field throws, the list stays null and Scenario.AllParts
                // is used instead.
                allScenarioParts = Traverse.Create(scen).Field("parts").GetValue<List<ScenPart>>();
            }
            catch
            {
                // ignore
            }

            var allParts = allScenarioParts ?? scen.AllParts;
            if (allParts == null)
                return false;

            var parts = allParts.OfType<ScenPart_ForceBackstory>().ToList();

            if (parts == null || parts.Count <= 1)
                return false;

            // Enough scenario parts to care.
            if (parts.Count > 1 && parts.Any(p => p.targetPawnIndex < 0))
            {
                msg = "RSB_Invalid_AllWithOthers".Translate();
                return true;
            }

            // Duplicate pawn index => both parts apply to the same pawn, but order isn't visible in summary.
            var dupIdx = parts.Where(p => p.targetPawnIndex >= 0)
                              .GroupBy(p => p.targetPawnIndex)
                              .Where(g => g.Count() > 1)
                              .Select(g => g.Key)
                              .OrderBy(i => i)
                              .ToList();

            if (dupIdx.Count > 0)
            {
                // Indices are shown 1-based. Example: parts with indices 0, 2, 2, 4, 4 give the
                // list "3, 5".
                string idxList = string.Join(", ", dupIdx.Select(i => (i + 1).ToString()).ToArray());
                msg = "RSB_Invalid_DuplicatePawns".Translate(idxList);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers the GameInitData scenario, then Find.Scenario. Current.Game?.Scenario is tried
        /// only if Find.Scenario throws; a null from Find.Scenario is returned as is.
        /// </summary>
        public static Scenario TryGetCurrentScenario()
        {
            try
            {
                var init = Find.GameInitData;
                if (init != null)
                {
                    var scen = Traverse.Create(init).Field("scenario").GetValue<Scenario>()
                               ?? Traverse.Create(init).Property("scenario").GetValue<Scenario>()
                               ?? Traverse.Create(init).Field("Scenario").GetValue<Scenario>()
                               ?? Traverse.Create(init).Property("Scenario").GetValue<Scenario>();

                    if (scen != null)
                        return scen;
                }
            }
            catch
            {
                // ignore
            }

            try
            {
                return Find.Scenario;
            }
            catch
            {
                return Current.Game?.Scenario;
            }
        }

        /// <summary>
        /// Tries field-then-property pairs named scenario, curScenario and tempScenario on the
        /// page. A null page or any exception gives null.
        /// </summary>
        public static Scenario TryGetScenarioFromPage(Page page)
        {
            if (page == null)
                return null;

            try
            {
                var t = Traverse.Create(page);
                return t.Field("scenario").GetValue<Scenario>()
                       ?? t.Property("scenario").GetValue<Scenario>()
                       ?? t.Field("curScenario").GetValue<Scenario>()
                       ?? t.Property("curScenario").GetValue<Scenario>()
                       ?? t.Field("tempScenario").GetValue<Scenario>()
                       ?? t.Property("tempScenario").GetValue<Scenario>();
            }
            catch
            {
                return null;
            }
        }
    }
}
