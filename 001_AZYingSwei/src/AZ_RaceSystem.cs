/*
 * Adds usable items that fire a configured incident, two Harmony patches on
 * PawnGenerator.GeneratePawn that keep the "yingswei" and "ugolino" kinds unique and then dress
 * them, and the incidents and map step that bring each one in. Using an item runs an incident
 * worker: the join worker generates and spawns "yingswei" at once, while the rescue worker places
 * an enemy site whose generation step later spawns "ugolino". Both paths call GeneratePawn with
 * Faction.OfPlayer, so they pass the uniqueness prefix and get a null result once the kind already
 * lives anywhere. Each worker treats that null, or its own existence check, as a failed incident
 * and reports why.
 */
using System;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using Verse;
using UnityEngine;

namespace AZ_YingSwei {
    [StaticConstructorOnStartup]
    public static class Init {
        static Init() {
            // PatchAll applies every [HarmonyPatch] class in this assembly, so both GeneratePawn
            // patches below take effect here at startup.
            new Harmony("az.yingswei.core").PatchAll();
        }
    }

    public class CompProperties_UseEffect_StartIncident : CompProperties_UseEffect {
        public IncidentDef incident;

        public CompProperties_UseEffect_StartIncident() {
            this.compClass = typeof(CompUseEffect_StartIncident);
        }
    }

    public class CompUseEffect_StartIncident : CompUseEffect {
        /// <summary>
        /// Casts the shared props field to this item's own properties type so the configured
        /// incident can be read.
        /// </summary>
        public new CompProperties_UseEffect_StartIncident Props => (CompProperties_UseEffect_StartIncident)this.props;

        public override void DoEffect(Pawn usedBy) {
            base.DoEffect(usedBy);
            if (this.Props.incident != null) {
                // Parameters are built for the incident's category on the user's current map, with
                // storyteller defaults such as threat points.
                IncidentParms parms = StorytellerUtility.DefaultParmsNow(
                    this.Props.incident.category,
                    usedBy.Map
                );
                // The worker runs directly, so its return value is ignored and the item's use is
                // not rolled back when the incident fails.
                this.Props.incident.Worker.TryExecute(parms);
            }
        }
    }

    // ==========================================
    // 唯一性检查补丁
    // ==========================================
    [HarmonyPatch(typeof(PawnGenerator), nameof(PawnGenerator.GeneratePawn), new Type[] { typeof(PawnGenerationRequest) })]
    public static class Patch_UniquePawn {
        // Returning false skips the original GeneratePawn and hands back the null __result;
        // returning true lets generation continue unchanged, which is what every other kind gets.
        static bool Prefix(PawnGenerationRequest request, ref Pawn __result) {
            if (request.KindDef == null) return true;
            string defName = request.KindDef.defName;

            // 只拦截 AZ 指定的角色
            if (defName != "yingswei" && defName != "ugolino") return true;

            // 非玩家 生成 一律拒绝
            if (request.Faction == null || request.Faction != Faction.OfPlayer) {
                __result = null;
                return false;
            }

            // 检查是否已存在
            foreach (Pawn p in PawnsFinder.AllMapsWorldAndTemporary_Alive) {
                if (p.kindDef != null && p.kindDef.defName == defName) {
                    __result = null;
                    return false;
                }
            }
            return true;
        }
    }

    // ==========================================
    // 角色生成后处理补丁 (发色、名字、衣服)
    // ==========================================
    [HarmonyPatch(typeof(PawnGenerator), nameof(PawnGenerator.GeneratePawn), new Type[] { typeof(PawnGenerationRequest) })]
    public static class Patch_AZ_Characters_Final {
        // Runs after every GeneratePawn call, including calls the prefix blocked, so the null
        // check covers both a refused request and pawns of other kinds.
        static void Postfix(ref Pawn __result) {
            if (__result == null || __result.kindDef == null) return;
            string defName = __result.kindDef.defName;

            // --- 应瑞 ---
            if (defName == "yingswei") {
                __result.Name = new NameSingle("应瑞");

                if (__result.story != null) {
                    // Passing false makes a missing def return null without logging an error; hair
                    // and colour are then left as generated.
                    HairDef yingHair = DefDatabase<HairDef>.GetNamed("AZ_YingSwei_Hair", false);
                    if (yingHair != null) {
                        __result.story.hairDef = yingHair;
                        __result.story.HairColor = Color.white;
                    }
                }

                if (__result.apparel != null) {
                    ThingDef topDef = DefDatabase<ThingDef>.GetNamed("AZ_YingSwei_Top", false);
                    ThingDef bottomDef = DefDatabase<ThingDef>.GetNamed("AZ_YingSwei_Bottom", false);

                    if (topDef != null) {
                        Apparel top = (Apparel)ThingMaker.MakeThing(topDef);
                        // Each piece is made fresh and put on only if its def is loaded, so a
                        // missing top or bottom just leaves that slot as generated.
                        __result.apparel.Wear(top, false, false);
                    }
                    if (bottomDef != null) {
                        Apparel bottom = (Apparel)ThingMaker.MakeThing(bottomDef);
                        __result.apparel.Wear(bottom, false, false);
                    }
                }
            }

            // --- 乌戈里诺 ---
            else if (defName == "ugolino") {
                __result.Name = new NameSingle("乌戈里诺");

                if (__result.story != null) {
                    HairDef ugoHair = DefDatabase<HairDef>.GetNamed("AZ_Ugolino_Hair", false);
                    if (ugoHair != null) {
                        __result.story.hairDef = ugoHair;
                        __result.story.HairColor = Color.white;
                    }
                }
            }
        }
    }

    // ==========================================
    // 应瑞加入
    // ==========================================
    public class IncidentWorker_YingSweiJoin : IncidentWorker {
        protected override bool TryExecuteWorker(IncidentParms parms) {
            Map map = (Map)parms.target;
            // Without the false flag this lookup reports an error when the def is missing, unlike
            // the hair and apparel lookups above.
            PawnKindDef kindDef = DefDatabase<PawnKindDef>.GetNamed("yingswei");

            PawnGenerationRequest request = new PawnGenerationRequest(
                kindDef: kindDef,
                faction: Faction.OfPlayer,
                context: PawnGenerationContext.NonPlayer,
                tile: PlanetTile.Invalid,
                forceGenerateNewPawn: true
            );

            Pawn pawn = PawnGenerator.GeneratePawn(request);

            // A null here comes from the uniqueness prefix, so the incident fails with a rejection
            // message and nothing spawns.
            if (pawn == null) {
                Messages.Message("应瑞已存在，无法再次加入", MessageTypeDefOf.RejectInput, false);
                return false;
            }

            // Prefers a random edge entry cell; if none is found, a walkable cell within 5 cells
            // of the map centre is used instead.
            if (!RCellFinder.TryFindRandomPawnEntryCell(out IntVec3 cell, map, CellFinder.EdgeRoadChance_Neutral)) {
                cell = CellFinder.RandomClosewalkCellNear(map.Center, map, 5);
            }

            GenSpawn.Spawn(pawn, cell, map);
            Find.LetterStack.ReceiveLetter(
                "应瑞加入",
                "一名拥有心智魔方力量的少女加入了你的殖民地。",
                LetterDefOf.PositiveEvent,
                pawn
            );
            return true;
        }
    }

    // ==========================================
    // 乌戈里诺 任务剧情代码
    // ==========================================

    // 事件制作器
    public class IncidentWorker_UgolinoRescue : IncidentWorker {
        protected override bool TryExecuteWorker(IncidentParms parms) {
            // Checks for an existing "ugolino" before the site is created, because the generation
            // step later only skips spawning and could not undo a site already on the world map.
            foreach (Pawn p in PawnsFinder.AllMapsWorldAndTemporary_Alive) {
                if (p.kindDef != null && p.kindDef.defName == "ugolino") {
                    Messages.Message("信物激活失败：乌戈里诺已被唤醒，无法重复救援",
                                     MessageTypeDefOf.RejectInput, false);
                    return false;
                }
            }

            Map targetMap = Find.AnyPlayerHomeMap;
            if (targetMap == null) {
                Messages.Message("信物报错：未找到玩家基地，无法生成任务地点。",
                                 MessageTypeDefOf.RejectInput, false);
                return false;
            }

            // Looks for a passable tile 3 to 20 tiles of travel from the home map's tile; failure
            // ends the incident without a site.
            if (!TileFinder.TryFindPassableTileWithTraversalDistance(
                    targetMap.Tile, 3, 20, out PlanetTile siteTile)) {
                Messages.Message("信物报错：大地图附近没有可供生成据点的空地。",
                                 MessageTypeDefOf.RejectInput, false);
                return false;
            }

            SitePartDef sitePart = DefDatabase<SitePartDef>.GetNamedSilentFail(
                                       "AZ_UgolinoRescuePart");
            if (sitePart == null) {
                // Falls back to the stock bandit camp part; this lookup passes true, so it logs an
                // error if that def is missing too.
                sitePart = DefDatabase<SitePartDef>.GetNamed("BanditCamp", true);
            }

            // Doubles the storyteller's current threat for the home map, for example 500 points
            // become 1000, so the guard force is heavier than a normal raid.
            float threatPoints = StorytellerUtility.DefaultThreatPointsNow(targetMap) * 2f;
            Site site = SiteMaker.MakeSite(
                    new[] { new SitePartDefWithParams(
                                sitePart,
                                new SitePartParams { threatPoints = threatPoints }
                            )
                          },
                    siteTile,
                    Find.FactionManager.RandomEnemyFaction(false, false, true, TechLevel.Industrial),
                    true
                );
            site.customLabel = "关押点：乌戈里诺";

            // The site becomes visible and reachable only once it is added to the world objects;
            // the letter then links to it.
            Find.WorldObjects.Add(site);

            SendStandardLetter(
                "救援：乌戈里诺",
                "在解析了定位残片中的微弱求救回响后，你成功锁定了关押乌戈里诺的前哨站位置。\n\n" +
                "该哨站驻扎着重兵，你必须亲自组织一支精英小队前往该坐标，" +
                "肃清敌人，并将她活着带回。",
                LetterDefOf.PositiveEvent,
                parms,
                site
            );

            return true;
        }
    }

    // 实际 GenStep
    public class GenStep_UgolinoRescue : GenStep {
        /// <summary>
        /// Fixed seed part for this step's random choices, separate from other generation steps.
        /// </summary>
        public override int SeedPart => 19385627;

        /// <summary>
        /// Runs when the site's map is generated, usually when a caravan first enters it.
        /// </summary>
        public override void Generate(Map map, GenStepParams parms) {
            PawnKindDef kindDef = DefDatabase<PawnKindDef>.GetNamed("ugolino");

            PawnGenerationRequest request = new PawnGenerationRequest(
                kindDef: kindDef,
                faction: Faction.OfPlayer,
                context: PawnGenerationContext.NonPlayer,
                tile: PlanetTile.Invalid,
                forceGenerateNewPawn: true
            );

            Pawn ugolino = PawnGenerator.GeneratePawn(request);

            // A null means "ugolino" already exists, so the step quietly adds nothing to the map.
            if (ugolino == null) return;

            if (!RCellFinder.TryFindRandomPawnEntryCell(
                    out IntVec3 cell, map, CellFinder.EdgeRoadChance_Always)) {
                cell = map.Center;
            }

            GenSpawn.Spawn(ugolino, cell, map);
            // Moves the camera to the spawn cell so the player sees the new colonist inside the
            // enemy site.
            Find.CameraDriver.JumpToCurrentMapLoc(cell);
            Messages.Message(
                "乌戈里诺从哨站边缘突破加入了你的队伍！请立刻组织防御！",
                ugolino, MessageTypeDefOf.PositiveEvent, true);
        }
    }
}
