/*
 * Admits only stacks whose code path is exactly toolessencelacrima-dark, subject first to any
 * predicate installed with setFilter, and gives the slot a fixed background colour. CanTakeFrom
 * applies CanHold before the base slot's own checks.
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

public class ItemSlotEssenceGeneratorLacrimaDark : ItemSlot
{

    /// <summary>
    /// Owning inventory; CanHold asks it for the first slot that holds something.
    /// </summary>
    private InventoryBase slotinventory;
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotEssenceGeneratorLacrimaDark(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
        // Hex colour string used as the slot's background when it is drawn in a GUI.
        base.HexBackgroundColor = "#1cfabe";
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Exact match only: the light or neutral essence paths are refused here, as is any
            // other variant of the dark essence code.
            if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-dark"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // Order matters: CanHold decides first, and the base check never sees a stack this slot
        // refuses.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }


}
