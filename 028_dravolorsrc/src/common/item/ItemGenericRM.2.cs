/*
 * Adds one tooltip line from "dravolor:tooltip-item-<first code part>-1", then a single-space
 * lookup line, then the engine's standard item info.
 */
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.item;

/// <summary>
/// General tooltips for non force items that don't need additional functionality.
/// </summary>
public class ItemGenericRM : Item
{
    public static string NAME { get; } = nameof(ItemGenericRM);

    public ItemGenericRM()
    {
    }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo)
    {
        // For the code "herb-dried", the key used is "dravolor:tooltip-item-herb-1".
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
