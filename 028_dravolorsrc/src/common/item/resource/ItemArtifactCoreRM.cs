/*
 * Adds a tooltip that only players with magic unlocked can read. On the client, a player whose
 * entitybehavior-player-ismagicunlocked_rm watched attribute is false or unset sees only a fixed
 * lang message. Everyone else sees a lang entry keyed on the first part of the item code. The base
 * item info is appended in both cases.
 */
#define DEBUG
using System.Dynamic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.resource
{
    public class ItemArtifactCoreRM : Item
    {
        public static string NAME { get; } = "ItemArtifactCoreRM";

        public ItemArtifactCoreRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemCodeTooltipCode = inSlot.Itemstack.Collectible.FirstCodePart();

            if (world.Side.IsClient())
            {
                ICoreClientAPI? capi = api as ICoreClientAPI;

                if (!capi!.World!.Player!.Entity!.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // The server side never runs the unlock check above, so it always reaches this line.
            // The key is dravolor:tooltip-item-, then the first code part, then -1.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemCodeTooltipCode + "-1"));
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
