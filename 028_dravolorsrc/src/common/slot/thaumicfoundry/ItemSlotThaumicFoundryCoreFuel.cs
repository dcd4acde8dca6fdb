/*
 * Limits an inventory slot to items of type ItemRustyDustRM, after an optional caller-supplied
 * filter has had the first say. CanTakeFrom goes through CanHold, so direct placement and
 * automatic merging follow the same rule.
 */
using dravolor.src.common.item.resource;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.slot.thaumicfoundry {
    public class ItemSlotThaumicFoundryCoreFuel : ItemSlot {
        private InventoryBase slotinventory;
        private Func<ItemSlot, bool> slotFilter = null;


        public ItemSlotThaumicFoundryCoreFuel(InventoryBase inventoryIn): base(inventoryIn) {
            slotinventory = inventoryIn;
        }

        /// <summary>
        /// Every branch on the inventory's first non-empty slot ends in the same type test.
        /// Acceptance therefore depends only on the filter and the source item's type.
        /// </summary>
        public override bool CanHold(ItemSlot sourceSlot) {
            if (slotFilter != null && !slotFilter(sourceSlot)) {
                return false;
            }

            ItemSlot itemslot = slotinventory.FirstNonEmptySlot;
            
            if (itemslot == null) {
                if (sourceSlot.Itemstack.Item is ItemRustyDustRM) {
                    return true;
                }
            } else {
                if (itemslot.Itemstack == null) {
                    if (sourceSlot.Itemstack.Item is ItemRustyDustRM) {
                        return true;
                    }
                } else {
                    bool satisfies = itemslot.Itemstack.Satisfies(sourceSlot.Itemstack);

                    if (sourceSlot.Itemstack.Item is ItemRustyDustRM) {
                        return true;
                    }  
                } 
            }

            return false;
        }


        /// <summary>
        /// CanHold runs first and short-circuits, so the base merge checks run only for items this
        /// slot accepts.
        /// </summary>
        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge) {
            return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
        }

        /// <summary>
        /// A null filter removes the extra condition. The new filter applies from the next CanHold
        /// call.
        /// </summary>
        public void setFilter(Func<ItemSlot, bool> filter) {
            slotFilter = filter;
        }
    }
}
