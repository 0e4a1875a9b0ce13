// Stand-in of the game: the RimWorld types that the mod calls, written from its calls alone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace RimWorld {
    public class HairDef : Def { }
    public class IncidentCategoryDef : Def { }
    public class SitePartDef : Def { }

    public class Apparel : Thing { }

    public class ApparelProperties {
        public List<string> layers = new List<string>();
    }

    public class Pawn_ApparelTracker {
        public Pawn pawn;
        public List<Apparel> worn = new List<Apparel>();

        public void Wear(Apparel apparel, bool dropReplaced = true, bool locked = false) {
            bool Covers(Apparel a) => a.def.apparel.layers.Intersect(apparel.def.apparel.layers).Any();
            if (dropReplaced && pawn.Map == null && worn.Any(Covers)) {
                Console.Error.WriteLine("Error: no map to drop on");
                return;
            }
            worn.RemoveAll(Covers);
            worn.Add(apparel);
        }
    }

    public class Pawn_StoryTracker {
        public HairDef hairDef;
        public Color HairColor;
    }

    public enum TechLevel { Undefined, Neolithic, Industrial }

    public class Faction {
        public string name;
        public TechLevel techLevel;
        public bool hostile;

        /// <summary>
        /// This stub takes the first faction in the list; the game keeps its own reference to the
        /// player faction.
        /// </summary>
        public static Faction OfPlayer => Find.FactionManager.all[0];
    }

    public class FactionManager {
        public List<Faction> all = new List<Faction>();

        public Faction RandomEnemyFaction(bool allowHidden = false, bool allowDefeated = false,
                                          bool allowNonHumanlike = true, TechLevel minTechLevel = TechLevel.Undefined) {
            // This stub ignores allowHidden, allowDefeated and allowNonHumanlike, which the game
            // uses to filter the factions.
            List<Faction> enemies = all.Where(f => f.hostile && f.techLevel >= minTechLevel).ToList();
            return enemies.Count == 0 ? null : enemies[Host.Rand.Next(enemies.Count)];
        }
    }

    public static class PawnGenerator {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Pawn GeneratePawn(PawnGenerationRequest request) {
            // This stub ignores everything in the request but kind and faction. It picks any hair
            // def at random and always dresses the pawn in Pants, where the game draws these from
            // the kind.
            List<HairDef> hairs = Host.Defs.OfType<HairDef>().ToList();
            float Shade() => (float)Host.Rand.NextDouble() * 0.8f;
            var pawn = new Pawn {
                kindDef = request.KindDef,
                Faction = request.Faction,
                Name = new NameSingle("Pawn" + Host.Rand.Next(1000, 10000)),
                story = new Pawn_StoryTracker {
                    hairDef = hairs.Count == 0 ? null : hairs[Host.Rand.Next(hairs.Count)],
                    HairColor = new Color(Shade(), Shade(), Shade())
                },
                apparel = new Pawn_ApparelTracker()
            };
            pawn.apparel.pawn = pawn;
            pawn.apparel.Wear((Apparel)ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed("Pants")));
            return pawn;
        }
    }

    public static class PawnsFinder {
        public static List<Pawn> AllMapsWorldAndTemporary_Alive =>
            Find.Maps.SelectMany(map => map.things.OfType<Pawn>()).Concat(Find.World.pawns).ToList();
    }

    public static class RCellFinder {
        public static bool TryFindRandomPawnEntryCell(out IntVec3 result, Map map, float roadChance) {
            // This stub ignores roadChance and picks any edge cell, with no check that the cell
            // can be reached or stood on.
            int along = Host.Rand.Next(map.Size), side = Host.Rand.Next(4), last = map.Size - 1;
            result = side < 2 ? new IntVec3(along, side * last) : new IntVec3((side - 2) * last, along);
            return map.Size > 0;
        }
    }

    public class IncidentParms {
        public Map target;
        public float points;
    }

    public class IncidentDef : Def {
        public IncidentCategoryDef category;
        public Type workerClass;
        IncidentWorker worker;

        public IncidentWorker Worker => worker ?? (worker = MakeWorker());

        IncidentWorker MakeWorker() {
            var made = (IncidentWorker)Activator.CreateInstance(workerClass);
            made.def = this;
            return made;
        }
    }

    public class IncidentWorker {
        public IncidentDef def;

        public bool TryExecute(IncidentParms parms) => TryExecuteWorker(parms);

        protected virtual bool TryExecuteWorker(IncidentParms parms) => false;

        protected void SendStandardLetter(string label, string text, LetterDef def, IncidentParms parms, object lookTargets) =>
            Find.LetterStack.ReceiveLetter(label, text, def, lookTargets);
    }

    public class LetterStack {
        public void ReceiveLetter(string label, string text, LetterDef def, object lookTargets) =>
            Host.Log.Add((label, text, def, lookTargets));
    }

    public static class StorytellerUtility {
        // A plain rule of the stand-in: 100 points for each player colonist on the map.
        public static float DefaultThreatPointsNow(Map target) =>
            100f * target.things.OfType<Pawn>().Count(p => p.Faction == Faction.OfPlayer);

        public static IncidentParms DefaultParmsNow(IncidentCategoryDef category, Map target) =>
            new IncidentParms { target = target, points = DefaultThreatPointsNow(target) };
    }

    public static class MessageTypeDefOf {
        public static MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };
        public static MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
    }

    public static class LetterDefOf {
        public static LetterDef PositiveEvent = new LetterDef { defName = "PositiveEvent" };
    }

    public class CompProperties_UseEffect : CompProperties { }

    public class CompUseEffect : ThingComp {
        public virtual void DoEffect(Pawn usedBy) { }
    }
}
