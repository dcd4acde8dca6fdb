/*
 * Two-block coin press. Placement first needs replaceable space above, and only after the lower
 * block is placed does it set the top block there. Removing the lower block clears the top only if
 * a top is still there. Clicks go to the block entity when there is one.
 */
using System.Linq;
using Coinage.BlockEntities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Coinage.Blocks;

/// <summary>
/// The coin press's lower block; placing it puts a <see cref="BlockCoinpressTop"/> above, and removing either removes both.
/// </summary>
internal class BlockCoinpress : Block
{
    public const string Identifier = "coinpress";

    /// <summary>
    /// The first loaded BlockCoinpressTop in this block's domain, or null, in which case nothing is
    /// set above. It scans all blocks on each call.
    /// </summary>
    private Block TopBlock(IWorldAccessor world) => world.Blocks.FirstOrDefault(b => b is BlockCoinpressTop && b.Code.Domain == Code.Domain);

    public override bool CanPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ref string failureCode)
    {
        // Checked before the base rules so this case reports "notenoughspace".
        if (!world.BlockAccessor.GetBlock(blockSel.Position.UpCopy()).IsReplacableBy(this))
        {
            failureCode = "notenoughspace";
            return false;
        }

        return base.CanPlaceBlock(world, byPlayer, blockSel, ref failureCode);
    }

    public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
    {
        // The top is set only when the lower block was placed.
        if (!base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack)) return false;

        var top = TopBlock(world);
        if (top != null) world.BlockAccessor.SetBlock(top.BlockId, blockSel.Position.UpCopy());
        return true;
    }

    public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
    {
        base.OnBlockRemoved(world, pos);
        // The type check keeps an unrelated block above from being cleared.
        if (world.BlockAccessor.GetBlock(pos.UpCopy()) is BlockCoinpressTop) world.BlockAccessor.SetBlock(0, pos.UpCopy());
    }

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BECoinpress be)
        {
            return be.OnInteract(byPlayer, blockSel);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
}
