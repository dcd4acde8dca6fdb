/*
 * Gives the slot a fixed background colour and admits only stacks whose code path contains
 * spellcipherempty-tier or spellcipher-, once any predicate from setFilter has also passed.
 * CanTakeFrom routes through CanHold before the base slot's checks.
 */
using System;
using System.Linq;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.common.slot.spellforge;

public class ItemSlotSpellforgeInput : ItemSlot
{

    private InventoryBase slotinventory;
    private Func<ItemSlot, bool> slotFilter = null;

    public ItemSlotSpellforgeInput(InventoryBase inventoryIn) : base(inventoryIn)
    {
        slotinventory = inventoryIn;
        // Sets the slot's background colour in the GUI from a hex RGB string.
        base.HexBackgroundColor = "#1cfabe";
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        // The filter is consulted before anything else and can veto any stack.
        if (slotFilter != null && !slotFilter(sourceSlot))
        {
            return false;
        }
        bool retval = false;
        ItemSlot topSlot = slotinventory.FirstNonEmptySlot;
        if (topSlot == null)
        {
            // Substring tests, not exact ones: spellcipher-fire matches through the second test
            // and spellcipherempty-tier2 through the first, while a path of just spellcipherempty
            // matches neither, since no hyphen follows spellcipher there.
            if (sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") || sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipher-"))
            {
                retval = true;
            }

        }
        else
        {

            if (topSlot.Itemstack == null)
            {
                if (sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") || sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipher-"))
                {
                    retval = true;
                }
            }

            else
            {
                bool canMerge = topSlot.Itemstack.Satisfies(sourceSlot.Itemstack);
                if (sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") || sourceSlot.Itemstack.Collectible.Code.Path.Contains("spellcipher-"))
                {
                    retval = true;
                }
            }
        }

        return retval;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        // Base transfer checks run only after CanHold agrees.
        return CanHold(sourceSlot) && base.CanTakeFrom(sourceSlot, priority);
    }

    public void setFilter(Func<ItemSlot, bool> filter)
    {
        slotFilter = filter;
    }


}
