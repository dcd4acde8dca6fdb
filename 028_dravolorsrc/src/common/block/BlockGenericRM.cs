/*
 * Adds a one-line lore tooltip for plain blocks, taken from the first two parts of the block code,
 * ahead of the base held-item info.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;

namespace dravolor.src.common.block;

public class BlockGenericRM : Block
{
    public static string NAME { get; } = "BlockGenericRM";

    public BlockGenericRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var s1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var s2 = inSlot.Itemstack.Collectible.FirstCodePart(1);
        // For a code whose first two dash-separated parts are a and b, the key looked up is
        // dravolor:tooltip-block-a-b.
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + s1 + "-" + s2));
        dsc.AppendLine(Lang.Get(""));


        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
