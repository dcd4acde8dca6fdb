/*
 * Client-side checks that decide whether a right-click should become a dish wash. IsLookingAtWater
 * accepts the selected block if it is a bucket or an unsealed barrel holding at least one litre of
 * an item whose code path starts with waterportion, or if its fluid layer holds water. Otherwise
 * it tries the fluid layer of the neighbour across the selected face. CanWashNow also requires a
 * meal or cooked-container block in the active hotbar slot. The mouse handler calls CanWashNow on
 * each right press, and the network layer calls IsLookingAtWater again before sending.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace manualdishes;

public static class AvailableContainers
{
    public static bool IsLookingAtWater(ICoreClientAPI capi)
    {
        if (capi == null) return false;
        if (capi.World == null) return false;

        var player = capi.World.Player;
        if (player == null) return false;

        var blockSel = player.CurrentBlockSelection;
        if (blockSel == null) return false;

        // Check the block the player is looking at (bucket or barrel)
        if (IsWaterBucketAt(capi, blockSel.Position)) return true;
        if (IsWaterBarrelAt(capi, blockSel.Position)) return true;
        if (IsWaterFluidAt(capi, blockSel.Position)) return true;

        // With no face only the selected position counts; with one, water in the block directly in
        // front of the selected side also qualifies.
        if (blockSel.Face != null)
        {
            // Check one block along the face we're looking at (frontal water)
            BlockPos front = blockSel.Position.AddCopy(blockSel.Face);
            if (IsWaterFluidAt(capi, front)) return true;
        }

        return false;
    }

    public static bool CanWashNow(ICoreClientAPI capi)
    {
        // The water check runs first and does its own null checks, so the guard below only repeats
        // them.
        if (!IsLookingAtWater(capi)) return false;

        if (capi == null || capi.World == null) return false;

        var player = capi.World.Player;
        if (player == null) return false;

        var slot = player.InventoryManager?.ActiveHotbarSlot;
        if (slot == null) return false;
        if (slot.Empty) return false;

        var stack = slot.Itemstack;
        if (stack == null) return false;
        if (stack.StackSize <= 0) return false;

        // Only allow cooked food blocks (meals, pies, bowls, etc.)
        bool isDishType =
            stack.Block is BlockMeal ||
            stack.Block is BlockCookedContainerBase;

        if (!isDishType) return false;

        return true;
    }

    // ---------------- helpers ----------------

    private static bool IsWaterFluidAt(ICoreClientAPI capi, BlockPos pos)
    {
        if (pos == null) return false;
        // Reading the fluid layer finds water even when another block occupies the same position.
        var block = capi.World.BlockAccessor.GetBlock(pos, BlockLayersAccess.Fluid);
        if (block == null) return false;

        // Game uses these two for actual water blocks
        if (block is BlockWater) return true;
        if (block is BlockWaterflowing) return true;

        return false;
    }

    private static bool IsWaterBucketAt(ICoreClientAPI capi, BlockPos pos)
    {
        if (pos == null) return false;
        if (capi == null || capi.World == null) return false;

        // The cast yields null for any other block entity or for none at all, so targets that are
        // not buckets fail here.
        var be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBucket;
        if (be == null) return false;

        var contents = be.GetContent();
        if (contents == null) return false;
        if (contents.StackSize <= 0) return false;

        // Check it is actually water (not wine, juice, etc.)
        string path = ((Vintagestory.API.Common.RegistryObject)contents.Collectible)?.Code?.Path;
        if (path == null) return false;
        if (!path.StartsWith("waterportion")) return false;

        // Water bucket needs at least 1 litre for dishwash
        WaterTightContainableProps containableProps = BlockLiquidContainerBase.GetContainableProps(contents);
        if (containableProps == null) return false;
        // Guards the division below against a zero or negative rate.
        if (containableProps.ItemsPerLitre <= 0f) return false;

        // An int divided by a float gives a float: 150 items at 100 per litre yields 1.5 litres
        // and passes, while 50 items yields 0.5 and fails.
        float litresAvailable = contents.StackSize / containableProps.ItemsPerLitre;
        return litresAvailable >= 1f;
    }

    private static bool IsWaterBarrelAt(ICoreClientAPI capi, BlockPos pos)
    {
        if (pos == null) return false;
        if (capi == null || capi.World == null) return false;

        var be = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityBarrel;
        if (be == null) return false;

        // check if it sealed (not sealed)
        if (be.Sealed) return false;

        // Content slot is index 1
        var contents = be.Inventory?[1];
        // A missing inventory or an empty slot rejects the barrel.
        if (contents == null) return false;
        if (contents.Empty) return false;

        var stack = contents.Itemstack;
        if (stack == null) return false;
        if (stack.StackSize <= 0) return false;

        // Check it is actually water (not wine, juice, etc.)
        string path = ((Vintagestory.API.Common.RegistryObject)stack.Collectible)?.Code?.Path;
        if (path == null) return false;
        if (!path.StartsWith("waterportion")) return false;

        // Water barrel needs at least 1 litre for dishwash
        WaterTightContainableProps containableProps = BlockLiquidContainerBase.GetContainableProps(stack);
        if (containableProps == null) return false;
        if (containableProps.ItemsPerLitre <= 0f) return false;

        // Same one-litre rule as for buckets, applied to the barrel's liquid stack.
        float litresAvailable = stack.StackSize / containableProps.ItemsPerLitre;
        return litresAvailable >= 1f;
    }
}
