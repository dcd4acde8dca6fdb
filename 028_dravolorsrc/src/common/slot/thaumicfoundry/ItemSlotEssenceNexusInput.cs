/*
 * Restricts the slot to stacks whose item is an ItemEssenceLacrimaRM or a subclass of it, with an
 * optional setFilter predicate applied first. CanHold makes the choice, and CanTakeFrom requires
 * it before the base checks run.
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

public class ItemSlotEssenceNexusInput : ItemSlot
{
    private InventoryBase slotinventory;
    /// <summary>
    /// Predicate from setFilter; when null, only the item type decides.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotEssenceNexusInput(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // The filter can only reject; it never admits something the type test refuses.
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Any stack that is a block rather than an item has a null Item and fails this test.
            if (sourceSlot.Itemstack.Item is ItemEssenceLacrimaRM)
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Item is ItemEssenceLacrimaRM)
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Item is ItemEssenceLacrimaRM)
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // CanHold runs first; the base check is skipped on refusal.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }
}
