/*
 * Shows the wax's description only to players who have unlocked magic. On the client it reads the
 * unlock flag from the local player's watched attributes; when that is false, it writes a
 * placeholder line and returns. Otherwise, and always on the server, it writes the "-1"
 * description line for the first code part, then a spacer and the base info.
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
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace dravolor.src.common.item.resource
{
    public class ItemMagicTallowwaxRM : Item
    {
        public static string NAME { get; } = "ItemMagicTallowwaxRM";

        public ItemMagicTallowwaxRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string typecodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);

            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // The local player's entity is read, so the tooltip reflects the viewer rather
                // than whoever holds the item.
                bool bool1 = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                if (bool1 == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            // For a first code part "w" this reads "dravolor:tooltip-item-w-1".
            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }






    }




}
