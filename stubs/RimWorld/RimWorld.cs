// A plain stand-in of the game's RimWorld namespace (see the README): only what the mod calls and
// what the example host needs to drive it. Methods that the mod patches are never inlined.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public enum BackstorySlot
    {
        Childhood,
        Adulthood
    }

    public class BackstoryDef : Def
    {
        public BackstorySlot slot;
        public string title;
        public string titleShort;
        /// <summary>Only shuffleable backstories are rolled for new pawns.</summary>
        public bool shuffleable = true;
    }

    public class ScenPartDef : Def
    {
        public Type scenPartClass;
    }

    public class MessageTypeDef : Def
    {
    }

    public static class MessageTypeDefOf
    {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
    }

    public class Pawn_StoryTracker
    {
        public BackstoryDef Childhood;
        public BackstoryDef Adulthood;
    }

    public class Scenario
    {
        public List<ScenPart> parts = new List<ScenPart>();

        public IEnumerable<ScenPart> AllParts => parts;
    }

    public class ScenPart
    {
        public const float RowHeight = 30f;

        public ScenPartDef def;

        /// <summary>The def is saved by its name.</summary>
        public virtual void ExposeData()
        {
            string defName = def?.defName;
            Scribe_Values.Look(ref defName, "def");
            if (Scribe.mode == LoadSaveMode.LoadingVars)
                def = DefDatabase<ScenPartDef>.GetNamedSilentFail(defName);
        }

        public virtual string Summary(Scenario scen) => null;

        public virtual void DoEditInterface(Listing_ScenEdit listing)
        {
        }
    }

    public class Listing_ScenEdit : Listing_Standard
    {
        public Rect GetScenPartRect(ScenPart part, float height)
        {
            Label("== " + part.def?.label);
            return GetRect(height);
        }
    }

    public static class StartingPawnUtility
    {
        static readonly Random random = new Random();
        static int generated;

        /// <summary>A new pawn with a random shuffleable childhood and adulthood. index is the pawn's
        /// place among the starting pawns, -1 for none.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Pawn NewGeneratedStartingPawn(int index = -1)
        {
            var pawn = new Pawn { name = "Colonist " + ++generated };
            pawn.story.Childhood = RandomBackstory(BackstorySlot.Childhood);
            pawn.story.Adulthood = RandomBackstory(BackstorySlot.Adulthood);
            return pawn;
        }

        /// <summary>The randomize button: starting pawn index is generated anew in its place.</summary>
        public static void RandomizePawn(int index)
        {
            var pawns = Find.GameInitData.startingAndOptionalPawns;
            pawns[index] = NewGeneratedStartingPawn(index);
        }

        static BackstoryDef RandomBackstory(BackstorySlot slot)
        {
            var pool = DefDatabase<BackstoryDef>.AllDefsListForReading.FindAll(d => d.shuffleable && d.slot == slot);
            return pool.Count == 0 ? null : pool[random.Next(pool.Count)];
        }
    }

    public class ScenPart_ConfigPage_ConfigureStartingPawns : ScenPart
    {
        public int pawnCount = 3;

        /// <summary>The configure-starting-pawns step: fills the starting pawn list.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GenerateStartingPawns()
        {
            var pawns = Find.GameInitData.startingAndOptionalPawns;
            pawns.Clear();
            for (int i = 0; i < pawnCount; i++)
                pawns.Add(StartingPawnUtility.NewGeneratedStartingPawn(i));
        }
    }

    public class Page
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void DoNext()
        {
        }
    }

    public class Page_ConfigureStartingPawns : Page
    {
        public bool advanced;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void DoNext() => advanced = true;
    }
}
