/*
 * Two magical stones whose tooltips depend on whether the viewing player has unlocked magic, read
 * from a boolean watched attribute on the client player's entity. Locked players see an obscured
 * line instead of the item description.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.item
{
    /// <summary>
    /// On the client, a missing or false magic flag gives the obscured text; on the server, the
    /// full description is always written.
    /// </summary>
    public class ItemBloodstoneRM : Item
    {
        public static string NAME { get; } = "ItemBloodstoneRM";

        public ItemBloodstoneRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // The gate runs only on the client, because it reads the local player's entity.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                // The early return skips the description and still adds the spacer and base info.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }

    /// <summary>
    /// Like the bloodstone, it needs the magic flag to be both present and true. On the server it
    /// writes neither line, only the spacer and base info.
    /// </summary>
    public class ItemSoulstoneRM : Item
    {
        public static string NAME { get; } = "ItemSoulstoneRM";

        public ItemSoulstoneRM() { }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            if (api.World.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;

                // HasAttribute is checked first, but GetBool's false default already treats a
                // missing flag as locked.
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }

            // The spacer line is always added, on both sides, before the base info.
            dsc.AppendLine(Lang.Get(" "));
            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
