/*
 * Wraps specific prefix methods of the Hydrate or Diedrate mod, which are located by name through
 * reflection, with a push and pop of HydrateOrDiedrateHydrationContext. This way any hydration
 * lookup made while those prefixes run can see which entity and item are involved. Prepare and
 * TargetMethods both gate on the mod being loaded, and any named method that cannot be found is
 * dropped.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Vintagestory.API.Common;

namespace FoodPreferences.harmony;

[HarmonyPatch]
public static class HydrateOrDiedrateHydrationContextPatches
{
    public static bool Prepare()
    {
        // Returning false makes Harmony skip the whole patch class, which also covers the case
        // where the mod is loaded but none of the named methods exist.
        return FoodPreferencesModSystem.IsHydrateOrDiedrateLoaded && GetHydrationContextMethods().Any();
    }

    [HarmonyTargetMethods]
    public static global::System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> TargetMethods()
    {
        if (!FoodPreferencesModSystem.IsHydrateOrDiedrateLoaded)
        {
            yield break;
        }

        foreach (System.Reflection.MethodBase method in GetHydrationContextMethods())
        {
            yield return method;
        }
    }

    public static void Prefix(ItemSlot slot, EntityAgent byEntity)
    {
        if (byEntity == null)
        {
            return;
        }

        // The stack may be null when the slot is null. The entity is still recorded.
        HydrateOrDiedrateHydrationContext.Push(byEntity, slot?.Itemstack);
    }

    /// <summary>
    /// The finalizer runs whether or not the target throws, so the context is always popped.
    /// Returning __exception unchanged lets Harmony rethrow the original exception.
    /// </summary>
    public static global::System.Exception? Finalizer(EntityAgent byEntity, global::System.Exception? __exception)
    {
        HydrateOrDiedrateHydrationContext.Pop(byEntity);
        return __exception;
    }

    private static global::System.Collections.Generic.IEnumerable<System.Reflection.MethodBase> GetHydrationContextMethods()
    {
        // Each entry is in the form "Type:Method", which AccessTools.Method resolves. A name that
        // does not resolve returns null and is skipped.
        foreach (string target in new[]
        {
            "HydrateOrDiedrate.patches.TryEatStopCollectibleObjectPatch:Prefix",
            "HydrateOrDiedrate.patches.TryEatStopBlockLiquidContainerBasePatch:Prefix",
            "HydrateOrDiedrate.patches.TryEatStopBlockBottlePatch:Prefix",
            "HydrateOrDiedrate.patches.BlockMealPatches:TryFinishEatMealPrefix"
        })
        {
            if (AccessTools.Method(target, null, null) is MethodInfo method)
            {
                yield return method;
            }
        }
    }
}
