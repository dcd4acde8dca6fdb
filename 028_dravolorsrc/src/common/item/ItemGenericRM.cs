/*
 * Plain item whose tooltip starts with one localized line, keyed by the first part of its code,
 * placed above the base item info.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace dravolor.src.common.item
{
    public class ItemGenericRM : Item
    {
        public static string NAME { get; } = "ItemGenericRM";

        public ItemGenericRM() { }

        #region ToolModifierStuff

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // For a code "foo-bar" the key read is "dravolor:tooltip-item-foo-1"; a spacer
            // line follows it.
            string itemDescriptor = inSlot.Itemstack.Collectible.FirstCodePart(0);

            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemDescriptor + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        #endregion
    }
}
