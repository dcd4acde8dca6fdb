/*
 * Writes the tooltip for this item. On the client, players whose magic-unlocked watched attribute
 * is present and true see the "-1" description for the item's first code part, and others see a
 * fallback message. After that, both sides append another line and the base item info.
 */
using System.Text;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.resource;

public class ItemMagicTallowwaxRM : Item
{
    public static string NAME { get; } = "ItemMagicTallowwaxRM";

    public ItemMagicTallowwaxRM()
    {
    }
    
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemTypeFirstPart = inSlot.Itemstack.Collectible.FirstCodePart();

        if(api.World.Side.IsClient())
        {
            if((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && (api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                // Only the first code part is used, so all variants of this item show the same
                // text.
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
