/*
 * An item slot that accepts only stacks whose collectible has a tool type or is a lantern block,
 * and refuses everything while the inventory is put-locked.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace Toolbelt;

public sealed class ToolbeltItemSlot : ItemSlot
{
    public ToolbeltItemSlot(InventoryBase inventory) : base(inventory)
    {
    }

    private static bool IsAllowedTool(ItemStack stack)
    {
        if (stack?.Collectible == null) return false;
        if (stack.Collectible.Tool.HasValue) return true;

        if (stack.Collectible is BlockLantern)
        {
            return true;
        }

        return false;
    }

    public override bool CanTakeFrom(ItemSlot sourceSlot, EnumMergePriority priority = EnumMergePriority.AutoMerge)
    {
        if (inventory != null && inventory.PutLocked)
        {
            return false;
        }

        var src = sourceSlot?.Itemstack;
        if (src == null)
        {
            return false;
        }

        if (!IsAllowedTool(src))
        {
            return false;
        }

        // When the slot already holds a stack, the incoming one must be mergeable into it; an
        // empty slot skips this and only needs remaining space.
        if (itemstack != null && itemstack.Collectible.GetMergableQuantity(itemstack, src, priority) <= 0)
        {
            return false;
        }

        return GetRemainingSlotSpace(src) > 0;
    }

    public override bool CanHold(ItemSlot sourceSlot)
    {
        if (inventory != null && inventory.PutLocked)
        {
            return false;
        }

        var src = sourceSlot?.Itemstack;
        if (src == null || src.Collectible == null)
        {
            return false;
        }

        if (!IsAllowedTool(src))
        {
            return false;
        }

        // Once the tool check passes, the owning inventory has the final say.
        return inventory.CanContain(this, sourceSlot);
    }
}
