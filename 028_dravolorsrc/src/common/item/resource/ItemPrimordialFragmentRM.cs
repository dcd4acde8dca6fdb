/*
 * Gives the fragment a tooltip hidden behind the magic-unlocked flag, in the same way as the other
 * resource items, and overrides two item hooks. The crafting-ingredient consumption hook returns
 * false without touching any slot. Collecting the item runs no code of its own, so, unlike the
 * essence core, picking it up grants no achievement.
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
    public class ItemPrimordialFragmentRM : Item
    {
        public static string NAME { get; } = "ItemPrimordialFragmentRM";

        public ItemPrimordialFragmentRM()
        {
        }


        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // All variants share description keys because only the first code part is used.
            string typecodepart = inSlot.Itemstack.Collectible.FirstCodePart(0);

            if (world.Side.IsClient())
            {
                ICoreClientAPI capi = api as ICoreClientAPI;
                // This is the same per-viewer unlock flag that the other resource items check; if
                // it is absent, the player counts as locked.
                bool bool1 = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);

                if (bool1 == false)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

                    return;
                }
            }

            // Reached on the server, or on the client once the viewer has unlocked magic; a spacer
            // and the base info follow.
            dsc.AppendLine(Lang.Get("dravolor:" + "tooltip-item-" + typecodepart + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Returns false for every recipe and never reads the input slots or the output slot.
        /// </summary>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            return false;
        }

        /// <summary>
        /// The empty body replaces the base collection behaviour with nothing, so picking up a
        /// fragment triggers nothing from this item.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
        }
    }
}
