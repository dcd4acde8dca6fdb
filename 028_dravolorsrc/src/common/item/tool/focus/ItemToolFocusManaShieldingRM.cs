/*
 * Builds the tooltip for a focus whose description is hidden on the client from players who have
 * not unlocked magic. Otherwise, and always on the server, it appends a line keyed by item type
 * and rank, a blank line, and then the base focus tooltip.
 */
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using dravolor.src.system;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.tool.focus
{
    public class ItemToolFocusManaShieldingRM : ItemToolFocusRM
    {
        // name of our item in item loading
        public static string NAME { get; } = "ItemToolFocusManaShieldingRM";

        public ItemToolFocusManaShieldingRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string GalvelioItemType = inSlot.Itemstack.Collectible.FirstCodePart();
            string GalvelioItemTyperank = inSlot.Itemstack.Collectible.FirstCodePart(2);
            // The unlock check needs the local client player, so only the client runs it; the
            // server always writes the full text.
            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = this.api as ICoreClientAPI;

                if (!capi.World.Player.Entity.WatchedAttributes.GetBool(DravoLor.ENTITYBEHAVIOR_PLAYER_ISMAGICUNLOCKED))
                {
                    dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get($" "));

                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    // Returning here keeps the keyed description out of the tooltip while the base
                    // lines still appear.
                    return;
                }
            }

            dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:tooltip-item-{GalvelioItemType}-{GalvelioItemTyperank}-1"));
            dsc.AppendLine("");

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
