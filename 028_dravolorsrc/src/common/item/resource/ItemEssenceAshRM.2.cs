/*
 * Builds the client-side tooltip text for this item. The detailed line is shown only when the
 * local player's magic-unlocked attribute is present and true, and a fallback message is shown
 * otherwise. An extra line and the base tooltip follow on both sides.
 */
using System.Text;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.resource;

public class ItemEssenceAshRM : Item
{
    public static string NAME { get; } = "ItemEssenceAshRM";

    public ItemEssenceAshRM()
    {
    }
    
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemTypeFirstPart = inSlot.Itemstack.Collectible.FirstCodePart();
        string itemNamePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
        
        if(api.World.Side.IsClient())
        {
            if((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && (api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                // Unlike the sibling items, the key has no numeric suffix. A code "essenceash-x"
                // looks up "dravolor:tooltip-item-essenceash-x".
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-{itemNamePart}"));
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
