/*
 * Builds the held-item tooltip for a soulbound focus item. It looks up a localized line from parts
 * of the item code, then adds a blank line and the inherited info. Loading adds nothing of its
 * own.
 */
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Net.Http.Headers;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.tool
{
    public class ItemToolFocusRM : ItemSoulboundRM
    {
        /// <summary>
        /// Class name exposed as a static string, kept identical to the type name.
        /// </summary>
        public static string NAME { get; } = "ItemToolFocusRM";

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Tooltip key is built from the first code part and the third one (index 2), giving
            // "dravolor:tooltip-item-{colour}-{type}-1".
            string colour = inSlot.Itemstack.Collectible.FirstCodePart();
            string type = inSlot.Itemstack.Collectible.FirstCodePart(2);
       
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + colour + "-" + type + "-1"));

            // The empty line separates the custom description from whatever the base tooltip
            // appends.
            dsc.AppendLine("");
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
}
