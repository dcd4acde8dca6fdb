/*
 * Holds a player's toolbelt slots as a resizable inventory in which every slot is forced to be a
 * ToolbeltItemSlot, so tool-only placement rules apply however a slot got there. Both
 * constructors, the indexer, EnsureSlotCount and FromTreeAttributes turn null or plain slots into
 * ToolbeltItemSlot and carry over the old stack and display settings. The slot count grows on
 * demand when an index past the end is read or written. It is restored from the saved qslots value
 * when loading and written back as qslots when saving.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Toolbelt;

public sealed class ToolbeltInventory : InventoryBasePlayer
{
    /// <summary>
    /// The constructors never leave this null; EnsureSlotCount or loading may replace it wholesale.
    /// </summary>
    private ItemSlot[] slots;

    public override int Count => slots.Length;
    public override bool RemoveOnClose => false;

    public ToolbeltInventory(string inventoryId, ICoreAPI api) : base(inventoryId, api)
    {
        // This path is used by VS InventoryManager during inventory parsing.
        // Avoid Toolbelt server-reference lookup here.
        int total = Math.Max(1, 4);

        slots = GenEmptySlots(total);
        EnsureToolbeltSlotTypes();

        baseWeight = 0f;
    }

    /// <summary>
    /// Uses the "toolbelt" class name with the player's uid; a slotCount of 0 or less still yields
    /// one slot.
    /// </summary>
    public ToolbeltInventory(string playerUid, ICoreAPI api, int slotCount) : base("toolbelt", playerUid, api)
    {
        // Runtime construction path (server).
        int total = Math.Max(1, slotCount);
        slots = GenEmptySlots(total);
        EnsureToolbeltSlotTypes();

        baseWeight = 0f;
    }

    public override bool HasOpened(IPlayer player)
    {
        return base.HasOpened(player);
    }

    /// <summary>
    /// Returns an existing ToolbeltItemSlot unchanged and turns null into a blank slot. Otherwise
    /// it builds a new slot carrying over the stack, background icon and colour, max stack size,
    /// storage type and unavailable flag.
    /// </summary>
    private ItemSlot EnsureToolbeltSlot(ItemSlot existing)
    {
        if (existing is ToolbeltItemSlot)
        {
            return existing;
        }

        var s = new ToolbeltItemSlot(this);
        if (existing != null)
        {
            s.Itemstack = existing.Itemstack;
            s.BackgroundIcon = existing.BackgroundIcon;
            s.HexBackgroundColor = existing.HexBackgroundColor;
            s.MaxSlotStackSize = existing.MaxSlotStackSize;
            s.StorageType = existing.StorageType;
            s.DrawUnavailable = existing.DrawUnavailable;
        }

        return s;
    }

    private void EnsureToolbeltSlotTypes()
    {
        if (slots == null) return;

        for (int i = 0; i < slots.Length; i++)
        {
            var s = slots[i];
            if (s == null)
            {
                slots[i] = new ToolbeltItemSlot(this);
                continue;
            }

            if (s is ToolbeltItemSlot) continue;
            slots[i] = EnsureToolbeltSlot(s);
        }
    }

    /// <summary>
    /// Keeps the first min(old, new) slots and drops the rest together with their stacks. Going
    /// from 4 to 2 keeps slots 0 and 1; going from 2 to 4 adds two empty slots. Afterwards every
    /// slot is marked dirty, not only the new ones.
    /// </summary>
    public void EnsureSlotCount(int desiredCount)
    {
        int desired = Math.Max(1, desiredCount);
        if (slots.Length == desired) return;

        var next = new ItemSlot[desired];

        int copy = Math.Min(slots.Length, desired);
        for (int i = 0; i < copy; i++)
        {
            var old = slots[i];
            if (old == null)
            {
                next[i] = new ToolbeltItemSlot(this);
            }
            else
            {
                next[i] = EnsureToolbeltSlot(old);
            }
        }

        for (int i = copy; i < desired; i++)
        {
            next[i] = new ToolbeltItemSlot(this);
        }

        slots = next;

        for (int i = 0; i < slots.Length; i++)
        {
            MarkSlotDirty(i);
        }
    }

    /// <summary>
    /// Reading or writing past the end grows the inventory: with 4 slots, index 6 calls
    /// EnsureSlotCount(7) and adds slots 4 to 6. Negative indices give null on read and are ignored
    /// on write.
    /// </summary>
    public override ItemSlot this[int slotId]
    {
        get
        {
            if (slotId < 0) return null;

            if (slotId >= slots.Length)
            {
                EnsureSlotCount(slotId + 1);
            }

            var s = slots[slotId];
            if (s == null)
            {
                s = new ToolbeltItemSlot(this);
                slots[slotId] = s;
            }
            else if (s is not ToolbeltItemSlot)
            {
                s = EnsureToolbeltSlot(s);
                slots[slotId] = s;
            }

            return s;
        }
        set
        {
            if (slotId < 0) return;

            if (slotId >= slots.Length)
            {
                EnsureSlotCount(slotId + 1);
            }

            // Assigned values, null included, are replaced by a ToolbeltItemSlot, so stacks placed
            // through a slot set here still go through IsAllowedTool.
            ItemSlot v = value;
            if (v == null)
            {
                v = new ToolbeltItemSlot(this);
            }
            else if (v is not ToolbeltItemSlot)
            {
                v = EnsureToolbeltSlot(v);
            }

            slots[slotId] = v;
            MarkSlotDirty(slotId);
        }
    }

    /// <summary>
    /// The same negative score comes back for every source and target slot, whatever they hold.
    /// </summary>
    public override float GetSuitability(ItemSlot sourceSlot, ItemSlot targetSlot, bool isMerge)
    {
        // Hard block everything by default.
        return -999f;
    }

    public override void FromTreeAttributes(ITreeAttribute tree)
    {
        if (tree == null) return;

        // A missing or zero qslots keeps the current size. A positive, different value resizes
        // first, so the slot array matches the saved count before the stacks are read into it.
        int qslots = tree.GetInt("qslots", 0);
        if (qslots > 0 && qslots != slots.Length)
        {
            EnsureSlotCount(qslots);
        }

        slots = SlotsFromTreeAttributes(tree, slots, null);

        // Loaded slots are converted back, so restored stacks keep the tool-only rules.
        EnsureToolbeltSlotTypes();
    }

    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        if (tree == null) return;

        // FromTreeAttributes reads qslots to restore the size.
        tree.SetInt("qslots", slots.Length);
        SlotsToTreeAttributes(slots, tree);
    }
}
