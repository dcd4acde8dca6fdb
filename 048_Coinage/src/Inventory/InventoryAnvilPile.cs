/*
 * Two-slot inventory for an anvil pile, where slot 0 is the anvil slot and slot 1 is the planchet
 * slot. Suitability steers anvil dies and planchets to their own slots. The slots are saved to and
 * loaded from tree attributes.
 */
using Coinage.Items;
using Coinage.Util;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Coinage.Inventory;

internal class InventoryAnvilPile : InventoryBase, ISlotProvider
{
    private ItemSlot[] slots;

    public ItemSlot[] Slots => slots;

    public override int Count => 2;

    public ItemSlot AnvilSlot => slots[0];

    public ItemSlot PlanchetSlot => slots[1];

    public InventoryAnvilPile(string inventoryId, ICoreAPI api) : base(inventoryId, api)
    {
        slots = GenEmptySlots(2);
    }

    public override ItemSlot this[int slotId]
    {
        get
        {
            // Out-of-range reads return null instead of throwing, while out-of-range writes throw.
            // A null slot can never be stored.
            if (slotId < 0 || slotId >= Count)
            {
                return null;
            }
            return slots[slotId];
        }
        set
        {
            if (slotId < 0 || slotId >= Count)
            {
                throw new System.ArgumentOutOfRangeException(nameof(slotId));
            }
            slots[slotId] = value
                ?? throw new System.ArgumentNullException(nameof(value));
        }
    }

    protected override ItemSlot NewSlot(int i)
    {
        return new ItemSlotSurvival(this);
    }

    /// <summary>
    /// An anvil die aimed at slot 0, or a planchet aimed at slot 1, scores 2; any other pairing
    /// uses the base value.
    /// </summary>
    public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
    {
        // Returning a higher value will make the item preferred towards the slot over other slots with a lower value

        if (targetSlot == slots[0] && sourceSlot.Itemstack.Item is ItemAnvilDie)
        {
            return 2f;
        }

        if (targetSlot == slots[1] && sourceSlot.Itemstack.Item is ItemPlanchet)
        {
            return 2f;
        }

        return base.GetSuitability(sourceSlot, targetSlot, isMerge);
    }


    public override void FromTreeAttributes(ITreeAttribute tree)
    {
        // The loaded array replaces the field, so Slots, AnvilSlot and PlanchetSlot read the
        // restored slots afterwards.
        slots = SlotsFromTreeAttributes(tree, slots);
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        SlotsToTreeAttributes(slots, tree);
    }

}
