/*
 * Gives one focus item a tooltip line looked up by its item type and rank, followed by the base
 * focus tooltip; loading and construction add nothing to the base focus.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.tool.focus
{
    public class ItemToolFocusEnshroudingRM : ItemToolFocusRM
    {
        // name of our item in item loading
        public static string NAME { get; } = "ItemToolFocusEnshroudingRM";
        public ItemToolFocusEnshroudingRM()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // FirstCodePart() takes the first dash-separated segment of the item code and
            // FirstCodePart(2) takes the third, so a code a-b-c yields the key parts a and c.
            string GalvelioItemType = inSlot.Itemstack.Collectible.FirstCodePart();
            string GalvelioItemTyperank = inSlot.Itemstack.Collectible.FirstCodePart(2);
            dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:tooltip-item-{GalvelioItemType}-{GalvelioItemTyperank}-1"));
            dsc.AppendLine("");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }   
}
