/*
 * Blank tablet that acts as ItemFlint only for players whose magic is unlocked; for anyone else,
 * starting a use sends a message instead. Its tooltip adds one line keyed by the first code part
 * above the base info.
 */
namespace dravolor.src.common.item;

using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using dravolor.src.system;

public class ItemToolBlankTabletAstralithRM : ItemFlint
{
    //VARIABLES and CONFIG////////////////////////////////////////////////////////////////////////////////////////////////
    //Names
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    public static string NAME { get; } = "ItemToolBlankTabletAstralithRM";

    //FUNCTIONS/////////////////////////////////////////////////////////////////////////////////////////

    public ItemToolBlankTabletAstralithRM() : base() { }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string itemname = inSlot.Itemstack.Collectible.FirstCodePart(1);

        // Only the first code part is used, giving dravolor:tooltip-item-X-1 for part X.
        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemtype + "-1"));
        dsc.AppendLine(" ");

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // Blocks when the unlock flag is missing or false: base handling is skipped and the
        // msg-world-thisisbeyondyourcomprehension message is sent through RMHelpers.
        if (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == false
            || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true
            && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == false))
        {
            RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
        }
        else
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
        }
    }
}
