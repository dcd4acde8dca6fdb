/*
 * Limits a slot to stacks whose code path is exactly toolkeystone-gateway, optionally narrowed
 * further by a predicate set through setFilter. CanHold makes that decision, and CanTakeFrom
 * requires it before the base slot's own transfer checks run.
 */
using System;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.slot.nexus;

public class ItemSlotGatewayKeystone : ItemSlot
{

    private InventoryBase slotinventory;
    /// <summary>
    /// Extra predicate checked ahead of everything else; null means no extra restriction.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotGatewayKeystone(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // Runs before the null test below, so a filter here can receive a null slot or one without
        // a stack.
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        if (sourceSlot?.Itemstack == null)
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        // Each branch below ends in the same path test, so what the inventory already holds never
        // changes the answer.
        if (topSlot == null)
        {
            if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolkeystone-gateway"))
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolkeystone-gateway"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Equals("toolkeystone-gateway"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // Short-circuit keeps the base space and merge checks from running once CanHold has
        // refused.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }
}
