/*
 * Rule tests, one branch a case: conflict validation and how its message is worded, how an indexed
 * part reaches only its own pawn, the order in which parts apply, warnings for missing defs, the
 * target stepper, the backstory menu order and the wording of summaries. Each test builds parts
 * through the ModTest helpers and checks either the state of the part or pawn or the text that was
 * printed.
 */
using HarmonyLib;
using RimWorld;
using RimworldScenarioBackstory;
using Verse;
using Xunit;

/// <summary>The rules that the jobs rest on, a branch a case.</summary>
public class RuleTests : ModTest
{
    [Fact]
    public void Validation_passes_one_part_and_reports_all_pawns_before_duplicates()
    {
        // A single part cannot conflict with anything, so no message comes back.
        Part();
        Assert.False(RsbScenarioValidation.TryGetConflictMessage(Find.Scenario, out _));

        // Beside the all-pawns part from the first Part(), two parts on pawn 2 also clash, yet the
        // all-pawns message is the one reported.
        Part(index: 2);
        Part(index: 2);
        Assert.True(RsbScenarioValidation.TryGetConflictMessage(Find.Scenario, out var message));
        Assert.Equal("A force backstory part for all starting pawns can't stand beside another force backstory part.", message);
    }

    [Fact]
    public void Validation_lists_each_duplicate_pawn_once_sorted_and_one_based()
    {
        // Indices 2, 2, 2, 1, 0, 0 repeat 0 and 2; each repeat is listed once, sorted and
        // one-based, giving "1, 3", and the unrepeated 1 is left out.
        foreach (var index in new[] { 2, 2, 2, 1, 0, 0 })
            Part(index: index);

        Assert.True(RsbScenarioValidation.TryGetConflictMessage(Find.Scenario, out var message));
        Assert.Equal("Several force backstory parts target the same starting pawn: 1, 3.", message);
    }

    [Fact]
    public void Index_hint_applies_an_indexed_part_to_its_own_pawn_only()
    {
        Part("TestChild", index: 0);
        Part(adult: "TestAdult");

        // With the index hint, pawn 1 gets only the all-pawns adulthood, while pawn 0 also gets
        // its own childhood.
        var other = StartingPawnUtility.NewGeneratedStartingPawn(1);
        var own = StartingPawnUtility.NewGeneratedStartingPawn(0);

        Assert.NotEqual("TestChild", other.story.Childhood.defName);
        Assert.Equal("TestAdult", other.story.Adulthood.defName);
        Assert.Equal("TestChild", own.story.Childhood.defName);
    }

    [Fact]
    public void Later_part_wins_a_slot_that_an_earlier_one_set()
    {
        // Both parts set the childhood of pawn 0; the one added later is applied last and wins.
        Part("FarmChild", index: 0);
        Part("TestChild", index: 0);

        Assert.Equal("TestChild", Pawns(1)[0].story.Childhood.defName);
    }

    [Fact]
    public void Unknown_def_name_warns()
    {
        Part("NoSuchChildhood", "NoSuchAdulthood");

        var shown = Output(() => Pawns(1));

        Assert.Contains("[Warning] [RimworldScenarioBackstory] Childhood backstory not found: NoSuchChildhood", shown);
        Assert.Contains("[Warning] [RimworldScenarioBackstory] Adulthood backstory not found: NoSuchAdulthood", shown);
    }

    [Fact]
    public void Blanking_without_the_empty_childhood_keeps_the_childhood_and_warns()
    {
        var defs = DefDatabase<BackstoryDef>.AllDefsListForReading;
        var empty = DefDatabase<BackstoryDef>.GetNamedSilentFail("BF_EmptyChildhood");
        defs.Remove(empty);
        // The applier keeps the empty childhood in a private field, so removing the def alone
        // would not be noticed; the field is cleared through HarmonyLib's Traverse.
        Traverse.Create(typeof(ForceBackstoryApplier)).Field("_emptyChildhood").SetValue(null);
        try
        {
            Part(blank: true);
            List<Pawn> pawns = null;

            var shown = Output(() => pawns = Pawns(1));

            // Without the empty def the childhood stays as generated, while the adulthood is still
            // cleared.
            Assert.NotNull(pawns[0].story.Childhood);
            Assert.Null(pawns[0].story.Adulthood);
            Assert.Contains("[Warning] [RimworldScenarioBackstory] Missing BackstoryDef 'BF_EmptyChildhood'. Cannot apply empty childhood.", shown);
        }
        finally
        {
            // The def goes back into the list even when an assert fails, so later tests find it
            // again.
            defs.Add(empty);
        }
    }

    [Fact]
    public void Stepper_moves_between_all_and_the_pawn_indices()
    {
        var part = Part();

        // Trace: "-" at all pawns (-1) stays at -1; "+" goes to 0 and then 1; "-" steps back to 0
        // and -1; the button showing the current target toggles, "All" going to pawn 0 and "1"
        // going back to all.
        foreach (var (click, index) in new[] { ("-", -1), ("+", 0), ("+", 1), ("-", 0), ("-", -1), ("All", 0), ("1", -1) })
        {
            Edit(part, click);
            Assert.Equal(index, part.targetPawnIndex);
        }
    }

    [Fact]
    public void Menu_lists_none_then_the_slots_backstories_ordered_by_the_shown_label()
    {
        var part = Part();

        var byTitle = Edit(part, "None");
        // The first menu is closed so that the second Edit opens a new one.
        Find.WindowStack.floatMenu = null;
        RimworldScenarioBackstoryMod.Settings.displayMode = BackstoryDisplayMode.DefName;
        var byDefName = Edit(part, "None");

        // "None" always comes first, and the rest are sorted by whatever label the display mode
        // shows, by title in one case and by def name in the other.
        Assert.Contains("menu: None | Caravan child | Farm kid | no childhood | Street urchin | Tested child" + Environment.NewLine, byTitle);
        Assert.Contains("menu: None | BF_EmptyChildhood | FarmChild | NomadChild | TestChild | UrchinChild" + Environment.NewLine, byDefName);
    }

    [Fact]
    public void Summary_shows_a_missing_backstory_a_single_clause_or_no_effect()
    {
        var scenario = Find.Scenario;

        // A def that cannot be found shows as "(missing backstory)", a single set field gives one
        // clause, and an indexed part with nothing set says it has no effect.
        Assert.Equal("Force backstory for all starting pawns: childhood (missing backstory).", Part("NoSuchChildhood").Summary(scenario));
        Assert.Equal("Force backstory for all starting pawns: adulthood Tester.", Part(adult: "TestAdult").Summary(scenario));
        Assert.Equal("Force backstory for starting pawn 1: no effect, nothing is set.", Part(index: 0).Summary(scenario));
    }
}
