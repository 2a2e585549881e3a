// The example host: a plain stand-in for the game (see the README). It loads the mod, starts it,
// then drives its screens and the new-game flow from commands typed one a line.
using Example;
using RimWorld;
using UnityEngine;
using Verse;

// The usage line is printed once at start, again for any unknown command, and after every
// exception, so a mistyped line always shows what can be typed.
const string usage = "commands: settings | click LABEL | new | add | edit N | summary | save FILE | load FILE | pawns N | randomize I | next";

// Mod.GetSettings builds every settings file path from ConfigFolder, so it is set before
// Host.Start to keep settings under the program's own folder.
Mod.ConfigFolder = Path.Combine(AppContext.BaseDirectory, "Config");
var mod = Host.Start(Host.FindModRoot(), args);
Console.WriteLine(usage);
// The loop runs until ReadLine returns null at end of input, so a file of commands piped in runs
// through and then the program ends.
for (string line; (line = Console.ReadLine()) != null;)
{
    // Splitting into at most two pieces keeps a label with spaces whole: "click Def name" gives
    // the command "click" and the argument "Def name"; a command typed alone gets an empty
    // argument.
    var words = line.Trim().Split(' ', 2);
    string arg = words.Length > 1 ? words[1].Trim() : "";
    // A bad number for int.Parse, or "edit" and "summary" before "new" (Find.Scenario is null
    // until a game exists), throws here; the message is printed and the loop carries on.
    try
    {
        switch (words[0])
        {
            case "settings":
                Console.WriteLine("== " + mod.SettingsCategory());
                mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
                break;
            case "click":
                Widgets.Click(arg);
                break;
            case "new":
                // A new Game brings a fresh Scenario and GameInitData, so parts and pawns from the
                // previous game are dropped.
                Current.Game = new Game();
                break;
            case "add":
                Host.AddPart();
                break;
            case "edit":
                Find.Scenario.parts[int.Parse(arg)].DoEditInterface(new Listing_ScenEdit());
                break;
            case "summary":
                foreach (var part in Find.Scenario.parts)
                    Console.WriteLine(part.Summary(Find.Scenario));
                break;
            case "save":
                Host.SaveScenario(arg);
                break;
            case "load":
                Host.LoadScenario(arg);
                break;
            case "pawns":
                // The page part generates pawnCount starting pawns into the current game's init
                // data, which ListPawns then prints.
                new ScenPart_ConfigPage_ConfigureStartingPawns { pawnCount = int.Parse(arg) }.GenerateStartingPawns();
                ListPawns();
                break;
            case "randomize":
                StartingPawnUtility.RandomizePawn(int.Parse(arg));
                ListPawns();
                break;
            case "next":
                var page = new Page_ConfigureStartingPawns();
                page.DoNext();
                // Whether DoNext moved on is read back from the page's advanced flag.
                Console.WriteLine(page.advanced ? "advanced" : "did not advance");
                break;
            default:
                Console.WriteLine(usage);
                break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine(e.Message);
        Console.WriteLine(usage);
    }
}

static void ListPawns()
{
    var pawns = Find.GameInitData.startingAndOptionalPawns;
    for (int i = 0; i < pawns.Count; i++)
        Console.WriteLine(i + ": " + pawns[i].name + ", " + pawns[i].story.Childhood?.defName + ", " + pawns[i].story.Adulthood?.defName);
}
