// The 1.5 part's jobs, with the part loaded from 002_AZYingSwei/Assemblies as the game loads it.
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ForceHairTests {
    /// <summary>
    /// The 1.5 part is loaded, not 1.6, and only once for the class.
    /// </summary>
    static ForceHairTests() => Host.LoadMod(Host.FindModRoot(), "1.5");
    readonly Pawn colonist = Host.NewGame();

    static Pawn Generate(Faction faction) =>
        PawnGenerator.GeneratePawn(new PawnGenerationRequest(DefDatabase<PawnKindDef>.GetNamed("yingswei"), faction));

    [Fact]
    public void YingSweiIsPlayerOnlyUniqueAndDressed() {
        // An enemy faction gets null. Once the generated pawn is spawned beside the colonist, a
        // second player request also gets null.
        Assert.Null(Generate(Find.FactionManager.RandomEnemyFaction()));
        Pawn she = Generate(Faction.OfPlayer);
        Assert.Equal(("应瑞", "AZ_YingSwei_Hair", Color.white, 2, "AZ_YingSwei_Bottom"), (she.Name.ToString(),
                     she.story.hairDef.defName, she.story.HairColor, she.apparel.worn.Count, she.apparel.worn.Last().def.defName));
        GenSpawn.Spawn(she, colonist.Position, colonist.Map);
        Assert.Null(Generate(Faction.OfPlayer));
    }

    [Fact]
    public void JoinIncidentSpawnsHerNearTheCentreWithALetterThenRefuses() {
        IncidentDef join = DefDatabase<IncidentDef>.GetNamed("AZ_YingSweiJoin");
        IncidentParms parms = StorytellerUtility.DefaultParmsNow(join.category, Find.AnyPlayerHomeMap);
        Assert.True(join.Worker.TryExecute(parms));
        Pawn she = PawnsFinder.AllMapsWorldAndTemporary_Alive.Single(p => p.kindDef.defName == "yingswei");
        IntVec3 centre = colonist.Map.Center;
        // The squared distance is at most 25, so she stands within 5 cells of the centre, (25, 25)
        // on a 50-cell map.
        Assert.InRange(Math.Pow(she.Position.x - centre.x, 2) + Math.Pow(she.Position.z - centre.z, 2), 0, 25);
        Assert.Equal(("应瑞加入", (object)she), (Host.Log.Last().label, Host.Log.Last().lookTargets));
        // With her already present, a second run of the same parms returns false and logs a
        // RejectInput message.
        Assert.False(join.Worker.TryExecute(parms));
        Assert.Same(MessageTypeDefOf.RejectInput, Host.Log.Last().def);
    }
}
