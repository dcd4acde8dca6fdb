/*
 * Builds the repair kit's hover tooltip. On the client, a player whose magic-unlocked watched
 * attribute is missing or false sees only a placeholder line; everyone else sees the item's first
 * description line. Base item info always follows.
 */
using System.Text;
using dravolor.src.client.dialog;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using static System.Net.Mime.MediaTypeNames;

namespace dravolor.src.common.item.resource
{
    public class ItemMagicalRepairKitRM : Item
    {
        public static string NAME { get; } = "ItemMagicalRepairKitRM";

        public ItemMagicalRepairKitRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string typecodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);

            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // A missing attribute reads as false, so players who have never unlocked magic
                // count as locked.
                bool bool1 = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                if (bool1 == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            // The key uses only the first code part plus "-1", so all variants of this item share
            // one description.
            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
