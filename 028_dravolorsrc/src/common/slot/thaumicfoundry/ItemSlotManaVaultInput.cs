/*
 * Admits only stacks whose item is an ItemManaLacrimaRM, including derived types, once any
 * predicate given to setFilter has passed. CanHold carries the rule, and CanTakeFrom requires it
 * before the base slot's checks.
 */
using dravolor.src.common.item.tool;
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.slot.thaumicfoundry;

public class ItemSlotManaVaultInput : ItemSlot
{
    /// <summary>
    /// Owning inventory, queried for its first non-empty slot.
    /// </summary>
    private InventoryBase slotinventory;
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotManaVaultInput(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // Filter first: a predicate that returns false stops the check before the item type is
        // looked at.
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Block stacks have no Item and so never satisfy this test.
            if (sourceSlot.Itemstack.Item is ItemManaLacrimaRM)
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Item is ItemManaLacrimaRM)
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Item is ItemManaLacrimaRM)
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // A refusal here means the base checks are not evaluated.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        // Overwrites the previous filter; null clears it.
        slotFilter = filter;
    }
}
