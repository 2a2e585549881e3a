// A plain stand-in of the game's immediate-mode UI (see the README): nothing is rendered. Each
// drawn control prints one line of what it shows; a click that the host queued for a label makes
// the control with that label return true, or toggle, at its next draw.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Verse
{
    public static class Widgets
    {
        static string queuedClick;

        /// <summary>The host's click: picks that option of the open float menu, else clicks the
        /// control with that label at the next draw.</summary>
        public static void Click(string label)
        {
            var menu = Find.WindowStack.floatMenu;
            if (menu == null)
            {
                queuedClick = label;
                return;
            }
            var option = menu.options.Find(o => o.Label == label);
            if (option == null)
            {
                Console.WriteLine("no such option: " + label);
                return;
            }
            Find.WindowStack.floatMenu = null;
            option.action();
        }

        internal static bool Clicked(string label)
        {
            if (label != queuedClick)
                return false;
            queuedClick = null;
            return true;
        }

        /// <summary>Text drawn while GUI.color is red is marked red.</summary>
        internal static void Print(string line) =>
            Console.WriteLine(GUI.color.Equals(Color.red) ? "[red] " + line : line);

        public static void Label(Rect rect, string label) => Print(label);

        public static bool ButtonText(Rect rect, string label, bool active = true)
        {
            Print("[" + label + "]");
            return Clicked(label);
        }
    }

    public class Listing_Standard
    {
        Rect rect;
        float curY;

        public void Begin(Rect rect)
        {
            this.rect = rect;
            curY = 0f;
        }

        public void End()
        {
        }

        public Rect GetRect(float height)
        {
            var result = new Rect(rect.x, rect.y + curY, rect.width, height);
            curY += height;
            return result;
        }

        public void Gap(float gapHeight = 12f) => curY += gapHeight;

        public void Label(string label) => Widgets.Label(GetRect(24f), label);

        public bool ButtonText(string label) => Widgets.ButtonText(GetRect(30f), label);

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (Widgets.Clicked(label))
                checkOn = !checkOn;
            Widgets.Print((checkOn ? "[x] " : "[ ] ") + label);
        }

        public bool RadioButton(string label, bool active)
        {
            Widgets.Print((active ? "(o) " : "( ) ") + label);
            return Widgets.Clicked(label);
        }
    }

    public enum MenuOptionPriority
    {
        Default
    }

    public class FloatMenuOption
    {
        public string Label;
        public Action action;

        public FloatMenuOption(string label, Action action, MenuOptionPriority priority = MenuOptionPriority.Default)
        {
            Label = label;
            this.action = action;
        }
    }

    public class FloatMenu
    {
        public List<FloatMenuOption> options;

        public FloatMenu(List<FloatMenuOption> options)
        {
            this.options = options;
        }
    }

    /// <summary>Holds the open float menu until the host picks one of its options.</summary>
    public class WindowStack
    {
        public FloatMenu floatMenu;

        public void Add(FloatMenu menu)
        {
            floatMenu = menu;
            Console.WriteLine("menu: " + string.Join(" | ", menu.options.Select(o => o.Label)));
        }
    }
}
