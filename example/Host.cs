// The example host's loading, as the game does it: the mod's folder read, the mod started, and a
// scenario saved and loaded.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Xml;
using RimWorld;
using Verse;

namespace Example
{
    public static class Host
    {
        /// <summary>The mod's folder: the first one above this program that holds About/About.xml.</summary>
        public static string FindModRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "About", "About.xml")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Loads the mod at root, this host's game data and the Defs of each extra folder,
        /// constructs the mod's Mod subclass, then runs its [StaticConstructorOnStartup] classes.</summary>
        public static Mod Start(string root, params string[] defFolders)
        {
            var about = Xml(Path.Combine(root, "About", "About.xml")).DocumentElement;
            string packageId = about["packageId"].InnerText;
            Console.WriteLine("Loading mod " + about["name"].InnerText + " (" + packageId + ")");

            // The mod's assembly comes from its Assemblies folder, unless this process already has it
            // (the tests reference the mod).
            string assemblies = Path.Combine(root, "Assemblies");
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string dll = Path.Combine(assemblies, name.Name + ".dll");
                return File.Exists(dll) ? context.LoadFromAssemblyPath(dll) : null;
            };
            var assembly = Assembly.Load("RimworldScenarioBackstory");
            var folders = new[] { Path.Combine(root, "Defs"), Path.Combine(AppContext.BaseDirectory, "GameData") }.Concat(defFolders);
            foreach (var file in folders.SelectMany(f => Directory.GetFiles(f, "*.xml", SearchOption.AllDirectories)))
                LoadDefs(file);
            foreach (var file in Directory.GetFiles(Path.Combine(root, "Languages", "English", "Keyed"), "*.xml"))
                foreach (var element in Xml(file).DocumentElement.ChildNodes.OfType<XmlElement>())
                    Translator.keyed[element.Name] = element.InnerText;

            var modType = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Mod)));
            var mod = (Mod)Activator.CreateInstance(modType, new ModContentPack { RootDir = root, PackageId = packageId });
            foreach (var type in assembly.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return mod;
        }

        /// <summary>Each element is a def: its type from the element's name, its fields from the
        /// children. Fields that the stand-in does not model are left out.</summary>
        static void LoadDefs(string file)
        {
            foreach (var element in Xml(file).DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                var type = FindType(element.Name);
                var def = Activator.CreateInstance(type);
                foreach (var child in element.ChildNodes.OfType<XmlElement>())
                {
                    var field = type.GetField(child.Name);
                    if (field == null)
                        continue;
                    var fieldType = field.FieldType;
                    field.SetValue(def, fieldType == typeof(Type) ? FindType(child.InnerText)
                        : fieldType.IsEnum ? Enum.Parse(fieldType, child.InnerText)
                        : Convert.ChangeType(child.InnerText, fieldType, CultureInfo.InvariantCulture));
                }
                typeof(DefDatabase<>).MakeGenericType(type).GetMethod("Add").Invoke(null, new[] { def });
            }
        }

        /// <summary>A new part of the scenario, made from the ForceBackstory ScenPartDef's class.</summary>
        public static ScenPart AddPart()
        {
            var def = DefDatabase<ScenPartDef>.GetNamedSilentFail("ForceBackstory");
            var part = (ScenPart)Activator.CreateInstance(def.scenPartClass);
            part.def = def;
            Find.Scenario.parts.Add(part);
            return part;
        }

        /// <summary>Each part is saved in an li element that names its class.</summary>
        public static void SaveScenario(string file) => Scribe.Save(file, "scenario", () =>
        {
            foreach (var part in Find.Scenario.parts)
            {
                var li = (XmlElement)Scribe.node.AppendChild(Scribe.node.OwnerDocument.CreateElement("li"));
                li.SetAttribute("Class", part.GetType().FullName);
                Scribe.Expose(li, LoadSaveMode.Saving, part.ExposeData);
            }
        });

        public static void LoadScenario(string file) => Scribe.Load(file, () =>
        {
            var scenario = new Scenario();
            foreach (var li in Scribe.node.ChildNodes.OfType<XmlElement>())
            {
                var part = (ScenPart)Activator.CreateInstance(FindType(li.GetAttribute("Class")));
                Scribe.Expose(li, LoadSaveMode.LoadingVars, part.ExposeData);
                scenario.parts.Add(part);
            }
            (Current.Game ??= new Game()).Scenario = scenario;
        });

        /// <summary>By full name, or by a def element's name in the game's namespaces.</summary>
        static Type FindType(string name) => AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType(name) ?? a.GetType("RimWorld." + name) ?? a.GetType("Verse." + name))
            .First(t => t != null);

        static XmlDocument Xml(string file)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }
    }
}
