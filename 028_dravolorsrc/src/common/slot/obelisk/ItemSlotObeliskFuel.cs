/*
 * Accepts only stacks whose code path exactly matches one of eleven listed fuel items, once an
 * optional predicate set through setFilter has also agreed. CanHold holds that rule and
 * CanTakeFrom applies it ahead of the base slot's transfer checks, so placing and merging into the
 * slot follow the same list.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.slot.obelisk;

public class ItemSlotObeliskFuel : ItemSlot
{
    /// <summary>
    /// Owning inventory, consulted only for its first non-empty slot.
    /// </summary>
    private InventoryBase slotinventory;
    /// <summary>
    /// Optional extra gate; stays null until setFilter supplies one.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotObeliskFuel(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // Refusing empty sources first means the filter is only ever called with a slot that
        // actually holds a stack.
        if (sourceSlot?.Itemstack == null)
        {
            return false;
        }

        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        // Null when every slot in the owning inventory is empty; the branches that follow accept
        // the same fuel paths either way.
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Matches are exact and case-sensitive on the path without its domain:
            // artifactcore-normal passes but any other artifactcore variant is refused, and
            // rustydust-compressed passes only because it is listed on its own, not through
            // rustydust.
            if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rusticcompound") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-small-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust-compressed") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("riftcharge") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-large-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("primordialfragment") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-temporal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("artifactcore-normal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("soulshard-normal"))
            {

                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                // Copy of the list above; a fuel added to one list must be added to all three, or
                // it is accepted only while the inventory is in a particular state.
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rusticcompound") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-small-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust-compressed") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("riftcharge") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-large-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("primordialfragment") ||
                sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-temporal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("artifactcore-normal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("soulshard-normal"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rusticcompound") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-small-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("rustydust-compressed") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("riftcharge") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("elementalcrystals-rust-large-up") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("primordialfragment") ||
                sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-rusty") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("gear-temporal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("artifactcore-normal") ||
            sourceSlot.Itemstack.Collectible.Code.Path.Equals("soulshard-normal"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }


    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // CanHold goes first, so an unlisted item is turned away without the base slot's space and
        // stacking checks ever running.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    /// <summary>
    /// Replaces any earlier filter; passing null removes the extra restriction.
    /// </summary>
    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }

}
