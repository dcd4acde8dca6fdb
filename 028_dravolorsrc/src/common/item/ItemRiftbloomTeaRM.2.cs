/*
 * Writes one language-keyed tooltip line from the first code part, a single-space lookup line,
 * then the base item info.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.item;

//placeholder item
public class ItemRiftbloomTeaRM : Item
{
    public static string NAME { get; } = nameof(ItemRiftbloomTeaRM);

    public ItemRiftbloomTeaRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemCode = inSlot.Itemstack.Collectible.FirstCodePart();

        dsc.AppendLine(
            Lang.Get("dravolor:tooltip-item-" + itemCode + "-1")
        );
        dsc.AppendLine(
            Lang.Get(" ")
        );

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
