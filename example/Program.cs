// The start: loads one part of the mod into the game's stand-in, starts a new game and plays the
// game's part, step by step, printing what each step produced.
using RimWorld;
using RimWorld.Planet;
using Verse;

// The version comes first; each later command is followed by as many arguments as it takes, and
// commands may repeat in any order.
const string usage = "usage: dotnet run --project example -- <1.5|1.6> "
    + "[use <ThingDef> | incident <IncidentDef> | enter | generate <PawnKindDef> <player|enemy>]...";
int Usage() {
    Console.WriteLine(usage);
    return 1;
}

// Argument count of the command at each position, set only at command positions; both loops step
// by it, so they visit the same positions.
int[] arity = new int[args.Length];
// The whole command line is checked before the game loads, so one bad step means nothing runs. For
// "1.6 use X enter" the loop visits i=1 (arity 1), then i=3 (arity 0), and stops at 4.
for (int i = 1; i < args.Length; i += arity[i] + 1) {
    arity[i] = args[i] switch { "use" or "incident" => 1, "enter" => 0, "generate" => 2, _ => -1 };
    // Unknown words, and commands whose arguments would run past the end, both give the usage
    // text.
    if (arity[i] < 0 || i + arity[i] >= args.Length) return Usage();
    if (args[i] == "generate" && args[i + 2] is not ("player" or "enemy")) return Usage();
}
// This also covers an empty command line, where the loop above never runs.
if (args.Length < 1 || args[0] is not ("1.5" or "1.6")) return Usage();

Host.LoadMod(Host.FindModRoot(), args[0]);
Pawn colonist = Host.NewGame();
Console.WriteLine($"Game {args[0]}: colonist {Describe(colonist)}");
// Pawns alive at the start, including the colonist, count as already seen, so later reports list
// only pawns that a step brings in.
var seen = new HashSet<Pawn>(PawnsFinder.AllMapsWorldAndTemporary_Alive);
// Counts of log entries and world objects already reported; each step prints only what lies past
// them.
int logged = 0, sites = 0;

bool said = false;
void Say(string line) {
    Console.WriteLine(line);
    said = true;
}

for (int i = 1; i < args.Length; i += arity[i] + 1) {
    Console.WriteLine("> " + string.Join(" ", args.Skip(i).Take(arity[i] + 1)));
    said = false;
    switch (args[i]) {
        case "use":
            // An unknown def name gives null, which fails the pattern and ends the run with the
            // usage text, even though earlier steps have already run.
            if (DefDatabase<ThingDef>.GetNamed(args[i + 1]) is not ThingDef item) return Usage();
            Host.UseItem(colonist, item);
            break;
        case "incident":
            if (DefDatabase<IncidentDef>.GetNamed(args[i + 1]) is not IncidentDef incident) return Usage();
            // The worker's bool result is not printed; any message or letter it sends is reported
            // from the log below.
            incident.Worker.TryExecute(StorytellerUtility.DefaultParmsNow(incident.category, Find.AnyPlayerHomeMap));
            break;
        case "enter":
            if (Find.WorldObjects.AllWorldObjects.OfType<Site>().LastOrDefault() is not Site site) {
                Say("  there is no site to enter");
                // Nothing ran, so the reporting below is skipped and the counters keep their
                // values for the next step.
                continue;
            }
            Host.EnterSite(site);
            break;
        case "generate":
            if (DefDatabase<PawnKindDef>.GetNamed(args[i + 1]) is not PawnKindDef kind) return Usage();
            Faction faction = args[i + 2] == "player" ? Faction.OfPlayer : Find.FactionManager.RandomEnemyFaction();
            Pawn generated = PawnGenerator.GeneratePawn(new PawnGenerationRequest(kind, faction));
            // Generation can return null, and that is reported instead of described.
            Say("  generated " + (generated == null ? "nothing (null)" : Describe(generated)));
            break;
    }
    foreach (var (label, text, def, target) in Host.Log.Skip(logged))
        Say(label == null ? $"  message [{def.defName}]: {text}{Target(target)}"
                                        : $"  letter [{def.defName}] {label}: {text}{Target(target)}");
    logged = Host.Log.Count;
    // seen.Add is true only the first time a pawn is added, so it both filters and records new
    // pawns.
    foreach (Pawn pawn in PawnsFinder.AllMapsWorldAndTemporary_Alive.Where(seen.Add))
        Say("  spawned " + Describe(pawn));
    // World objects are only ever appended, so skipping the earlier count leaves just the new
    // ones.
    foreach (Site site in Find.WorldObjects.AllWorldObjects.Skip(sites).OfType<Site>())
        foreach (SitePartDefWithParams part in site.parts)
            Say($"  new site '{site.customLabel}' at tile {site.Tile}, faction {site.Faction?.name} "
                + $"({site.Faction?.techLevel}), part {part.def.defName}, threat points {part.parms.threatPoints}");
    sites = Find.WorldObjects.AllWorldObjects.Count;
    // A jump made during this step leaves a cell here. Clearing it afterwards stops the next step
    // from reporting the same jump.
    if (Find.CameraDriver.cell is IntVec3 cell) Say($"  camera at {cell}");
    Find.CameraDriver.cell = null;
    if (!said) Console.WriteLine("  nothing happened");
}
return 0;

// Letters and messages may point at a pawn or a site; any other target, including null, adds
// nothing.
static string Target(object target) => target switch {
    Pawn pawn => $" (look: {pawn.Name})",
    Site site => $" (look: site '{site.customLabel}')",
    _ => ""
};

// The map part is left out for a pawn whose Map is null.
static string Describe(Pawn pawn) =>
    $"{pawn.Name} (kind {pawn.kindDef.defName}, faction {pawn.Faction?.name}), "
    + $"hair {pawn.story.hairDef?.defName ?? "none"} {pawn.story.HairColor}, "
    + $"wearing [{string.Join(", ", pawn.apparel.worn.Select(a => a.def.defName))}]"
    + (pawn.Map == null ? "" : $", on the map at tile {pawn.Map.Tile}, cell {pawn.Position}");
