/*
 * Restricts a slot to the item whose code path is exactly toolessencelacrima-light, after any
 * setFilter predicate agrees, and sets a fixed background colour for the slot. CanTakeFrom calls
 * CanHold first and then the base transfer checks.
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

public class ItemSlotEssenceGeneratorLacrimaLight : ItemSlot
{

    private InventoryBase slotinventory;
    /// <summary>
    /// Optional predicate from setFilter, checked before the item code; null by default.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotEssenceGeneratorLacrimaLight(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
        base.HexBackgroundColor = "#1cfabe";
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        // Null once every slot of the owning inventory is empty; the test that follows is the same
        // in each branch, so contents never change the result.
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Case-sensitive equality on the path alone, so the asset domain plays no part and the
            // dark or neutral essence is refused.
            if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-light"))
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-light"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolessencelacrima-light"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }


}
