using System;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace CatchLivestock
{
    [HarmonyPatch]
    internal static class ItemCreatureHoldUnderarmThresholdPatch
    {
        /// <summary>
        /// Assigned but not read in this class.
        /// </summary>
        private const float HoldUnderarmHeightThreshold = 0.6f;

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
