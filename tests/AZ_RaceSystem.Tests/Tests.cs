// The 1.6 part's jobs, with the part loaded from 001_AZYingSwei/Assemblies as the game loads it.
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RaceSystemTests {
    /// <summary>
    /// The mod loads once for the class. LoadMod appends to the shared def list, so loading it
    /// again would add duplicate defs.
    /// </summary>
    static RaceSystemTests() => Host.LoadMod(Host.FindModRoot(), "1.6");
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a fresh game with a
    /// cleared log and one spawned colonist.
    /// </summary>
    readonly Pawn colonist = Host.NewGame();
    Map Home => colonist.Map;

    static Pawn Generate(string kind, Faction faction) =>
        PawnGenerator.GeneratePawn(new PawnGenerationRequest(DefDatabase<PawnKindDef>.GetNamed(kind), faction));
    static Pawn[] Alive(string kind) =>
        PawnsFinder.AllMapsWorldAndTemporary_Alive.Where(p => p.kindDef.defName == kind).ToArray();
    static Site[] Sites => Find.WorldObjects.AllWorldObjects.OfType<Site>().ToArray();
    /// <summary>
    /// A cell is on the edge when either coordinate is 0 or Size - 1, which is 0 or 49 on a 50-cell
    /// map.
    /// </summary>
    static bool AtEdge(IntVec3 c, Map map) => new[] { c.x, c.z }.Any(v => v == 0 || v == map.Size - 1);
    void Use(string item) => Host.UseItem(colonist, DefDatabase<ThingDef>.GetNamed(item));

    [Fact]
    public void YingSweiTokenJoinsHerAtAnEdgeWithALetterThenRefuses() {
        Use("AZ_YingSwei_Token");
        Pawn she = Assert.Single(Alive("yingswei"));
        Assert.Same(Home, she.Map);
        Assert.True(AtEdge(she.Position, Home));
        Assert.Equal(("应瑞加入", (object)she), (Host.Log.Last().label, Host.Log.Last().lookTargets));
        Use("AZ_YingSwei_Token");
        Assert.Single(Alive("yingswei"));
        Assert.Same(MessageTypeDefOf.RejectInput, Host.Log.Last().def);
    }

    [Theory]
    [InlineData("yingswei", "应瑞", "AZ_YingSwei_Hair", 2, "AZ_YingSwei_Bottom")]
    [InlineData("ugolino", "乌戈里诺", "AZ_Ugolino_Hair", 1, "Pants")]
    public void KindIsPlayerOnlyUniqueAndDressed(string kind, string name, string hair, int pieces, string last) {
        // An enemy faction gets null, and once the generated pawn is spawned, a second player
        // request also gets null.
        Assert.Null(Generate(kind, Find.FactionManager.RandomEnemyFaction()));
        Pawn pawn = Generate(kind, Faction.OfPlayer);
        Assert.Equal((name, hair, Color.white, pieces, last), (pawn.Name.ToString(), pawn.story.hairDef.defName,
                     pawn.story.HairColor, pawn.apparel.worn.Count, pawn.apparel.worn.Last().def.defName));
        GenSpawn.Spawn(pawn, Home.Center, Home);
        Assert.Null(Generate(kind, Faction.OfPlayer));
    }

    [Fact]
    public void UgolinoTokenPlacesTheRescueSiteAndEnteringSpawnsHerOnce() {
        Use("AZ_Ugolino_Token");
        Site site = Assert.Single(Sites);
        // The home map sits on tile 50 (100 / 2), so the site must lie 3 to 20 tiles away from it.
        Assert.InRange(Math.Abs(site.Tile.tileId - Home.Tile.tileId), 3, 20);
        Assert.True(site.Faction.hostile && site.Faction.techLevel >= TechLevel.Industrial);
        // With one player colonist on the home map, default points are 100, so the site part must
        // carry 200.
        Assert.Equal(2 * StorytellerUtility.DefaultThreatPointsNow(Home), site.parts[0].parms.threatPoints);
        Assert.Equal("关押点：乌戈里诺", site.customLabel);
        Assert.Same(site, Host.Log.Last().lookTargets);

        Map map = Host.EnterSite(site);
        Pawn she = Assert.Single(Alive("ugolino"));
        Assert.Same(map, she.Map);
        Assert.True(AtEdge(she.Position, map));
        Assert.Equal(she.Position, Find.CameraDriver.cell);
        Assert.Same(she, Host.Log.Last().lookTargets);
        int logged = Host.Log.Count;
        // Entering the same site again must neither spawn her a second time nor log anything.
        Host.EnterSite(site);
        Assert.Single(Alive("ugolino"));
        Assert.Equal(logged, Host.Log.Count);
    }

    [Theory]
    [InlineData("Ugolino lives")]
    [InlineData("no home map")]
    [InlineData("no tile in range")]
    public void UgolinoTokenIsRefusedWithoutASite(string why) {
        if (why == "Ugolino lives") GenSpawn.Spawn(Generate("ugolino", Faction.OfPlayer), Home.Center, Home);
        if (why == "no home map") Home.IsPlayerHome = false;
        // The home tile was set to 50 when the game started, so with tiles 0 to 2 every distance
        // is 48 to 50, which leaves none in the 3 to 20 range.
        if (why == "no tile in range") Find.World.TilesCount = 3;
        Use("AZ_Ugolino_Token");
        Assert.Empty(Sites);
        Assert.Same(MessageTypeDefOf.RejectInput, Host.Log.Last().def);
    }
}
