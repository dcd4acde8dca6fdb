/*
 * Lets the slot take only stacks whose item is an ItemToolThaumicFoundryTabletRM, the same type
 * rule ItemSlotArclightFurnaceInput uses, with any setFilter predicate checked first. CanTakeFrom
 * reuses CanHold ahead of the base transfer checks.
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

public class ItemSlotManaDistilleryInput : ItemSlot
{
    private InventoryBase slotinventory;
    /// <summary>
    /// Optional predicate; null until setFilter sets it.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotManaDistilleryInput(InventoryBase inventoryIn) : base(inventoryIn)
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
        // The owning inventory's first occupied slot, or null when it is empty; all branches apply
        // the same type test.
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Checked with is, so derived tablet types pass and blocks, whose Item is null, do
            // not.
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
        // Short-circuit: base merge and space checks only run for stacks CanHold has already
        // accepted.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }
}
