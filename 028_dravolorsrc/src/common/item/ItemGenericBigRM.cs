/*
 * Plain item whose tooltip starts with a localized line keyed by the first part of its code, and
 * whose third-person idle pose holds it in both hands.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item
{
    public class ItemGenericBigRM : Item
    {
        public static string NAME { get; } = "ItemGenericBigRM";

        public ItemGenericBigRM() { }

        #region ToolModifierStuff

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The first code part picks the lang key; for example, a code "foo-bar" reads
            // "dravolor:tooltip-item-foo-1".
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));
            // Adds a spacer line between the custom text and the base item info that follows.
            dsc.AppendLine(Lang.Get(" "));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        #endregion

        #region Animation

        public override string GetHeldTpIdleAnimation(ItemSlot activeHotbarSlot, Entity forEntity, EnumHand hand)
        {
            // Always uses the same two-handed idle animation, whatever the hand or entity.
            return "holdbothhandslarge";
        }

        #endregion
    }
}
