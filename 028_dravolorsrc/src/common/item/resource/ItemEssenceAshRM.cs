/*
 * Builds the hover tooltip for an ash item so that its text stays hidden until the viewing player
 * has unlocked magic. On the client it reads a boolean from the local player's watched attributes.
 * If that is false, it shows a fixed placeholder line; otherwise it shows a tooltip key built from
 * the item's code. The base item info is always appended last.
 */
using System.Text;
using dravolor.src.client.dialog;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using dravolor.src.common.particle;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using static System.Net.Mime.MediaTypeNames;

namespace dravolor.src.common.item.resource
{
    public class ItemEssenceAshRM : Item
    {
        public static string NAME { get; } = "ItemEssenceAshRM";

        public ItemEssenceAshRM()
        {
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first two parts of the item code pick the tooltip key, so every variant needs
            // its own language entry.
            string typecodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itemcodepart = inSlot.Itemstack.Collectible.FirstCodePart(1);

            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // A player without this attribute reads as false and so counts as locked.
                bool bool1 = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                if (bool1 == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            // Reached on the server, or on the client once magic is unlocked; for code parts "a"
            // and "b" the key is "dravolor:tooltip-item-a-b".
            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-" + itemcodepart));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

    }
}
