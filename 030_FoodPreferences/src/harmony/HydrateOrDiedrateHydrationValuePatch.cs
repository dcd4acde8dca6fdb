/*
 * Post-processes the hydration value that Hydrate or Diedrate computes for an item stack. While a
 * hydration context is active, the value is passed through
 * HydrateOrDiedrateCompatibility.AdjustHydrationDelta for the player whose entity is on top of the
 * context stack. The patch is applied only when the mod and its GetHydration method can be found.
 */
using HarmonyLib;
using Vintagestory.API.Common;

namespace FoodPreferences.harmony;

[HarmonyPatch]
public static class HydrateOrDiedrateHydrationValuePatch
{
    public static bool Prepare()
    {
        return FoodPreferencesModSystem.IsHydrateOrDiedrateLoaded
            && AccessTools.Method("HydrateOrDiedrate.HydrationManager:GetHydration", null, null) != null;
    }

    public static System.Reflection.MethodBase? TargetMethod()
    {
        return FoodPreferencesModSystem.IsHydrateOrDiedrateLoaded
            ? AccessTools.Method("HydrateOrDiedrate.HydrationManager:GetHydration", null, null)
            : null;
    }

    public static void Postfix(ItemStack itemStack, ref float __result)
    {
        // Values near zero are left alone. For example, a result of 0.00005 returns unchanged, as
        // does any call made outside a pushed context.
        if (global::System.Math.Abs(__result) < 0.0001f || !HydrateOrDiedrateHydrationContext.HasContext)
        {
            return;
        }

        // The innermost context is used, which is the most recently pushed entity and item.
        HydrateOrDiedrateHydrationContext.HydrationContext context = HydrateOrDiedrateHydrationContext.Current;
        IWorldAccessor world = context.Entity?.World;
        if (world == null) return;
        IPlayer byPlayer = FoodPreferenceUtility.PlayerFromEntity(context.Entity);
        // The adjusted delta replaces the original result through the ref parameter.
        __result = HydrateOrDiedrateCompatibility.AdjustHydrationDelta(byPlayer, itemStack, world, __result);
    }
}
