/*
 * Plain item whose tooltip begins with one localized line, keyed by the first part of its item
 * code, followed by a spacer before the base info.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item
{
    public class ItemRiftbloomTeaRM : Item
    {
        public static string NAME { get; } = "ItemRiftbloomTeaRM";

        public ItemRiftbloomTeaRM() { }

        #region ToolModifierStuff

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // For a code "foo-bar" this reads "dravolor:tooltip-item-foo-1".
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        #endregion
    }
}
