// A plain stand-in of the game's core (RimWorld's Verse namespace; see the README): only what the
// mod calls and what the example host needs to drive it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using RimWorld;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute
    {
    }

    public class Def
    {
        public string defName;
        public string label;
    }

    /// <summary>Every loaded def of one type; the host adds them as it reads Defs files.</summary>
    public static class DefDatabase<T> where T : Def
    {
        public static List<T> AllDefsListForReading { get; } = new List<T>();

        public static void Add(T def) => AllDefsListForReading.Add(def);

        public static T GetNamedSilentFail(string defName) => AllDefsListForReading.Find(d => d.defName == defName);
    }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine("[Message] " + text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    public static class Messages
    {
        public static void Message(string text, MessageTypeDef type, bool historical = true) =>
            Console.WriteLine("[" + type.defName + "] " + text);
    }

    public static class Translator
    {
        /// <summary>The English keyed strings, loaded by the host.</summary>
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>An unknown key comes back as itself; arguments go in for {0}, {1} and so on.</summary>
        public static string Translate(this string key, params object[] args)
        {
            if (!keyed.TryGetValue(key, out var text))
                return key;
            for (int i = 0; i < args.Length; i++)
                text = text.Replace("{" + i + "}", args[i]?.ToString());
            return text;
        }
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    /// <summary>XML saving and loading: Scribe_Values.Look writes or reads a child of node.</summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static XmlElement node;

        public static void Save(string path, string rootName, Action expose)
        {
            var doc = new XmlDocument();
            Expose((XmlElement)doc.AppendChild(doc.CreateElement(rootName)), LoadSaveMode.Saving, expose);
            doc.Save(path);
        }

        public static void Load(string path, Action expose)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            Expose(doc.DocumentElement, LoadSaveMode.LoadingVars, expose);
        }

        /// <summary>Runs expose on element (a nested object too), then goes back to the outer one.</summary>
        public static void Expose(XmlElement element, LoadSaveMode newMode, Action expose)
        {
            var outerNode = node;
            var outerMode = mode;
            node = element;
            mode = newMode;
            try
            {
                expose();
            }
            finally
            {
                node = outerNode;
                mode = outerMode;
            }
        }
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            // Any non-null value is written, even one equal to defaultValue; the game's
            // Scribe_Values.Look leaves out a value equal to its default unless told to force the
            // save.
            if (Scribe.mode == LoadSaveMode.Saving && value != null)
            {
                var element = Scribe.node.OwnerDocument.CreateElement(label);
                element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
                Scribe.node.AppendChild(element);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                var element = Scribe.node[label];
                if (element == null)
                    value = defaultValue;
                else if (typeof(T).IsEnum)
                    value = (T)Enum.Parse(typeof(T), element.InnerText);
                else
                    value = (T)Convert.ChangeType(element.InnerText, typeof(T), CultureInfo.InvariantCulture);
            }
        }
    }

    public class ModContentPack
    {
        public string RootDir;
        public string PackageId;
    }

    public abstract class Mod
    {
        /// <summary>Where settings files are kept; the host sets it.</summary>
        public static string ConfigFolder;

        public ModContentPack Content;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        /// <summary>New settings, read from their saved file where there is one.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            // A new settings object is built and its file read on every call, whereas the game's
            // Mod.GetSettings keeps one instance per mod and returns that same instance on later
            // calls.
            var settings = new T { file = Path.Combine(ConfigFolder, "Mod_" + Content.PackageId + "_" + GetType().Name + ".xml") };
            if (File.Exists(settings.file))
                Scribe.Load(settings.file, settings.ExposeData);
            return settings;
        }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public abstract class ModSettings
    {
        internal string file;

        public virtual void ExposeData()
        {
        }

        public void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            Scribe.Save(file, "SettingsBlock", ExposeData);
        }
    }

    public class Pawn
    {
        public string name;
        public Pawn_StoryTracker story = new Pawn_StoryTracker();
    }

    public class GameInitData
    {
        public List<Pawn> startingAndOptionalPawns = new List<Pawn>();
    }

    public class Game
    {
        public Scenario Scenario = new Scenario();
        public GameInitData InitData = new GameInitData();
    }

    public static class Current
    {
        public static Game Game;
    }

    public static class Find
    {
        public static Scenario Scenario => Current.Game?.Scenario;
        public static GameInitData GameInitData => Current.Game?.InitData;
        public static WindowStack WindowStack { get; } = new WindowStack();
    }
}
