/*
 * Forwards right-clicks on the plate glass table to its BlockEntityPlateGlassTable, whose return
 * value decides whether the interaction counts as handled. Without that block entity, the default
 * block handling applies.
 */
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace IndustrialStory;

/// <summary>
/// A plate glass table block: right-clicking it passes the interaction to its block entity.
/// </summary>
public class BlockPlateGlassTable : Block
{
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var blockEntity = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityPlateGlassTable;
        if (blockEntity == null)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }
        return blockEntity.OnPlayerInteract(byPlayer, blockSel);
    }

    public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
        // Breaking the table runs only the base block behaviour.
        base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
    }
}
