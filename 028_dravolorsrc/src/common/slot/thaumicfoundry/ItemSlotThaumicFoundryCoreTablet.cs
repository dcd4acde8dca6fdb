/*
 * Limits an inventory slot to items of type ItemToolThaumicFoundryTabletRM, with an optional
 * caller-supplied filter checked before the type test. CanTakeFrom goes through CanHold, so
 * placement and merging share one rule, and setFilter can change the extra condition at any time.
 */
using dravolor.src.common.item;
using dravolor.src.common.item.resource;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace dravolor.src.common.slot.thaumicfoundry {
    public class ItemSlotThaumicFoundryCoreTablet: ItemSlot {
        private InventoryBase slotinventory;
        private Func<ItemSlot, bool> slotFilter = null;


        public ItemSlotThaumicFoundryCoreTablet(InventoryBase inventoryIn): base(inventoryIn) {
            slotinventory = inventoryIn;
        }

        /// <summary>
        /// The filter is checked first and can only narrow acceptance. Each branch on the
        /// inventory's first non-empty slot then ends in the same type test.
        /// </summary>
        public override bool CanHold(ItemSlot sourceSlot) { 
            if (slotFilter != null && !slotFilter(sourceSlot)) {
                return false;
            }

            ItemSlot itemslot = slotinventory.FirstNonEmptySlot;

            if (itemslot == null) {
                if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM) {
                    return true;
                }
            } else {
                if (itemslot.Itemstack == null) {
                    if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM) {
                        return true;
                    }
                } else {
                    bool satisfies = itemslot.Itemstack.Satisfies(sourceSlot.Itemstack);

                    if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM) {
                        return true;
                    }
                }
            }

            return false;
        }

        
        /// <summary>
        /// Both checks must pass, and the base merge rules run only when CanHold succeeds.
        /// </summary>
        public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge) {
            return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
        }

        /// <summary>
        /// Passing null removes the extra condition.
        /// </summary>
        public void setFilter(Func<ItemSlot, bool> filter) {
            slotFilter = filter;
        }
    }
}
