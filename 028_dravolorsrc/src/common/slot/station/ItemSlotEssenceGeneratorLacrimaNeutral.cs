/*
 * Essence generator slot that accepts only stacks whose collectible path is exactly
 * toolessencelacrima-neutral, optionally narrowed further by a filter set from outside.
 * CanTakeFrom applies the same test before the base merge rules.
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
    public class ItemSlotEssenceGeneratorLacrimaNeutral : ItemSlot
    {

        /// <summary>
        /// The owning inventory; CanHold reads its first non-empty slot.
        /// </summary>
        private InventoryBase slotinventory;

        System.Func<ItemSlot, bool> slotFilter = null;

        public ItemSlotEssenceGeneratorLacrimaNeutral(InventoryBase inventoryIn) : base(inventoryIn)
        {
            slotinventory = inventoryIn;
            // Sets the slot's background tint from a hex color string.
            HexBackgroundColor = "#1cfabe";
        }


        public override bool CanHold(ItemSlot sourceSlot)
        {
            // A filter that returns false rejects the stack outright; with no filter set this is
            // false, and the path test decides.
            bool canHold = false;
            if (slotFilter != null && !slotFilter(sourceSlot))
            {
                canHold = false;
            }
            else
            {

                // All three branches below end in the same path test, so whatever the first
                // non-empty slot holds, the answer is the same.
                ItemSlot firstSlot = slotinventory.FirstNonEmptySlot;
                if (firstSlot == null)
                {

                    // The comparison is exact and case-sensitive on the path alone; the domain is
                    // ignored, so any mod's item with this path is accepted. A null stack in
                    // sourceSlot would be dereferenced here.
                    if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
                    {
                        canHold = true;
                    }

                }
                else
                {
                    if (firstSlot.Itemstack == null)
                    {
                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
                        {
                            canHold = true;
                        }

                    }
                    else
                    {
                        bool stacksMatch = firstSlot.Itemstack.Satisfies(sourceSlot.Itemstack);

                        if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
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
