using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace CatchLivestock
{
    [HarmonyPatch]
    internal static class ItemCreatureHoldUnderarmThresholdPatch
    {
        /// <summary>
        /// Creatures whose collision box is lower than this many blocks are carried under one arm.
        /// </summary>
        private const float HoldUnderarmHeightThreshold = 0.6f;

        private const string HoldUnderarmAnimation = "holdunderarm";

        private static MethodInfo? codeEndWithoutPartsMethod;

        /// <summary>
        /// Harmony patches each method returned here; the inventory override is looked up by name
        /// and only added when that type declares its own version.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<MethodBase> TargetMethods()
        {
            MethodBase? baseMethod = AccessTools.Method(typeof(ItemCreature), "GetHeldTpIdleAnimation");
            if (baseMethod != null) yield return baseMethod;

            Type? invType = AccessTools.TypeByName("Vintagestory.GameContent.ItemCreatureInventory");
            MethodBase? invOverride = invType != null ? AccessTools.DeclaredMethod(invType, "GetHeldTpIdleAnimation") : null;
            if (invOverride != null) yield return invOverride;
        }

        /// <summary>
        /// The item's code is "creature-" followed by the entity code, so dropping its first part
        /// names the creature type; a type lower than the threshold is held under the arm. Unknown
        /// types keep the game's animation.
        /// </summary>
        [HarmonyPostfix]
        private static void Postfix(CollectibleObject __instance, Entity forEntity, ref string __result)
        {
            string? entityCode = TryGetCodeEndWithoutParts(__instance, 1);
            if (string.IsNullOrEmpty(entityCode)) return;

            IWorldAccessor? world = forEntity?.World ?? __instance.api?.World;
            var type = world?.GetEntityType(new AssetLocation(__instance.Code.Domain, entityCode));
            if (type == null) return;

            if (type.CollisionBoxSize.Y < HoldUnderarmHeightThreshold) __result = HoldUnderarmAnimation;
        }

        /// <summary>
        /// Calls CodeEndWithoutParts by reflection and returns null on any failure. The method
        /// found first is cached for all later calls, whatever type the later instance has.
        /// </summary>
        private static string? TryGetCodeEndWithoutParts(object instance, int parts)
        {
            if (codeEndWithoutPartsMethod == null)
            {
                codeEndWithoutPartsMethod = AccessTools.Method(instance.GetType(), "CodeEndWithoutParts", new[] { typeof(int) })
                    ?? AccessTools.Method(typeof(CollectibleObject), "CodeEndWithoutParts", new[] { typeof(int) });
            }

            if (codeEndWithoutPartsMethod == null) return null;

            try
            {
                return codeEndWithoutPartsMethod.Invoke(instance, new object[] { parts }) as string;
            }
            catch
            {
                return null;
            }
        }
    }
}
