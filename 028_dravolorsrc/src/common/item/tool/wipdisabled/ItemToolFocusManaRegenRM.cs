/*
 * Item with the behaviour of ItemSoulboundRM plus a fixed tooltip built from lang keys. Unlike the
 * other tooltips, it shows on both sides with no magic check.
 */
using dravolor.src.common.entity;
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.tool.wipdisabled;
public class ItemToolFocusManaRegenRM : ItemSoulboundRM
{
    public static string NAME { get; } = "ItemToolFocusManaRegenRM";
    public ItemToolFocusManaRegenRM()
    {
    }
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // For a code path a-b-c, foodtype is "a" and elementaldrop is "c", which fills the
        // argument of the "dravolor:tooltip-item-a-elementaldrop1" string.
        string foodtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string elementaldrop = inSlot.Itemstack.Collectible.FirstCodePart(2);
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{foodtype}"));
        dsc.AppendLine("");
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{foodtype}-whenheldinoffhand"));
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{foodtype}-elementaldrop1", elementaldrop));
        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{foodtype}-elementaldrop2"));
        dsc.AppendLine("");
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
