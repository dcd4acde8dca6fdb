/*
 * Ends a beemob's running melee attack as soon as its current target is a player that SmokerUtil
 * reports as smoked. TargetMethod finds ContinueExecute(float) by reflection, and Prepare lets
 * Harmony skip the patch if it is absent. The Postfix reads the task's entity and target fields to
 * decide whether to turn a true result into false.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    // Stops an active melee swing when the target becomes smoked (ContinueExecute).
    [HarmonyPatch]
    public static class Patch_AiTaskMeleeAttack_ContinueExecute_StopsOnSmoker
    {
        /// <summary>
        /// Cached FieldInfo for the task's fields. If either is null, the Postfix leaves the result
        /// alone.
        /// </summary>
        private static readonly FieldInfo? EntityField = AccessTools.Field(typeof(AiTaskMeleeAttack), "entity");
        private static readonly FieldInfo? TargetField = AccessTools.Field(typeof(AiTaskMeleeAttack), "targetEntity");

        private static bool Prepare() => TargetMethod() != null;

        private static MethodBase? TargetMethod()
        {
            return typeof(AiTaskMeleeAttack)
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m =>
                    m.Name == "ContinueExecute"
                    && m.ReturnType == typeof(bool)
                    && m.GetParameters() is var ps
                    && ps.Length == 1
                    && ps[0].ParameterType == typeof(float));
        }

        private static void Postfix(object __instance, ref bool __result)
        {
            if (!__result) return;

            var entity = EntityField?.GetValue(__instance) as EntityAgent;
            if (entity == null) return;
            if (entity.Code?.Path != "beemob") return;

            var target = TargetField?.GetValue(__instance) as Entity;
            if (target == null) return;

            if (SmokerUtil.IsSmokedPlayerEntity(target))
                __result = false;
        }
    }
}
