// Stand-in of the game: the RimWorld.Planet types that the mod calls, written from its calls alone.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace RimWorld.Planet {
    public struct PlanetTile {
        public int tileId;

        public static PlanetTile Invalid => -1;

        public static implicit operator PlanetTile(int tileId) => new PlanetTile { tileId = tileId };

        public override string ToString() => tileId.ToString();
    }

    public class World {
        /// <summary>
        /// A fixed 100 tiles in this stub, where the game counts the tiles of its generated world
        /// grid.
        /// </summary>
        public int TilesCount = 100;
        public List<Pawn> pawns = new List<Pawn>();
    }

    public class WorldObject {
        public PlanetTile Tile;
        public Faction Faction;
    }

    public class WorldObjectsHolder {
        public List<WorldObject> AllWorldObjects = new List<WorldObject>();

        public void Add(WorldObject worldObject) => AllWorldObjects.Add(worldObject);
    }

    public class SitePartParams {
        public float threatPoints;
    }

    public class SitePartDefWithParams {
        public SitePartDef def;
        public SitePartParams parms;

        public SitePartDefWithParams(SitePartDef def, SitePartParams parms) { this.def = def; this.parms = parms; }
    }

    public class Site : WorldObject {
        public string customLabel;
        public List<SitePartDefWithParams> parts;
    }

    public static class SiteMaker {
        public static Site MakeSite(IEnumerable<SitePartDefWithParams> parts, PlanetTile tile, Faction faction,
                                    bool ifHostileThenMustRemainHostile = true) =>
            new Site { parts = parts.ToList(), Tile = tile, Faction = faction };
    }

    public static class TileFinder {
        // Tiles lie on a line, so the travel distance between two tiles is the gap between their numbers.
        public static bool TryFindPassableTileWithTraversalDistance(PlanetTile rootTile, int minDist, int maxDist,
                                                                    out PlanetTile result) {
            List<int> tiles = Enumerable.Range(0, Find.World.TilesCount)
                .Where(t => Math.Abs(t - rootTile.tileId) >= minDist && Math.Abs(t - rootTile.tileId) <= maxDist).ToList();
            result = tiles.Count == 0 ? PlanetTile.Invalid : tiles[Host.Rand.Next(tiles.Count)];
            return tiles.Count > 0;
        }
    }
}
