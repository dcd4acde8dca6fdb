/*
 * Accepts a stack into the slot when its item is an ItemRusticCompoundRM, ItemRunicScrollRM or
 * ItemEssenceCoreRM, or when its code path contains manatorch-rustic-, provided any predicate set
 * through setFilter passes first. CanHold holds this four-way rule, and CanTakeFrom applies it
 * before the base slot's transfer checks.
 */
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;

namespace dravolor.src.common.slot.thaumicworkbench;

public class ItemSlotThaumicWorkbenchInput : ItemSlot
{

    private InventoryBase slotinventory;
    /// <summary>
    /// Optional predicate that runs before the four-way test; null means none.
    /// </summary>
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotThaumicWorkbenchInput(InventoryBase inventoryIn) : base(inventoryIn)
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
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Any one alternative suffices. The three type tests need an item stack and also pass
            // for subclasses, while the path test reads Collectible and so works for blocks as
            // well, matching any variant whose path carries manatorch-rustic- anywhere in it.
            if (sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is dravolor.src.common.item.spell.ItemRunicScrollRM || sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemEssenceCoreRM)
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                // Same four alternatives as above; keep the three copies in step when adding an
                // accepted item.
                if (sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is dravolor.src.common.item.spell.ItemRunicScrollRM || sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemEssenceCoreRM)
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemRusticCompoundRM || sourceSlot.Itemstack.Collectible.Code.Path.Contains("manatorch-rustic-") || sourceSlot.Itemstack.Item is dravolor.src.common.item.spell.ItemRunicScrollRM || sourceSlot.Itemstack.Item is dravolor.src.common.item.resource.ItemEssenceCoreRM)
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

    /// <summary>
    /// Replaces the current filter; null removes it.
    /// </summary>
    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }

}
