// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;

namespace Vintagestory.Common
{
    /// <summary>A player's crafting grid: 3×3 input slots and the output slot (the last).</summary>
    public class InventoryCraftingGrid : InventoryBasePlayer
    {
        ItemSlot[] slots;

        /// <summary>
        /// Unlike the game's grid, which fills the output slot from a matching recipe, this stub
        /// matches no recipe.
        /// </summary>
        public InventoryCraftingGrid(string inventoryID, ICoreAPI api) : base(inventoryID, api)
        {
            slots = new ItemSlot[10];
            for (int i = 0; i < slots.Length; i++) slots[i] = NewSlot(i);
        }

        public override int Count => slots.Length;
        public override ItemSlot this[int slotId] { get => slotId >= 0 && slotId < slots.Length ? slots[slotId] : null; set => slots[slotId] = value; }
        public override void FromTreeAttributes(ITreeAttribute tree) => slots = SlotsFromTreeAttributes(tree, slots);
        public override void ToTreeAttributes(ITreeAttribute tree) => SlotsToTreeAttributes(slots, tree);
        public override IEnumerator<ItemSlot> GetEnumerator() => ((IEnumerable<ItemSlot>)slots).GetEnumerator();
    }
}
