/*
 * Builds the held-item tooltip for a scroll item. On the client it reads a watched flag on the
 * local player's entity and appends either the item's localized description or a localized "beyond
 * comprehension" message. It then adds a spacer line before the base item info.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.common.item;

public class ItemToolScrollOfBindingRM : Vintagestory.API.Common.Item
{
    // Provide standard references to commonly accessed variables.
    public static string NAME { get; } = "ItemToolScrollOfBindingRM";
    
    public ItemToolScrollOfBindingRM() {}
    
    public override void GetHeldItemInfo(
        ItemSlot inSlot, 
        StringBuilder dsc, 
        IWorldAccessor world, 
        bool withDebugInfo
        )
    {
        // The first code part forms the lang key, so code part "scroll" yields
        // "dravolor:tooltip-item-scroll-1".
        string cCode = inSlot.Itemstack.Collectible.FirstCodePart();
        
        // Need to run isMagicUnlocked code from the RB entity behavior on the client side.
        if (api.World.Side.IsClient())
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // The attribute must exist and also be true; otherwise the fallback message is shown.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-"+cCode+"-1"));
            }

            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
                
        }
        
        // Appended on either side, so it separates this text from the base item info added next.
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
}
