/*
 * Accepts into the slot only stacks whose item is an ItemToolThaumicFoundryTabletRM, after any
 * predicate from setFilter has agreed. CanTakeFrom checks CanHold before the base slot's transfer
 * rules, so insertion and merging share one gate.
 */
using dravolor.src.common.item;
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.slot.thaumicfoundry;

public class ItemSlotArclightFurnaceInput : ItemSlot
{
    private InventoryBase slotinventory;
    /// <summary>
    /// Optional extra predicate; null leaves the type test as the only rule.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotArclightFurnaceInput(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        // Null when the owning inventory is empty; each branch below ends in the identical type
        // test.
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // A type test, so subclasses of the tablet pass too; a block stack has no Item and is
            // refused.
            if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Item is ItemToolThaumicFoundryTabletRM)
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // Base checks such as free space run only after CanHold succeeds.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }

}
