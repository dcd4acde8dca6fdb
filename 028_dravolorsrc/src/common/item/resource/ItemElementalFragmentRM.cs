/*
 * Shows a localized description in the held-item tooltip on the client, but only when the local
 * player's magic-unlocked watched attribute is present and true. Otherwise it shows a fallback
 * message. Both sides then append a line and the base tooltip.
 */
using System.Text;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.resource;

public class ItemElementalFragmentRM : Item
{
    public static string NAME { get; } = "ItemElementalFragmentRM";

    public ItemElementalFragmentRM()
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
                // The key uses only the first code part plus "-1", so every variant of this item
                // shares one description.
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
