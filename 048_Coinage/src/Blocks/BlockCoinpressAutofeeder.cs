/*
 * Passes clicks to the autofeeder's block entity and, whenever a neighbouring block changes, has
 * it look again for an adjacent coin press.
 */
using Coinage.BlockEntities;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Coinage.Blocks;

/// <summary>
/// Autofeeder block placed beside a coin press (its "side" variant faces away from the press).
/// </summary>
internal class BlockCoinpressAutofeeder : Block
{
    public const string Identifier = "pressautofeed";

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BECoinpressAutofeeder be)
        {
            return be.OnBlockInteractStart(byPlayer);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }

    public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
    {
        base.OnNeighbourBlockChange(world, pos, neibpos);
        // Without an autofeeder block entity at pos, the null-conditional call does nothing.
        world.BlockAccessor.GetBlockEntity<BECoinpressAutofeeder>(pos)?.CheckForAdjacentCoinpress();
    }
}
