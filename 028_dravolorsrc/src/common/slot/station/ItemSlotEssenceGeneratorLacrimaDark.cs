/*
 * Essence generator slot that accepts only stacks whose collectible path is exactly
 * toolessencelacrima-dark, optionally narrowed further by a filter set from outside. CanTakeFrom
 * applies the same test before the base merge rules.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using dravolor.src.common.item.resource;
using dravolor.src.system.interfaces;



namespace dravolor.src.common.slot.station
{
    public class ItemSlotEssenceGeneratorLacrimaDark : ItemSlot
    {

        /// <summary>
        /// The owning inventory; CanHold reads its first non-empty slot.
        /// </summary>
        private InventoryBase slotinventory;

        System.Func<ItemSlot, bool> slotFilter = null;

        public ItemSlotEssenceGeneratorLacrimaDark(InventoryBase inventoryIn) : base(inventoryIn)
        {
            slotinventory = inventoryIn;
            // Sets the slot's background tint from a hex color string.
            HexBackgroundColor = "#1cfabe";
        }


        public override bool CanHold(ItemSlot sourceSlot)
        {
            // A filter that returns false rejects the stack outright; with no filter set this is
            // false, and the item test decides.
            bool canHold = false;
            if (slotFilter != null && !slotFilter(sourceSlot))
            {
                canHold = false;
            }
            else
            {

                // All three branches below end in the same path test, so the contents of the first
                // non-empty slot do not change the result.
                ItemSlot firstSlot = slotinventory.FirstNonEmptySlot;
                if (firstSlot == null)
                {

                    // Path equality is exact and case-sensitive, and only the path is compared,
                    // not the domain, so a stack from another mod with the same path also passes.
                    // The stack must be non-null because it is dereferenced directly.
                    if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                    {
                        canHold = true;
                    }

                }
                else
                {
                    if (firstSlot.Itemstack == null)
                    {
                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                        {
                            canHold = true;
                        }

                    }
                    else
                    {
                        bool stacksMatch = firstSlot.Itemstack.Satisfies(sourceSlot.Itemstack);         
                      
                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                        {
                            canHold = true;
                        }
                    }
                }
            }

            return canHold;
        }

        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
        {
            // CanHold runs first; if it refuses, the base checks are skipped.
            return this.CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
        }

        /// <summary> 
        /// Filter used by CanHold() 
        /// </summary> 
        public void setFilter(System.Func<ItemSlot, bool> filter)
        {
            this.slotFilter = filter;
        }



    }
}
