/*
 * Harmony patches on BlockBloomery.OnBlockBroken that put a destroyed bloomery in place of a
 * broken one. The prefix records the broken block's end variant in __state. The postfix places the
 * matching rebuildablebloomery destroyedbloomery block at the same position.
 */
using HarmonyLib;
using RebuildableBloomery.Config;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace RebuildableBloomery.Patches
{
    /// <summary>
    /// Modifies BlockBloomery to dynamically summon RebuildableBloomery.BlockDestroyedBloomery as needed
    /// </summary>
    [HarmonyPatch(typeof(BlockBloomery))]
    [HarmonyPatchCategory(RebuildableBloomeryModSystem.BloomeryBlockPatches)]
    public class BloomeryPatches
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(BlockBloomery.OnBlockBroken))]
        private static bool GetBloomeryOrientation(IWorldAccessor world, BlockPos pos, out string __state)
        {
            var block = world.BlockAccessor.GetBlock(pos) as BlockBloomery;
            // Read in the prefix, before the original method runs, while the block at pos is still
            // the bloomery. Returning true lets the original run.
            __state = block.Code.EndVariant()!;
            return true;
        }

        [HarmonyPostfix]
        [HarmonyPatch(nameof(BlockBloomery.OnBlockBroken))]
        private static void SpawnDestroyedBloomery(IWorldAccessor world, BlockPos pos, string __state)
        {
            // For example, when __state is "east", the block code becomes
            // rebuildablebloomery:destroyedbloomery-east, so the variant carries over.
            var destroyedBloomery = world.BlockAccessor.GetBlock(new AssetLocation($"{"rebuildablebloomery"}:destroyedbloomery-{__state}"));
            world.BlockAccessor.SetBlock(destroyedBloomery.Id, pos);
        }
    }
}
