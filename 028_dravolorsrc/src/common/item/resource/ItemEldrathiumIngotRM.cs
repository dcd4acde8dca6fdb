/*
 * Builds the held-item tooltip for an ingot item. Only on the client does it add a description
 * line, and that line depends on the local player's "entitybehavior-player-ismagicunlocked_rm"
 * watched attribute. It then appends one more line and hands over to the ingot base tooltip.
 */
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.resource;

public class ItemEldrathiumIngotRM : ItemIngot
{
    public static string NAME { get; } = "ItemEldrathiumIngotRM";

    public ItemEldrathiumIngotRM()
    {
    }

    public override void  GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        string itemTypeFirstPart = inSlot.Itemstack.Collectible.FirstCodePart();
        // FirstCodePart(1) takes the second dash-separated part of the code. A code
        // "ingot-eldrathium" gives "ingot" and "eldrathium", so the key becomes
        // "dravolor:tooltip-item-ingot-eldrathium-1".
        string itemNamePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
        
        if(api.World.Side.IsClient())
        {
            // If the attribute is missing or false, the fallback message is shown instead.
            if(((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
                && ((api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false)))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{itemTypeFirstPart}-{itemNamePart}-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }
        }
        // This line is outside the client check, so it is added on both sides before the base
        // info.
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    
}
