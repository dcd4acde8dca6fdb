/*
 * Gives a resource item a client-side tooltip that shows its category text only when the local
 * player's unlock attribute is true; otherwise it shows a "beyond comprehension" message.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.resource
{
    public class ItemRusticCompoundRM : Item
    {
        public static string NAME { get; } = "ItemRusticCompoundRM";

        public ItemRusticCompoundRM()
        {

        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string cat = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // On the server, only the blank line and the base info are added.
            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // A missing attribute is handled the same as false.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
                {
                    if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                    {
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + cat + "-1"));
                    }
                    else
                    {
                        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    }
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
}
