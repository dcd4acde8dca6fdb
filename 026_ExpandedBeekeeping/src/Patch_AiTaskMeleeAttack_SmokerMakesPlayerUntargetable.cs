/*
 * The Postfix only ever lowers a true result to false. It does so only when the task belongs to a
 * beemob and SmokerUtil reports the first argument as a smoked player; other entities and targets
 * keep the original answer.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    // Patches the first bool-returning AiTaskMeleeAttack method whose first
    // parameter is an Entity (or a subtype of it).
    [HarmonyPatch]
    public static class Patch_AiTaskMeleeAttack_SmokerMakesPlayerUntargetable
    {
        private static bool Prepare() => TargetMethod() != null;

        private static MethodBase? TargetMethod()
        {
            return typeof(AiTaskMeleeAttack)
                .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m =>
                    m.ReturnType == typeof(bool)
                    && m.GetParameters() is var ps
                    && ps.Length >= 1
                    && typeof(Entity).IsAssignableFrom(ps[0].ParameterType));
        }

        private static void Postfix(object __instance, Entity __0, ref bool __result)
        {
            if (!__result) return;

            // The field is resolved on the runtime task type on each call, and AccessTools.Field
            // also searches base classes, so subclasses of AiTaskMeleeAttack are handled.
            var entity = AccessTools.Field(__instance.GetType(), "entity")?.GetValue(__instance) as EntityAgent;
            if (entity == null) return;
            if (entity.Code?.Path != "beemob") return;

            if (SmokerUtil.IsSmokedPlayerEntity(__0))
                __result = false;
        }
    }
}
