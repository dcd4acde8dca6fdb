using Vintagestory.API.Common;

namespace daldania;

/// <summary>
/// The wood stove block: interactions go to BlockEntityStove (selection box 0 firebox, 1 to 4
/// burners, 5 door).
/// </summary>
public class BlockStove : Block
{
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStove be)
        {
            return be.OnInteract(byPlayer, blockSel);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
}
