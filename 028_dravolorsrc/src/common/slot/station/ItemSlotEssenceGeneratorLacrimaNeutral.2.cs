/*
 * Lets a slot hold only stacks whose code path is toolessencelacrima-neutral, once an optional
 * predicate set through setFilter has passed them, and gives the slot a fixed background colour.
 * CanHold is the single gate, reused by CanTakeFrom ahead of the base checks.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.common.slot.station;

public class ItemSlotEssenceGeneratorLacrimaNeutral : ItemSlot
{

    private InventoryBase slotinventory;
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotEssenceGeneratorLacrimaNeutral(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
        base.HexBackgroundColor = "#1cfabe";
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // A filter set here can only narrow acceptance; it cannot admit an item the path test
        // below rejects.
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Whole-path equality: a path that merely starts with toolessencelacrima-neutral does
            // not pass.
            if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-neutral"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // Refusal by CanHold skips the base checks entirely.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        // Replaces the stored predicate; null turns filtering off.
        slotFilter = filter;
    }


}
