/*
 * Stops corrosive liquids from entering liquid containers that are not acid-proof, and hides those
 * pairings from the handbook's storage listings. A stack counts as corrosive when its collectible
 * attributes set "corrosive" to true, and a container is exempt only when its attributes set
 * "acidProof" to true. Prefixes on both TryPutLiquid overloads skip the original and report zero
 * liquid moved. The two handbook prefixes filter the stack array before the handbook method builds
 * its lists.
 */
using HarmonyLib;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public static class CorrosiveLiquidGuard
    {
        /// <summary>
        /// A null liquid stack is never rejected, while a null container or one without the
        /// attribute counts as not acid-proof, because a null comparison against true is unequal.
        /// </summary>
        public static bool Rejects(BlockLiquidContainerBase container, ItemStack liquidStack)
            => liquidStack?.Collectible?.Attributes?["corrosive"].AsBool() == true
               && container?.Attributes?["acidProof"].AsBool() != true;

        public static bool IsCorrosive(ItemStack stack) => stack?.Collectible?.Attributes?["corrosive"].AsBool() == true;

        /// <summary>
        /// Any collectible exposing ILiquidInterface qualifies unless marked acid-proof; a null
        /// stack yields false.
        /// </summary>
        public static bool IsForbiddenContainer(ItemStack stack)
            => stack?.Collectible?.GetCollectibleInterface<ILiquidInterface>() != null
               && stack.Collectible.Attributes?["acidProof"].AsBool() != true;
    }

    [HarmonyPatch(typeof(BlockLiquidContainerBase), nameof(BlockLiquidContainerBase.TryPutLiquid),
        new[] { typeof(ItemStack), typeof(ItemStack), typeof(float) })]
    public static class Patch_TryPutLiquid_Stack
    {
        // Returning false skips the original method, and __result = 0 tells the caller that no
        // liquid was transferred.
        public static bool Prefix(BlockLiquidContainerBase __instance, ItemStack liquidStack, ref int __result)
        {
            if (CorrosiveLiquidGuard.Rejects(__instance, liquidStack)) { __result = 0; return false; }
            return true;
        }
    }

    [HarmonyPatch(typeof(BlockLiquidContainerBase), nameof(BlockLiquidContainerBase.TryPutLiquid),
        new[] { typeof(BlockPos), typeof(ItemStack), typeof(float) })]
    public static class Patch_TryPutLiquid_Pos
    {
        // The position overload is guarded the same way, checking the container block's own
        // attributes rather than anything at the position.
        public static bool Prefix(BlockLiquidContainerBase __instance, ItemStack liquidStack, ref int __result)
        {
            if (CorrosiveLiquidGuard.Rejects(__instance, liquidStack)) { __result = 0; return false; }
            return true;
        }
    }

    [HarmonyPatch(typeof(CollectibleBehaviorHandbookTextAndExtraInfo), "addStorableInfo")]
    public static class Patch_Handbook_StorableInfo
    {
        public static void Prefix(ItemStack stack, ref ItemStack[] allStacks)
        {
            if (!CorrosiveLiquidGuard.IsCorrosive(stack)) return;
            // On a corrosive liquid's page, containers that could not hold it are removed from the
            // list of places to store it.
            allStacks = allStacks.Where(s => !CorrosiveLiquidGuard.IsForbiddenContainer(s)).ToArray();
        }
    }

    [HarmonyPatch(typeof(CollectibleBehaviorHandbookTextAndExtraInfo), "addStoredInInfo")]
    public static class Patch_Handbook_StoredInInfo
    {
        public static void Prefix(ItemStack stack, ref ItemStack[] allStacks)
        {
            // The reverse case: on a non-acid-proof container's page, corrosive liquids are
            // dropped from what it can hold.
            if (!CorrosiveLiquidGuard.IsForbiddenContainer(stack)) return;
            allStacks = allStacks.Where(s => !CorrosiveLiquidGuard.IsCorrosive(s)).ToArray();
        }
    }
}
