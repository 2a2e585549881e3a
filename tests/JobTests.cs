/*
 * End-to-end tests, one for each job of the mod, built on the ModTest helpers: Part adds a force
 * backstory part to the current scenario, Pawns and StartingPawnUtility generate starting pawns,
 * Edit and Widgets.Click drive the imitated editor and settings window, and Output captures what
 * was printed. The assertions match the text the stubs print, such as the "[Warning]" prefix from
 * Log and the message type name in brackets from Messages.
 */
using Example;
using RimWorld;
using RimworldScenarioBackstory;
using UnityEngine;
using Verse;
using Xunit;

/// <summary>One test for each job of the mod.</summary>
public class JobTests : ModTest
{
    [Fact]
    public void StartUp_patches_the_generation_of_starting_pawns()
    {
        // A part with no index targets every starting pawn, so the single generated pawn must get
        // both backstories.
        Part("TestChild", "TestAdult");

        var pawn = StartingPawnUtility.NewGeneratedStartingPawn();

        Assert.Equal("TestChild", pawn.story.Childhood.defName);
        Assert.Equal("TestAdult", pawn.story.Adulthood.defName);
    }

    [Fact]
    public void Settings_window_saves_a_change_that_the_next_start_reads()
    {
        // Each click is followed by a draw of the window, and the assertions read the output of
        // the second draw, where "Def name" shows as the selected option.
        Widgets.Click("Def name");
        Output(() => StartedMod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f)));
        Widgets.Click("Verbose logging");
        var shown = Output(() => StartedMod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f)));

        // Constructing a second mod reads the file that was just written, so the asserted settings
        // come from disk and not only from the change held in memory.
        new RimworldScenarioBackstoryMod(StartedMod.Content);

        Assert.Equal("Scenario Backstory", StartedMod.SettingsCategory());
        Assert.Contains("(o) Def name", shown);
        Assert.Equal(BackstoryDisplayMode.DefName, RimworldScenarioBackstoryMod.Settings.displayMode);
        Assert.True(RimworldScenarioBackstoryMod.Settings.verboseLogging);
    }

    [Fact]
    public void Scenario_saves_and_loads_every_field_of_the_part()
    {
        Part("FarmChild", "Trader", 2, true);
        var file = Path.GetTempFileName();

        // The new Game between save and load empties the scenario, so the single part found
        // afterwards can only have come from the file.
        Host.SaveScenario(file);
        Current.Game = new Game();
        Host.LoadScenario(file);

        var part = Assert.IsType<ScenPart_ForceBackstory>(Assert.Single(Find.Scenario.parts));
        Assert.Equal(("ForceBackstory", "FarmChild", "Trader", 2, true),
            (part.def.defName, part.childhoodDefName, part.adulthoodDefName, part.targetPawnIndex, part.overwriteEmpty));
    }

    [Fact]
    public void Editor_steps_the_target_picks_backstories_and_hints_at_a_conflict()
    {
        var part = Part();

        // Trace: "+" moves the target from all pawns (-1) to pawn 0; the first "None" opens the
        // childhood menu, and once a childhood is set the next "None" opens the adulthood menu;
        // the final Part targets pawn 0 too, which sets off the conflict hint, shown one-based as
        // pawn 1.
        Edit(part, "+");
        Edit(part, "None");
        Widgets.Click("Farm kid");
        Edit(part, "None");
        Widgets.Click("Medic");
        Edit(part, "Blank the backstories that are not set");
        Part(index: 0);
        var shown = Edit(part);

        Assert.Equal((0, "FarmChild", "FieldMedic", true), (part.targetPawnIndex, part.childhoodDefName, part.adulthoodDefName, part.overwriteEmpty));
        Assert.Contains("[Farm kid]", shown);
        Assert.Contains("[red] Several force backstory parts target the same starting pawn: 1.", shown);
    }

    [Fact]
    public void Summary_names_the_target_and_joins_the_clauses()
    {
        // Index 1 is shown one-based as pawn 2, and blanking turns the unset adulthood into the
        // "no adulthood" clause.
        var part = Part("FarmChild", index: 1, blank: true);

        Assert.Equal("Force backstory for starting pawn 2: childhood Farm kid and no adulthood.", part.Summary(Find.Scenario));
    }

    [Fact]
    public void Forced_backstories_land_on_generated_and_randomized_pawns()
    {
        // The all-pawns part sets every adulthood, while of the indexed parts only index 1 meets a
        // pawn among the three generated (0 to 2); re-rolling pawn 1 must keep its forced
        // childhood.
        Part(adult: "TestAdult");
        Part("TestChild", index: 1);
        Part("TestChild", index: 3);

        var pawns = Pawns(3);
        StartingPawnUtility.RandomizePawn(1);

        Assert.All(pawns, p => Assert.Equal("TestAdult", p.story.Adulthood.defName));
        Assert.Equal(new[] { false, true, false }, pawns.Select(p => p.story.Childhood.defName == "TestChild"));
    }

    [Fact]
    public void Blanking_gives_the_empty_childhood_and_no_adulthood()
    {
        // Blanking with no backstory set gives every pawn the BF_EmptyChildhood def and no
        // adulthood.
        Part(blank: true);

        var pawns = Pawns(2);

        Assert.All(pawns, p => Assert.Equal("BF_EmptyChildhood", p.story.Childhood.defName));
        Assert.All(pawns, p => Assert.Null(p.story.Adulthood));
    }

    [Fact]
    public void Next_is_refused_while_parts_conflict()
    {
        Part(index: 0);
        var second = Part(index: 0);
        var page = new Page_ConfigureStartingPawns();

        // Two parts on pawn 0 block the page with a RejectInput message; once the second moves to
        // pawn 1, the same page advances.
        var shown = Output(page.DoNext);
        Assert.False(page.advanced);
        Assert.Contains("[RejectInput] Several force backstory parts target the same starting pawn: 1.", shown);

        second.targetPawnIndex = 1;
        page.DoNext();
        Assert.True(page.advanced);
    }

    [Fact]
    public void Verbose_logging_gates_info_messages_but_not_warnings()
    {
        Part(adult: "TestAdult");

        // With verbose logging off, as it is here before the setting is changed, generation prints
        // nothing, while a warning is printed either way; TotalChanged=2 counts one change on each
        // of the two pawns.
        var quiet = Output(() => Pawns(2));
        var warning = Output(() => RsbLog.Warning("careful"));
        RimworldScenarioBackstoryMod.Settings.verboseLogging = true;
        var verbose = Output(() => Pawns(2));

        Assert.Equal("", quiet);
        Assert.Equal("[Warning] careful" + Environment.NewLine, warning);
        Assert.Contains("[Message] [RimworldScenarioBackstory] Re-applied forced backstories. TotalChanged=2, Pawns=2, Parts=1.", verbose);
    }
}
