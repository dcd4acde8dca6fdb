/*
 * Builds a fixed tooltip line keyed on the first part of the item code, then the base info. The
 * third-person idle pose for holding the item is always the two-handed large pose.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item;
public class ItemGenericBigRM : Item
{
    public static string NAME { get; } = nameof(ItemGenericBigRM);

    public ItemGenericBigRM()
    {
    }

    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        System.Text.StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo)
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

    public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, Vintagestory.API.Common.EnumHand hand)
    {
        // This animation code is returned for every slot, entity and hand.
        return "holdbothhandslarge";
    }
}
