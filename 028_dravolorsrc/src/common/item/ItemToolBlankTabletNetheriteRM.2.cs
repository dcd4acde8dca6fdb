/*
 * Netherite tablet on the ItemFlint base with a localized tooltip line and an unlock check before
 * use. Entities lacking a true magic-unlocked watched attribute get a message; others run the
 * inherited interaction unchanged.
 */
using dravolor.src.config;
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using static dravolor.src.system.RMHelpers;

namespace dravolor.src.common.item
{
    public class ItemToolBlankTabletNetheriteRM : Vintagestory.GameContent.ItemFlint
    {
        /// <summary>
        /// Watched-attribute key holding the magic-unlocked boolean checked on interaction.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

        public static string NAME { get; } = "ItemToolBlankTabletNetheriteRM";

        public ItemToolBlankTabletNetheriteRM()
        {

        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string asset = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string type = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Uses the item code's first segment, so "abc-x" becomes
            // "dravolor:tooltip-item-abc-1"; a blank-looking line precedes the inherited tooltip.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + asset + "-1"));
            dsc.AppendLine(" ");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // Blocks whenever the flag is absent or false, since GetBool defaults to false; only
            // true continues to ItemFlint, and handling is left alone otherwise.
            if (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == false || (byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) == true && byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false) == false))
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            }
            else
            {
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
        }
    }
}
