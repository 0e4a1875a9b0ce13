// Stand-in of the game: the Verse types that the mod calls, written from its calls alone.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using RimWorld.Planet;

namespace Verse {
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public class Def {
        public string defName;
    }

    public static class DefDatabase<T> where T : Def {
        public static T GetNamedSilentFail(string defName) =>
            Host.Defs.OfType<T>().FirstOrDefault(def => def.defName == defName);

        public static T GetNamed(string defName, bool errorOnFail = true) {
            T def = GetNamedSilentFail(defName);
            if (def == null && errorOnFail) Console.Error.WriteLine($"Error: no {typeof(T).Name} named {defName}");
            return def;
        }
    }

    public class PawnKindDef : Def { }
    public class MessageTypeDef : Def { }
    public class LetterDef : Def { }

    public class ThingDef : Def {
        public Type thingClass = typeof(Thing);
        public ApparelProperties apparel;
        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class CompProperties {
        public Type compClass = typeof(ThingComp);
    }

    public class ThingComp {
        public CompProperties props;
    }

    public class Thing {
        public ThingDef def;
        public IntVec3 Position;
        public Map Map;
        public List<ThingComp> comps = new List<ThingComp>();
    }

    public class Pawn : Thing {
        public PawnKindDef kindDef;
        public Faction Faction;
        public Name Name;
        public Pawn_StoryTracker story;
        public Pawn_ApparelTracker apparel;
    }

    public abstract class Name { }

    public class NameSingle : Name {
        readonly string name;

        public NameSingle(string name, bool numbered = false) { this.name = name; }

        public override string ToString() => name;
    }

    public static class ThingMaker {
        public static Thing MakeThing(ThingDef def) {
            Thing thing = (Thing)Activator.CreateInstance(def.thingClass);
            thing.def = def;
            foreach (CompProperties props in def.comps) {
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.props = props;
                thing.comps.Add(comp);
            }
            return thing;
        }
    }

    public enum PawnGenerationContext { NonPlayer }

    public class PawnGenerationRequest {
        public PawnKindDef KindDef { get; }
        public Faction Faction { get; }

        public PawnGenerationRequest(PawnKindDef kindDef, Faction faction = null,
                                     PawnGenerationContext context = PawnGenerationContext.NonPlayer,
                                     PlanetTile tile = default, bool forceGenerateNewPawn = false) {
            // This stub ignores context, tile and forceGenerateNewPawn.
            KindDef = kindDef;
            Faction = faction;
        }
    }

    public struct IntVec3 {
        public int x, z;

        public IntVec3(int x, int z) { this.x = x; this.z = z; }

        public override string ToString() => $"({x}, {z})";
    }

    public class Map {
        public int Size = 50;
        public PlanetTile Tile;
        public bool IsPlayerHome;
        public List<Thing> things = new List<Thing>();

        public IntVec3 Center => new IntVec3(Size / 2, Size / 2);
    }

    public static class CellFinder {
        public const float EdgeRoadChance_Neutral = 0.75f, EdgeRoadChance_Always = 1f;

        /// <summary>
        /// This stub accepts any in-bounds cell within the radius, with no walkability or
        /// reachability check as in the game.
        /// </summary>
        public static IntVec3 RandomClosewalkCellNear(IntVec3 root, Map map, int radius) {
            while (true) {
                int dx = Host.Rand.Next(-radius, radius + 1), dz = Host.Rand.Next(-radius, radius + 1);
                var cell = new IntVec3(root.x + dx, root.z + dz);
                bool inBounds = cell.x >= 0 && cell.z >= 0 && cell.x < map.Size && cell.z < map.Size;
                if (inBounds && dx * dx + dz * dz <= radius * radius) return cell;
            }
        }
    }

    public static class GenSpawn {
        /// <summary>
        /// This stub only sets the position and map and adds the thing to the map's list. The game
        /// also registers the thing and runs its spawn setup.
        /// </summary>
        public static Thing Spawn(Thing thing, IntVec3 cell, Map map) {
            thing.Position = cell;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class Messages {
        public static void Message(string text, MessageTypeDef def, bool historical = true) =>
            Message(text, null, def, historical);

        public static void Message(string text, object lookTargets, MessageTypeDef def, bool historical = true) =>
            Host.Log.Add((null, text, def, lookTargets));
    }

    public class CameraDriver {
        public IntVec3? cell;

        /// <summary>
        /// This stub only records the cell, so callers can read where the camera was sent.
        /// </summary>
        public void JumpToCurrentMapLoc(IntVec3 cell) { this.cell = cell; }
    }

    public static class Find {
        public static List<Map> Maps;
        public static World World;
        public static FactionManager FactionManager;
        public static WorldObjectsHolder WorldObjects;
        public static LetterStack LetterStack;
        public static CameraDriver CameraDriver;

        public static Map AnyPlayerHomeMap => Maps.FirstOrDefault(map => map.IsPlayerHome);
    }

    public struct GenStepParams { }

    public abstract class GenStep {
        public abstract int SeedPart { get; }
        public abstract void Generate(Map map, GenStepParams parms);
    }

    public class GenStepDef : Def {
        public SitePartDef linkWithSite;
        public GenStep genStep;
    }
}
