using Vintagestory.API.Common;

namespace daldania;

/// <summary>
/// The knife holder block: interactions go to its block entity.
/// </summary>
public class BlockKnifeBlock : Block
{
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityKnifeBlock be)
        {
            return be.OnInteract(byPlayer);
        }

        return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
}
