/*
 * Defines a burner inventory on top of InventorySmelting. Slot 0 is a survival slot. Slot 1 is an
 * input that takes only stacks accepted by ChefsCounterCookingContainerUtil.CanPlaceInBurnerInput,
 * one item at a time, and it is tied to output slot 2. Every slot from index 3 onward is
 * watertight and sized by CookingSlotCapacityLitres.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;

namespace AlteVik.Features.ChefsCounter;

public sealed class InventoryChefBurner : InventorySmelting
{
    public InventoryChefBurner(string inventoryId, ICoreAPI api) : base(inventoryId, api)
    {
    }

    protected override ItemSlot NewSlot(int i)
    {
        if (i == 0)
        {
            return new ItemSlotSurvival(this);
        }

        if (i == 1)
        {
            return new ItemSlotChefBurnerInput(this, outputSlotId: 2);
        }

        if (i == 2)
        {
            return new ItemSlotOutput(this);
        }

        // Reached for every index of 3 or more.
        return new ItemSlotWatertight(this, CookingSlotCapacityLitres);
    }

    public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
    {
        if (ReferenceEquals(targetSlot, this[1]) && ChefsCounterCookingContainerUtil.CanPlaceInBurnerInput(sourceSlot.Itemstack))
        {
            // Accepted containers aimed at slot 1 get a fixed weight of 2.2; every other pairing
            // takes the base suitability.
            return 2.2f;
        }

        return base.GetSuitability(sourceSlot, targetSlot, isMerge);
    }
}

public sealed class ItemSlotChefBurnerInput : ItemSlotInput
{
    public ItemSlotChefBurnerInput(InventoryBase inventory, int outputSlotId) : base(inventory, outputSlotId)
    {
    }

    public override int GetRemainingSlotSpace(Vintagestory.API.Common.ItemStack? forItemstack)
    {
        if (!IsAllowedContainer(forItemstack))
        {
            return 0;
        }

        // The slot holds one item: space is 1 only while it is empty, whatever the size of the
        // offered stack.
        return Empty ? 1 : 0;
    }

    public override bool TryFlipWith(ItemSlot itemSlot)
    {
        if (itemSlot.Empty)
        {
            return base.TryFlipWith(itemSlot);
        }

        // Swapping with a filled slot needs an accepted container with a stack size of exactly 1,
        // which keeps the slot at one item.
        return IsAllowedContainer(itemSlot.Itemstack) && itemSlot.StackSize == 1 && base.TryFlipWith(itemSlot);
    }

    public override bool CanHold(ItemSlot slot)
    {
        return IsAllowedContainer(slot.Itemstack) && CanBeStackedWithOutputSlotItem(slot);
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        return IsAllowedContainer(sourceSlot.Itemstack) && base.CanTakeFrom(sourceSlot, priority);
    }

    private static bool IsAllowedContainer(Vintagestory.API.Common.ItemStack? stack)
    {
        return ChefsCounterCookingContainerUtil.CanPlaceInBurnerInput(stack);
    }
}
