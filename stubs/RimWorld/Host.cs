// Stand-in of the game: the host part, what the game itself does around the mod. It loads a mod
// folder as LoadFolders.xml picks it, starts a new game, lets a colonist use an item and enters a site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using RimWorld.Planet;

namespace Verse {
    public static class Host {
        public static readonly Random Rand = new Random();
        public static readonly List<Def> Defs = new List<Def>();
        // Every message (label null) and letter sent, in order.
        public static readonly List<(string label, string text, Def def, object lookTargets)> Log =
            new List<(string, string, Def, object)>();
        static readonly List<Assembly> assemblies = new List<Assembly> { typeof(Host).Assembly };

        // The mod's root folder: the first folder above this program that holds LoadFolders.xml.
        public static string FindModRoot() {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "LoadFolders.xml"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static void LoadMod(string root, string version) {
            List<string> folders = XDocument.Load(Path.Combine(root, "LoadFolders.xml")).Root.Element("v" + version)
                .Elements("li").Select(li => Path.Combine(root, li.Value.Trim('/'))).ToList();
            foreach (string dll in folders.SelectMany(dir => Files(dir, "Assemblies", "*.dll")))
                assemblies.Add(Assembly.LoadFrom(dll));

            Defs.Add(new IncidentCategoryDef { defName = "Misc" });
            Defs.Add(new PawnKindDef { defName = "Colonist" });
            Defs.Add(new ThingDef { defName = "Pants", thingClass = typeof(Apparel),
                apparel = new ApparelProperties { layers = { "OnSkin" } } });
            var links = new List<Action>();
            foreach (string xml in folders.SelectMany(dir => Files(dir, "Defs", "*.xml")))
                foreach (XElement element in XDocument.Load(xml).Root.Elements())
                    if (FindType(element.Name.LocalName) is Type type && typeof(Def).IsAssignableFrom(type))
                        Defs.Add((Def)Read(element, type, links));
            links.ForEach(link => link());

            foreach (Type type in assemblies.Skip(1).SelectMany(a => a.GetTypes()))
                if (type.IsDefined(typeof(StaticConstructorOnStartup)))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        static IEnumerable<string> Files(string dir, string sub, string pattern) =>
            Directory.Exists(Path.Combine(dir, sub))
                ? Directory.GetFiles(Path.Combine(dir, sub), pattern, SearchOption.AllDirectories).OrderBy(f => f)
                : Enumerable.Empty<string>();

        static Type FindType(string name) =>
            assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name || t.Name == name);

        // Reads one element into an object of the type: a Class attribute picks a subtype, <li> fills
        // lists, child elements set fields of the same name, and a def field is linked by defName later.
        static object Read(XElement element, Type type, List<Action> links) {
            if (element.Attribute("Class") is XAttribute cls) type = FindType(cls.Value);
            if (type == null) return null;
            if (type == typeof(Type)) return FindType(element.Value);
            if (type == typeof(string) || type.IsPrimitive)
                return Convert.ChangeType(element.Value, type, CultureInfo.InvariantCulture);
            object made = Activator.CreateInstance(type);
            if (made is IList list) {
                foreach (XElement li in element.Elements("li"))
                    if (Read(li, type.GetGenericArguments()[0], links) is object item) list.Add(item);
                return list;
            }
            foreach (XElement child in element.Elements()) {
                FieldInfo field = type.GetField(child.Name.LocalName);
                if (field == null) continue;
                if (typeof(Def).IsAssignableFrom(field.FieldType))
                    links.Add(() => field.SetValue(made, Defs.FirstOrDefault(
                        def => field.FieldType.IsInstanceOfType(def) && def.defName == child.Value)));
                else
                    field.SetValue(made, Read(child, field.FieldType, links));
            }
            return made;
        }

        // A new game: the factions, a world of tiles, and a home map with one spawned colonist.
        public static Pawn NewGame() {
            Log.Clear();
            Find.FactionManager = new FactionManager();
            Find.FactionManager.all.Add(new Faction { name = "Colony", techLevel = TechLevel.Industrial });
            Find.FactionManager.all.Add(new Faction { name = "Pirates", techLevel = TechLevel.Industrial, hostile = true });
            Find.FactionManager.all.Add(new Faction { name = "Tribe", techLevel = TechLevel.Neolithic, hostile = true });
            Find.World = new World();
            Find.WorldObjects = new WorldObjectsHolder();
            Find.LetterStack = new LetterStack();
            Find.CameraDriver = new CameraDriver();
            var home = new Map { Tile = Find.World.TilesCount / 2, IsPlayerHome = true };
            Find.Maps = new List<Map> { home };
            var request = new PawnGenerationRequest(DefDatabase<PawnKindDef>.GetNamed("Colonist"), Faction.OfPlayer);
            return (Pawn)GenSpawn.Spawn(PawnGenerator.GeneratePawn(request), home.Center, home);
        }

        // The colonist uses an item: it is made and spawned by them, and each use effect runs.
        public static void UseItem(Pawn user, ThingDef def) {
            Thing item = GenSpawn.Spawn(ThingMaker.MakeThing(def), user.Position, user.Map);
            foreach (CompUseEffect effect in item.comps.OfType<CompUseEffect>()) effect.DoEffect(user);
        }

        // A caravan enters a site: its map is made and the steps linked with its parts run.
        public static Map EnterSite(Site site) {
            var map = new Map { Tile = site.Tile };
            Find.Maps.Add(map);
            foreach (GenStepDef step in Defs.OfType<GenStepDef>())
                if (site.parts.Any(part => part.def == step.linkWithSite)) step.genStep.Generate(map, default);
            return map;
        }
    }
}
