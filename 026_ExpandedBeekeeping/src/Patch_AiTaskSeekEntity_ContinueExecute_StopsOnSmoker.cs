/*
 * Ends a beemob's ongoing AiTaskSeekEntity pursuit once the entity it chases is a player that
 * SmokerUtil reports as smoked. ContinueExecute(float) is found by reflection, and Prepare skips
 * patching if it is missing. The Postfix reads the entity and targetEntity fields and turns a true
 * result into false.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    // Stops an active chase of a player when they become smoked.
    [HarmonyPatch]
    public static class Patch_AiTaskSeekEntity_ContinueExecute_StopsOnSmoker
    {
        private static readonly FieldInfo? EntityField = AccessTools.Field(typeof(AiTaskSeekEntity), "entity");
        private static readonly FieldInfo? TargetField = AccessTools.Field(typeof(AiTaskSeekEntity), "targetEntity");

        private static bool Prepare() => TargetMethod() != null;

        private static MethodBase? TargetMethod()
        {
            return typeof(AiTaskSeekEntity)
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
            // Only a task that would keep running can be stopped, so a false result is left as it
            // is.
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
