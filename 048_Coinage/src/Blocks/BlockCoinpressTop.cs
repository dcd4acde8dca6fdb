using Coinage.Classes.Enums;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace Coinage.Blocks;

/// <summary>
/// The coin press's upper block, the screw: a click on it turns the screw of the press below; breaking it breaks the press.
/// </summary>
internal class BlockCoinpressTop : Block
{
    public const string Identifier = "coinpresstop";

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        var below = blockSel.Position.DownCopy();
        if (world.BlockAccessor.GetBlock(below) is not BlockCoinpress press) return false;

        return press.OnBlockInteractStart(world, byPlayer, new BlockSelection { Position = below, SelectionBoxIndex = (int)CoinpressSection.Screw });
    }

    public override void OnBlockRemoved(IWorldAccessor world, BlockPos pos)
    {
        base.OnBlockRemoved(world, pos);
        if (world.BlockAccessor.GetBlock(pos.DownCopy()) is BlockCoinpress) world.BlockAccessor.SetBlock(0, pos.DownCopy());
    }
}
