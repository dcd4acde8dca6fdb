/*
 * Adds no behaviour of its own; the tooltip comes straight from the base block.
 */
using System.Text;
using Vintagestory.API.Common;

namespace dravolor.src.common.block;

public class BlockCompressedRustyDustRM : Block
{
    public static string NAME { get; } = "BlockCompressedRustyDustRM";

    public BlockCompressedRustyDustRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
