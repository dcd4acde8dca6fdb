/*
 * Adds spoilage readouts to a container block's info text. It reads the compact perishable text
 * the shelf code produces for each non-empty slot, groups slots whose texts match and sums their
 * stack sizes. It then prints either one capitalized line or one count-prefixed line per distinct
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace CrateSpoilage;

public class BlockEntityCrateWithSpoilage : BlockEntityBehavior
{
    public BlockEntityCrateWithSpoilage(BlockEntity blockentity) : base(blockentity)
    {
    }

    // The inventory of the crate this behavior is attached to.
    private InventoryBase Inventory => ((BlockEntityContainer)Blockentity).Inventory;

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        base.GetBlockInfo(forPlayer, dsc);
        if (Inventory.FirstNonEmptySlot == null) return;
        var stackStats = new Dictionary<string, int>();
        foreach (var s in Inventory)
        {
            if (s.Empty || s.Itemstack == null) continue;
            var spoilingInfo = BlockEntityShelf.PerishableInfoCompact(Api, s, 1f);
            if (string.IsNullOrEmpty(spoilingInfo)) continue;
            // Dropping the first character and all line breaks makes equal spoilage states produce
            // equal keys.
            spoilingInfo = spoilingInfo[1..^0].ReplaceLineEndings(""); // cut off newline at the start
            stackStats.TryAdd(spoilingInfo,
                0
            );
            // Slots with the same text are summed, so stacks of 10 and 5 become one entry of 15.
            stackStats[spoilingInfo] +=
                s.Itemstack.StackSize;
        }

        if (stackStats.Count == 1)
        {
            var singleStats = stackStats.First().Key;
            var firstLetter = singleStats[1];
            // Character 0 is discarded, character 1 is uppercased, and the rest is kept after it.
            singleStats = singleStats[2..^0];
            var upperFirstLetter = char.ToUpper(firstLetter);
            singleStats = $"{upperFirstLetter}"+singleStats;
            dsc.AppendLine(singleStats);
            
        }
        else if (stackStats.Count > 1)
        {
            // info for each stack separately
            foreach (var (value, stackSize) in stackStats)
            {
                dsc.AppendLine(stackSize + "x" + value);
            }
        }
    }
}
