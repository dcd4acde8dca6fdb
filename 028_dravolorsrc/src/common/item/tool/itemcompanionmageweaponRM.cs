/*
 * Builds the tooltip for a companion's mage weapon and sets its third-person idle pose. On the
 * client, the tooltip depends on a magic-unlocked flag stored in the local player's watched
 * attributes. Without that flag, the player sees only a generic "beyond comprehension" message.
 * With it, the player sees a description looked up by the item's type.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item.tool
{
    public class ItemCompanionMageWeaponRM : Item
    {
        public static string NAME { get; } = "ItemCompanionMageWeaponRM";
        private ICoreClientAPI capi { get; set; }
        public ItemCompanionMageWeaponRM() { }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            this.capi = (api as ICoreClientAPI);
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // FirstCodePart(0) is the first dash-separated part of the item code, so a code such
            // as "mageweapon-iron" yields "mageweapon".
            string rmtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string rmtier = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // On the server the unlock check is skipped, and the full description is always
            // written.
            if (world.Side.IsClient())
            {
                if (!(api as ICoreClientAPI).World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }
            // The language key uses only the type part, so every tier of one weapon type shares
            // one description.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + rmtype + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            // Makes the player hold the item with both hands while idle.
            return "holdbothhandslarge";
        }
    }
}
