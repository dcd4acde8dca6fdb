using System.Linq;
using Vintagestory.API.Common;

namespace XSkillsTailoring;

/// <summary>
/// Tells which consumed slot begins a grid craft and keeps a copy of the grid as it was then: the
/// host consumes the slots one by one, so a slot that the craft emptied looks like one that was
/// never filled. Each patch keeps its own tracker and calls it before each slot is consumed.
/// </summary>
public class GridCraftTracker
{
    private ItemSlot[] grid;

    /// <summary>The craft's input slots as they were before its first slot was consumed.</summary>
    public ItemSlot[] Inputs { get; private set; }

    /// <summary>True for the first slot of a craft.</summary>
    public bool OnSlot(ItemSlot[] allInputSlots, ItemSlot stackInSlot)
    {
        bool first = grid != allInputSlots;
        if (first)
        {
            grid = allInputSlots;
            Inputs = allInputSlots.Select(s => (ItemSlot)new DummySlot(s?.Itemstack?.Clone())).ToArray();
        }
        // The slots after this one are not consumed yet: when none of them is filled, this slot ends the craft.
        if (allInputSlots.SkipWhile(s => s != stackInSlot).Skip(1).All(s => s?.Itemstack == null)) grid = null;
        return first;
    }
}
