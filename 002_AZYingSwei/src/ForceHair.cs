/*
 * Harmony patches around GeneratePawn give the yingswei pawn kind special rules. The prefix lets
 * it generate only for the player faction and only while no living pawn of that kind exists,
 * returning null otherwise. The postfix renames any yingswei pawn it receives, sets her hair and
 * dresses her. The incident worker asks for such a pawn, reads a null result as her already
 * existing, and otherwise spawns her near the map centre with a letter.
 */
using RimWorld; 
using UnityEngine; 
using Verse; 
using HarmonyLib; 
 
namespace AZ_YingSwei 
{ 
    // 静态加载 
    [StaticConstructorOnStartup] 
    public static class Init 
    { 
        static Init() 
        { 
            // PatchAll applies every HarmonyPatch class in this assembly, including both
            // GeneratePawn patches, once at game start.
            new Harmony("az.yingswei.core").PatchAll(); 
        } 
    } 
 
    // 强制换发型补丁 
    [HarmonyPatch(typeof(PawnGenerator), "GeneratePawn", new System.Type[] { typeof(PawnGenerationRequest) })] 
    public static class Patch_YingSwei_Final 
    { 
        private static void Postfix(ref Pawn __result) 
        { 
            // 安全检查 
            if (__result == null) return; 
            // Harmony still runs postfixes when a prefix skips the original, so a blocked request
            // arrives here as null; only yingswei pawns are changed.
            if (__result.kindDef.defName != "yingswei") return; 
 
            // 改名 
            __result.Name = new NameSingle("应瑞", false); 
            
            // 换发型 
            if (__result.story != null) 
            { 
                // Passing false makes a missing def yield null instead of an error, which leaves
                // both the hair and its colour untouched.
                HairDef def = DefDatabase<HairDef>.GetNamed("AZ_YingSwei_Hair", false); 
                if (def != null) 
                { 
                    __result.story.hairDef = def; 
                    // 把头发颜色强制设为白色 
                    __result.story.HairColor = Color.white; 
                } 
            }
            
            // 穿衣服
            if (__result.apparel != null)
            {
                ThingDef topDef = DefDatabase<ThingDef>.GetNamed("AZ_YingSwei_Top", false);
                ThingDef bottomDef = DefDatabase<ThingDef>.GetNamed("AZ_YingSwei_Bottom", false);

                // 穿上自定义上衣
                if (topDef != null)
                {
                    // A missing def just skips that piece; each def that is found is made as a new
                    // thing and worn.
                    Apparel top = (Apparel)ThingMaker.MakeThing(topDef);
                    __result.apparel.Wear(top, false, false);
                }

                // 穿上自定义下装
                if (bottomDef != null)
                {
                    Apparel bottom = (Apparel)ThingMaker.MakeThing(bottomDef);
                    __result.apparel.Wear(bottom, false, false);
                }
            }
        } 
    }

    // 应瑞只能作为玩家阵营生成，且全局唯一
    [HarmonyPatch(typeof(PawnGenerator), "GeneratePawn", new System.Type[] { typeof(PawnGenerationRequest) })]
    public static class Patch_UniquePawn
    {
        private static bool Prefix(PawnGenerationRequest request, ref Pawn __result)
        {
            // 不是应瑞则正常生成
            if (request.KindDef.defName != "yingswei") return true;

            // 非玩家阵营不生成
            if (request.Faction == null || request.Faction != Faction.OfPlayer)
            {
                __result = null;
                return false;
            }

            // 已存在则不再生成
            foreach (Pawn existing in PawnsFinder.AllMapsWorldAndTemporary_Alive)
            {
                // Any living pawn of this kind blocks a second one, whether it is on any map, in
                // the world or temporary.
                if (existing.kindDef.defName == "yingswei")
                {
                    __result = null;
                    return false;
                }
            }
            return true;
        }
    }

    // 自定义事件：应瑞加入
    public class IncidentWorker_YingSweiJoin : IncidentWorker
    {
        protected override bool TryExecuteWorker(IncidentParms parms)
        {
            // The incident must target a map, or this cast fails.
            Map map = (Map)parms.target;
            
            // 获取应瑞的PawnKindDef
            PawnKindDef pawnKind = DefDatabase<PawnKindDef>.GetNamed("yingswei");
            
            // 生成应瑞Pawn
            PawnGenerationRequest request = new PawnGenerationRequest(pawnKind, Faction.OfPlayer, PawnGenerationContext.NonPlayer, -1, forceGenerateNewPawn: true);
            Pawn pawn = PawnGenerator.GeneratePawn(request);

            // Because the request sets the player faction, null here can only come from the
            // uniqueness check in the prefix.
            if (pawn == null)
            {
                Messages.Message("应瑞已存在，无法再次加入", MessageTypeDefOf.RejectInput, false);
                return false;
            }
            
            // 在当前地图生成并加入玩家阵营
            IntVec3 spawnPosition = CellFinder.RandomClosewalkCellNear(map.Center, map, 5);
            GenSpawn.Spawn(pawn, spawnPosition, map);
            
            // 发送对话框
            Find.LetterStack.ReceiveLetter(
                "应瑞加入", 
                "一名拥有心智魔方力量的少女加入了你的殖民地。", 
                LetterDefOf.PositiveEvent, 
                pawn
            );
            
            return true;
        }
    }
} 
