/*
 * Base class for focus tools: it adds a rank-keyed tooltip line, and when a focus comes out of a
 * repair recipe it raises durability by a configured percentage of the maximum. The percentage is
 * copied from config once in OnLoaded, so OnLoaded must run before any repair crafting.
 */
using dravolor.src.system.enums;
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using dravolor.src.system;
using System.Linq;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.item.tool.focus
{
    public class ItemToolFocusRM : ItemSoulboundRM
    {
        /// <summary>
        /// Percentage of maximum durability that one repair restores.
        /// </summary>
        private int RepairCost {  get; set; }
        public ItemToolFocusRM()
        {
            
        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            RepairCost = DravoLor.config.ITEM_MAGICALREPAIRKIT_TOOLFOCUS_DURABILITYAMOUNT;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string GalvelioItemType = inSlot.Itemstack.Collectible.FirstCodePart();
            string GalvelioItemTyperank = inSlot.Itemstack.Collectible.FirstCodePart(2);
            dsc.AppendLine(Lang.Get($"{DravoLor.MODID}:tooltip-item-{GalvelioItemType}-{GalvelioItemTyperank}-1"));
            dsc.AppendLine("");

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        // apply durability changes after repair
        public override void OnCreatedByCrafting(ItemSlot[] inSlots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            base.OnCreatedByCrafting(inSlots, outputSlot, byRecipe);

            // Outputs held in a DummySlot are left as they are, so only real output stacks get the
            // repair bonus.
            if (outputSlot is DummySlot) return;
            if (byRecipe.Name.Path.Contains("repair"))
            {
                int current = outputSlot.Itemstack.Collectible.GetRemainingDurability(outputSlot.Itemstack);
                int max = GetMaxDurability(outputSlot.Itemstack);
                // Rounding up means any non-zero percentage restores at least one point; for
                // example, max 400 and RepairCost 25 give ceil(400 * 0.25) = 100.
                int extra = (int)Math.Ceiling(max * ((float)RepairCost / 100));
                if(current < max)
                {
                    // Capped at max: with max 400 and extra 100, a current value of 350 would
                    // reach 450, so durability is set to 400 instead; a focus already at full
                    // durability is left untouched.
                    if((current + extra) <= max)
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", extra + outputSlot.Itemstack.Attributes.GetInt("durability"));
                    }
                    else
                    {
                        outputSlot.Itemstack.Attributes.SetInt("durability", max);
                    }
                }
                
            }

        }

        public override string GetHeldItemName(ItemStack itemStack)
        {

            return base.GetHeldItemName(itemStack);
        }
    }
}
