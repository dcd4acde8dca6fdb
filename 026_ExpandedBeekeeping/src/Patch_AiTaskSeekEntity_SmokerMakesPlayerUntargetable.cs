/*
 * Keeps beemobs from choosing a smoked player in AiTaskSeekEntity. Harmony patches the first
 * bool-returning instance method, in reflection order, whose first parameter takes an Entity. The
 * Postfix changes its true result to false when the task's own entity is a beemob and that first
 * argument is a player SmokerUtil reports as smoked. Prepare returns false when no such method
 * exists, so nothing is patched.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace ExpandedBeekeeping
{
    [HarmonyPatch]
    public static class Patch_AiTaskSeekEntity_SmokerMakesPlayerUntargetable
    {
        private static bool Prepare() => TargetMethod() != null;

        private static MethodBase? TargetMethod()
        {
            return typeof(AiTaskSeekEntity)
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

            var entity = AccessTools.Field(__instance.GetType(), "entity")?.GetValue(__instance) as EntityAgent;
            if (entity == null) return;
            if (entity.Code?.Path != "beemob") return;

            if (SmokerUtil.IsSmokedPlayerEntity(__0))
                __result = false;
        }
    }
}
