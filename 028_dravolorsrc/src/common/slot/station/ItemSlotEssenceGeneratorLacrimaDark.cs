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
            bool flag = slotFilter != null && !slotFilter(sourceSlot);
            bool flag2 = false;
            if (flag)
            {
                flag2 = false;
            }
            else
            {

                // All three branches below end in the same path test, so the contents of the first
                // non-empty slot do not change the result.
                ItemSlot b = slotinventory.FirstNonEmptySlot;
                bool flag4 = b == null;
                if (flag4)
                {

                    // Path equality is exact and case-sensitive, and only the path is compared,
                    // not the domain, so a stack from another mod with the same path also passes.
                    // The stack must be non-null because it is dereferenced directly.
                    if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                    {
                        flag2 = true;
                    }

                }
                else
                {
                    bool flag5 = b.Itemstack == null;
                    if (flag5)
                    {
                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                        {
                            flag2 = true;
                        }

                    }
                    else
                    {
                        bool flag7 = b.Itemstack.Satisfies(sourceSlot.Itemstack);         
                      
                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                        {
                            flag2 = true;
                        }
                    }
                }
            }

            return flag2;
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
