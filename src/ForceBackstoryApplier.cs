/*
 * Forces the childhood and adulthood backstories set in a scenario onto the starting pawns during
 * new-game setup. Harmony postfixes on pawn generation and on the starting-pawn configuration page
 * call into ForceBackstoryApplier. It finds the active Scenario by trying several sources in turn,
 * collects the ScenPart_ForceBackstory parts, resolves their def names to BackstoryDef entries and
 * writes them into each targeted pawn's story. The scenario and the pawn list are read through
 * Harmony Traverse using several candidate member names, giving null rather than throwing when
 * none match. Parts run in scenario order, so when several set the same slot of the same pawn, the
 * last one wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace RimworldScenarioBackstory
{
    public static class ForceBackstoryApplier
    {
        /// <summary>
        /// Cache filled by EmptyChildhood. While the def is absent it stays null, so the lookup is
        /// repeated on every access.
        /// </summary>
        static BackstoryDef _emptyChildhood;

        /// <summary>
        /// Re-applies every force-backstory part to the whole starting-pawn list. A part with
        /// targetPawnIndex &gt;= 0 touches only that list position and is skipped when the list is
        /// too short. A negative index applies the part to every pawn. Exceptions are logged rather
        /// than thrown into the patched game method.
        /// </summary>
        public static void ApplyNow()
        {
            try
            {
                // Find the current scenario (best effort)
                Scenario scen = Current.Game?.Scenario;

                // Sources are tried in a fixed order: the running game's scenario, then the one
                // held by GameInitData, then Find.Scenario. The first non-null result is used.
                if (scen == null) scen = TryGetScenarioFromGameInitData();

                if (scen == null)
                    scen = SafeFindScenario();

                if (scen == null)
                    return;

                // A null AllParts gives a null list here, and the check below handles it the same
                // way as an empty one.
                var forced = scen.AllParts?.OfType<ScenPart_ForceBackstory>().ToList();
                if (forced == null || forced.Count == 0)
                    return;

                var pawns = TryGetStartingPawnsList();
                if (pawns == null || pawns.Count == 0)
                    return;

                // Counts every ApplyToPawn call that assigned something, so a pawn reached by two
                // parts is counted twice.
                int changed = 0;

                foreach (var part in forced)
                {
                    // Names are trimmed before lookup. A blank name means "leave this slot alone"
                    // unless overwriteEmpty is set.
                    string childName = (part.childhoodDefName ?? "").Trim();
                    string adultName = (part.adulthoodDefName ?? "").Trim();

                    var child = string.IsNullOrWhiteSpace(childName) ? null : DefDatabase<BackstoryDef>.GetNamedSilentFail(childName);
                    var adult = string.IsNullOrWhiteSpace(adultName) ? null : DefDatabase<BackstoryDef>.GetNamedSilentFail(adultName);

                    // A non-blank name that does not resolve is only warned about. After that it
                    // behaves exactly like a blank name, so with overwriteEmpty the slot is
                    // cleared.
                    if (!string.IsNullOrWhiteSpace(childName) && child == null)
                        RsbLog.Warning("[RimworldScenarioBackstory] Childhood backstory not found: " + childName);

                    if (!string.IsNullOrWhiteSpace(adultName) && adult == null)
                        RsbLog.Warning("[RimworldScenarioBackstory] Adulthood backstory not found: " + adultName);

                    if (part.targetPawnIndex >= 0)
                    {
                        int idx = part.targetPawnIndex;
                        // Example: targetPawnIndex 3 with pawns.Count 3 has no matching pawn, so
                        // this part is skipped without a warning.
                        if (idx >= pawns.Count)
                            continue;

                        if (ApplyToPawn(pawns[idx], child, adult, part.overwriteEmpty))
                            changed++;
                    }
                    else
                    {
                        foreach (var pawn in pawns)
                        {
                            if (ApplyToPawn(pawn, child, adult, part.overwriteEmpty))
                                changed++;
                        }
                    }
                }

                // Goes through RsbLog.Message, so it appears only when verbose logging is enabled.
                RsbLog.Message(
                    "[RimworldScenarioBackstory] Re-applied forced backstories. TotalChanged=" + changed +
                    ", Pawns=" + pawns.Count +
                    ", Parts=" + forced.Count + "."
                );
            }
            catch (Exception e)
            {
                Log.Error("[RimworldScenarioBackstory] ApplyNow error: " + e);
            }
        }

        /// <summary>
        /// Applies the parts to one pawn. indexHint is the pawn's slot: parts targeting a different
        /// index are skipped, while parts targeting all pawns still apply. Example: with indexHint
        /// 1, parts with index 1 and index -1 apply and a part with index 0 is skipped. With no
        /// hint, every part applies whatever its index.
        /// </summary>
        public static void ApplyToSinglePawn(Pawn pawn, int? indexHint = null)
        {
            try
            {
                if (pawn == null || pawn.story == null)
                    return;

                Scenario scen = Current.Game?.Scenario;

                if (scen == null) scen = TryGetScenarioFromGameInitData();

                if (scen == null)
                    scen = SafeFindScenario();

                if (scen == null)
                    return;

                var forced = scen.AllParts?.OfType<ScenPart_ForceBackstory>().ToList();
                if (forced == null || forced.Count == 0)
                    return;

                foreach (var part in forced)
                {
                    if (part.targetPawnIndex >= 0 && indexHint.HasValue && indexHint.Value != part.targetPawnIndex)
                        continue;

                    string childName = (part.childhoodDefName ?? "").Trim();
                    string adultName = (part.adulthoodDefName ?? "").Trim();

                    BackstoryDef child = string.IsNullOrWhiteSpace(childName) ? null : DefDatabase<BackstoryDef>.GetNamedSilentFail(childName);
                    BackstoryDef adult = string.IsNullOrWhiteSpace(adultName) ? null : DefDatabase<BackstoryDef>.GetNamedSilentFail(adultName);

                    if (!string.IsNullOrWhiteSpace(childName) && child == null)
                        RsbLog.Warning("[RimworldScenarioBackstory] Childhood backstory not found: " + childName);

                    if (!string.IsNullOrWhiteSpace(adultName) && adult == null)
                        RsbLog.Warning("[RimworldScenarioBackstory] Adulthood backstory not found: " + adultName);

                    ApplyToPawn(pawn, child, adult, part.overwriteEmpty);
                }
            }
            catch (Exception e)
            {
                Log.Error("[RimworldScenarioBackstory] ApplyToSinglePawn error: " + e);
            }
        }

        /// <summary>
        /// Assigns backstories to pawn.story and returns true if any assignment was made, even when
        /// it wrote the value already present. With overwriteEmpty and no def, childhood is set to
        /// the BF_EmptyChildhood def, but adulthood is set to null.
        /// </summary>
        private static bool ApplyToPawn(Pawn pawn, BackstoryDef child, BackstoryDef adult, bool overwriteEmpty)
        {
            if (pawn == null || pawn.story == null)
                return false;

            bool pawnChanged = false;

            if (child != null)
            {
                pawn.story.Childhood = child;
                pawnChanged = true;
            }
            else if (overwriteEmpty)
            {
                var empty = EmptyChildhood;
                if (empty != null)
                {
                    pawn.story.Childhood = empty;
                    pawnChanged = true;
                }
                else
                {
                    // Without that def the childhood slot is left as it was and is not counted as
                    // a change.
                    RsbLog.Warning("[RimworldScenarioBackstory] Missing BackstoryDef 'BF_EmptyChildhood'. Cannot apply empty childhood.");
                }
            }

            if (adult != null)
            {
                pawn.story.Adulthood = adult;
                pawnChanged = true;
            }
            else if (overwriteEmpty)
            {
                pawn.story.Adulthood = null;
                pawnChanged = true;
            }

            return pawnChanged;
        }

        // -------------------- Compatibility / reflection helpers --------------------

        static Scenario TryGetScenarioFromGameInitData()
        {
            // Checks a field, then a property, under the lowercase and then the capitalised name.
            // When a Traverse member does not exist, its lookup yields null and the ?? chain moves
            // on to the next candidate.
            var init = Find.GameInitData;
            if (init == null) return null;
            return Traverse.Create(init).Field("scenario").GetValue<Scenario>()
                ?? Traverse.Create(init).Property("scenario").GetValue<Scenario>()
                ?? Traverse.Create(init).Field("Scenario").GetValue<Scenario>()
                ?? Traverse.Create(init).Property("Scenario").GetValue<Scenario>();
        }

        /// <summary>
        /// Any exception from Find.Scenario becomes null, so callers simply stop instead of
        /// failing.
        /// </summary>
        static Scenario SafeFindScenario()
        {
            try
            {
                return Find.Scenario;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Candidate names are looked up first as static members of StartingPawnUtility, then on
        /// GameInitData, and the first usable list wins. Its order defines what targetPawnIndex
        /// refers to. A List&lt;Pawn&gt; is handed back as the same instance, so assigning
        /// backstories changes the pawns that list holds.
        /// </summary>
        static List<Pawn> TryGetStartingPawnsList()
        {
            // Preferred: StartingPawnUtility static list
            var fromType = TryGetPawnListFromType(typeof(StartingPawnUtility),
                "StartingPawns",
                "StartingAndOptionalPawns",
                "StartingPawnsList",
                "startingPawns",
                "startingAndOptionalPawns");

            if (fromType != null) return fromType;

            // Optional fallback: GameInitData.startingPawns
            var init = Find.GameInitData;
            if (init != null)
            {
                var fromInit = TryGetPawnListFromObject(init, "startingPawns", "StartingPawns", "startingAndOptionalPawns", "StartingAndOptionalPawns");
                if (fromInit != null) return fromInit;
            }

            return null;
        }

        /// <summary>
        /// For each name, reads a static property first and then a field, with exceptions
        /// swallowed; Traverse on a Type reads static members.
        /// </summary>
        static List<Pawn> TryGetPawnListFromType(Type t, params string[] names)
        {
            foreach (var n in names)
            {
                object val = null;
                try { val = Traverse.Create(t).Property(n).GetValue(); } catch { }
                if (val == null)
                {
                    try { val = Traverse.Create(t).Field(n).GetValue(); } catch { }
                }
                var list = CoercePawnList(val);
                if (list != null) return list;
            }
            return null;
        }

        /// <summary>
        /// Works the same way as TryGetPawnListFromType, but reads instance members of obj.
        /// </summary>
        static List<Pawn> TryGetPawnListFromObject(object obj, params string[] names)
        {
            foreach (var n in names)
            {
                object val = null;
                try { val = Traverse.Create(obj).Property(n).GetValue(); } catch { }
                if (val == null)
                {
                    try { val = Traverse.Create(obj).Field(n).GetValue(); } catch { }
                }
                var list = CoercePawnList(val);
                if (list != null) return list;
            }
            return null;
        }

        /// <summary>
        /// An existing List&lt;Pawn&gt; is returned as is, even when empty, which ends the name
        /// search. Any other enumerable is filtered into a new list of its Pawn elements, and if
        /// none are found the result is null so the search tries the next name.
        /// </summary>
        static List<Pawn> CoercePawnList(object val)
        {
            if (val == null) return null;

            if (val is List<Pawn> lp) return lp;

            if (val is System.Collections.IEnumerable en)
            {
                var tmp = new List<Pawn>();
                foreach (var o in en)
                    if (o is Pawn p) tmp.Add(p);
                return tmp.Count > 0 ? tmp : null;
            }
            return null;
        }

        // -------------------- Backstories catalogs --------------------

        static BackstoryDef EmptyChildhood
        {
            get
            {
                if (_emptyChildhood == null)
                    _emptyChildhood = DefDatabase<BackstoryDef>.GetNamedSilentFail("BF_EmptyChildhood");
                return _emptyChildhood;
            }
        }
    }

    // -------------------- Patches --------------------

    [HarmonyPatch(typeof(StartingPawnUtility), "NewGeneratedStartingPawn")]
    public static class Patch_StartingPawnUtility_NewGeneratedStartingPawn
    {
        /// <summary>
        /// Runs after each starting pawn is generated. It first applies the parts to the new pawn
        /// using its generation index, then re-applies them across the whole starting list.
        /// </summary>
        public static void Postfix(ref Pawn __result, int index)
        {
            ForceBackstoryApplier.ApplyToSinglePawn(__result, index);
            ForceBackstoryApplier.ApplyNow();
        }
    }

    /// <summary>
    /// Has no fixed target; Harmony patches each method returned by TargetMethods.
    /// </summary>
    [HarmonyPatch]
    public static class Patch_ReapplyAfterConfigPageActions
    {
        // Patch methods on this page type whose names suggest pawn generation or reordering.
        static IEnumerable<MethodBase> TargetMethods()
        {
            var t = typeof(ScenPart_ConfigPage_ConfigureStartingPawns);

            // Selects instance methods, public or not, whose names contain any of the listed
            // substrings, ignoring case. Property accessors are excluded. Example: a method named
            // SwapPawns would match on "Swap".
            return t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m =>
                    {
                        string n = m.Name;
                        if (n.StartsWith("get_", StringComparison.OrdinalIgnoreCase)) return false;
                        if (n.StartsWith("set_", StringComparison.OrdinalIgnoreCase)) return false;

                        return n.IndexOf("Generate", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Random", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Regen", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("NewPawn", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("AddPawn", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Swap", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Move", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Shift", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Reorder", StringComparison.OrdinalIgnoreCase) >= 0
                            || n.IndexOf("Order", StringComparison.OrdinalIgnoreCase) >= 0;
                    });
        }

        /// <summary>
        /// The postfix takes no parameters, so it fits every selected method whatever its
        /// signature.
        /// </summary>
        static void Postfix()
        {
            ForceBackstoryApplier.ApplyNow();
        }
    }
}
