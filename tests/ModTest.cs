using Example;
using RimWorld;
using RimworldScenarioBackstory;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the mod once, as the example host does, and gives each test a new game.</summary>
public abstract class ModTest
{
    protected static readonly Mod StartedMod;

    static ModTest()
    {
        Mod.ConfigFolder = Directory.CreateTempSubdirectory().FullName;
        StartedMod = Host.Start(Host.FindModRoot());
        // Never rolled for a new pawn, so a pawn has them only where a part forced them.
        DefDatabase<BackstoryDef>.Add(new BackstoryDef { defName = "TestChild", title = "Tested child", slot = BackstorySlot.Childhood, shuffleable = false });
        DefDatabase<BackstoryDef>.Add(new BackstoryDef { defName = "TestAdult", title = "Tester", slot = BackstorySlot.Adulthood, shuffleable = false });
    }

    protected ModTest()
    {
        Current.Game = new Game();
        Find.WindowStack.floatMenu = null;
        Widgets.Click(null); // drops a click that no control took
        RimworldScenarioBackstoryMod.Settings.displayMode = BackstoryDisplayMode.Title;
        RimworldScenarioBackstoryMod.Settings.verboseLogging = false;
    }

    protected static ScenPart_ForceBackstory Part(string child = "", string adult = "", int index = -1, bool blank = false)
    {
        var part = (ScenPart_ForceBackstory)Host.AddPart();
        part.childhoodDefName = child;
        part.adulthoodDefName = adult;
        part.targetPawnIndex = index;
        part.overwriteEmpty = blank;
        return part;
    }

    /// <summary>The configure-starting-pawns step.</summary>
    protected static List<Pawn> Pawns(int count)
    {
        new ScenPart_ConfigPage_ConfigureStartingPawns { pawnCount = count }.GenerateStartingPawns();
        return Find.GameInitData.startingAndOptionalPawns;
    }

    /// <summary>Draws the part's editor, after queueing a click on the control labelled click.</summary>
    protected static string Edit(ScenPart part, string click = null)
    {
        if (click != null)
            Widgets.Click(click);
        return Output(() => part.DoEditInterface(new Listing_ScenEdit()));
    }

    protected static string Output(Action action)
    {
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
